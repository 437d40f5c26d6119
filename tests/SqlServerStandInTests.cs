using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using RaldaRix.Core.Data;
using Xunit;

namespace Tests
{
	/// <summary>An instance made by the SQL Server setup stand-in (bin/SQLEXPR_GER.exe, with the arguments of
	/// 010 SqlServerHelper.InstallSQLServer), reached through DBCon with Provider=System.Data.SqlClient, which
	/// tests/App.config maps to the stand-in.</summary>
	public class SqlServerStandInTests : IDisposable
	{
		private static readonly string bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "bin"));
		private readonly string dir = Path.Combine(Path.GetTempPath(), "sql" + Guid.NewGuid().ToString("N"));
		private readonly string dataSource = Environment.MachineName + "\\CKTWHEALTH";
		// as ServerInstance.ConnectionString builds it
		private string ConnectionString(string login) { return "Provider=System.Data.SqlClient;Data Source=" + dataSource + ";Application Name=Admin_085E733254EA4739B420BCE813B22449;MultipleActiveResultSets=true;Pooling=false;Initial Catalog=master;" + login; }

		public SqlServerStandInTests()
		{
			Environment.SetEnvironmentVariable("SQLSTANDIN_ROOT", Path.Combine(dir, "root"));
			var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(bin, "SQLEXPR_GER.exe") + "\" /Q /INDICATEPROGRESS=True /ACTION=Install /FEATURES=SQL /INSTANCENAME=\"CKTWHEALTH\" /SECURITYMODE=SQL /SAPWD=\"geheim\" /SQLSVCACCOUNT=\"NT AUTHORITY\\NETWORK SERVICE\" /SQLSVCStartuptype=\"Automatic\" /ADDCURRENTUSERASSQLADMIN /IACCEPTSQLSERVERLICENSETERMS /UpdateEnabled=True") { UseShellExecute = false, RedirectStandardOutput = true };
			psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(dir, "reg");
			using (var p = Process.Start(psi))
			{
				p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				Assert.Equal(0, p.ExitCode);
			}
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("SQLSTANDIN_ROOT", null);
			Instances.StopAndDelete(bin, dir, "MSSQL$CKTWHEALTH");
		}

		private static SqlException Fails(Action a) { return Assert.Throws<SqlException>(a); }

		[Fact]
		public void SetupMakesAnInstanceThatAnswersTheOverviewQueries()
		{
			Assert.Contains("sqlservr.exe&quot; -sCKTWHEALTH", File.ReadAllText(Path.Combine(dir, "reg", "LocalMachine", "system", "currentcontrolset", "services", "mssql$cktwhealth", "values.xml")));
			using (var con = new DBCon(ConnectionString("Integrated Security=true"), true))
			{
				Assert.True(new Version(con.Connection.ServerVersion) >= new Version(10, 0, 0, 0));
				using (DbCommand cmd = con.CreateCommand("select count(*) from sys.dm_exec_sessions where session_id <> @@spid and program_name = @appName"))
				{
					cmd.AddParameter("@appName", "Admin_085E733254EA4739B420BCE813B22449");
					Assert.Equal(0, (int)cmd.ExecuteScalar());
					using (new DBCon(ConnectionString("Integrated Security=false;User ID=sa;Password=geheim"), true))
						Assert.Equal(1, (int)cmd.ExecuteScalar());
				}
				using (DbCommand cmd = con.CreateCommand("select value_in_use from sys.configurations where configuration_id = 1562"))
				using (DbDataReader r = cmd.ExecuteReader())
					Assert.True(r.Read() && r.GetInt32(0) == 0);
				Assert.Equal("14.0.1000.169", con.ExecuteScalarCommand("select SERVERPROPERTY('ProductVersion')") as string);

				// Core does not exist yet: its procedures fail as SQL Server's do for an unknown database
				using (DbCommand cmd = con.CreateProcedure("Core.dbo.GetConfigStr"))
				{
					con.AddParameter(cmd, "@sID", "AdminVersion");
					Assert.Equal(911, Fails(() => cmd.ExecuteNonQuery()).Number);
				}
				con.ExecuteNonQueryCommand("create database Core; use Core; create table Config (ID nvarchar(128) primary key, Value nvarchar(max)); insert into Config values ('InAdminOperation', 'true'); exec sp_addextendedproperty 'Version', '1.2.3.4'; use master");
				using (DbCommand cmd = con.CreateProcedure("Core.dbo.GetConfigStr"))
				{
					con.AddParameter(cmd, "@sID", "inadminoperation");
					DbParameter ret = con.AddParameter(cmd, DbType.String, ParameterDirection.ReturnValue);
					cmd.ExecuteNonQuery();
					Assert.Equal("true", ret.Value);
				}
				Assert.Equal("1.2.3.4", con.ExecuteScalarCommand("select value from [Core].sys.extended_properties where class = 0 and name = 'Version'"));

				using (DbCommand cmd = con.CreateCommand("use master; select name, DATABASEPROPERTYEX (name, 'STATUS') AS 'Status' from sysdatabases"))
				using (DbDataReader r = cmd.ExecuteReader())
				{
					int n = 0;
					while (r.Read())
					{
						Assert.Equal("ONLINE", r.GetString(1));
						n++;
					}
					Assert.Equal(5, n);
				}
			}
		}

		[Fact]
		public void FailsWithTheErrorNumbersTheAdminProgramTests()
		{
			Assert.Equal(18456, Fails(() => new DBCon(ConnectionString("Integrated Security=false;User ID=sa;Password=falsch"), true)).Number);
			Assert.Equal(4060, Fails(() => new DBCon(ConnectionString("Integrated Security=true").Replace("master", "Fehlt"), true)).Number);
			Assert.Equal(-1, Fails(() => new DBCon(ConnectionString("Integrated Security=true").Replace("CKTWHEALTH", "FEHLT"), true)).Number);
			using (var con = new DBCon(ConnectionString("Integrated Security=true"), true))
			{
				Assert.Equal(911, Fails(() => con.ExecuteNonQueryCommand("use [Fehlt]")).Number);
				Assert.Contains("dbcc checkdb", Fails(() => con.ExecuteNonQueryCommand("dbcc checkdb")).Message);
			}
		}

		/// <summary>sc.exe's answer (the service program that start runs would keep a redirected output open: not read then).</summary>
		private string Sc(string command)
		{
			var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(bin, "sc.exe") + "\" " + command + " MSSQL$CKTWHEALTH") { UseShellExecute = false, RedirectStandardOutput = command != "start" };
			psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(dir, "reg");
			using (var p = Process.Start(psi))
			{
				string answer = command != "start" ? p.StandardOutput.ReadToEnd() : "";
				p.WaitForExit();
				return answer;
			}
		}

		/// <summary>The instance's service program (sqlservr.exe) runs on the service stand-in beside it: started, another
		/// process sees it running; stopped, it ends.</summary>
		[Fact]
		public void InstanceServiceStartsAndStops()
		{
			Sc("start");
			string state = null;
			for (int i = 0; i < 80 && !(state = Sc("query")).Contains("RUNNING"); i++)
				System.Threading.Thread.Sleep(250);
			Assert.Contains("RUNNING", state);
			Assert.Contains("STOP_PENDING", Sc("stop"));
			for (int i = 0; i < 80 && !(state = Sc("query")).Contains("STOPPED"); i++)
				System.Threading.Thread.Sleep(250);
			Assert.Contains("STOPPED", state);
		}
	}
}
