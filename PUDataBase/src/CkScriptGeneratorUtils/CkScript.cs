/*
 * Holds one script record in memory and stores it as a file whose text is Base64 of an XML
 * document. Property setters store a value only when it differs, then set Changed and raise
 * PropertyChanged; Load and Save clear Changed again on success. Load decodes the Base64 text,
 * parses the XML into the script type and copies its fields into the properties, preferring
 * content64 over content. Save writes the same elements by hand and Base64-encodes the bytes,
 * while ToString returns indented XML without that wrapper. FileName must be set, by Load or
 * directly, before Save writes anything.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace CkScriptGeneratorUtils
{
    public class CkScript
    {
        /// <summary>
        /// One serializer is shared by every instance; the script type has no root attribute, so
        /// the expected root element is named script, matching what Save writes.
        /// </summary>
        private static XmlSerializer serializer = new XmlSerializer(typeof(script));
        /// <summary>
        /// Backing delegate for PropertyChanged; the add and remove accessors are Synchronized, so
        /// subscribing locks on this instance.
        /// </summary>
        private PropertyChangedEventHandler propertyChanged;
        public event PropertyChangedEventHandler PropertyChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                propertyChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                propertyChanged -= value;
            }
        }

        /// <summary>
        /// A new object already reads true, because the constructor's empty Name differs from the
        /// null field default.
        /// </summary>
        public bool Changed
        {
            get;
            private set;
        }

        #region Private
        private string name;
        private Guid id;
        private bool runOnce;
        private string description;
        private string content;
        private bool onlyKundenNummer;
        private string kundenNummer;
        #endregion

        #region Proeprties
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                // Comparing first means an equal value neither raises PropertyChanged nor sets
                // Changed; every property below works the same way except FileName.
                if (name != value)
                {
                    name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        public Guid Id
        {
            get
            {
                return id;
            }
            set
            {
                if (id != value)
                {
                    id = value;
                    NotifyPropertyChanged("Id");
                }
            }
        }

        public bool RunOnce
        {
            get
            {
                return runOnce;
            }
            set
            {
                if (runOnce != value)
                {
                    runOnce = value;
                    NotifyPropertyChanged("RunOnce");
                }
            }
        }

        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                if (description != value)
                {
                    description = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }

        public string Content
        {
            get
            {
                return content;
            }
            set
            {
                if (content != value)
                {
                    content = value;
                    NotifyPropertyChanged("Content");
                }
            }
        }

        public bool OnlyKundenNummer
        {
            get
            {
                return onlyKundenNummer;
            }
            set
            {
                if (onlyKundenNummer != value)
                {
                    onlyKundenNummer = value;
                    NotifyPropertyChanged("OnlyKundenNummer");
                }
            }
        }

        public string KundenNummer
        {
            get
            {
                return kundenNummer;
            }
            set
            {
                if (kundenNummer != value)
                {
                    kundenNummer = value;
                    NotifyPropertyChanged("KundenNummer");
                }
            }

        }

        /// <summary>
        /// Plain auto property: setting it raises no event and leaves Changed alone.
        /// </summary>
        public string FileName
        {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// Assigning through the setters gives each new script its own NewGuid Id and leaves
        /// Changed true.
        /// </summary>
        public CkScript()
        {
            Name = string.Empty;
            Id = System.Guid.NewGuid();
            RunOnce = false;
            Description = string.Empty;
            Content = string.Empty;
            FileName = string.Empty;
            OnlyKundenNummer = false;
            KundenNummer = string.Empty;
        }

        /// <summary>
        /// Changed is set before notifying, so a handler that reads it already sees true.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            Changed = true;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Returns true only when the file exists and every decoding and parsing step succeeds.
        /// FileName is assigned first, so even a failed load leaves Save aimed at this path.
        /// </summary>
        public bool Load(string fileName)
        {
            FileName = fileName;

            if (System.IO.File.Exists(fileName))
            {
                try
                {
                    // decode data
                    string base64 = File.ReadAllText(FileName);
                    // Text that is not valid Base64 throws FormatException, which the catch turns
                    // into false.
                    Byte[] data = Convert.FromBase64String(base64);
                    StringReader sr = new StringReader(Encoding.Default.GetString(data));
                    XmlReaderSettings readerSettings = new XmlReaderSettings();
                    // DTDs are skipped and no resolver is set, so parsing does not fetch external
                    // resources.
                    readerSettings.DtdProcessing = DtdProcessing.Ignore;
                    readerSettings.XmlResolver = null;
                    script objs = (script)serializer.Deserialize(XmlReader.Create(sr, readerSettings));
                    // Each assignment goes through a setter, so subscribers get PropertyChanged
                    // for every field that differs while loading.
                    Name = objs.name;
                    // A ckId that is not a valid Guid string throws FormatException; properties
                    // assigned before it keep their new values and Changed stays true.
                    Id = new System.Guid(objs.ckId);
                    RunOnce = objs.runOnce;
                    Description = objs.description;
                    // A file holding both elements takes Content from the decoded content64 and
                    // ignores content.
                    if (objs.content64 != null)
                    {
                        Content = Encoding.Default.GetString(Convert.FromBase64String(objs.content64));
                    }
                    else
                    {
                        Content = objs.content;
                    }
                    OnlyKundenNummer = objs.onlyKundenNummer;
                    KundenNummer = objs.kundenNummer;
                    // Needed because every setter above may have set Changed during the copy.
                    Changed = false;
                    return true;
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.ToString());
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool Save()
        {
            return Save(true);
        }


        /// <summary>
        /// Returns false without writing when FileName is null or empty; a null Name, Description,
        /// KundenNummer or Content makes a ToString or GetBytes call throw, which the catch also
        /// turns into false.
        /// </summary>
        public bool Save(bool saveContent)
        {
            try
            {
                if (String.IsNullOrEmpty(FileName))
                {
                    return false;
                }

                XmlWriterSettings xmlSettings = new XmlWriterSettings();
                xmlSettings.Encoding = System.Text.Encoding.Default;

                MemoryStream memoryStream = new MemoryStream();
                // The writer buffers; it must be closed before memoryStream.ToArray is read, or
                // the array can miss the end of the document.
                XmlWriter w = XmlWriter.Create(memoryStream, xmlSettings);
                w.WriteStartDocument();

                // script
                w.WriteStartElement("script");
                // ckId
                w.WriteElementString("ckId", Id.ToString());
                // name
                w.WriteElementString("name", Name.ToString());
                // description
                w.WriteElementString("description", Description.ToString());
                // runOnce
                w.WriteElementString("runOnce", RunOnce ? "true" : "false");
                // onlyKundenNummer
                w.WriteElementString("onlyKundenNummer", OnlyKundenNummer ? "true" : "false");
                // kundenNummer
                w.WriteElementString("kundenNummer", KundenNummer.ToString());
                // 14.02.2014 - workaround, obsolete
                // wir brauchen kein 'content' mehr für 7.21, aber um die Dateien kompatibel zu halten
                // wird es derzeit noch nach 'content64' geschrieben.
                if (saveContent)
                {
                    // With saveContent false only content64 carries the text, which Load still
                    // restores because it prefers content64.
                    w.WriteElementString("content", Content);
                }
                // content64
                w.WriteElementString("content64", Convert.ToBase64String(Encoding.Default.GetBytes(Content)));
                // /script
                w.WriteEndElement();

                w.Close();

                // encode into base64
                File.WriteAllText(FileName, Convert.ToBase64String(memoryStream.ToArray()), Encoding.Default);
                // Cleared only after the file write returns, so a failed write leaves the object
                // marked changed.
                Changed = false;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Same elements as Save minus plain content and without Base64; an exception is written to
        /// the console and an empty string is returned.
        /// </summary>
        public override string ToString()
        {
            string xml = string.Empty;
            try
            {
                XmlWriterSettings xmlSettings = new XmlWriterSettings();
                xmlSettings.Encoding = System.Text.Encoding.Default;
                xmlSettings.Indent = true;
                // Line breaks inside text values are rewritten to the writer's newline characters.
                xmlSettings.NewLineHandling = NewLineHandling.Replace;

                MemoryStream memoryStream = new MemoryStream();
                XmlWriter w = XmlWriter.Create(memoryStream, xmlSettings);
                w.WriteStartDocument();

                // script
                w.WriteStartElement("script");
                // ckId
                w.WriteElementString("ckId", Id.ToString());
                // name
                w.WriteElementString("name", Name.ToString());
                // description
                w.WriteElementString("description", Description.ToString());
                // runOnce
                w.WriteElementString("runOnce", RunOnce ? "true" : "false");
                // onlyKundenNummer
                w.WriteElementString("onlyKundenNummer", OnlyKundenNummer ? "true" : "false");
                // kundenNummer
                w.WriteElementString("kundenNummer", KundenNummer.ToString());
                // content
                w.WriteElementString("content64", Convert.ToBase64String(Encoding.Default.GetBytes(Content.ToString())));
                // /script
                w.WriteEndElement();

                w.Close();

                // to string
                xml = Encoding.Default.GetString(memoryStream.ToArray());
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return xml;
        }
    }
}
