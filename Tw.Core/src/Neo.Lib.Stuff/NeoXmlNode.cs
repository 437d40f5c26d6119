using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Xml;

namespace Neo.Lib.Stuff
{
	#region -- class NeoXmlNode -------------------------------------------------------

	/// <summary>Hülle um ein XmlElement mit einfachem Zugriff auf Attribute und Unterknoten.</summary>
	public sealed class NeoXmlNode
	{
		private readonly XmlElement xElement;

		private NeoXmlNode(XmlElement xElement)
		{
			this.xElement = xElement;
		} // ctor

		#region -- From... ------------------------------------------------------------

		private static NeoXmlNode FromDocument(XmlDocument xDoc)
		{
			if (xDoc.DocumentElement == null)
				throw new XmlException("Das Xml-Dokument hat keinen Wurzelknoten.");
			return new NeoXmlNode(xDoc.DocumentElement);
		} // func FromDocument

		/// <summary>Erzeugt ein neues Dokument mit dem angegebenen Wurzelknoten.</summary>
		public static NeoXmlNode FromNew(string sRootName)
		{
			XmlDocument xDoc = new XmlDocument();
			xDoc.AppendChild(xDoc.CreateElement(sRootName));
			return FromDocument(xDoc);
		} // func FromNew

		public static NeoXmlNode FromString(string sXml)
		{
			XmlDocument xDoc = new XmlDocument();
			xDoc.LoadXml(sXml);
			return FromDocument(xDoc);
		} // func FromString

		public static NeoXmlNode FromStream(Stream src)
		{
			XmlDocument xDoc = new XmlDocument();
			xDoc.Load(src);
			return FromDocument(xDoc);
		} // func FromStream

		/// <summary>Lädt die Datei; fehlt sie, ist das Ergebnis null.</summary>
		public static NeoXmlNode FromFile(string sFileName)
		{
			if (!File.Exists(sFileName))
				return null;
			XmlDocument xDoc = new XmlDocument();
			xDoc.Load(sFileName);
			return FromDocument(xDoc);
		} // func FromFile

		#endregion

		#region -- Nodes --------------------------------------------------------------

		private XmlElement FindFirst(string sName)
		{
			foreach (XmlNode x in xElement.ChildNodes)
			{
				if (x.NodeType == XmlNodeType.Element && x.Name == sName)
					return (XmlElement)x;
			}
			return null;
		} // func FindFirst

		/// <summary>Gibt einen Unterknoten zurück.</summary>
		/// <param name="sName">Name des Unterknotens.</param>
		/// <param name="lNew"><c>true</c> hängt immer einen neuen Knoten an, <c>false</c> nimmt
		/// den ersten vorhandenen Knoten des Namens und legt ihn nur an, wenn er fehlt.</param>
		public NeoXmlNode Add(string sName, bool lNew)
		{
			XmlElement x = lNew ? null : FindFirst(sName);
			if (x == null)
				x = (XmlElement)xElement.AppendChild(xElement.OwnerDocument.CreateElement(sName));
			return new NeoXmlNode(x);
		} // func Add

		/// <summary>Alle direkten Unterknoten mit dem Namen, in Dokumentreihenfolge.</summary>
		public NeoXmlNode[] Find(string sName)
		{
			List<NeoXmlNode> nodes = new List<NeoXmlNode>();
			foreach (XmlNode x in xElement.ChildNodes)
			{
				if (x.NodeType == XmlNodeType.Element && x.Name == sName)
					nodes.Add(new NeoXmlNode((XmlElement)x));
			}
			return nodes.ToArray();
		} // func Find

		/// <summary>Entfernt alle direkten Unterknoten mit dem Namen.</summary>
		public void Remove(string sName)
		{
			foreach (NeoXmlNode x in Find(sName))
				x.Delete();
		} // proc Remove

