using System;
using System.Collections.Generic;
using System.Globalization;
using Neo.Lib.Stuff;

namespace RaldaRix.Core.Data
{
	#region -- class AppData ----------------------------------------------------------

	/// <summary>Einstellungen der Anwendung: ein Baum aus Sektionen mit Werten. Pfade trennen
	/// Sektionen mit <c>\</c>, z.B. <c>Values["Update\\WebAccess"]</c> ist der Wert
	/// "WebAccess" der Sektion "Update". Eine Sektion heißt <c>name@def</c> (Instanz "name" der
	/// Definition "def") oder nur <c>name</c> (die Standardinstanz der Definition "name").
	/// Fehlt ein Wert, gilt der Wert der Vorgaben (Datei <c>&lt;Anwendung&gt;.defaults.xml</c>
	/// neben dem Programm, siehe AppDataFiles) an derselben Stelle.</summary>
	public sealed class AppData
	{
		private readonly object syncRoot = new object();
		private readonly AppDataFiles files;
		private readonly AppDataSectionInstance root;
		private readonly AppDataSectionInstance defaults;
		private readonly Dictionary<string, AppDataSectionDef> defs = new Dictionary<string, AppDataSectionDef>(StringComparer.OrdinalIgnoreCase);

		public AppData(AppDataFiles files)
		{
			if (files == null)
				throw new ArgumentNullException("files");

			this.files = files;
			this.defaults = new AppDataSectionInstance(this, null, String.Empty, null, null);
			this.root = new AppDataSectionInstance(this, null, String.Empty, null, defaults);
			files.Attach(this);
		} // ctor

		/// <summary>Jede Definition gibt es je AppData nur einmal, so dass sie mit == verglichen
		/// werden kann.</summary>
		internal AppDataSectionDef GetDef(string sName)
		{
			lock (syncRoot)
			{
				AppDataSectionDef def;
				if (!defs.TryGetValue(sName, out def))
					defs[sName] = def = new AppDataSectionDef(sName);
				return def;
			}
		} // func GetDef

		internal void OnChanged()
		{
			files.SetChanged();
		} // proc OnChanged

		#region -- Xml ----------------------------------------------------------------

		internal void Write(NeoXmlNode xml)
		{
			lock (syncRoot)
				root.WriteContent(xml);
		} // proc Write

		internal void Read(NeoXmlNode xml, NeoXmlNode xmlDefaults)
		{
			lock (syncRoot)
			{
				root.Clear();
				root.ReadContent(xml);
				defaults.Clear();
				if (xmlDefaults != null)
					defaults.ReadContent(xmlDefaults);
			}
		} // proc Read

		internal bool HasObjectValues()
		{
			lock (syncRoot)
				return root.HasObjectValues();
		} // func HasObjectValues

		#endregion

		internal object SyncRoot { get { return syncRoot; } }

		/// <summary>Die Wurzelsektion.</summary>
		public AppDataSectionInstance Instance { get { return root; } }
		/// <summary>Die Werte der Wurzelsektion.</summary>
		public AppDataValues Values { get { return root.Values; } }
		/// <summary>Die Sektionen der Wurzelsektion.</summary>
		public AppDataSectionCollection Sections { get { return root.Sections; } }
		/// <summary>Dateien, aus denen die Einstellungen gelesen und in die sie geschrieben werden.</summary>
		public AppDataFiles Files { get { return files; } }
	} // class AppData

	#endregion

	#region -- class AppDataSectionDef ------------------------------------------------

	/// <summary>Definition (Art) einer Sektion.</summary>
	public sealed class AppDataSectionDef
	{
		private readonly string sName;

		internal AppDataSectionDef(string sName)
		{
			this.sName = sName;
		} // ctor

		public override string ToString()
		{
			return sName;
		} // func ToString

		public string Name { get { return sName; } }
	} // class AppDataSectionDef

	#endregion

	#region -- class AppDataValues ----------------------------------------------------

	/// <summary>Zugriff auf die Werte einer Sektion über Pfade.</summary>
	public sealed class AppDataValues
	{
		private readonly AppDataSectionInstance section;

		internal AppDataValues(AppDataSectionInstance section)
		{
			this.section = section;
		} // ctor

		/// <summary>Die Sektion des Werts; fehlt sie, wird sie leer angelegt (leer wird sie nicht
		/// gespeichert), so gelten beim Lesen auch die Vorgaben.</summary>
		private AppDataSectionInstance GetSection(string sPath, out string sName)
		{
			int iPos = sPath.LastIndexOf('\\');
			if (iPos < 0)
			{
				sName = sPath;
				return section;
			}
			else
			{
				sName = sPath.Substring(iPos + 1);
				return section.GetSection(sPath.Substring(0, iPos), true);
			}
		} // func GetSection

