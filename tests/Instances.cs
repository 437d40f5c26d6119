using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using RaldaRix.Core.Data;
using Xunit;

namespace Tests
{
	/// <summary>The start and end of a test that makes services with a registry of its own in dir/reg.</summary>
	internal static class Instances
	{
		/// <summary>Stops the services (setup starts the instance's) and deletes dir; a service writes its log when it stops.</summary>
		public static void StopAndDelete(string bin, string dir, params string[] services)
		{
			foreach (string name in services)
			{
				var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(bin, "sc.exe") + "\" stop " + name) { UseShellExecute = false, RedirectStandardOutput = true };
				psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(dir, "reg");
				using (var p = Process.Start(psi))
				{
					p.StandardOutput.ReadToEnd();
					p.WaitForExit();
				}
			}
			for (int i = 0; ; i++)
				try { Directory.Delete(dir, true); break; }
				catch (IOException) when (i < 40) { Thread.Sleep(250); }
		} // proc StopAndDelete

		/// <summary>Runs a program of bin/ with a registry, SQL Server stand-in, settings and archive of the test's own.</summary>
		public static int Run(string bin, string dir, string program, string arguments)
		{
			var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(bin, program) + "\" " + arguments) { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = bin };
			foreach (string v in new[] { "reg", "sql", "data", "home" })
				psi.EnvironmentVariables[v == "reg" ? "MONO_REGISTRY_PATH" : v == "sql" ? "SQLSTANDIN_ROOT" : v == "data" ? "ProgramData" : "XDG_DATA_HOME"] = Path.Combine(dir, v);
			psi.EnvironmentVariables["MONO_IOMAP"] = "all";
			psi.EnvironmentVariables["LD_LIBRARY_PATH"] = bin; // the ole32 stand-in (the firewall step)
			psi.EnvironmentVariables["PATH"] = bin + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
			using (var p = Process.Start(psi))
			{
				p.BeginOutputReadLine(); // not to the end: instcheck starts Admin.Client.exe, which keeps the output open
				Assert.True(p.WaitForExit(180000), program + " " + arguments);
				return p.ExitCode;
			}
		} // func Run

		/// <summary>The tests' instance CKTWHEALTH of the SQL Server stand-in, reached with the Windows login.</summary>
		public static DBCon Connect()
		{
			return new DBCon("Provider=System.Data.SqlClient;Data Source=" + Environment.MachineName + "\\CKTWHEALTH;Pooling=false;Initial Catalog=master;Integrated Security=true", true);
		} // func Connect

		/// <summary>Runs the batches on con, split at their GO lines as the SQL tools do; returns the last one's first value.</summary>
		public static object Sql(DBCon con, params string[] batches)
		{
			object r = null;
			foreach (string b in batches.SelectMany(b => Regex.Split(b, @"^\s*GO\s*$", RegexOptions.Multiline)).Where(b => b.Trim().Length > 0))
				r = con.ExecuteScalarCommand(b);
			return r;
		} // func Sql
	} // class Instances
}
