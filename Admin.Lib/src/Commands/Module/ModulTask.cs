/*
 * Installs, updates or removes one product package on a database server instance, as the base for
 * wizard tasks. Init must run first: it resolves the server instance and finds the
 * CollectPackagesTask. It looks up the remote package by product ID, queues it for update and
 * subscribes to PackagesUpdated, which is the only place the local package is set. Derived tasks
 * then call CopyExtraData, RunScript, RunDropScript and RegisterModul, which read the local
 * package and the instance connection. GetService hands the task itself to script code as macro
 * resolver, command hook, logger and property store, so all of these share the barScriptRun field
 * and the property dictionary.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.ServiceProcess;
using RaldaRix.Admin.Instance;
using RaldaRix.Admin.Tasks;
using RaldaRix.Admin.UI;
using RaldaRix.Core.Compile;
using RaldaRix.Core.Data;
using RaldaRix.Core.Stuff;
using RaldaRix.Packages;
using RaldaRix.Packages.Script;

namespace RaldaRix.Admin.Commands.Module
{
	public abstract class ModulTask : Task, ITaskInit, IScriptRunnerMacro, IScriptExecuteCommand, ILogger, ITaskProperties, IDisposable
	{
		/// <summary>
		/// Server instance name that Init passes to Wizard.GetInstance.
		/// </summary>
		private string sDataSource;
		private Guid guidProductID;

		protected LicenseManager lm;
		/// <summary>
		/// Set only when Init obtains the manager through GetLicenseManager; Dispose frees the
		/// manager in that case and otherwise only drops the reference to a manager supplied by the
		/// caller.
		/// </summary>
		private bool lLMOwner;
		protected ServerInstance Instance;
		private CollectPackagesTask oCollTask;
		/// <summary>
		/// Package found in the collect task's list by product ID during Init; GetName prefers it
		/// over the local package.
		/// </summary>
		private Package pkgRemote;
		/// <summary>
		/// Assigned only inside the PackagesUpdated handler, so every method reading it needs that
		/// event to have fired first.
		/// </summary>
		private Package pkgLocal;
		/// <summary>
		/// Upper bound of barScriptRun, set from the lengths of the scripts that are about to run.
		/// </summary>
		private int iTotalLength;
		/// <summary>
		/// Read by IScriptExecuteCommand.Before and ILogger.LogMsg; it is null until RunScript or
		/// RunDropScript first creates a script progress bar.
		/// </summary>
		private ProgressBarProxy barScriptRun;

		/// <summary>
		/// Both are filled by GetInstanceLicense in Init; lizenzData is sent with each webservice
		/// report in UpdateStart and UpdateEnd.
		/// </summary>
		private string lizenzData = string.Empty;
		private string lizenzNehmer = string.Empty;

		/// <summary>
		/// Leaves lm null, so Init fetches a license manager when LicenseCheck is true.
		/// </summary>
		public ModulTask(string sDataSource, Guid guidProductID)
		{
			this.lm = null;
			this.sDataSource = sDataSource;
			this.guidProductID = guidProductID;
			CurrentPosition = 0;
		}

		/// <summary>
		/// The caller keeps ownership of lm: lLMOwner stays false, so Dispose does not free it.
		/// </summary>
		public ModulTask(string sDataSource, Guid guidProductID, LicenseManager lm)
			: this(sDataSource, guidProductID)
		{
			this.lm = lm;
			CurrentPosition = 0;
		}

		public virtual void Dispose()
		{
			if (lLMOwner)
			{
				Procs.FreeAndNil(ref lm);
			}
			else
			{
				lm = null;
			}
		} // proc Dispose

		#region -- Init -------------------------------------------------------------------

		/// <summary>
		/// Order matters: the instance is needed for the license lookup, and the remote package
		/// must be queued before the handler can set pkgLocal.
		/// </summary>
		public virtual void Init()
		{
			// Requests the instance at the Connection read state, because the later steps all
			// issue commands on Instance.Connection.
			Instance = Wizard.GetInstance(ServiceProvider, sDataSource, ServerReadState.Connection, true);
			// Locate the collection task
			oCollTask = Wizard.FindTask<CollectPackagesTask>();
			if (oCollTask == null)
				throw new InvalidOperationException("CollectArchivesTask needed.");

			// get the server package
			pkgRemote = oCollTask.FindByProductID(guidProductID);
			if (pkgRemote == null)
				throw new WizardException("Paket mit der ID {0} konnte nicht gefunden werden.", guidProductID);

			// The remote package is only queued here; PackagesUpdated is raised when the collect task
			// has run, and pkgLocal is only set by that handler, so it stays null until then.
			oCollTask.UpdatePackage(pkgRemote);

			// Runs each time the collect task raises PackagesUpdated and looks the local copy up
			// again by product ID. A missing package throws out of the code that raises the event,
			// not out of Init.
			oCollTask.PackagesUpdated += (sender, e) =>
				{
					pkgLocal = oCollTask.FindByProductID(guidProductID);
					if (pkgLocal == null)
						throw new ArgumentException("Lokales Paket nicht gefunden.");
				};
			// falls LizenzManager noch nicht vorliegt - mit dem ChangeLicenseTask bekommen wir 
			// ihn trotzdem
			if (LicenseCheck && lm == null)
				lm = LicenseManager.GetLicenseManager(this, out lLMOwner);

			// Kunden-Lizenz ermitteln
			// 1) Wenn das 1.EP installiert ist, verwende die Kunden-Id dieser Installation
			// 2) Sonst verwende die Kunden-ID, in dessen Installation das neue Produkt installiert werden soll
			bool ivorisInstalled = Utils.Webservice.WebserviceHelper.ModulInstalled(Inst.Connection, CoreDB.guidIvoris.ToString("D"));
			// When the base-system product whose ID is held in CoreDB is installed, its license is
			// used as the customer license. Otherwise the license registered under this task's own
			// product ID is used.
			if (ivorisInstalled)
				// Installation mit Ivoris 1.Einsatzsystem
				Utils.Webservice.WebserviceHelper.GetInstanceLicense(Inst.Connection, CoreDB.guidIvoris, ref lizenzData, ref lizenzNehmer);
			else
				Utils.Webservice.WebserviceHelper.GetInstanceLicense(Inst.Connection, guidProductID, ref lizenzData, ref lizenzNehmer);
		} // proc Init

		#endregion

		/// <summary>
		/// Returns null, so the task adds no wizard page of its own.
		/// </summary>
		public override WizardPanel FirstPanel
		{
			get { return null; }
		} // prop FirstPanel

		#region -- IScriptRunnerMacro/IScriptExecuteCommand methods ----------------------

		/// <summary>
		/// Needs pkgLocal. It clears the module's extra-data area through ModulExtraClear, then
		/// asks ModulExtraPath once per item for a target path and copies the item's data to that
		/// path. With three qualifying items the bar runs from 0 to 3 and reaches positions 1, 2
		/// and 3.
		/// </summary>
		protected void CopyExtraData()
		{
			// Sammle die Zusatzdaten
			List<PackageItem> extraList = new List<PackageItem>();
			Log.WriteLine("Sammle Dateien..");
			foreach (PackageItem item in PkgLocal.Items)
			{
				// Only items flagged as Content and carrying a Type are copied; the Type is passed
				// as @sSection, which is declared with a size of 20.
				if (item.Content && !String.IsNullOrEmpty(item.Type))
					extraList.Add(item);  // ohne Abhängigkeiten
			}

			// Aktuelle Extra-Dateien löschen
			Log.WriteLine("Lösche Verzeichnis von Produkt {0}", PkgLocal.Name);
			// The clear runs before any upload, and it also runs when extraList is empty.
			using (DbCommand cmdExtraClear = Instance.Connection.CreateProcedure("Module.dbo.ModulExtraClear"))
			{
				Instance.Connection.AddParameter(cmdExtraClear, "@guidModulID", DbType.Guid, 0, ParameterDirection.Input, ProductID);
				cmdExtraClear.ExecuteNonQuery();
			}

			// Call the local file path procedure
			using (ProgressBarProxy bar = CreateProgressBar("Bereite Aktualisierung der Zusatzdaten vor...", 0, extraList.Count))
			{
				Log.WriteLine("Beginne mit Upload..");

				string sPath;
				int iCount = 0;

				// Bereite den Befehl vor
				using (DbCommand extraPath = Instance.Connection.CreateProcedure("Module.dbo.ModulExtraPath"))
				{
					// The command and its parameters are built once; inside the loop only the
					// section and name values change for each item.
					Instance.Connection.AddParameter(extraPath, "@guidModulID", DbType.Guid, 0, ParameterDirection.Input, ProductID);
					DbParameter parSection = Instance.Connection.AddParameter(extraPath, "@sSection", DbType.String, 20, ParameterDirection.Input, null);
					DbParameter parName = Instance.Connection.AddParameter(extraPath, "@sName", DbType.String, 256, ParameterDirection.Input, null);
					// Output parameter through which the procedure returns the full target path of
					// the file.
					DbParameter parFullPath = Instance.Connection.AddParameter(extraPath, "@sFullPath", DbType.String, 1024, ParameterDirection.Output, null);

					foreach (PackageItem item in extraList)
					{
						// Dateiinformationen
						bar.StatusText = String.Format("Aktualisiere '{0}'...", item.FileName);
						parSection.Value = item.Type;
						parName.Value = item.FileName;

						//Vollständigen Dateinamen zurückerhalten
						extraPath.ExecuteNonQuery();
						sPath = (String)parFullPath.Value;

						Log.WriteLine("FileUpload: {0} --> {1}", item.ID, sPath);

						// Datei kopieren
						CK.Admin.Utils.Helper.CopyStreamToFile(item.Data.OpenRead(), sPath);
						// Fortschritt setzen
						bar.Position = ++iCount;
					}
				}
			}
		}

		/// <summary>
		/// UpdateStart opens an update record and returns the last applied script version. Every
		/// SQL item becomes a ScriptFile; the list is sorted, and the versioned scripts above that
		/// version run in sorted order. A version-0 script runs after them; if several exist, only
		/// the last one in sort order runs. Example: last version 5 and scripts 0, 4, 6, 7 run 6,
		/// then 7, then 0. UpdateEnd receives the Version of the last sorted element, or 0 when
		/// there are none.
		/// </summary>
		protected void RunScript()
		{
			List<ScriptFile> scripts = new List<ScriptFile>();

			try
			{
				int iUpdateID;
				int iLastVersion;

				//Start update
				UpdateStart(out iUpdateID, out iLastVersion);

				// Sammle Dateien aus dem Skript-Container
				foreach (PackageItem fileItem in pkgLocal.Items)
				{
					if (fileItem.Type == "SQL")
						scripts.Add(new ScriptFile(this, fileItem.Data));
				}

				// ScriptFile's own comparison decides the run order and which element's Version
				// reaches UpdateEnd.
				scripts.Sort();

				// Sammle die Länge der Dateien
				iTotalLength = 0;
				foreach (ScriptFile file in scripts)
				{
					// Sums the lengths for the bar: with last version 5, scripts 0, 6 and 7 are
					// counted and script 4 is skipped.
					if (file.Version == 0 || file.Version > iLastVersion)
						iTotalLength += file.Length;
				}

				ScriptRunner runner = new ScriptRunner(this);
				// Stored in the field so that Before and LogMsg can move this bar while runner.Run
				// executes commands.
				using (barScriptRun = CreateProgressBar(global::RaldaRix.Admin.Properties.Resources.ActualizeDataBase, 0, iTotalLength))
				{
					ScriptFile currentVersionZero = null;
					foreach (ScriptFile file in scripts)
					{
						if (file.Version == 0)
							currentVersionZero = file;
						else if (file.Version > iLastVersion)
						{
							Log.PushColor(LogColor.Comment).WriteLine("-- Script Version: {0}, ID: {1} --", file.Version, file.FileName).PopColor();
							runner.Run(file);
						}
					}
					// Deferring the version-0 script makes it run after all versioned scripts of
					// this update.
					if (currentVersionZero != null)
					{
						Log.PushColor(LogColor.Comment).WriteLine("-- Script Version: Keine, ID: {0} --", currentVersionZero.FileName).PopColor();
						runner.Run(currentVersionZero);
					}
				}
				// End update
				UpdateEnd(iUpdateID, scripts.Count > 0 ? scripts[scripts.Count - 1].Version : 0);
			}
			finally
			{
				// Scripts are disposed even when a run throws; in that case UpdateEnd is not
				// reached.
				foreach (ScriptFile sf in scripts)
				{
					sf.Dispose();
				}
			}
		} // proc RunScript

		/// <summary>
		/// Calls Module.dbo.UpdateStart with the product ID and local package version and reads the
		/// update ID and last script version from its output parameters. It then reports the
		/// install start to the update webservice.
		/// </summary>
		protected virtual void UpdateStart(out int iUpdateID, out int iCurrentScriptVersion)
		{
			// Out parameters must be assigned before the database call.
			iUpdateID = -1;
			iCurrentScriptVersion = -1;

			using (DbCommand cmdUpdateStart = Inst.Connection.CreateProcedure("Module.dbo.UpdateStart"))
			{
				Inst.Connection.AddParameter(cmdUpdateStart, "@guidModulID", guidProductID);
				Inst.Connection.AddParameter(cmdUpdateStart, "@sNumber", pkgLocal.Version.ToString());
				DbParameter parID = Inst.Connection.AddParameter(cmdUpdateStart, "@iID", DbType.Int32, 0, ParameterDirection.Output, null);
				DbParameter parLastVersion = Inst.Connection.AddParameter(cmdUpdateStart, "@iLastVersion", DbType.Int32, 0, ParameterDirection.Output, null);

				cmdUpdateStart.ExecuteNonQuery();
				iUpdateID = (Int32)parID.Value;
				iCurrentScriptVersion = (Int32)parLastVersion.Value;

				// Only the exact value "1" marks a test system; any other value leads to the
				// webservice report.
				if (!CoreDB.GetConfigStr(Inst.Connection, "Testsystem").Equals("1"))
				{
					// Update im Senden-Skript an den Webservice melden

					// Webservice-Anruf
					if (Utils.Webservice.WebserviceHelper.HasInternetConnection)
					{
						// Webservice errors are only logged, so a failed report never stops the
						// database update.
						try
						{
							Log.WriteLine("BaseAddress: {0}", Onlinedienste.Update.v1.Client.Client.BaseAddress.AbsoluteUri);

							// The "B" format sends the product GUID in braces.
							Onlinedienste.Update.v1.Client.Client.CustomerProductVersionInstallBegin(
								guidProductID.ToString("B"),
								pkgLocal.Version.ToString(),
								lizenzData,
								Utils.Webservice.WebserviceHelper.WebserviceUser,
								Utils.Webservice.WebserviceHelper.WebservicePassword
							);
						}
						catch (Exception e)
						{
							Log.WriteLine(e.ToString());
						}
					}
					else
					{
						Log.WriteLine("Keine Internetverbindung zum Webservice.");
						Log.WriteLine(Utils.Webservice.WebserviceHelper.ConnectionError);
					}
				}
			}
		} // proc UpdateStart

		/// <summary>
		/// Calls Module.dbo.UpdateEnd with the new script version. It then reports success to the
		/// webservice without the Testsystem check that UpdateStart makes.
		/// </summary>
		protected virtual void UpdateEnd(int iUpdateID, int iNewVersion)
		{
			using (DbCommand cmdUpdateEnd = Inst.Connection.CreateProcedure("Module.dbo.UpdateEnd"))
			{
				Inst.Connection.AddParameter(cmdUpdateEnd, "@iID", iUpdateID);
				Inst.Connection.AddParameter(cmdUpdateEnd, "@iNewVersion", iNewVersion);

				cmdUpdateEnd.ExecuteNonQuery();

				if (Utils.Webservice.WebserviceHelper.HasInternetConnection)
				{
					try
					{
						// Update im Senden-Skript an den Webservice melden
						// Webservice-Anruf - Success
						bool result = Onlinedienste.Update.v1.Client.Client.CustomerProductVersionInstallSuccess(
							guidProductID.ToString("B"),
							pkgLocal.Version.ToString(),
							lizenzData,
							Utils.Webservice.WebserviceHelper.WebserviceUser,
							Utils.Webservice.WebserviceHelper.WebservicePassword
						);

						// Version.UpdateReported setzen
						if (result)
						{
							// Marks the update record as reported only when the service returned
							// true.
							using (DbCommand cmdUpdateReported = Inst.Connection.CreateCommand("UPDATE Module.dbo.Version SET UpdateReported = 1 WHERE id = @id"))
							{
								Inst.Connection.AddParameter(cmdUpdateReported, "@id", iUpdateID);
								cmdUpdateReported.ExecuteNonQuery();
							}
						}
					}
					catch (Exception e)
					{
						Log.WriteLine(e.ToString());
					}
				}
				else
				{
					Log.WriteLine("Keine Internetverbindung zum Webservice.");
					Log.WriteLine(Utils.Webservice.WebserviceHelper.ConnectionError);
				}
			}
		} // proc UpdateEnd

		/// <summary>
		/// Clears the module's extra data, then runs the first SQL item whose FileName equals
		/// "unins.sql" exactly, with the bar sized by its length. Without such an item only the
		/// cleanup happens.
		/// </summary>
		protected void RunDropScript()
		{
			Log.PushColor(LogColor.Comment).WriteLine("-- Uninstall-Script --");
			// Extra cleanup
			using (DbCommand cmdCleanup = Instance.Connection.CreateProcedure("Module.dbo.ModulExtraClear"))
			{
				Instance.Connection.AddParameter(cmdCleanup, "@guidModulID", DbType.Guid, 0, ParameterDirection.Input, ProductID);
				cmdCleanup.ExecuteNonQuery();
			}

			foreach (PackageItem fileItem in pkgLocal.Items)
			{
				if (fileItem.Type == "SQL" && fileItem.FileName == "unins.sql")
				{
					using (ScriptFile file = new ScriptFile(this, fileItem.Data))
					{
						iTotalLength = file.Length;
						ScriptRunner runner = new ScriptRunner(this);
						using (barScriptRun = CreateProgressBar("Produkt wird entfernt...", 0, iTotalLength))
						{
							runner.Run(file);
						}
						// Leaving through break still disposes the ScriptFile before the loop
						// ends.
						break;
					}
				} // if SQL
			} // foreach fileItem
		} // RunDropScript

		/// <summary>
		/// Registriert das Modul im Server (von der Datenbank gekapselt)
		/// </summary>
		protected void RegisterModul()
		{
			// Installationszeiger auswerten
			using (DbCommand cmdModul = Inst.Connection.CreateProcedure("Module.dbo.RegisterModul", true))
			{
				// Always set together
				cmdModul.Parameters["@guidID"].Value = pkgLocal.ProductID;
				// The parent ID is set in the same step as the product ID.
				cmdModul.Parameters["@guidParentID"].Value = pkgLocal.ParentProductID;

				cmdModul.Parameters["@sName"].Value = pkgLocal.Product;
				cmdModul.Parameters["@sBeschreibung"].Value = pkgLocal.GetProperty("Description", (String)null);
				cmdModul.Parameters["@sDatabaseName"].Value = pkgLocal.GetProperty("Database", (String)null);
				cmdModul.Parameters["@lHidden"].Value = pkgLocal.Hidden;

				// @bIcon is set only when the package holds the item that IconID refers to.
				PackageItem iconItem = pkgLocal.Items.Find(pkgLocal.IconID);
				if (iconItem != null)
					cmdModul.Parameters["@bIcon"].Value = iconItem.Data.ReadToArray();

				cmdModul.ExecuteNonQuery();
			}

			// register the license for this instance
			if (pkgLocal.GetProperty("License", false))
				lm.RegisterLicense(pkgLocal);
		} // proc RegisterModul

		/// <summary>
		/// Meant for a using block: the connection switches to the package's Database property and
		/// goes back to the previous database on dispose.
		/// </summary>
		protected IDisposable ChangeDatabase()
		{
			return new ChangeDatabaseHolder(Inst.Connection.Connection, PkgLocal.GetProperty("Database", (string)null));
		} // proc ChangeDatabase

		/// <summary>
		/// Switches only when the server lists a database with that name; otherwise Dispose just
		/// reselects the database that was already current.
		/// </summary>
		private sealed class ChangeDatabaseHolder : IDisposable
		{
			private string sOldDatabase;
			private DbConnection con;

			public ChangeDatabaseHolder(DbConnection con, string sNewDatabase)
			{
				this.con = con;
				sOldDatabase = con.Database;
				if (!String.IsNullOrEmpty(sNewDatabase))
				{
					// search Database, set Database
					DataTable t = con.GetSchema("Databases");
					foreach (DataRow dr in t.Rows)
					{
						// The compare ignores case, and ChangeDatabase is issued for each matching
						// row.
						if (String.Compare((string)dr["database_name"], sNewDatabase, true) == 0)
							con.ChangeDatabase(sNewDatabase);
					}
				}
			} // ctor

			public void Dispose()
			{
				con.ChangeDatabase(sOldDatabase);
			} // proc Dispose
		} // class ChangeDatabaseHolder

		#endregion

		#region -- GetName ----------------------------------------------------------------

		/// <summary>
		/// Prefers the remote package's product name, then the local one, then the GUID text; for
		/// example, "Install " followed by the product name.
		/// </summary>
		protected string GetName(string sTaskName)
		{
			Package pkg = pkgRemote ?? pkgLocal;
			return sTaskName + " " + (pkg == null ? guidProductID.ToString() : pkg.Product);
		} // func GetName

		#endregion

		#region -- ModulInstalled ---------------------------------------------------------

		protected bool ModulInstalled()
		{
			return CoreDB.ModulInstalled(Inst.Connection, ProductID);
		} // func ModulInstalled

		#endregion

		#region -- GetConfig --------------------------------------------------------------

		protected virtual string GetConfig(string sPropertyName)
		{
			return Instance.GetConfig(sPropertyName);
		} // func GetConfig

		#endregion

		#region -- GetService -------------------------------------------------------------

		/// <summary>
		/// Maps the connection, the instance and the local package to their services and returns
		/// this task for the script callback interfaces; every other type goes to the base.
		/// </summary>
		public override object GetService(Type serviceType)
		{
			if (serviceType == typeof(DBCon))
			{
				return Instance.Connection;
			}
			else if (serviceType == typeof(ServerInstance))
			{
				return Instance;
			}
			else if (serviceType == typeof(IPackage))
			{
				return pkgLocal;
			}
			else if (serviceType == typeof(IScriptRunnerMacro) ||
				serviceType == typeof(IScriptExecuteCommand) ||
				serviceType == typeof(ILogger) ||
				serviceType == typeof(ITaskProperties))
				return this;
			else
				return base.GetService(serviceType);
		} // func GetService

		#endregion

		#region -- Properties -------------------------------------------------------------

		public ServerInstance Inst
		{
			get
			{
				return Instance;
			}
		} // prop Inst

		public Package PkgRemote
		{
			get
			{
				return pkgRemote;
			}
		} // prop PkgRemote

		public Package PkgLocal
		{
			get
			{
				return pkgLocal;
			}
		} // prop PkgLocal

		public Guid ProductID
		{
			get
			{
				return guidProductID;
			}
		} // prop ProductID

		/// <summary>
		/// False for RemoveTask and its subclasses, so Init fetches no license manager for a
		/// removal.
		/// </summary>
		protected bool LicenseCheck
		{
			get
			{
				return !typeof(RemoveTask).IsAssignableFrom(this.GetType());
			}
		} // prop LicenseCheck

		/// <summary>
		/// Before copies this value onto the script bar; this class itself sets it only to 0, in
		/// the constructors.
		/// </summary>
		public int CurrentPosition
		{
			get;
			set;
		} // prop CurrentPosition

		#endregion

		#region -- GetMacroParameter ------------------------------------------------------

		/// <summary>
		/// Task properties win over the built-in tokens. With DataPath "D:\Data" and Database
		/// "Sales", "dbfile" resolves to "D:\Data\Sales.mdf" and "dblogfile" uses LogPath and
		/// "_log.ldf". A stored property must be a string, since the cast throws for other types.
		/// </summary>
		protected virtual string GetMacroParameter(string sParameter)
		{
			// First the property is checked
			object oPropertyValue = ((ITaskProperties)this)[sParameter];
			if (oPropertyValue != null)
				return (string)oPropertyValue;

			// Try to resolve known tokens like 'dbfile'
			if (String.Compare(sParameter, "dbfile", true) == 0)
			{
				return GetConfig("DataPath") + "\\"
					+ pkgLocal.GetProperty("Database", (string)null) + ".mdf";
			}
			else if (String.Compare(sParameter, "dblogfile", true) == 0)
			{
				return GetConfig("LogPath") + "\\"
					+ pkgLocal.GetProperty("Database", (string)null) + "_log.ldf";
			}
			else

				return null;
		} // func GetMacroParameter

		/// <summary>
		/// Forwards to the virtual method so subclasses can override the resolution.
		/// </summary>
		string IScriptRunnerMacro.GetMacroParameter(string sParameter)
		{
			return GetMacroParameter(sParameter);
		} // func IScriptRunnerMacro.GetMacroParameter

		#endregion

		#region -- IScriptExecuteCommand.Before -------------------------------------------

		/// <summary>
		/// Moves the script bar to CurrentPosition before each command, if a bar exists.
		/// </summary>
		void IScriptExecuteCommand.Before(DbCommand oCmd)
		{
			if (barScriptRun != null)
			{
				barScriptRun.Position = CurrentPosition;
			}
		} // func IScriptExecuteCommand.Before

		#endregion

		#region -- LogMsg -----------------------------------------------------------------

		/// <summary>
		/// While a script bar exists, an Information text starting with "? " becomes the bar
		/// status. For example, "? Create tables" sets "Create tables" and is logged without args,
		/// while "? " alone resets the status to the default text and logs nothing. Every other
		/// message goes to Log with its args.
		/// </summary>
		void ILogger.LogMsg(LogMsgType fTyp, String sText, params object[] args)
		{
			if (fTyp == LogMsgType.Information && barScriptRun != null && !String.IsNullOrEmpty(sText) && sText.StartsWith("? "))
			{
				string sTask = sText.Substring(2);
				if (String.IsNullOrEmpty(sTask.Trim()))
				{
					barScriptRun.StatusText = Admin.Properties.Resources.ActualizeDataBase;
				}
				else
				{
					barScriptRun.StatusText = sTask;
					((ILogger)Log).LogMsg(fTyp, sText);
				}
			}
			else
				((ILogger)Log).LogMsg(fTyp, sText, args);
		} // func LogMsg

		#endregion

		#region -- ITaskProperties members ------------------------------------------------

		/// <summary>
		/// Forwards to GetPropertyAsType.
		/// </summary>
		Int32 ITaskProperties.GetPropertyAsInt32(String sPropertyName, Int32 iDefault)
		{
			return ((ITaskProperties)this).GetPropertyAsType(sPropertyName, iDefault);
		} // func ITaskProperties.GetPropertyAsInt32

		String ITaskProperties.GetPropertyAsString(String sPropertyName, String sDefault)
		{
			return ((ITaskProperties)this).GetPropertyAsType(sPropertyName, sDefault);
		} // func ITaskProperties.GetPropertyAsString

		/// <summary>
		/// A missing value gives the default, a value already of type T is cast, and anything else
		/// goes through the TypeDescriptor converter. For example, a stored "42" read as Int32
		/// gives 42. Only FormatException falls back to the default; other converter exceptions
		/// reach the caller.
		/// </summary>
		T ITaskProperties.GetPropertyAsType<T>(String sPropertyName, T oDefault)
		{
			object oValue = ((ITaskProperties)this)[sPropertyName];
			if (oValue == null)
				return oDefault;
			else if (oValue is T)
				return (T)oValue;
			else
			{
				// convert value
				try
				{
					TypeConverter c = TypeDescriptor.GetConverter(typeof(T));
					return (T)c.ConvertFrom(oValue);
				}
				catch (FormatException)
				{
					return oDefault;
				}
			}
		} // func ITaskProperties.GetPropertyAsType

		/// <summary>
		/// Keys are compared with Strs.IgnoreCaseEqualityComparer.
		/// </summary>
		private Dictionary<String, Object> oValues = new Dictionary<string, object>(Strs.IgnoreCaseEqualityComparer);
		/// <summary>Get/Set properties of the task.</summary>
		/// <param name="sPropertyName">Name of the property.</param>
		/// <returns>Value or <c>null</c>, if the property does not exist.</returns>
		object ITaskProperties.this[String sPropertyName]
		{
			// A missing key and a removed key both give null.
			get
			{
				object o;
				return oValues.TryGetValue(sPropertyName, out o) ? o : null;
			}
			// Assigning null removes the key, so the dictionary never holds null values.
			set
			{
				if (value == null)
					oValues.Remove(sPropertyName);
				else
					oValues[sPropertyName] = value;
			}
		} // prop ITaskProperties.this

		#endregion

	} // class ModulTask
} // namespace RaldaRix.Admin.Commands.Module