		/// <summary>Wert zum Pfad, <c>null</c> wenn er fehlt. Setzen von <c>null</c> löscht den
		/// Wert.</summary>
		public object this[string sPath]
		{
			get
			{
				string sName;
				return GetSection(sPath, out sName).GetValue(sName);
			}
			set
			{
				string sName;
				GetSection(sPath, out sName).SetValue(sName, value);
			}
		} // prop this

		/// <summary>Der Wert als Text, "" wenn er fehlt.</summary>
		public string GetString(string sPath)
		{
			object v = this[sPath];
			if (v == null)
				return String.Empty;
			IFormattable f = v as IFormattable;
			return f != null ? f.ToString(null, CultureInfo.InvariantCulture) : v.ToString();
		} // func GetString

		/// <summary>Der Wert als Zahl, -1 wenn er fehlt oder keine Zahl ist.</summary>
		public int GetInt32(string sPath)
		{
			object v = this[sPath];
			try
			{
				return v == null ? -1 : Convert.ToInt32(v, CultureInfo.InvariantCulture);
			}
			catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
			{
				return -1;
			}
		} // func GetInt32

		/// <summary>Der Wert als Zahl, -1 wenn er fehlt oder keine Zahl ist.</summary>
		public long GetInt64(string sPath)
		{
			object v = this[sPath];
			try
			{
				return v == null ? -1L : Convert.ToInt64(v, CultureInfo.InvariantCulture);
			}
			catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
			{
				return -1L;
			}
		} // func GetInt64

		/// <summary>Der Wert als Wahrheitswert, <c>false</c> wenn er fehlt.</summary>
		public bool GetBool(string sPath)
		{
			object v = this[sPath];
			if (v is bool)
				return (bool)v;

			string s = v as string;
			if (s != null)
			{
				bool b;
				int i;
				if (Boolean.TryParse(s.Trim(), out b))
					return b;
				return Int32.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) && i != 0;
			}

			try
			{
				return v != null && Convert.ToBoolean(v, CultureInfo.InvariantCulture);
			}
			catch (InvalidCastException)
			{
				return false;
			}
		} // func GetBool
	} // class AppDataValues

	#endregion

	#region -- class AppDataSectionCollection -----------------------------------------

	/// <summary>Untersektionen einer Sektion. Aufgezählt werden nur Sektionen mit Inhalt.</summary>
	public sealed class AppDataSectionCollection : IEnumerable<AppDataSectionInstance>
	{
		private readonly AppDataSectionInstance section;

		internal AppDataSectionCollection(AppDataSectionInstance section)
		{
			this.section = section;
		} // ctor

		public IEnumerator<AppDataSectionInstance> GetEnumerator()
		{
			return ((IEnumerable<AppDataSectionInstance>)section.GetChildren()).GetEnumerator();
		} // func GetEnumerator

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		} // func System.Collections.IEnumerable.GetEnumerator

		/// <summary>Sektion zum Pfad (z.B. <c>Update\Path</c> oder <c>name@def</c>); sie wird
		/// bei Bedarf angelegt.</summary>
		public AppDataSectionInstance this[string sPath] { get { return section.GetSection(sPath, true); } }
	} // class AppDataSectionCollection

	#endregion

	#region -- class AppDataSectionInstanceClone --------------------------------------

	/// <summary>Bearbeitungskopie einer Sektion: Änderungen an <see cref="Copy"/> gelangen erst
	/// mit <see cref="Update"/> in die Sektion.</summary>
	public sealed class AppDataSectionInstanceClone
	{
		private readonly AppDataSectionInstance section;
		private AppDataSectionInstance copy;

		public AppDataSectionInstanceClone(AppDataSectionInstance section)
		{
			if (section == null)
				throw new ArgumentNullException("section");
			this.section = section;
			Clear();
		} // ctor

		/// <summary>Übernimmt die Kopie in die Sektion.</summary>
		public void Update()
		{
			section.Assign(copy);
		} // proc Update

		/// <summary>Verwirft die Änderungen der Kopie.</summary>
		public void Clear()
		{
			copy = section.CreateCopy();
		} // proc Clear

		public AppDataSectionInstance Copy { get { return copy; } }
	} // class AppDataSectionInstanceClone

	#endregion
}
