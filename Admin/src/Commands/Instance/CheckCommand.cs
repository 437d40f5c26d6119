/*
 * Checks a local server instance and creates it first when it is missing. Check settles the
 * instance name, runs a creation wizard when no name is left or the name has no local registry
 * entry, and then runs a second wizard that collects packages and checks the resulting data
 * source. Run calls Check with the finish page requested.
 */
using System;
using System.ComponentModel;

using RaldaRix.Core;
using RaldaRix.Admin.Instance;
using RaldaRix.Admin.UI;

namespace RaldaRix.Admin.Commands.Instance
{
	[
	Command( "instcheck" ),
	Description( "Überprüft eine Installation und korrigiert sie." )
	]
	public class CheckCommand : Command
	{
		private string sInstanceName;
		private bool lUseLocalSystem;
		private string sDatabasePath;
		private string sLogPath;
		private string sBackupPath;
		
		public CheckCommand()
		{} // ctor

		public CheckCommand( string sInstanceName )
		{
			this.sInstanceName = sInstanceName;
		} // ctor

		/// <summary>
		/// Since &amp;&amp; binds tighter than ||, an empty name outside expert mode or the name
		/// "~" becomes the standard name; in expert mode an empty name stays empty and goes to
		/// creation.
		/// </summary>
		public string Check( bool lWithFinish )
		{
			// create instance, wenn InstanceName = null oder none
			if (String.IsNullOrEmpty(sInstanceName) && !Global.IsExpertMode || sInstanceName == "~")
				InstanceName = Global.StdInstanceName;
			
			string sDataSource;

			// hole mit createtask eine Instanz
			if (String.IsNullOrEmpty( sInstanceName ) || ServerInstance.LocalInstanceRegKey( InstanceName ) == null)
			{
				// The data source is read from this task only after its wizard finished.
				CreateTask oTaskCreate = new CreateTask( InstanceName, true, lUseLocalSystem );
				if (!Wizard.Run( Global.IsQuietMode ? WizardMode.Error : WizardMode.Simple, new Task[] 
                {
                    new CollectPackagesTask ( InstanceName, false),
                    oTaskCreate
				} )
				)
					return null;
				sDataSource = oTaskCreate.DataSource;
			}
			else
				sDataSource = Environment.MachineName + "\\" + InstanceName;

			// führe die Überprüfung durch
			if (!Wizard.Run( Global.IsQuietMode ? WizardMode.Error : lWithFinish ? WizardMode.WithFinish : WizardMode.Simple, new Task[]
                {
                    new CollectPackagesTask( sDataSource, false ),
					new CheckTask( sDataSource, sDatabasePath, sLogPath, sBackupPath ),
                }
                ) )
				return null;
			// Returns the checked data source, or null when a wizard did not finish.
			return sDataSource;
		} // func Check

		public override void Run()
		{
			Check( true );
		} // proc Run

		/// <summary>
		/// Parameter positions 1 to 5 give the order of the command's arguments.
		/// </summary>
		[
		CommandParameter(1, Name="Instanz"),
		Description("Gibt den zu verwendenden Instanznamen an")
		]
		public string InstanceName { get { return sInstanceName; } set { sInstanceName = value; } }

		[
		CommandParameter(2 ),
		Description("Bei der Einrichtung des Dienstes das lokale Systemkonto verwenden.")
		]
		public bool UseLocalSystem { get { return lUseLocalSystem; } set { lUseLocalSystem = value; } }

		[
		CommandParameter( 3 ),
		Description( "Pfad für die Datenbanken der einzelnen Anwendungen." )
		]
		public string DatabasePath { get { return sDatabasePath; } set { sDatabasePath = value; } }

		[
		CommandParameter( 4 ),
		Description( "Pfad für das Datenbanklog." )
		]
		public string LogPath { get { return sLogPath; } set { sLogPath = value; } }

		[
		CommandParameter( 5 ),
		Description( "Pfad in dem die Backups erstellt werden." )
		]
		public string BackupPath { get { return sBackupPath; } set { sBackupPath = value; } }
	}
}
