/*
 * Updates an installed system database package as a wizard task, optionally driven by a
 * product-specific IUpdateExtender taken from the remote package. FindExtender loads each "tasks"
 * item of PkgRemote and takes the first UpdateExtenderAttribute type for this ProductID that has a
 * constructor taking this task. Inside ChangeDatabase, Execute runs the extender's Execute, the
 * package script, the extra-data copy for non-Core databases and the 'Version' stamp, and calls
 * the extender's Finish last. UpdateStart reads the current script version from the target
 * database and falls back to 0.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using RaldaRix.Admin.Commands.Module;
using RaldaRix.Admin.UI;
using RaldaRix.Admin.Instance;
using RaldaRix.Core;
using RaldaRix.Core.Stuff;
using RaldaRix.Packages;

namespace RaldaRix.Admin.Tasks
{
	public class SystemModuleUpdateTask : ModulTask
	{
		public SystemModuleUpdateTask(string sDataSource, Guid guidModulID) : base(sDataSource, guidModulID)
		{
			// Extender stays null until Init finds one; the FirstPanel and Execute null checks
			// depend on that.
			Extender = null;
		} // ctor

		public IUpdateExtender Extender { get; private set; }

		public override WizardPanel FirstPanel { get { return Extender != null ? Extender.FirstPanel : base.FirstPanel; } }

		private void FindExtender()
		{
			foreach (PackageItem pi in PkgRemote.Items.Where(p => p.Type == "tasks"))
			{
				Assembly.Load(pi.Data.ReadToArray());
				IEnumerable<CollectedType> collectedTypes = CollectedType.CollectClasses(typeof(UpdateExtenderAttribute));
				// Matching types without a constructor taking SystemModuleUpdateTask are logged
				// and skipped; the first usable one ends the search.
				foreach (CollectedType ct in collectedTypes)
				{
					if (((UpdateExtenderAttribute)ct.Attribute).ProductID == ProductID)
					{
						var ci = ct.Type.GetConstructor(new Type[] { typeof(SystemModuleUpdateTask) });
						if (ci != null)
						{
							Extender = (IUpdateExtender)ci.Invoke(new object[] { this });
							return;
						}
						else
						{
							Log.WriteLine("SystemModuleUpdateTask - Kein gültiger Konstruktor für den UpdateExtender: {0}", ct.Type.FullName);
						}
					}
				}
			}
		}

		public override void Init()
		{
			base.Init();

			FindExtender();
			if (Extender != null)
				Extender.Init();
		}

		public override void Execute()
		{
			Log.WriteLine("Execute SystemModuleInstallTask");

			using (ChangeDatabase())
			{
				if (Extender != null)
					Extender.Execute();

				RunScript();

				// For an empty (missing) or Core database name, no extra data is copied.
				string dbType = PkgLocal.GetProperty<string>("Database", "");
				switch (dbType)
				{
					case "":
					case "Core":
						break;
					default:
						CopyExtraData();
						break;
				}

				// Replaces the database-level 'Version' property with PkgLocal.Version. It is
				// dropped first because sp_addextendedproperty refuses an existing name, and here
				// the stamp is written before the extender's Finish.
				Inst.Connection.ExecuteNonQueryCommand("if exists (select * from sys.extended_properties where class = 0 and name = 'Version') " +
					"exec sp_dropextendedproperty 'Version'");

				using (var cmd = Inst.Connection.CreateProcedure("sp_addextendedproperty"))
				{
					Inst.Connection.AddParameter(cmd, "@name", DbType.String, 128, ParameterDirection.Input, "Version");
					Inst.Connection.AddParameter(cmd, "@value", DbType.String, 4000, ParameterDirection.Input, Convert.ToString(PkgLocal.Version));
					cmd.ExecuteNonQuery();
				}

				if (Extender != null)
					Extender.Finish();
			}
		} // proc Execute

		protected override void UpdateStart(out int iUpdateID, out int iCurrentScriptVersion)
		{
			// The update ID is always -1; only the script version is looked up.
			iUpdateID = -1;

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

						iCurrentScriptVersion = (int)returnParameter.Value;
					}
				}
				catch (System.Data.SqlClient.SqlException e)
				{
					// Every SqlException from the version call leaves the version at 0; error 911
					// is the one that goes unlogged.
					if (e.Number != 911)
						Log.WriteLine(e.GetMessageString());
					iCurrentScriptVersion = 0;
				}
			}
			else iCurrentScriptVersion = 0;
		} // proc UpdateStart

		/// <summary>
		/// This task has nothing to do at the end of an update.
		/// </summary>
		protected override void UpdateEnd(int iUpdateID, int iNewVersion) { }

		public override string Name { get { return GetName("Aktualisiere Systemdatenbank"); } }
	} // class SystemModuleUpdateTask
} // namespace RaldaRix.Admin.Tasks
