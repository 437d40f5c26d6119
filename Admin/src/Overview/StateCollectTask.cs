/*
 * Builds the state overview of database server instances. Execute gathers instances from up to
 * four sources in order: the standard local instance, local entries from the application data
 * sections, remote entries from them, and the names passed to the constructor. Each instance goes
 * through AddInstance, which runs its checks in a fixed order and turns any exception into a
 * configuration-error line. AddInstance then disposes the instance and appends one InstanceState
 * with its CommandView lines to oResult. Lines form a tree through their parent argument and are
 * sorted into installation, backup, product, cron and system health groups.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using RaldaRix.Admin.Commands;
using RaldaRix.Admin.Commands.Backup;
using RaldaRix.Admin.Commands.Cron;
using RaldaRix.Admin.Commands.Instance;
using RaldaRix.Admin.Commands.Module;
using RaldaRix.Admin.Instance;
using RaldaRix.Admin.Properties;
using RaldaRix.Admin.UI;
using RaldaRix.Core;
using RaldaRix.Core.Data;
using RaldaRix.Core.Stuff;

namespace RaldaRix.Admin.Overview
{
	/// <summary>
	/// Task for collecting all informationen in past description
	/// </summary>
	public class StateCollectTask : UI.Task
	{
		/// <summary>
		/// When true, Execute starts with CollectStandardInstance before any configured instance.
		/// </summary>
		private bool lLocalServices;
		/// <summary>
		/// Data sources checked after the configured instances; may be null, and Execute then skips
		/// them.
		/// </summary>
		private String[] asInstances;
		/// <summary>
		/// Filled in call order by AddInstance and copied out by Result;
		/// CollectInstanceByDataSource also searches it to skip data sources already collected.
		/// </summary>
		private List< InstanceState > oResult = new List< InstanceState >();

		#region -- ctor ---------------------------------------------------------------

		/// <summary>Creates the task.</summary>
		/// <param name="lLocalServices">Use local services</param>
		/// <param name="asInstances">List of service names</param>
		public StateCollectTask( bool lLocalServices, String[] asInstances )
		{
			this.lLocalServices = lLocalServices;
			this.asInstances = asInstances;
		} // ctor

		/// <summary>Creates the task.</summary>
		/// <param name="instance">Service name</param>
		public StateCollectTask( string instance )
			: this( false, new string[] { instance } )
		{
		} // ctor

		#endregion

		#region -- CollectCmds --------------------------------------------------------

		#region -- CollectLocalInstances ----------------------------------------------
		/// <summary>Collect the local instance.</summary>
		/// <param name="progressBarProxy"></param>
		private void CollectStandardInstance( ProgressBarProxy progressBarProxy )
		{
			// The standard instance is found by this fixed name. When no registry key exists for
			// it, it is added as a new instance, which the overview shows as not installed.
			const string standardName = Global.StdInstanceName;

			// When the key is found, the instance is read from it with no data source. Otherwise
			// the data source is the machine name, a backslash and the standard name, e.g. PC1
			// followed by a backslash and that name. This path does not check oResult for repeats.
			string standardKey = ServerInstance.LocalInstanceRegKey( standardName );

			progressBarProxy.StatusText = Resources.ConnectToLocalInstallation;
			// can be for example null, but a standard instance is needed
			if(standardKey != null)
				AddInstance( new ServerInstance( ServiceProvider, null, standardKey, ServerReadState.All ), true );
			else
				AddInstance( new ServerInstance( ServiceProvider, Environment.MachineName + "\\" + standardName, null, ServerReadState.NewInstance ), true );
		} // proc CollectLocalInstances

		/// <summary>
		/// Takes every section whose definition name equals LocInst (local) or RemoteInst (remote),
		/// ignoring case, that is not the default section and whose Overview value is true.
		/// </summary>
		private void CollectAppDataInstances( ProgressBarProxy progressBarProxy, bool local )
		{
			foreach(var c in AppEnv.Data.Sections)
			{
				if(String.Compare( c.Def.Name, local ? "LocInst" : "RemoteInst", true ) == 0 && !c.IsDefault && c.Values.GetBool( "Overview" ))
				{
					// Section names hold '$' in place of a backslash, so SRV$INST becomes
					// SRV\INST. Local entries hold only the instance part and get the machine name
					// in front, e.g. INST on PC1 becomes PC1\INST.
					var datasource = c.Name.Replace( '$', '\\' );
					if(local)
						datasource = Environment.MachineName + "\\" + datasource;
					// Passing local lets the callee drop a local entry that turns out to be
					// remote.
					CollectInstanceByDataSource( progressBarProxy, datasource, local );
				}
			}
		} // proc CollectAppDataInstances

		/// <summary>
		/// Does nothing for a null or empty data source, or for one already in oResult. Data
		/// sources are compared ignoring case, so PC1\INST and pc1\inst count as one.
		/// </summary>
		private void CollectInstanceByDataSource( ProgressBarProxy progressBarProxy, string dataSource, bool expectedLocal )
		{
			if(String.IsNullOrEmpty( dataSource ))
				return;

			if(!oResult.Exists( oCur => String.Compare( oCur.DataSource, dataSource, true ) == 0 ))
			{
				progressBarProxy.StatusText = String.Format( Resources.ConnectTo, dataSource );

				// ServerReadState.All asks the instance to read its full state at construction.
				var instance = new ServerInstance( ServiceProvider, dataSource, null, ServerReadState.All );

				// An instance expected to be local but found remote is not added. A warning is
				// logged, the instance is disposed here, and the data source is handed to
				// OverviewWindow.RemoveLocalConnection.
				if(expectedLocal && !instance.IsLocal)
				{
					Log.PushColor( LogColor.Warning ).WriteLine( Resources.ExpectedAsLocalButRemote ).PopColor();
					instance.Dispose();
					OverviewWindow.RemoveLocalConnection( dataSource );
				}
				else
				{
					// From here AddInstance owns the instance and disposes it.
					AddInstance( instance, false );
				}
			}
		} // proc CollectInstanceByDataSource

		#endregion

		#region -- AddInstance --------------------------------------------------------

		/// <summary>
		/// Makes the first line of an instance, used as parent by later lines. A connected instance
		/// gets a green line, with a properties action only in expert mode. A local instance
		/// without a service gets a not-installed line with an install action. Any other gets a
		/// no-connection line, whose action shows the connection error when one was recorded.
		/// </summary>
		private CommandView CreateInstanceRoot( ServerInstance oInst )
		{
			if(oInst.IsConnected)
			{
				return new CommandView( null, Resources.Connected,
					Global.IsExpertMode ? CommandView.CreateAction( Resources.Properties, new PropertiesCommand( oInst.DataSource ) ) : null,
					CommandView.InstallationGroup,
					Color.DarkGreen, Resources.imgInstanceSmall );
			}
			else if(oInst.IsLocal && oInst.Service == null)
			{
				return new CommandView( null, Resources.InstanceNotInstalled,
					CommandView.CreateAction( Resources.Install, "install", new string[] { oInst.Name } ),
					CommandView.InstallationGroup,
					Color.Maroon, Resources.imgInstanceSmall );
			}
			else
			{
				return new CommandView( null, Resources.NoConnection,
					oInst.ConnectionError == null ? null : new ShowErrorAction( oInst.ConnectionError ),
					CommandView.InstallationGroup,
					Color.Maroon, Resources.imgInstanceSmall );
			}
		} // func CreateInstanceRoot

		/// <summary>
		/// Builds all lines for one instance and records its InstanceState. The using block
		/// disposes the instance at the end, so callers must not use it afterwards.
		/// </summary>
		private void AddInstance( ServerInstance instance, bool isStandard )
		{
			instance.Overview = true;
			using(instance)
			{
				List< CommandView > oCmds = new List< CommandView >();
				try
				{
					CommandView cvInstanceRoot = CreateInstanceRoot( instance );
					oCmds.Add( cvInstanceRoot );

					if(Global.IsExpertMode)
					{
						oCmds.Add( new CommandView( cvInstanceRoot, Resources.DirectAccessToDatabase,
							CommandView.CreateAction( Resources.DirectAccess, new PUDataBaseCommand( instance.DataSource ) ),
							CommandView.InstallationGroup,
							Color.Black, Resources.imgPUDataBase ) );
					}

					// Computed first because it decides whether the database lines go before or
					// after the other lines.
					bool hasNotOnlineDatabases = HasNotOnlineDatabases( instance );

					// Asked only on a live connection. A pending rollback replaces all other
					// checks with interrupt lines that allow ignoring and restoring.
					bool rollbackPending = false;
					if(instance.Connection.IsConnected)
						rollbackPending = instance.GetRollbackPending();

					if(rollbackPending)
					{
						AddInterruptLines( instance, oCmds, Resources.ErrorRollbackPending, true );
					}
					else
					{
						// Service and network lines are added for every instance without a pending
						// rollback, connected or not.
						AddServiceStateLines( instance, oCmds, cvInstanceRoot );
						AddNetworkSettingsLines( instance, oCmds, cvInstanceRoot );

						// show problematic databases first
						if(hasNotOnlineDatabases)
							AddDatabaseStateLines( instance, oCmds );

						// These checks exclude each other in this order: an admin operation in
						// progress, then a corrupt module version table (which cannot be ignored),
						// then the normal update, module, backup and cron lines.
						if(instance.IsConnected)
						{
							if(instance.IsInAdminOperation())
							{
								AddInterruptLines( instance, oCmds, Resources.CriticalActionInterrupted, true );
							}
							else if(instance.IsModulVersionTableCorrupt())
							{
								AddInterruptLines( instance, oCmds, Resources.UpdateInterrupted, false );
							}
							else
							{
								oCmds.Add( new CommandView( cvInstanceRoot, Resources.Updates,
									CommandView.CreateAction( Resources.Test, new UpdateCommand( instance.DataSource ) ),
									CommandView.InstallationGroup,
									Color.Black, Resources.earth_find ) );

								// CLR must be enabled
								bool clrEnabled = instance.IsClrEnabled;
								// The throw skips the remaining lines and lands in the catch
								// below. The lines added so far stay in oCmds, and the error lines
								// follow them.
								if(!clrEnabled)
									throw new Exception( String.Format( Resources.CLREnabledError, clrEnabled ) );

								// file stream check
								if(Global.IsExpertMode && instance.FileStreamAccessLevel < 1)
								{
									oCmds.Add( new CommandView( cvInstanceRoot, Resources.FileStreamWarning,
										CommandView.CreateAction( Resources.CheckInstance, new CheckCommand( instance.Name ) ),
										CommandView.InstallationGroup,
										Color.DarkOrange, Resources.data_warning ) );
								}

								// Cron lines come only for local instances, since the cron service
								// is looked up among the services of this machine.
								AddModuleLines( instance, oCmds );
								AddBackupLines( instance, oCmds, false );
								if(instance.IsLocal)
									AddCronLines( instance, oCmds );
							}
						}

						// When all databases are online, the database lines come last; otherwise
						// the branch above already put them first.
						if(!hasNotOnlineDatabases)
							AddDatabaseStateLines( instance, oCmds );
					}
				}
				catch(Exception e)
				{
					// Any failure in the checks is logged and shown as a configuration-error line
					// with a child that shows the exception. The check action is offered only for
					// local instances.
					Log.PushColor( LogColor.Error ).WriteLine( ExceptionStuff.GetMessageString( e ) ).PopColor();

					CommandView cvError = new CommandView( null, Resources.ConfigurationError,
						instance.IsLocal ? CommandView.CreateAction( Resources.CheckInstance, new CheckCommand( instance.Name ) ) : null,
						CommandView.InstallationGroup,
						Color.Maroon, Resources.imgError );
					oCmds.Add( cvError );
					oCmds.Add( new CommandView( cvError, null,
						CommandView.CreateAction( Resources.ShowError, new ShowExceptionCommand( e ) ),
						CommandView.InstallationGroup,
						Color.Maroon ) );
				}

				// A local PC1\INST on port 1433 gives the local label, a colon, then
				// PC1\INST,1433. A port of 0 or less leaves the port out. The service name is
				// appended in square brackets when a service exists.
				string sDescription = String.Format( "{0}: {1}",
					instance.IsLocal ? Resources.Local : Resources.Remote,
					instance.NetPort > 0 ? instance.DataSource + "," + instance.NetPort.ToString() : instance.DataSource );
				if(instance.Service != null)
					sDescription = sDescription + " [ " + instance.ServiceName + " ]";

				// Local instances are keyed by their name, remote ones by their data source.
				oResult.Add( new InstanceState( instance.IsLocal ? instance.Name : instance.DataSource, sDescription, isStandard, instance.IsLocal, instance.DataSource, oCmds.ToArray() ) );
			}
		} // proc AddInstance

		#endregion

		#region -- Service Control ----------------------------------------------------

		/// <summary>
		/// Runs only for instances with a Windows service. It adds one line for the service status
		/// with a matching action, a stop line when Global.IsIntern is set, and an SQL version line
		/// in expert mode.
		/// </summary>
		private void AddServiceStateLines( ServerInstance oInst, List< CommandView > oCmds, CommandView cvInstanceRoot )
		{
			if(oInst.Service != null)
			{
				// add service state command (expect the emergency situation)
				if(oInst.Service.Status == ServiceControllerStatus.Running)
				{
					oCmds.Add( new CommandView( cvInstanceRoot, Resources.DBServiceNotRun,
						CommandView.CreateAction( Resources.Restart, new ServiceCommand( oInst.DataSource, ServiceOperation.Restart ) ),
						CommandView.InstallationGroup,
						Color.Black, Resources.imgService ) );
					if(Global.IsIntern)
					{
						oCmds.Add( new CommandView( cvInstanceRoot, Resources.DBServiceCanStop,
							CommandView.CreateAction( "Stoppen", new ServiceCommand( oInst.DataSource, ServiceOperation.Stop ) ),
							CommandView.InstallationGroup,
							Color.Black, Resources.imgService ) );
					}

				}
				else if(oInst.Service.Status == ServiceControllerStatus.Stopped || oInst.Service.Status == ServiceControllerStatus.Paused)
				{
					// Stopped and paused both get a start action.
					oCmds.Add( new CommandView( cvInstanceRoot, Resources.DBServiceNotRunning,
						CommandView.CreateAction( Resources.Start, new ServiceCommand( oInst.DataSource, ServiceOperation.Start ) ),
						CommandView.InstallationGroup,
						Color.Maroon, Resources.imgService ) );
				}
				else
				{
					// Any other status, such as a pending start or stop, gets a line without
					// action.
					oCmds.Add( new CommandView( cvInstanceRoot, Resources.DBServiceStateUnknown, null,
						CommandView.InstallationGroup,
						Color.Maroon, Resources.imgService ) );
				}

				// The upgrade action and orange color appear only when
				// SqlServerUpgradeTask.IsVersionAllowed accepts the version. An exception while
				// building the version line drops just that line.
				var sqlVersion = ServerInstance.LocalInstanceVersion( oInst.Name );
				if(Global.IsExpertMode)
				{
					try
					{
						oCmds.Add( new CommandView( cvInstanceRoot, String.Format( "SQL-Version {0}", sqlVersion ),
							SqlServerUpgradeTask.IsVersionAllowed( sqlVersion ) ? CommandView.CreateAction( "Upgrade", new SqlServerUpgradeCommand( this, oInst.DataSource ) ) : null,
							CommandView.InstallationGroup,
							SqlServerUpgradeTask.IsVersionAllowed( sqlVersion ) ? Color.Orange : Color.Black, Resources.data ) );
					}
					catch
					{ }
				}
			}
		} // proc AddServiceStateLines

		/// <summary>
		/// Networking counts as off when the port is -1 or networking is disabled. Port 0 is shown
		/// as dynamic and any other port by its number, both only in expert mode. When off and a
		/// registry key exists, expert mode gets a plain activate action. User mode gets a maroon
		/// line whose action passes true and 0 to NetworkingCommand.
		/// </summary>
		private static void AddNetworkSettingsLines( ServerInstance oInst, List< CommandView > oCmds, CommandView cvInstanceRoot )
		{
			// show configured network settings
			if(oInst.NetPort != -1 && oInst.NetEnabled)
			{
				if(Global.IsExpertMode)
				{
					IAction cmdNetworking = CommandView.CreateAction( Resources.Change, new NetworkingCommand( oInst.DataSource ) );
					// dynamic port
					if(oInst.NetPort == 0)
					{
						oCmds.Add( new CommandView( cvInstanceRoot, Resources.NetworkSettingsDynamicPort,
							cmdNetworking,
							CommandView.InstallationGroup,
							Color.Black, Resources.imgNetwork ) );
					}
					else
					{
						oCmds.Add( new CommandView( cvInstanceRoot, String.Format( Resources.NetworkSettingsPort, oInst.NetPort ),
							cmdNetworking,
							CommandView.InstallationGroup,
							Color.Black, Resources.imgNetwork ) );
					}
				}
			}
			else if(oInst.RegKey != null)
			{
				if(Global.IsExpertMode)
				{
					oCmds.Add( new CommandView( cvInstanceRoot, Resources.NetworkDeactivated,
						CommandView.CreateAction( Resources.Activate, new NetworkingCommand( oInst.DataSource ) ),
						CommandView.InstallationGroup,
						Color.Black, Resources.imgNetwork ) );
				}
				else
				{
					oCmds.Add( new CommandView( cvInstanceRoot, Resources.NetworkDeactivated,
						CommandView.CreateAction( Resources.Activate, new NetworkingCommand( oInst.DataSource, true, 0 ) ),
						CommandView.InstallationGroup,
						Color.Maroon, Resources.imgNetwork ) );
				}
			}
		} // func AddNetworkSettingsLines

		#endregion

		#region -- Backup -------------------------------------------------------------
		/// <summary>
		/// Adds nothing when CoreDB.BackupByCustomer is true. With errorMode false, the last-backup
		/// line comes first and the restore line always follows.
		/// </summary>
		private static void AddBackupLines( ServerInstance instance, List< CommandView > commands, bool errorMode )
		{
			// show Backup
			if(CoreDB.BackupByCustomer( instance.Connection ))
				return;

			if(!errorMode)
			{
				// The line is black only when the last success is at or after midnight seven days
				// before today. Anything older, or no backup at all, shows red.
				DateTime? lastSuccess = instance.GetLastBackupSuccess();
				commands.Add( new CommandView( null, lastSuccess.HasValue ? String.Format( Resources.LastBackupFrom, lastSuccess.Value.ToShortDateString(), lastSuccess.Value.ToLongTimeString() ) : Resources.NoBackupCreated,
					CommandView.CreateAction( Resources.Create, new BackupCommand( instance.DataSource ) ),
					CommandView.BackupGroup,
					lastSuccess.HasValue && lastSuccess >= DateTime.Today.AddDays( -7 ) ? Color.Black : Color.Red,
					Resources.data_disk ) );
			}

			// Show Restore
			CommandView restoreRoot = new CommandView( null, Resources.Restore,
				CommandView.CreateAction( Resources.RestoreState, new RestoreCommand( instance.DataSource, true, true ) ),
				CommandView.BackupGroup,
				Color.Black,
				Resources.data_into );
			commands.Add( restoreRoot );
		} // proc AddBackupLines
		#endregion

		#region -- Modules ------------------------------------------------------------
		/// <summary>
		/// Expert-mode header for system modules, with one child line for each of the three system
		/// databases that exists.
		/// </summary>
		private static void AddSystemModuleLines( ServerInstance instance, List<CommandView> commands )
		{
			CommandView installedSystemModules = new CommandView(null, "Installierte Systemmodule", null, CommandView.ProductGroup, Color.Black, Resources.data);
			commands.Add(installedSystemModules);
			AddSystemModuleLine(instance, commands, installedSystemModules, "Core", CoreDB.GetSystemModuleName(CoreDB.guidCore), Resources.ProductIcon);
			AddSystemModuleLine(instance, commands, installedSystemModules, "Module", CoreDB.GetSystemModuleName(CoreDB.guidModule), Resources.ProductIcon);
			AddSystemModuleLine(instance, commands, installedSystemModules, "DistributeClients", CoreDB.GetSystemModuleName(CoreDB.guidDistributeClients), Resources.DistributeClients);
		} // proc AddSystemModuleLines

		private static void AddSystemModuleLine(ServerInstance instance, List<CommandView> commands, CommandView installedSystemModules, String databaseName, String description, Bitmap bitmap)
		{
			if (instance.ExistsDatabase(databaseName))
			{
				string text = description;
				// Reads the database-level (class 0) extended property named Version from the
				// named database. Without a row, the line shows the description alone.
				using (DbCommand command = instance.Connection.CreateCommand(String.Format("select value from [{0}].sys.extended_properties where class = 0 and name = 'Version'", databaseName)))
				using (DbDataReader read = command.ExecuteReader(CommandBehavior.SingleRow))
				{
					if (read.Read())
						text += " (Version " + read.GetString(0) + ")";
				}

				commands.Add(new CommandView(installedSystemModules, text, null, CommandView.ProductGroup, Color.Black, bitmap));
			}
		} // proc AddSystemModuleLine

		/// <summary>
		/// Adds the installed-products root with a change action, then product lines from the
		/// ModulList procedure, then system modules in expert mode.
		/// </summary>
		private static void AddModuleLines( ServerInstance instance, List< CommandView > commands )
		{
			// Module Update
			CommandView modulRoot = new CommandView( null, Resources.InstalledProducts,
				CommandView.CreateAction( Resources.Change, new ModulCommand( instance.DataSource, true ) ),
				CommandView.ProductGroup,
				Color.Black,
				Resources.imgSoftware );
			commands.Add( modulRoot );

			using (DbCommand cmd = instance.Connection.CreateProcedure( "Module.dbo.ModulList" ))
			using (DbDataReader r = cmd.ExecuteReader())
			{
				ReadProductsHelper readProductHelper = new ReadProductsHelper( instance, r );
				// The first row is read here, so ReadProductsHelper.Add starts with the reader on
				// a row, under modulRoot and at Guid.Empty. With no rows, nothing is added under
				// the root.
				if (r.Read())
					readProductHelper.Add( commands, modulRoot, Guid.Empty );
			}

			if (Global.IsExpertMode)
			{
				AddSystemModuleLines( instance, commands );
			}
		} // proc AddModuleLines

		#endregion

		#region -- Cron ---------------------------------------------------------------

		/// <summary>
		/// Adds a root for the state of the administrative-task service, a warning when the
		/// instance is not registered for cron jobs, and then one child line per cron definition.
		/// </summary>
		private static void AddCronLines( ServerInstance oInst, List< CommandView > oCmds )
		{
			// Cron
			CommandView cvCronJobRoot;
			// The service is searched among all services of this machine.
			ServiceController oCronService = ServerInstance.FindService( System.ServiceProcess.ServiceController.GetServices(), "DorleNo_Cron" );
			if(oCronService == null)
			{
				// A missing service gets a line with no action; a running one can be restarted,
				// and any other state started.
				cvCronJobRoot = new CommandView( null, Resources.ServiceForAdministrativeTasksNotInstalled,
					null,
					CommandView.CronJobGroup,
					Color.Maroon, Resources.imgError );
			}
			else if(oCronService.Status == ServiceControllerStatus.Running)
			{
				cvCronJobRoot = new CommandView( null, Resources.ServiceForAdministrativeTasksRunning,
					CommandView.CreateAction( Resources.Restart, new ServiceCommand( "@DorleNo_Cron", ServiceOperation.Restart ) ),
					CommandView.CronJobGroup,
					Color.DarkGreen,
					Resources.imgServiceCron );
			}
			else
			{

				cvCronJobRoot = new CommandView( null, Resources.ServiceForAdministrativeTasksNotRunning,
					CommandView.CreateAction( Resources.Start, new ServiceCommand( "@DorleNo_Cron", ServiceOperation.Start ) ),
					CommandView.CronJobGroup,
					Color.Maroon, Resources.imgServiceCron );
			}
			oCmds.Add( cvCronJobRoot );

			// Install registration
			if(!CronJobTask.IsInstanceRegistered( oInst.Name ))
			{
				oCmds.Add( new CommandView( cvCronJobRoot, Resources.InstallationNotRegistered,
					CommandView.CreateAction( Resources.TestInstallation, new CheckCommand( oInst.Name ) ),
					CommandView.CronJobGroup,
					Color.Maroon, Resources.imgError ) );
			}

			using (DbCommand cmd = oInst.Connection.CreateProcedure( "Module.dbo.CronDefList" ))
			using (DbDataReader r = cmd.ExecuteReader())
			{
				// Column positions are found once by name and reused for every row.
				int iNameIndex = DBConExtra.FindColumn( r, "Name", true );
				int iIdIndex = DBConExtra.FindColumn( r, "ID", true );
				int iActiveIndex = DBConExtra.FindColumn( r, "Active", true );

				// Each definition shows as name, dash and state label. Inactive jobs are brown and
				// active ones black, and the change action opens the job by its ID.
				while (r.Read())
				{
					// Add Cron Job
					oCmds.Add( new CommandView( cvCronJobRoot,
						String.Format( "{0} - {1}", r.GetString( iNameIndex ), GetCronState( r.GetBoolean( iActiveIndex ) ) ),
						CommandView.CreateAction( Resources.Change, new CronJobCommand( oInst.DataSource, r.GetGuid( iIdIndex ) ) ),
						CommandView.CronJobGroup,
						r.GetBoolean( iActiveIndex ) ? Color.Black : Color.Brown,
						Resources.imgCronItem ) );
				}
			}
		} // proc AddCronLines

		/// <summary>
		/// Maps the active flag to one of two fixed labels shown after the job name.
		/// </summary>
		private static string GetCronState(bool active)
		{
			if (!active)
				return "deaktiviert";
			return "aktiviert";
		}

		#endregion

		#region -- DataBase States ----------------------------------------------------
		private static void AddRestoreLines( ServerInstance instance, List< CommandView > oCmds )
		{
			oCmds.Add( new CommandView( null, Resources.RestoreCouldNotFinished,
				CommandView.CreateAction( Resources.RestoreFromBackup, new RestoreCommand( instance.DataSource, false, false ) ),
				CommandView.BackupGroup,
				Color.Maroon,
				Resources.imgError ) );
		} // proc AddRestoreLines

		/// <summary>
		/// Adds an interrupt line with a child restore line. The ignore action exists only when
		/// canIgnore is true, so a corrupt module version table can only be restored.
		/// </summary>
		private static void AddInterruptLines( ServerInstance instance, List< CommandView > oCmds, string reason, bool canIgnore )
		{
			CommandView cvInterruptRoot = new CommandView( null, reason,
				canIgnore ? CommandView.CreateAction( Resources.IgnoreInterruption, new IgnoreInteruptedActionCommand( instance.DataSource ) ) : null,
				CommandView.InstallationGroup,
				Color.Maroon,
				Resources.imgError );
			oCmds.Add( cvInterruptRoot );
			oCmds.Add( new CommandView( cvInterruptRoot, Resources.Restore,
				CommandView.CreateAction( Resources.RestoreState, new RestoreCommand( instance.DataSource, false, false ) ),
				CommandView.InstallationGroup,
				Color.Maroon,
				Resources.data_into ) );
		} // proc AddInterruptLines

		/// <summary>
		/// In expert mode the health root and every database are listed. In user mode the root and
		/// lines appear only when at least one database is not online, and then only for those
		/// databases.
		/// </summary>
		private void AddDatabaseStateLines( ServerInstance instance, List< CommandView > commands )
		{
			// Get DataBasesStates
			DatabaseStateCollection databaseStateCollection = instance.GetDatabaseStates();

			// Is there something to handling?
			IEnumerable<DatabaseState> problematicDatabases = databaseStateCollection.Where( s => s.State != DatabaseState.DatabaseStates.Online );

			// Show them in user or expert mode
			if(Global.IsExpertMode)
			{
				// Show root in expert mode
				CommandView cmdEventView = AddEreignisanzeige( instance, commands );

				// Show all databases in expert mode
				foreach(DatabaseState databaseState in databaseStateCollection)
				{
					AddDatabaseState( instance, commands, cmdEventView, databaseState );
				} // foreach database
			}
			else if(problematicDatabases.Count() > 0)
			{
				// Show a root in user mode (always)
				CommandView cmdEventView = AddEreignisanzeige( instance, commands );

				// Show only bad databases
				foreach(DatabaseState databaseState in problematicDatabases)
				{
					AddDatabaseState( instance, commands, cmdEventView, databaseState );
				} // foreach database
			}
		} // proc AddDatabaseStateLines

		/// <summary>
		/// Reads the states on its own; AddInstance uses the answer only to place the database
		/// lines.
		/// </summary>
		private bool HasNotOnlineDatabases( ServerInstance instance )
		{
			// Get DataBasesStates
			DatabaseStateCollection databaseStateCollection = instance.GetDatabaseStates();

			// Is there something to handling?
			var problematicDatabases = databaseStateCollection.Where( s => s.State != DatabaseState.DatabaseStates.Online );

			// False -> no problematic databases
			return problematicDatabases.Count() > 0;
		}

		/// <summary>
		/// Adds the system health root with an event viewer action and returns it as the parent for
		/// the database lines.
		/// </summary>
		private static CommandView AddEreignisanzeige( ServerInstance instance, List< CommandView > commands )
		{
			// Add a root element
			CommandView cmdEventView = new CommandView( null, Resources.HealthOfSystem,
				CommandView.CreateAction( Resources.Eventview, new EventViewerCommand( instance.DataSource ) ),
				CommandView.SystemHealthGroup,
				Color.Black,
				Resources.data_find );
			commands.Add( cmdEventView );

			return cmdEventView;
		} // proc AddEreignisanzeige

		/// <summary>
		/// A database Sales in state Offline gives the line "Sales - Offline" in red with the error
		/// image and a repair action.
		/// </summary>
		private void AddDatabaseState( ServerInstance instance, List< CommandView > commands, CommandView dataBasesParent, DatabaseState databaseState )
		{
			CommandView cmdDBState = new CommandView( dataBasesParent, String.Format( "{0} - {1}", databaseState.Name, databaseState.State.ToString() ),
				GetDatabaseAction( instance, databaseState ),
				CommandView.SystemHealthGroup,
				GetDatabaseStateColor( databaseState ),
				GetDatabaseStateImage( databaseState ) );
			commands.Add( cmdDBState );
		} //proc AddDatabaseState

		/// <summary>
		/// Online and any state not listed fall to the default ok image.
		/// </summary>
		private Image GetDatabaseStateImage( DatabaseState databaseState )
		{
			switch(databaseState.State)
			{
				case DatabaseState.DatabaseStates.Invalid:
					return Resources.data_forbidden;
				case DatabaseState.DatabaseStates.LogSuspect:
					return Resources.data_warning;
				case DatabaseState.DatabaseStates.Suspect:
					return Resources.data_lock;
				case DatabaseState.DatabaseStates.EmergencyMode:
					return Resources.data_lock;
				case DatabaseState.DatabaseStates.ReadOnly:
					return Resources.data_lock;
				case DatabaseState.DatabaseStates.Offline:
					return Resources.data_error;
				default:
					return Resources.data_ok;
			}
		} //proc GetDatabaseStateImage

		/// <summary>
		/// Red for Invalid, LogSuspect and Offline; dark orange for Suspect, EmergencyMode and
		/// ReadOnly; dark olive green otherwise.
		/// </summary>
		public Color GetDatabaseStateColor( DatabaseState databaseState )
		{
			switch(databaseState.State)
			{
				case DatabaseState.DatabaseStates.Invalid:
					return Color.Red;
				case DatabaseState.DatabaseStates.LogSuspect:
					return Color.Red;
				case DatabaseState.DatabaseStates.Suspect:
					return Color.DarkOrange;
				case DatabaseState.DatabaseStates.EmergencyMode:
					return Color.DarkOrange;
				case DatabaseState.DatabaseStates.ReadOnly:
					return Color.DarkOrange;
				case DatabaseState.DatabaseStates.Offline:
					return Color.Red;
				default:
					return Color.DarkOliveGreen;
			}
		} //proc GetDatabaseStateColor

		private IAction GetDatabaseAction( ServerInstance instance, DatabaseState databaseState )
		{
			// tempdb and master, in any letter case, get no action.
			switch(databaseState.Name.ToLower())
			{
				case "tempdb":
				case "master":
					return null;

			}

			// Every listed problem state gets a repair action, and any other state a test action.
			// Each uses DatabaseRepairCommand with this task and the database state.
			switch(databaseState.State)
			{
				case DatabaseState.DatabaseStates.Invalid:
					return CommandView.CreateAction( Resources.Repair, new DatabaseRepairCommand( this, instance.DataSource, databaseState ) );
				case DatabaseState.DatabaseStates.LogSuspect:
					return CommandView.CreateAction( Resources.Repair, new DatabaseRepairCommand( this, instance.DataSource, databaseState ) );
				case DatabaseState.DatabaseStates.Suspect:
					return CommandView.CreateAction( Resources.Repair, new DatabaseRepairCommand( this, instance.DataSource, databaseState ) );
				case DatabaseState.DatabaseStates.EmergencyMode:
					return CommandView.CreateAction( Resources.Repair, new DatabaseRepairCommand( this, instance.DataSource, databaseState ) );
				case DatabaseState.DatabaseStates.ReadOnly:
					return CommandView.CreateAction( Resources.Repair, new DatabaseRepairCommand( this, instance.DataSource, databaseState ) );
				case DatabaseState.DatabaseStates.Offline:
					return CommandView.CreateAction( Resources.Repair, new DatabaseRepairCommand( this, instance.DataSource, databaseState ) );
				default:
					return CommandView.CreateAction( Resources.TestDatabase, new DatabaseRepairCommand( this, instance.DataSource, databaseState ) );
			}
		} // func GetDatabaseAction

		#endregion

		/// <summary>Execute the task.</summary>
		public override void Execute()
		{
			// erzeuge Fortschritt
			using (ProgressBarProxy progressBarProxy = CreateProgressBar( "" ))
			{
				// add the local instance
				if (lLocalServices)
					CollectStandardInstance( progressBarProxy );

				// Local Instances from RaldaRix Instance Settings
				CollectAppDataInstances( progressBarProxy, true );

				// Remote Instances from RaldaRix Instance Settings
				CollectAppDataInstances( progressBarProxy, false );

				// collect all instances
				if (asInstances != null)
				{
					// erzeuge Systeminformationen
					foreach (String sInstance in asInstances)
						CollectInstanceByDataSource( progressBarProxy, sInstance, false );
				}
			}
		} // proc Execute

		#endregion

		/// <summary>Name</summary>
		public override string Name
		{
			get { return Resources.CollectSsystemState; }
		} // prop Name

		/// <summary>Result of the analysis.</summary>
		public InstanceState[] Result
		{
			get
			{
				// Returns a new array on each call, so it holds what Execute has collected up to
				// that point.
				return oResult.ToArray();
			}
		} // prop Result
	} // class StateCollectTask
} // namespace RaldaRix.Admin.Overview
