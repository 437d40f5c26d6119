using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using RaldaRix.Core.Data;
using Xunit;

namespace Tests
{
	/// <summary>The secure backup around a module change (`module ~ Install` of bin/Admin.exe, as a user starts it): a failing
	/// module script restores the state from before, on an instance of the SQL Server stand-in in folders of the test's own.</summary>
	public class SecureBackupTests : IDisposable
	{
		private static readonly string bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "bin"));
		private readonly string dir = Path.Combine(Path.GetTempPath(), "sbk" + Guid.NewGuid().ToString("N"));

		public SecureBackupTests()
		{
			Environment.SetEnvironmentVariable("SQLSTANDIN_ROOT", Path.Combine(dir, "sql"));
			Start("SQLEXPR_GER.exe", "/Q /ACTION=Install /INSTANCENAME=CKTWHEALTH /SECURITYMODE=SQL /SAPWD=geheim /ADDCURRENTUSERASSQLADMIN /IACCEPTSQLSERVERLICENSETERMS").WaitForExit();
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("SQLSTANDIN_ROOT", null);
			Instances.StopAndDelete(bin, dir, "MSSQL$CKTWHEALTH");
		}

		private Process Start(string program, string args)
		{
			var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(bin, program) + "\" " + args) { UseShellExecute = false, RedirectStandardOutput = true };
			psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(dir, "reg");
			psi.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(dir, "home");
			psi.EnvironmentVariables["ProgramData"] = Path.Combine(dir, "data");
			psi.EnvironmentVariables["MONO_IOMAP"] = "all";
			return Process.Start(psi);
		}

		private object Sql(params string[] batches)
		{
			using (DBCon con = Instances.Connect())
				return Instances.Sql(con, batches);
		}

		[Fact]
		public void AFailingModuleScriptRestoresTheStateBefore()
		{
			string root = Path.Combine(bin, "..", "samples", "packages");
			Sql(String.Join("\nGO\n", new[] { "Core", "Module", "DistributeClients" }.Select(p => File.ReadAllText(Path.Combine(root, p, "all.sql")))),
				"exec sp_configure 'clr enabled', 1; reconfigure",
				"exec Core.dbo.ConfigSet 'BackupPath', '" + Path.Combine(dir, "backup") + "'",
				"exec Core.dbo.ConfigSet 'DataPath', '" + Path.Combine(dir, "db") + "'",
				"create database Terminplaner", "use Terminplaner", "create table dbo.Termin (ID int)"); // Terminplaner's 1.sql fails on it

			// the error page stays open after the rollback: the child ends once the restore is logged
			using (Process p = Start("Admin.exe", "--quiet --command module ~ Install E491CA78-9C3F-4CA0-9416-AE71CB4137B1 --internal --search \"" + Path.Combine(bin, "Data") + "\""))
			{
				for (int i = 0; i < 240 && !p.HasExited && Convert.ToInt32(Sql("select count(*) from Core.dbo.Backups where Type = 'R'")) == 0; i++)
					Thread.Sleep(500);
				Thread.Sleep(1000);
				if (!p.HasExited)
					p.Kill();
			}
			Assert.Equal("B R", Sql("select group_concat(Type, ' ') from (select Type from Core.dbo.Backups where Error is null order by Start)"));
			Assert.Equal(0L, Convert.ToInt64(Sql("select count(*) from Module.dbo.Version"))); // the update record of the failed install is undone
			Assert.Equal("false", Sql("select Value from Core.dbo.Config where ID = 'InAdminOperation'"));
		}
	}
}