		/// <summary>Löst den Knoten aus seinem Elternknoten.</summary>
		public void Delete()
		{
			if (xElement.ParentNode != null && xElement.ParentNode.NodeType == XmlNodeType.Element)
				xElement.ParentNode.RemoveChild(xElement);
		} // proc Delete

		#endregion

		#region -- Values -------------------------------------------------------------

		private static T ConvertFromString<T>(string sValue, T def)
		{
			if (sValue == null)
				return def;
			if (typeof(T) == typeof(string))
				return (T)(object)sValue;
			try
			{
				return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(sValue);
			}
			catch (Exception) // nicht umwandelbar
			{
				return def;
			}
		} // func ConvertFromString

		private static string ConvertToString<T>(T value)
		{
			if (value == null)
				return null;
			if (value is string)
				return (string)(object)value;
			return TypeDescriptor.GetConverter(typeof(T)).ConvertToInvariantString(value);
		} // func ConvertToString

		public string GetAttributeAsString(string sName, string sDefault = null)
		{
			XmlAttribute a = xElement.Attributes[sName];
			return a == null ? sDefault : a.Value;
		} // func GetAttributeAsString

		/// <summary>Setzt das Attribut, <c>null</c> entfernt es.</summary>
		public void SetAttributeAsString(string sName, string sValue)
		{
			if (sValue == null)
				xElement.RemoveAttribute(sName);
			else
				xElement.SetAttribute(sName, sValue);
		} // proc SetAttributeAsString

		/// <summary>Liest das Attribut; fehlt es oder läßt es sich nicht umwandeln, gilt def.</summary>
		public T GetAttributeAsType<T>(string sName, T def)
		{
			return ConvertFromString(GetAttributeAsString(sName, null), def);
		} // func GetAttributeAsType

		public void SetAttributeAsType<T>(string sName, T value)
		{
			SetAttributeAsString(sName, ConvertToString(value));
		} // proc SetAttributeAsType

		/// <summary>Text des ersten Unterknotens mit dem Namen, sonst sDefault.</summary>
		public string GetNodeValueAsString(string sName, string sDefault)
		{
			XmlElement x = FindFirst(sName);
			return x == null ? sDefault : x.InnerText;
		} // func GetNodeValueAsString

		/// <summary>Setzt den Text des ersten Unterknotens mit dem Namen und legt ihn bei Bedarf an.</summary>
		public void SetNodeValueAsString(string sName, string sValue)
		{
			Add(sName, false).AsString = sValue;
		} // proc SetNodeValueAsString

		public T GetNodeValueAsType<T>(string sName, T def)
		{
			return ConvertFromString(GetNodeValueAsString(sName, null), def);
		} // func GetNodeValueAsType

		public void SetNodeValueAsType<T>(string sName, T value)
		{
			SetNodeValueAsString(sName, ConvertToString(value));
		} // proc SetNodeValueAsType

		#endregion

		#region -- Save ---------------------------------------------------------------

		private void Save(TextWriter tw)
		{
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			settings.IndentChars = "\t";
			settings.OmitXmlDeclaration = tw is StringWriter;
			using (XmlWriter xw = XmlWriter.Create(tw, settings))
				xElement.WriteTo(xw);
		} // proc Save

		/// <summary>Der Knoten mit allen Unterknoten als Xml-Text.</summary>
		public string SaveToString()
		{
			using (StringWriter sw = new StringWriter())
			{
				Save(sw);
				return sw.ToString();
			}
		} // func SaveToString

		public void SaveToFile(string sFileName)
		{
			using (StreamWriter sw = new StreamWriter(sFileName, false, new UTF8Encoding(false)))
				Save(sw);
		} // proc SaveToFile

		#endregion

		/// <summary>Name des Knotens.</summary>
		public string Name { get { return xElement.Name; } }
		/// <summary>Textinhalt des Knotens; Setzen ersetzt alle Unterknoten durch den Text.</summary>
		public string AsString { get { return xElement.InnerText; } set { xElement.InnerText = value ?? String.Empty; } }
	} // class NeoXmlNode

	#endregion
}
