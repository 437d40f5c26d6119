/*
 * Reads a snippets XML document into an object tree: a snippets root holding a flat list of
 * snippet elements, each with a name attribute and section, description and content elements. The
 * Load extension deserializes from a string and returns the new tree, or null after showing the
 * error. The root wraps a typed ArrayList, snippetCollection, and forwards enumeration, indexing,
 * counting, adding and removing to it. That collection is created on first access, so a document
 * without snippet elements still gives a usable list with Count zero.
 */
using LanvoTro.PUDataBase;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using ZENVEVO.Controls;

//
// Dieser Quellcode wurde von xsd automatisch generiert, Version=2.0.50727.42
//


namespace LanvoTro.PUDataBase
{
    static class SnippetsExtension
    {
        /// <summary>
        /// The snips argument is never read; the result is a newly deserialized object, so callers
        /// must use the return value. Malformed XML is shown through PUExceptionBox and null is
        /// returned.
        /// </summary>
        public static snippets Load(this snippets snips, string content)
        {
            snippets snippets = null;

            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(snippets));
                // The text is read directly as characters, so no byte encoding is involved in parsing.
                using (StringReader stream = new StringReader(content))
                {
                    snippets = (snippets)serializer.Deserialize(stream);
                }
            }
            catch (Exception ex)
            {
                PUExceptionBox.Show(ex);
            }

            return snippets;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlRootAttribute("snippets", Namespace="", IsNullable=false)]
    [System.Serializable()]
    public partial class snippets {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("snippet", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Type=typeof(snippet))]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public snippetCollection __snippetCollection;
        
        /// <summary>
        /// DispId -4 is the standard COM enumerator id; the public GetEnumerator also lets foreach
        /// walk the snippets.
        /// </summary>
        [DispId(-4)]
        public IEnumerator GetEnumerator()
        {
            return this.snippetCollection.GetEnumerator();
        }
        
        public snippet Add(snippet obj)
        {
            return this.snippetCollection.Add(obj);
        }
        
        [XmlIgnoreAttribute()]
        public snippet this[int index]
        {
            get
            {
                return this.snippetCollection[index];
            }
        }
        
        [XmlIgnoreAttribute()]
        public int Count
        {
            get
            {
                return this.snippetCollection.Count;
            }
        }
        
        public void Clear()
        {
            this.snippetCollection.Clear();
        }
        
        /// <summary>
        /// Looks up the item, then removes the first element equal to it, which is the one at index
        /// unless the same object also sits earlier. An index out of range throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public snippet Remove(int index)
        {
            snippet obj = this.snippetCollection[index];
            this.snippetCollection.Remove(obj);
            return obj;
        }
        
        /// <summary>
        /// The cast calls ArrayList's untyped Remove, so any object may be passed; one not in the
        /// list is ignored.
        /// </summary>
        public void Remove(object obj)
        {
            ((ArrayList)(this.snippetCollection)).Remove(obj);
        }
        
        /// <summary>
        /// Setting null is allowed; the next read replaces it with a new empty collection.
        /// </summary>
        [XmlIgnoreAttribute()]
        public snippetCollection snippetCollection
        {
            get
            {
                if ((__snippetCollection == null))
                    __snippetCollection = new snippetCollection();
                return this.__snippetCollection;
            }
            set
            {
                this.__snippetCollection = value;
            }
        }
    }

    /// <remarks/>
    [System.Serializable()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public partial class snippetCollection : ArrayList {
        
        /// <summary>
        /// The XmlElement attribute on the root field, with Type snippet, tells the serializer
        /// which item type to create for this list.
        /// </summary>
        public snippet Add(snippet obj)
        {
            base.Add(((object)(obj)));
            return obj;
        }
        
        public snippet Add()
        {
            return this.Add(new snippet());
        }
        
        public void Insert(int index, snippet obj)
        {
            base.Insert(index, ((object)(obj)));
        }
        
        public void Remove(snippet obj)
        {
            base.Remove(((object)(obj)));
        }
        
        /// <summary>
        /// Hides the untyped indexer; the getter casts, so a non-snippet stored through the base
        /// ArrayList API throws InvalidCastException here.
        /// </summary>
        public new snippet this[int index]
        {
            get
            {
                return ((snippet)(base[index]));
            }
            set
            {
                base[index] = value;
            }
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="snippet")]
    [System.Serializable()]
    public partial class snippet {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("name", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string __name;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("section", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, DataType="string")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string __section;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("description", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, DataType="string")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string __description;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("content", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, DataType="string")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string __content;
        
        [XmlIgnoreAttribute()]
        public string name
        {
            get
            {
                return this.__name;
            }
            set
            {
                this.__name = value;
            }
        }

        
        [XmlIgnoreAttribute()]
        public string section
        {
            get
            {
                return this.__section;
            }
            set
            {
                this.__section = value;
            }
        }

        
        [XmlIgnoreAttribute()]
        public string description
        {
            get
            {
                return this.__description;
            }
            set
            {
                this.__description = value;
            }
        }

        
        [XmlIgnoreAttribute()]
        public string content
        {
            get
            {
                return this.__content;
            }
            set
            {
                this.__content = value;
            }
        }

        /// <summary>
        /// Only content gets a default; name, section and description stay null when the XML lacks
        /// them.
        /// </summary>
        public snippet()
        {
            this.content = string.Empty;
        }
    }
}
