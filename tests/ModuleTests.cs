/*
 * Runs setup for a fresh instance per test, loads the Module package script into it, then calls
 * its stored procedures through DBCon. UpdateStart opens an update record and reports the last
 * script version, and UpdateEnd closes it with the new one. RegisterModul records the module, and
 * ModulList lists it. The second UpdateStart shows that the version given to UpdateEnd is the one
 * a later update continues from.
 */
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using RaldaRix.Core.Data;
using Xunit;

namespace Tests
{
	/// <summary>The module management on an instance of the SQL Server stand-in, as the sample package Module creates it,
	/// called as ModulTask calls it.</summary>
	public class ModuleTests : IDisposable
	{
		private static readonly string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", ".."));
		private readonly string dir = Path.Combine(Path.GetTempPath(), "mod" + Guid.NewGuid().ToString("N"));
		private readonly Guid guid = new Guid("E491CA78-9C3F-4CA0-9416-AE71CB4137B1");

		public ModuleTests()
		{
			Environment.SetEnvironmentVariable("SQLSTANDIN_ROOT", Path.Combine(dir, "sql"));
			Instances.Run(Path.Combine(root, "bin"), dir, "SQLEXPR_GER.exe", "/Q /ACTION=Install /INSTANCENAME=\"CKTWHEALTH\" /SECURITYMODE=SQL /SAPWD=\"geheim\" /ADDCURRENTUSERASSQLADMIN /IACCEPTSQLSERVERLICENSETERMS");
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("SQLSTANDIN_ROOT", null);
			Instances.StopAndDelete(Path.Combine(root, "bin"), dir, "MSSQL$CKTWHEALTH");
		}

		private int UpdateStart(DBCon con, out int iLastVersion)
		{
			using (DbCommand cmd = con.CreateProcedure("Module.dbo.UpdateStart"))
			{
				con.AddParameter(cmd, "@guidModulID", guid);
				con.AddParameter(cmd, "@sNumber", "1.0.0.0");
				DbParameter id = con.AddParameter(cmd, "@iID", DbType.Int32, 0, ParameterDirection.Output, null);
				DbParameter last = con.AddParameter(cmd, "@iLastVersion", DbType.Int32, 0, ParameterDirection.Output, null);
				cmd.ExecuteNonQuery();
				iLastVersion = (int)last.Value;
				return (int)id.Value;
			}
		}

		[Fact]
		public void UpdatesAreRecordedAndTheRegisteredModuleIsARoot()
		{
			using (DBCon con = Instances.Connect())
			{
				Instances.Sql(con, File.ReadAllText(Path.Combine(root, "samples", "packages", "Module", "all.sql")));

				int iLast;
				int id = UpdateStart(con, out iLast);
				Assert.Equal(0, iLast); // a new module: every numbered script runs
				using (DbCommand cmd = con.CreateProcedure("Module.dbo.UpdateEnd"))
				{
					con.AddParameter(cmd, "@iID", id);
					con.AddParameter(cmd, "@iNewVersion", 2);
					cmd.ExecuteNonQuery();
				}
				using (DbCommand cmd = con.CreateProcedure("Module.dbo.RegisterModul", true))
				{
					cmd.Parameters["@guidID"].Value = guid;
					// The module is its own parent, which makes it a root.
					cmd.Parameters["@guidParentID"].Value = guid;
					cmd.Parameters["@sName"].Value = "Terminplaner";
					cmd.Parameters["@lHidden"].Value = false;
					cmd.ExecuteNonQuery();
				}
				using (DbCommand cmd = con.CreateCommand("exec Module.dbo.ModulList 1"))
				using (DbDataReader r = cmd.ExecuteReader())
				{
					Assert.True(r.Read());
					Assert.Equal("Terminplaner", r["Name"]);
					Assert.Equal("1.0.0.0", r["Version"]);
					// ScriptVersion is the 2 passed to UpdateEnd.
					Assert.Equal(2, Convert.ToInt32(r["ScriptVersion"]));
				}
				UpdateStart(con, out iLast);
				Assert.Equal(2, iLast); // the next update runs the scripts after 2
			}
		}
	}
}
