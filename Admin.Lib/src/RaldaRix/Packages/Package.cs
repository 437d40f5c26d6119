using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace RaldaRix.Packages
{
	#region -- class Package ------------------------------------------------------------

	/// <summary>
	/// Ein Paket (Produkt in einer Version) mit seinen Eigenschaften und Dateien, beschrieben im
	/// Manifest durch &lt;package name id parent version release product company type hidden
	/// remove icon signature&gt; mit &lt;property name&gt; und &lt;item id file type content checksum&gt;.
	/// </summary>
	public sealed class Package : IPackage, IComparable<Package>
	{
		private readonly XElement x;

		internal Package(Archive owner, XElement x, Dictionary<string, ArchiveItem> items)
		{
			this.Owner = owner;
			this.x = x;
			this.Items = new PackageItemCollection();
			foreach (XElement xItem in x.Elements("item"))
			{
				ArchiveItem ai;
				items.TryGetValue((string)xItem.Attribute("id"), out ai);
				PackageItem pi = new PackageItem(xItem, ai);
				if (ai != null)
					ai.ExpectedCheckSum = pi.CheckSum;
				Items.Add(pi);
			}
		} // ctor

		/// <summary>Kopie eines Pakets für ein anderes Archiv, die Dateien bleiben die der Quelle.</summary>
		internal Package(Archive owner, Package pkg)
		{
			this.Owner = owner;
			this.x = new XElement(pkg.x);
			this.Items = new PackageItemCollection();
			foreach (PackageItem pi in pkg.Items)
				Items.Add(new PackageItem(x.Elements("item").First(c => (string)c.Attribute("id") == pi.ID), pi.Data));
		} // ctor

		private string Attr(string sName, string sDefault = null)
		{
			XAttribute a = x.Attribute(sName);
			return a == null ? sDefault : a.Value;
		} // func Attr

		/// <summary>Eigenschaft des Pakets (&lt;property name="..."&gt;), umgewandelt in T.</summary>
		public T GetProperty<T>(string sName, T def)
		{
			XElement xProp = x.Elements("property").FirstOrDefault(c => String.Compare((string)c.Attribute("name"), sName, StringComparison.OrdinalIgnoreCase) == 0);
			if (xProp == null)
				return def;
			return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(null, CultureInfo.InvariantCulture, xProp.Value);
		} // func GetProperty

		/// <summary>Vergleicht die Version, bei gleicher Version das Erscheinungsdatum.</summary>
		public int CompareTo(Package other)
		{
			int r = Version.CompareTo(other.Version);
			return r != 0 ? r : Release.CompareTo(other.Release);
		} // func CompareTo

		/// <summary>Die signierten Daten: die Beschreibung ohne die Signatur.</summary>
		internal byte[] GetSignedData()
		{
			XElement xCopy = new XElement(x);
			xCopy.SetAttributeValue("signature", null);
			return Encoding.UTF8.GetBytes(xCopy.ToString(SaveOptions.DisableFormatting));
		} // func GetSignedData

		public Archive Owner { get; private set; }
		internal XElement Xml { get { return x; } }
		internal byte[] Signature { get { string s = Attr("signature"); return s == null ? null : Convert.FromBase64String(s); } }

		public string Name { get { return Attr("name"); } }
		public Guid ProductID { get { return new Guid(Attr("id", Guid.Empty.ToString())); } }
		/// <summary>Übergeordnetes Produkt, ohne Angabe das Produkt selbst.</summary>
		public Guid ParentProductID { get { return new Guid(Attr("parent", Attr("id", Guid.Empty.ToString()))); } }
		public Version Version { get { return new Version(Attr("version", "0.0.0.0")); } }
		public DateTime Release { get { string s = Attr("release"); return s == null ? DateTime.MinValue : DateTime.Parse(s, CultureInfo.InvariantCulture); } }
		public string Product { get { return Attr("product", Name); } }
		public string Company { get { return Attr("company", ""); } }
		public string Type { get { return Attr("type"); } }
		public string IconID { get { return Attr("icon"); } }
		public bool Hidden { get { return Attr("hidden") == "true"; } }
		/// <summary>Das Produkt soll entfernt werden.</summary>
		public bool Remove { get { return Attr("remove") == "true"; } }
		public PackageItemCollection Items { get; private set; }
	} // class Package

	#endregion

	#region -- class PackageItem --------------------------------------------------------

	/// <summary>Eine Datei eines Pakets.</summary>
	public sealed class PackageItem
	{
		private readonly XElement x;

		internal PackageItem(XElement x, ArchiveItem data)
		{
			this.x = x;
			this.Data = data;
		} // ctor

		public string ID { get { return (string)x.Attribute("id"); } }
		/// <summary>Dateiname im Paket (relativ).</summary>
		public string FileName { get { return (string)x.Attribute("file") ?? ID; } }
		/// <summary>Art der Datei (SQL, tasks, setup, zusa, Adm.Plugin, ...).</summary>
		public string Type { get { return (string)x.Attribute("type"); } }
		/// <summary>Die Datei ist Inhalt, der in das Ziel kopiert wird.</summary>
		public bool Content { get { return (string)x.Attribute("content") == "true"; } }
		internal byte[] CheckSum { get { string s = (string)x.Attribute("checksum"); return s == null ? null : Enumerable.Range(0, s.Length / 2).Select(i => Convert.ToByte(s.Substring(i * 2, 2), 16)).ToArray(); } }
		public ArchiveItem Data { get; private set; }
	} // class PackageItem

	#endregion

	#region -- class PackageCollection --------------------------------------------------

	public sealed class PackageCollection : List<Package>
	{
		public Package this[string sName] { get { return this[sName, true]; } }

		public Package this[string sName, bool lThrowException]
		{
			get
			{
				Package pkg = Find(c => String.Compare(c.Name, sName, StringComparison.OrdinalIgnoreCase) == 0);
				if (pkg == null && lThrowException)
					throw new ArgumentException(String.Format("Paket '{0}' nicht gefunden.", sName));
				return pkg;
			}
		} // prop this

		public bool Exists(string sName) { return this[sName, false] != null; }
		public bool Remove(string sName) { return Remove(this[sName, false]); }
		public string[] GetAllNames() { return this.Select(c => c.Name).ToArray(); }
	} // class PackageCollection

	#endregion

	#region -- class PackageItemCollection ----------------------------------------------

	public sealed class PackageItemCollection : List<PackageItem>
	{
		/// <summary>Sucht eine Datei nach ID oder Dateinamen.</summary>
		public PackageItem Find(string sName)
		{
			return Find(c => String.Compare(c.ID, sName, StringComparison.OrdinalIgnoreCase) == 0 || String.Compare(c.FileName, sName, StringComparison.OrdinalIgnoreCase) == 0);
		} // func Find
	} // class PackageItemCollection

	#endregion

	#region -- class ParameterDictionary ------------------------------------------------

	/// <summary>Parameterliste der Form "Name=Wert;Name=Wert".</summary>
	public sealed class ParameterDictionary : Dictionary<string, string>
	{
		public ParameterDictionary(string sParameter)
			: base(StringComparer.OrdinalIgnoreCase)
		{
			foreach (string sPart in sParameter.Split(';'))
			{
				int iPos = sPart.IndexOf('=');
				if (iPos > 0)
					this[sPart.Substring(0, iPos).Trim()] = sPart.Substring(iPos + 1);
			}
		} // ctor

		public string GetParameterAsString(string sName, string sDefault)
		{
			string sValue;
			return TryGetValue(sName, out sValue) ? sValue : sDefault;
		} // func GetParameterAsString
	} // class ParameterDictionary

	#endregion
}
