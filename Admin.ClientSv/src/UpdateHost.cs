using System;
using System.IO;
using Neo.Lib.Stuff;

namespace RaldaRix.Admin.Client
{
	#region -- class StateLock --------------------------------------------------------

	/// <summary>Meldet den Dienst für die Dauer des Blocks beschäftigt (Busy).</summary>
	internal sealed class StateLock : IDisposable
	{
		private readonly UpdateService service;
		private readonly ClientControlState oldState;

		public StateLock(UpdateService service)
		{
			this.service = service;
			oldState = service.State;
			SetState(ClientControlState.Busy);
		} // ctor

		public void Dispose()
		{
			SetState(oldState);
			if (oldState != ClientControlState.Busy)
				service.FireOnStatusText(null);
		} // proc Dispose

		private void SetState(ClientControlState state)
		{
			service.State = state;
			service.FireNotify(oCur => oCur.OnStatusChanged(state));
		} // proc SetState
	} // class StateLock

	#endregion

	#region -- class UpdateEntry ------------------------------------------------------

	/// <summary>Ein Modul (Knoten module der config.xml), das die UpdateDomain installiert, aktualisiert oder entfernt.</summary>
	internal sealed class UpdateEntry : MarshalByRefObject, IUpdateItem
	{
		public UpdateEntry(UpdateType type, NeoXmlNode xml, Version newVersion, DirectoryInfo diInstance)
		{
			Type = type;
			Xml = xml;
			NewVersion = newVersion;
			ModuleID = xml.GetAttributeAsType<Guid>("id", Guid.Empty);
			Name = xml.GetAttributeAsString("name", ModuleID.ToString());

			// the script that the last install wrote (UpdateDomain.InstallStep)
			string sUninstallScript = Path.Combine(diInstance.FullName, ModuleID.ToString("N") + ".uns");
			UninstallScript = File.Exists(sUninstallScript) ? sUninstallScript : null;
		} // ctor

		public override object InitializeLifetimeService()
		{
			return null;
		} // func InitializeLifetimeService

		public UpdateType Type { get; private set; }
		public NeoXmlNode Xml { get; private set; }
		public Version NewVersion { get; private set; }
		public Guid ModuleID { get; private set; }
		public string Name { get; private set; }
		public string UninstallScript { get; private set; }
		public ShortCutInfo[] ShortCuts { get; set; }
	} // class UpdateEntry

	#endregion

	#region -- class UpdateHost -------------------------------------------------------

	/// <summary>
	/// Gegenstelle der UpdateDomain: reicht Fortschritt und Meldungen an die angemeldeten
	/// StartCenter weiter; IConfig liest und schreibt Werte in der config.xml der Instanz.
	/// </summary>
	internal sealed class UpdateHost : MarshalByRefObject, IUpdateHost, IConfig
	{
		private readonly UpdateService service;
		private readonly NeoXmlNode xmlConfig;

		public UpdateHost(UpdateService service, NeoXmlNode xmlConfig)
		{
			this.service = service;
			this.xmlConfig = xmlConfig;
		} // ctor

		public override object InitializeLifetimeService()
		{
			return null;
		} // func InitializeLifetimeService

		public void OnStatusText(string sStatusText)
		{
			service.FireOnStatusText(sStatusText);
		} // proc OnStatusText

		public void OnProgress(float fProgress)
		{
			service.FireNotify(oCur => oCur.OnProgress(fProgress));
		} // proc OnProgress

		public void OnFileBlockedStart(string sFileName, string sErrText)
		{
			service.FireNotify(oCur => oCur.OnFileBlockedStart(sFileName, sErrText));
		} // proc OnFileBlockedStart

		public FileBlockedReturn OnFileBlockedState(int iWait)
		{
			return service.FireBlockedFileState(iWait);
		} // func OnFileBlockedState

		public void OnFileBlockedEnd()
		{
			service.FireNotify(oCur => oCur.OnFileBlockedEnd());
		} // proc OnFileBlockedEnd

		public void ShowMessage(string title, string message)
		{
			service.FireNotify(oCur => oCur.ShowMessage(title, message));
		} // proc ShowMessage

		public void SetPropertyString(string sSection, string sKey, string sValue)
		{
			xmlConfig.Add(sSection, false).SetNodeValueAsString(sKey, sValue);
		} // proc SetPropertyString

		public string GetPropertyString(string sSection, string sKey, string sDefault)
		{
			NeoXmlNode[] x = xmlConfig.Find(sSection);
			return x.Length == 0 ? sDefault : x[0].GetNodeValueAsString(sKey, sDefault);
		} // func GetPropertyString
	} // class UpdateHost

	#endregion
}
