/*
 * Static helpers keep the cron service's list of instances in two places. One is a shared XML
 * settings file under CommonApplicationData, which holds one Server entry per data source and can
 * hold an encrypted password. The other is the DependOnService multi-string value on that
 * service's registry key, which lists the SQL services the cron service depends on.
 * RegisterInstance adds or updates the XML entry and prepends the service name if it is missing.
 * UnregisterInstance removes both again. Both of them rewrite the settings file through
 * SaveCronSettings.
 */
using System;
using System.IO;

using Microsoft.Win32;

using Neo.Lib.Stuff;

using RaldaRix.Core.Stuff;

namespace RaldaRix.Admin.Commands.Cron
{
	public partial class CronJobTask
	{
		/// <summary>
		/// The file sits in a fixed machine-wide folder, so every user and process sees the same
		/// settings.
		/// </summary>
		private static string CronFile { get { return Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData ), "RaldaRix\\Admin.Cron\\1.0\\AppData.xml" ); } }

		#region -- FindInstance -----------------------------------------------------------

		/// <summary>
		/// The match on the DataSource attribute ignores case, and the first matching Server node
		/// is returned.
		/// </summary>
		private static NeoXmlNode FindInstance( NeoXmlNode xmlRoot, string sInstanceName )
		{
			foreach (NeoXmlNode x in xmlRoot.Find( "Server" ))
				if (String.Compare( x.GetAttributeAsString( "DataSource" ), sInstanceName, true ) == 0)
					return x;
			return null;
		} // func FindInstance

		#endregion

		public static bool IsInstanceRegistered( string sInstanceName )
		{
			NeoXmlNode xAppData = NeoXmlNode.FromFile( CronFile );
			// When no settings file can be loaded, FromFile yields null and the instance counts as
			// not registered.
			return xAppData != null && FindInstance( xAppData, sInstanceName ) != null;
		} // func IsInstanceRegistered

		#region -- RegisterInstance -------------------------------------------------------

		public static void RegisterInstance( string sInstanceName, string sPassword, string sServiceName )
		{
			// Lade Einstellungen
			NeoXmlNode xAppData = NeoXmlNode.FromFile( CronFile );
			// When no file can be loaded, a new appdata root is created with target and version
			// attributes.
			if (xAppData == null)
			{
				xAppData = NeoXmlNode.FromNew( "appdata" );
				xAppData.SetAttributeAsString( "target", "System" );
				xAppData.SetAttributeAsString( "version", "1.0" );
			}

			// Erstelle eine Instanz-Konfigure
			NeoXmlNode xInstance = FindInstance( xAppData, sInstanceName );
			if (xInstance == null)
			{
				xInstance = xAppData.Add( "Server", true );
				xInstance.SetAttributeAsString( "DataSource", sInstanceName );
			}

			// Setze das Passwort
			if (String.IsNullOrEmpty( sPassword ))
			{
				foreach (NeoXmlNode x in xInstance.Find( "pwd" ))
					x.Delete();
			}
			else
				xInstance.SetNodeValueAsString( "pwd", Strs.EncryptString( sPassword ) );

			SaveCronSettings( xAppData );

			// Registriere den Hauptdienst als Abhängigen
			using (RegistryKey oKey = Registry.LocalMachine.OpenSubKey( @"System\CurrentControlSet\Services\DorleNo_Cron", true ))
			{
				// The name check ignores case, and an existing entry ends the method after the XML
				// has already been saved.
				string[] sDependOn = (string[])oKey.GetValue( "DependOnService" );
				if (sDependOn != null && Array.Exists( sDependOn, sCur => String.Compare( sCur, sServiceName, true ) == 0 ))
					return; // Schon vorhanden

				// Erstelle ein neue Array und schreibe es zurück
				int iNewIdx = sDependOn == null ? 0 : sDependOn.Length;
				string[] sNewDepend = new string[iNewIdx + 1];
				if (sDependOn != null)
					Array.Copy( sDependOn, 0, sNewDepend, 1, sDependOn.Length );
				sNewDepend[0] = sServiceName;
				oKey.SetValue( "DependOnService", sNewDepend, RegistryValueKind.MultiString );
			}
		} // proc RegisterInstance 

		#endregion

		#region -- UnregisterInstance ---------------------------------------------------

		public static void UnregisterInstance( string sInstanceName, string sServiceName )
		{
			// Lade Einstellungen
			NeoXmlNode xAppData = NeoXmlNode.FromFile( CronFile );
			if (xAppData == null)
				return;

			// Entferne die Instanz-Konfiguration
			NeoXmlNode xInstance = FindInstance( xAppData, sInstanceName );
			if (xInstance != null)
				xInstance.Delete();
			SaveCronSettings( xAppData );

			// Entferne den Hauptdienst als Abhängigen
			using (RegistryKey oKey = Registry.LocalMachine.OpenSubKey( @"System\CurrentControlSet\Services\DorleNo_Cron", true ))
			{
				// With the default "" the cast yields null when the value is absent, and the
				// method ends with nothing to remove.
				string[] sDependOn = oKey.GetValue( "DependOnService", "" ) as string[];
				if (sDependOn == null)
					return;

				int iIndex = Array.FindIndex( sDependOn, sCur => String.Compare( sCur, sServiceName, true ) == 0 );
				if (iIndex > -1) // Schon vorhanden
				{
					// When the last entry goes, the whole value is deleted rather than an empty
					// array being written.
					if (sDependOn.Length == 1)
					{
						oKey.DeleteValue( "DependOnService", false );
					}
					else
					{
						// The found entry is skipped by copying the parts before and after it; for
						// example, removing "B" (index 1) from ["A","B","C"] copies "A" and then
						// "C", giving ["A","C"].
						string[] sNewDepend = new string[sDependOn.Length - 1];
						if (iIndex > 0)
							Array.Copy( sDependOn, 0, sNewDepend, 0, iIndex );
						int iCopyCount = sDependOn.Length - iIndex - 1;
						if (iCopyCount > 0)
							Array.Copy( sDependOn, iIndex + 1, sNewDepend, iIndex, iCopyCount );
						oKey.SetValue( "DependOnService", sNewDepend, RegistryValueKind.MultiString );
					}
				}
			}
		} // proc UnregisterInstance 

		#endregion

		private static void SaveCronSettings( NeoXmlNode xml )
		{
			FileInfo fi = new FileInfo( CronFile );
			// The directory is created first, because SaveToFile writes into that folder.
			if (!fi.Directory.Exists)
				fi.Directory.Create();
			xml.SaveToFile( fi.FullName );
		} // proc SaveCronSettings
	} // class CronJobTask
}
