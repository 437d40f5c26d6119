using System;
using System.IO;
using Neo.Lib.Stuff;

namespace RaldaRix.Core.Data
{
	#region -- class AppDataFiles -----------------------------------------------------

	/// <summary>Liest und schreibt die Einstellungen einer AppData als Xml-Datei
	/// (<c>AppData.xml</c> im Benutzerverzeichnis der Anwendung, siehe AppEnv.UserPathLocal).
	/// Geladen wird in AppEnv.Init, gespeichert mit <see cref="Save"/> und beim Freigeben.
	/// Die Vorgaben (gleiches Format) werden nur gelesen, gespeichert werden nur die Werte des
	/// Benutzers.</summary>
	public class AppDataFiles : IDisposable
	{
		private const string csRootName = "appdata";

		private AppData data = null;
		private string sFileName = null;
		private string sVersion = null;
		private bool lChanged = false;
		private string sLastSaved = null;

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		} // proc Dispose

		/// <summary>Schreibt noch nicht gespeicherte Änderungen; danach wird nicht mehr gespeichert.</summary>
		protected virtual void Dispose(bool lDisposing)
		{
			if (lDisposing && IsChanged())
				Save();
			sFileName = null;
		} // proc Dispose

		internal void Attach(AppData data)
		{
			if (this.data != null)
				throw new InvalidOperationException("Die Dateien gehören schon zu einer AppData.");
			this.data = data;
		} // proc Attach

		internal void SetChanged()
		{
			lChanged = true;
		} // proc SetChanged

		#region -- Load/Save ----------------------------------------------------------

		/// <summary>Liest die Einstellungen und ihre Vorgaben; fehlt die Datei, beginnen sie
		/// leer.</summary>
		internal void Load(string sFileName, string sDefaultsFileName, string sVersion)
		{
			if (data == null)
				throw new InvalidOperationException("Die Dateien gehören zu keiner AppData.");

			NeoXmlNode xml = NeoXmlNode.FromFile(sFileName);
			NeoXmlNode xmlDefaults = NeoXmlNode.FromFile(sDefaultsFileName);
			lock (data.SyncRoot)
			{
				this.sFileName = sFileName;
				this.sVersion = sVersion;
				data.Read(xml != null && xml.Name == csRootName ? xml : NeoXmlNode.FromNew(csRootName), xmlDefaults);
				sLastSaved = CreateXml().SaveToString();
				lChanged = false;
			}
		} // proc Load

		private NeoXmlNode CreateXml()
		{
			NeoXmlNode xml = NeoXmlNode.FromNew(csRootName);
			xml.SetAttributeAsString("target", "User");
			xml.SetAttributeAsString("version", sVersion);
			data.Write(xml);
			return xml;
		} // func CreateXml

		/// <summary>Gibt es Änderungen seit dem Laden oder letzten Speichern? Objekte
		/// (IObjectSerialize) werden dazu mit ihrem gespeicherten Stand verglichen.</summary>
		public bool IsChanged()
		{
			if (data == null || sFileName == null)
				return false;

			lock (data.SyncRoot)
			{
				if (lChanged)
					return true;
				return data.HasObjectValues() && CreateXml().SaveToString() != sLastSaved;
			}
		} // func IsChanged

		/// <summary>Schreibt die Einstellungen in die Datei.</summary>
		public void Save()
		{
			if (data == null || sFileName == null)
				throw new InvalidOperationException("Die Einstellungen sind nicht geöffnet (AppEnv.Init fehlt).");

			lock (data.SyncRoot)
			{
				NeoXmlNode xml = CreateXml();

				// erst vollständig in eine Zwischendatei schreiben, dann austauschen
				string sTempFileName = sFileName + ".tmp";
				Directory.CreateDirectory(Path.GetDirectoryName(sFileName));
				xml.SaveToFile(sTempFileName);
				if (File.Exists(sFileName))
					File.Delete(sFileName);
				File.Move(sTempFileName, sFileName);

				sLastSaved = xml.SaveToString();
				lChanged = false;
			}
		} // proc Save

		#endregion
	} // class AppDataFiles

	#endregion
}
