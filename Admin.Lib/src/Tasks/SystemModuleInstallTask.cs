/*
 * Installs a system database package as a wizard task, with an optional product-specific extender
 * taken from the remote package. Init runs the base setup, then FindExtender loads each "tasks"
 * item of PkgRemote as an assembly and picks the first InstallExtenderAttribute type for this
 * ProductID. The extender's Init, Execute and Finish wrap the main steps, and its FirstPanel
 * replaces the base panel. Execute runs inside ChangeDatabase: extender, script, optional extra
 * data, path configuration and finally the database's "Version" extended property.
 */
using Microsoft.Win32;
using System;
using System.Configuration.Install;
using System.Data;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Windows.Forms;
using RaldaRix.Admin.Commands.Module;
using RaldaRix.Admin.Interfaces;
using RaldaRix.Admin.UI;
using RaldaRix.Admin.Instance;
using RaldaRix.Core;
using RaldaRix.Core.Stuff;
using RaldaRix.Packages;
using RaldaRix.License;
using SelfService;

namespace RaldaRix.Admin.Tasks
{
	public class SystemModuleInstallTask : InstallTask
	{
		/// <summary>
		/// Passes a null LicenseManager on to the full constructor.
		/// </summary>
		public SystemModuleInstallTask( string dataSource, Guid guidProductID, ISystemModulesConfig systemModulesConfig) :
			this(dataSource, guidProductID, systemModulesConfig, null)
		{
		}

		public SystemModuleInstallTask( string dataSource, Guid guidProductID, ISystemModulesConfig systemModulesConfig, LicenseManager lm) :
			base(dataSource, guidProductID, lm)
		{
			SystemModulesConfig = systemModulesConfig;
		}

		public ISystemModulesConfig SystemModulesConfig { get; set; }

		public override string Name { get { return GetName("Installiere Systemdatenbank"); } }

		// First Panel
		public override WizardPanel FirstPanel { get { return Extender != null ? Extender.FirstPanel : base.FirstPanel; } }

		private void FindExtender()
		{
			// Each loaded assembly is followed by a new attribute scan. The first matching type
			// with a constructor taking this task wins and ends the search; matching types without
			// one are only logged.
			foreach (PackageItem pi in PkgRemote.Items.Where(p => p.Type == "tasks"))
			{
				Assembly.Load(pi.Data.ReadToArray());

				foreach (CollectedType ct in CollectedType.CollectClasses(typeof(InstallExtenderAttribute)))
				{
					if (((InstallExtenderAttribute)ct.Attribute).ProductID == ProductID)
					{
						var ci = ct.Type.GetConstructor(new Type[] { typeof(SystemModuleInstallTask) });
						if (ci != null)
						{
							Extender = (IInstallExtender)ci.Invoke(new object[] { this });
							return;
						}
						else
						{
							Log.WriteLine("SystemModuleInstallTask - Kein gültiger Konstruktor für den InstallExtender: {0}", ct.Type.FullName);
						}
					}
				}
			}
		}

		public override void Init()
		{
			base.Init();

			FindExtender();
			// Without a matching extender, the task runs only its own steps.
			if (Extender != null)
				Extender.Init();
		}

		public override void Execute()
		{
			Log.WriteLine("Execute SystemModuleInstallTask");

			// Every step below runs inside the scope returned by ChangeDatabase, which is disposed
			// even when a step throws.
			using (ChangeDatabase())
			{
				// The extender's Execute runs before the package script, and its Finish runs after
				// the paths are set but before the version stamp.
				if (Extender != null)
					Extender.Execute();

				RunScript();

				string dbType = PkgLocal.GetProperty<string>("Database", "");
				// Extra data is copied only for named databases other than Core; a missing
				// Database property reads as empty and also skips the copy.
				switch (dbType)
				{
					case "":
					case "Core":
						break;
					default:
						CopyExtraData();
						break;
				}

				if (SystemModulesConfig != null)
				{
					// Each path is stored through SetConfig in Core.dbo.ConfigSet; without a
					// SystemModulesConfig the stored paths are left as they are.
					SetConfig("DataPath", SystemModulesConfig.DatabasePath);
					SetConfig("LogPath", SystemModulesConfig.LogPath);
					SetConfig("BackupPath", SystemModulesConfig.BackupPath);
				}

				if (Extender != null)
					Extender.Finish();

				// Drop-then-add replaces the database-level 'Version' property, because
				// sp_addextendedproperty fails when the name already exists.
				Inst.Connection.ExecuteNonQueryCommand("if exists (select * from sys.extended_properties where class = 0 and name = 'Version') " +
					"exec sp_dropextendedproperty 'Version'");

				using (var cmd = Inst.Connection.CreateProcedure("sp_addextendedproperty"))
				{
					Inst.Connection.AddParameter(cmd, "@name", DbType.String, 128, ParameterDirection.Input, "Version");
					Inst.Connection.AddParameter(cmd, "@value", DbType.String, 4000, ParameterDirection.Input, Convert.ToString(PkgLocal.Version));
					cmd.ExecuteNonQuery();
				}
			}
		} // proc Execute

		protected override void UpdateStart(out int iUpdateID, out int iCurrentScriptVersion)
		{
			Log.WriteLine("UpdateStart SystemModuleInstallTask");

			// No update record is used here, so the update ID is always -1.
			iUpdateID = -1;

			// Without a Database property sDBName is null, which is not "Core"; null concatenates
			// as empty, so the call then goes to ".dbo.GetCurrVersion".
			string sDBName = PkgLocal.GetProperty<string>("Database", null);
			if (sDBName != "Core")
			{
				// check for script version
				try
				{
					using (var cmd = Inst.Connection.CreateProcedure(sDBName + ".dbo.GetCurrVersion"))
					{
						var returnParameter = Inst.Connection.AddParameter(cmd, DbType.Int32, 0, ParameterDirection.ReturnValue, null);
						cmd.ExecuteNonQuery();

						// The procedure's return value is taken as the current script version.
						iCurrentScriptVersion = (int)returnParameter.Value;
					}
				}
				catch (System.Data.SqlClient.SqlException e)
				{
					// Any SqlException yields version 0, and every one except error 911 is logged;
					// other exception types propagate.
					if (e.Number != 911)
						Log.WriteLine(e.GetMessageString());
					iCurrentScriptVersion = 0;
				}
			}
			else iCurrentScriptVersion = 0;
		} // proc UpdateStart

		protected override void UpdateEnd(int iUpdateID, int iNewVersion) { Log.WriteLine("UpdateEnd SystemModuleInstallTask"); }

		private void SetConfig(string sPropertyName, string sValue)
		{
			using (var cmd = Inst.Connection.CreateProcedure("Core.dbo.ConfigSet"))
			{
				Inst.Connection.AddParameter(cmd, "@sID", DbType.String, 1024, ParameterDirection.Input, sPropertyName);
				Inst.Connection.AddParameter(cmd, "@sValue", DbType.String, 1024, ParameterDirection.Input, sValue);
				cmd.ExecuteNonQuery();
			}
		} // func SetConfig

		protected override string GetConfig(string sPropertyName)
		{
			// DataPath and LogPath come from SystemModulesConfig when one is set; BackupPath and
			// all other names fall through to the base lookup.
			if (SystemModulesConfig != null)
			{
				if (sPropertyName == "DataPath")
					return SystemModulesConfig.DatabasePath;

				else if (sPropertyName == "LogPath")
					return SystemModulesConfig.LogPath;
			}

			return base.GetConfig(sPropertyName);
		}
	}
} // namespace RaldaRix.Admin.Tasks
