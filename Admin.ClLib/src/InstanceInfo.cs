/*
 * Holds the identity and connection settings of one instance, read from a config XML node.
 * InstanceInfo takes the display name from the node and falls back to the given name. It builds
 * ConnectData from the first connection child, if there is one. ConnectData reads the login type,
 * data source and password through its internal constructor and writes them back with SaveToXml,
 * encrypting the password on the way out.
 */
using System;
using Neo.Lib.Stuff;
using RaldaRix.Core.Stuff;

namespace RaldaRix.Admin.Client
{
	#region -- class ConnectData ------------------------------------------------------

	/// <summary>Verbindungsdaten einer Instanz (Knoten connection der config.xml).</summary>
	[Serializable]
	public class ConnectData
	{
		public ConnectData(ConnectType typ, string sDataSource, string sPassword)
		{
			Typ = typ;
			DataSource = sDataSource;
			Password = sPassword;
		} // ctor

		/// <summary>
		/// A missing type defaults to Integrated. The password text goes through Strs.DecryptString
		/// as read, so a stored value must be in the form that Strs.EncryptString produces in
		/// SaveToXml.
		/// </summary>
		internal ConnectData(NeoXmlNode x)
			: this((ConnectType)x.GetNodeValueAsType<int>(Config.csConnectionType, (int)ConnectType.Integrated), x.GetNodeValueAsString(Config.csConnectionDataSource, null), Strs.DecryptString(x.GetNodeValueAsString(Config.csConnectionPassword, null)))
		{
		} // ctor

		/// <summary>Schreibt die Daten in den Knoten connection; das Kennwort verschlüsselt.</summary>
		public void SaveToXml(NeoXmlNode x)
		{
			x.SetNodeValueAsString(Config.csConnectionDataSource, DataSource);
			x.SetNodeValueAsType<int>(Config.csConnectionType, (int)Typ);
			// Only Password logins write a password; Integrated and StdPassword entries store none
			// from this call.
			if (Typ == ConnectType.Password)
				x.SetNodeValueAsString(Config.csConnectionPassword, Strs.EncryptString(Password));
		} // proc SaveToXml

		public ConnectType Typ { get; private set; }
		public string DataSource { get; private set; }
		public string Password { get; private set; }
	} // class ConnectData

	#endregion

	#region -- class InstanceInfo -----------------------------------------------------

	/// <summary>Eine verbundene Instanz: Verzeichnis des Dienstes und ihre config.xml.</summary>
	[Serializable]
	public class InstanceInfo
	{
		public InstanceInfo(string sName, string sBaseDirectory, NeoXmlNode xml)
		{
			Name = sName;
			BaseDirectory = sBaseDirectory;
			DisplayName = xml.GetNodeValueAsString(Config.csDisplayName, sName);
			// Only the first connection node is used. Without one, ConData stays null, so callers
			// must check it before use.
			NeoXmlNode[] xConnection = xml.Find(Config.csConnection);
			if (xConnection.Length > 0)
				ConData = new ConnectData(xConnection[0]);
		} // ctor

		public string Name { get; private set; }
		public string DisplayName { get; private set; }
		public string BaseDirectory { get; private set; }
		public ConnectData ConData { get; private set; }
	} // class InstanceInfo

	#endregion
}
