/*
 * Checks and prepares a local server instance for the system. Init refuses remote instances and
 * runs setup to add the cron service when it is missing. It then decides whether CLR and file
 * streaming must be switched on and queues follow-up tasks through Wizard.InsertTask: stopping
 * services, installing or updating the Core, Module and optional client-distribution modules, and
 * syncing the admin client. Execute fills any empty database paths, applies the CLR and
 * file-streaming changes, and registers the instance with the cron settings. The three path
 * properties are exposed through ISystemModulesConfig, and the install tasks receive this object
 * as that config.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceProcess;

using RaldaRix.Core;
using RaldaRix.Core.Stuff;

using RaldaRix.Admin.Instance;
using RaldaRix.Admin.Interfaces;
using RaldaRix.Admin.UI;

namespace RaldaRix.Admin.Commands.Instance
{
	public class CheckTask : Task, ITaskInit, ISystemModulesConfig
	{
		private ServerInstance oInst = null;

		private string sDataSource;
		private string sDatabasePath;
		private string sLogPath;
		private string sBackupPath;

		/// <summary>
		/// These flags keep their initial values until Init sets them from the instance state, and
		/// Execute acts on them.
		/// </summary>
		private bool lEnableClr = true;
		private bool lChangeFileStreaming = true;
		private bool lExistsCoreDB = false;

		public CheckTask( string sDataSource, string sDatabasePath, string sLogPath, string sBackupPath )
		{
			this.sDataSource = sDataSource;
			this.sDatabasePath = sDatabasePath;
			this.sLogPath = sLogPath;
			this.sBackupPath = sBackupPath;
		} // ctor

		public void Init()
		{
			oInst = Wizard.GetInstance( ServiceProvider, sDataSource, ServerReadState.Configuration, true );

			if (!oInst.IsLocal)
				throw new WizardException( "Es können nur lokale Instanzen überprüft werden." );

			// ist der CronDienst vorhanden
			ServiceController cronService = ServiceController.GetServices().FirstOrDefault( oCur => oCur.ServiceName == "DorleNo_Cron" );
			if (cronService == null)
			{
				// hole die aktuelle Version
				CollectPackagesTask c = Wizard.FindTask<CollectPackagesTask>();
				if (c == null)
					throw new ArgumentNullException( "CollectPackagesTask fehlt." );

				// The current version is checked through the package task before setup is started
				// with the Cron feature.
				Global.CheckForNewVersion( c, true );

				// starte Setup für den Dienst
				Global.InvokeSetup( "ADDLOCAL=Cron" );
			}

			// ist bereits vorhanden
			lEnableClr = oInst.IsNewInstance || !oInst.IsClrEnabled;
			// File streaming is changed for new instances, or when the access level is below 1.
			lChangeFileStreaming = oInst.IsNewInstance || oInst.FileStreamAccessLevel < 1;
			if (lEnableClr || lChangeFileStreaming)
				Wizard.InsertTask( this, new ServiceInstanceTask( sDataSource, ServiceOperation.StopAll ) );

			// ist bereits vorhanden
			Wizard.InsertTask( this, new ServiceTask( "DorleNo_Cron", ServiceOperation.StopAll ) );

			// ist die CoreDB vorhanden
			lExistsCoreDB = oInst.IsNewInstance ? false : oInst.ExistsDatabase( "core" );

			// übernehme den core
			if (CoreDB.ExistsDatabase( oInst.Connection, "Core" ))
				Wizard.InsertTask( this, new Tasks.SystemModuleUpdateTask( sDataSource, CoreDB.guidCore ) );
			else
				Wizard.InsertTask( this, new Tasks.SystemModuleInstallTask( sDataSource, CoreDB.guidCore, this ) );

			// übernehme das Modul
			if (CoreDB.ExistsDatabase( oInst.Connection, "Module" ))
				Wizard.InsertTask( this, new Tasks.SystemModuleUpdateTask( sDataSource, CoreDB.guidModule ) );
			else
				Wizard.InsertTask( this, new Tasks.SystemModuleInstallTask( sDataSource, CoreDB.guidModule, this ) );

			// ist die Upgrade-Erweiterung vorhanden?
			CollectPackagesTask oProducts = Wizard.FindTask<CollectPackagesTask>();
			// The client-distribution module is handled only when the collected packages contain
			// that product.
			if (oProducts != null && oProducts.FindByProductID( CoreDB.guidDistributeClients ) != null)
			{
				if (CoreDB.ModulInstalled( oInst.Connection, CoreDB.guidDistributeClients ))
					Wizard.InsertTask( this, new Tasks.SystemModuleUpdateTask( sDataSource, CoreDB.guidDistributeClients ) );
				else
					Wizard.InsertTask( this, new Tasks.SystemModuleInstallTask( sDataSource, CoreDB.guidDistributeClients, this ) );
			}

			// Übertrage den Adm-Client in die Instanz
			Task cAdmClient = AdminClientTask.CreateClientTask( AdminClientCommand.Sync, sDataSource );
			if (cAdmClient != null)
				Wizard.InsertTask( this, cAdmClient );

			// Einstellungsaufgabe
			if (!oInst.IsNewInstance)
				CheckPaths();
		} // func Init

		#region -- CheckPaths -------------------------------------------------------------

		private void CheckPaths()
		{
			// Erstelle den Standard
			if (String.IsNullOrEmpty( sDatabasePath ))
				sDatabasePath = GetMasterPath( 0 );
			if (String.IsNullOrEmpty( sLogPath ))
				sLogPath = GetMasterPath( 1 );
			if (String.IsNullOrEmpty( sBackupPath ))
				sBackupPath = GetMasterPath( 2 );
		} // proc CheckPaths

		/// <summary>
		/// Only fixed drives with at least 4 GiB free (4294967296 bytes) qualify, and a drive that
		/// throws, for example one that is not ready, is rejected.
		/// </summary>
		private bool CheckDrive( DriveInfo drive )
		{
			try
			{
				// nur festplatten mit 4GB freiem speicherplatz....
				if (drive.DriveType != DriveType.Fixed || drive.AvailableFreeSpace < 4L * 1024L * 1024L * 1024L)
					return false;
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		} // func CheckDrive

		private string GetStdPath( DirectoryInfo di )
		{
			// When no drive qualified, the standard folder name is placed on C:\.
			if (di == null)
				return Path.Combine( "C:\\", SystemPathPanelEasy.csStdDataName );

			string sPath = di.Root.FullName;

			// gibt es die core-db, dann hol den parameter aus core
			if (oInst.ExistsDatabase( "Core" ))
			{
				string sDataPath = CoreDB.GetConfigStr( oInst.Connection, "DataPath" );
				if (!String.IsNullOrEmpty( sDataPath ))
				{
					return new DirectoryInfo( sDataPath ).Parent.FullName;
				}
			}

			return Path.Combine( sPath, SystemPathPanelEasy.csStdDataName );
		} // func GetStdPath

		/// <summary>
		/// Type 0, 1 and 2 map to the Data, Log and Backup subfolders of the standard path; any
		/// other type throws.
		/// </summary>
		private string GetMasterPath( int iType )
		{
			// such den Laufwerk das meiste Platz hat
			long iFree = 0;
			DirectoryInfo di = null;
			foreach (DriveInfo drive in DriveInfo.GetDrives())
			{
				// The strict comparison keeps the first of several drives that have equal free
				// space.
				if (CheckDrive( drive ) && iFree < drive.AvailableFreeSpace)
				{
					iFree = drive.AvailableFreeSpace;
					di = drive.RootDirectory;
				}
			}

			switch (iType)
			{
				//type == 0 => data
				case 0:
					return Path.Combine( GetStdPath( di ), "Data" );
				//type == 1 => log
				case 1:
					return Path.Combine( GetStdPath( di ), "Log" );
				//type == 2 => backup
				case 2:
					return Path.Combine( GetStdPath( di ), "Backup" );

				default:
					throw new ArgumentException();
			}
		} // func GetMasterPath

		#endregion

		public override WizardPanel FirstPanel
		{
			// A path panel is shown only for a new instance or one without a core database, as the
			// expert or easy variant; null means this task has no page.
			get { return oInst.IsNewInstance || !lExistsCoreDB ? (Global.IsExpertMode ? (WizardPanel)new SystemPathPanel() : (WizardPanel)new SystemPathPanelEasy()) : null; }
		} // prop FirstPanel

		public override void Execute()
		{
			// Übernehme die Datenbankpfade
			CheckPaths();

			// clr und filestream setzen, wenn etwas verändert wurde
			if (lEnableClr)
			{
				Log.WriteLine( "EnableCLR" );
				// sp_configure only stages the setting; reconfigure applies it.
				using (CreateProgressBar( "Schalte Common Language Runtime an..." ))
					oInst.Connection.ExecuteNonQueryCommand(
						"exec sp_configure 'clr enabled', 1;\n" +
						"reconfigure"
					);
			}
			if (lChangeFileStreaming)
				oInst.ChangeFileStream( Log, this );

			// registriere die Instanz für den Cron-Dienst
			Cron.CronJobTask.RegisterInstance( oInst.Name, GetInstancePassword(), oInst.ServiceName );

			// setzte die Status auf Overview
			oInst.Overview = true;
		} // proc Execute

		private string GetInstancePassword()
		{
			// SQL logins pass their stored password, and Windows logins pass an empty one so that
			// no password is kept. The install account decrypts the value saved under
			// CreateInstance\Password.
			switch (oInst.LoginType)
			{
				case LoginType.Sql:
					return oInst.Password;
				case LoginType.WindowsUser:
					return String.Empty;
				case LoginType.InstallAccount:
					return Strs.DecryptString( AppEnv.Data.Values.GetString( "CreateInstance\\Password" ) );

				default:
					return String.Empty;
			}
		} // func GetInstancePassword

		public override string Name
		{
			get { return String.Format( "Überprüfe Installation '{0}'...", sDataSource ); }
		} // prop Name

		// Settings
		public string DatabasePath { get { return sDatabasePath; } set { sDatabasePath = value; } }

		public string LogPath { get { return sLogPath; }set { sLogPath = value; } }

		public string BackupPath { get { return sBackupPath; }set { sBackupPath = value; } }
	} // class CheckTask
}
