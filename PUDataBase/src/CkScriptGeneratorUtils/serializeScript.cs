/*
 * Defines the XML shapes read by CkScript.Load: a businessObject root holding one script element,
 * and the script type with one element per field. Each element is bound to a public
 * double-underscore field, while the matching properties are ignored by the serializer and only
 * forward to those fields, so each value is serialized once. The two boolean setters also raise
 * their Specified flags. Elements missing from the XML leave whatever the constructor assigned, or
 * null for strings it does not set.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;

//
// Dieser Quellcode wurde von xsd automatisch generiert, Version=2.0.50727.42
//


namespace CkScriptGeneratorUtils {
    /// <remarks/>
    [System.Xml.Serialization.XmlRootAttribute("businessObject", Namespace="", IsNullable=false)]
    [System.Serializable()]
    public partial class businessObject {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("script", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Type=typeof(script))]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public script __script;
        
        /// <summary>
        /// Created on first read, so reading script never gives null, even after setting it to null
        /// or when the XML had no script element.
        /// </summary>
        [XmlIgnoreAttribute()]
        public script script {
            get {
                if ((__script == null)) {
                    __script = new script();
                }
                return this.__script;
            }
            set {
                this.__script = value;
            }
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="script")]
    [System.Serializable()]
    public partial class script {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ckId", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, DataType="string")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string __ckId;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("name", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, DataType="string")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string __name;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("description", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, DataType="string")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string __description;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("runOnce", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, DataType="boolean")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __runOnce;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __runOnceSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("onlyKundenNummer", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, DataType="boolean")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __onlyKundenNummer;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __onlyKundenNummerSpecified;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("kundenNummer", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, DataType="string")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string __kundenNummer;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("content", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, DataType="string")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string __content;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("content64", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=true, DataType="string")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string __content64;
        
        /// <summary>
        /// ckId stays text here; CkScript.Load turns it into a Guid.
        /// </summary>
        [XmlIgnoreAttribute()]
        public string ckId {
            get {
                return this.__ckId;
            }
            set {
                this.__ckId = value;
            }
        }
        
        [XmlIgnoreAttribute()]
        public string name {
            get {
                return this.__name;
            }
            set {
                this.__name = value;
            }
        }
        
        [XmlIgnoreAttribute()]
        public string description {
            get {
                return this.__description;
            }
            set {
                this.__description = value;
            }
        }
        
        /// <summary>
        /// XmlSerializer treats __runOnceSpecified as the presence flag of __runOnce: when false
        /// the element is left out on writing, and reading sets it only if the element was there.
        /// This setter always marks the value present.
        /// </summary>
        [XmlIgnoreAttribute()]
        public bool runOnce {
            get {
                return this.__runOnce;
            }
            set {
                this.__runOnce = value;
                this.__runOnceSpecified = true;
            }
        }
        
        /// <summary>
        /// Same pattern; the constructor's assignment of false already marks this element present.
        /// </summary>
        [XmlIgnoreAttribute()]
        public bool onlyKundenNummer {
            get {
                return this.__onlyKundenNummer;
            }
            set {
                this.__onlyKundenNummer = value;
                this.__onlyKundenNummerSpecified = true;
            }
        }
        
        [XmlIgnoreAttribute()]
        public string kundenNummer {
            get {
                return this.__kundenNummer;
            }
            set {
                this.__kundenNummer = value;
            }
        }
        
        [XmlIgnoreAttribute()]
        public string content {
            get {
                return this.__content;
            }
            set {
                this.__content = value;
            }
        }
        
        /// <summary>
        /// The only nullable element: null is written as an xsi:nil element and read back as null,
        /// and a missing element also leaves null because the constructor does not set it.
        /// CkScript.Load relies on that null to fall back to content.
        /// </summary>
        [XmlIgnoreAttribute()]
        public string content64 {
            get {
                return this.__content64;
            }
            set {
                this.__content64 = value;
            }
        }

        /// <summary>
        /// Example: XML with only ckId yields empty name, description and content, false for both
        /// flags, and null for kundenNummer and content64.
        /// </summary>
        public script()
        {
            this.ckId = string.Empty;
            this.name = string.Empty;
            this.description = string.Empty;
            this.__runOnceSpecified = true;
            this.onlyKundenNummer = false;
            this.content = string.Empty;
        }
    }
}
