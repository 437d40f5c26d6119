using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Tests
{
	/// <summary>`update ~` of bin/Admin.exe when the module-management package (Module) found is newer than the admin
	/// program: CheckForNewVersion hands over to msiexec (the stand-in, behind a script on the PATH that records its
	/// calls) and the program ends; registry, settings and temp folder of the test's own, no instance.</summary>
	public class AdminUpdateTests : IDisposable
	{
		private static readonly string bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "bin"));
		private readonly string dir = Path.Combine(Path.GetTempPath(), "aupd" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		private Process Start(string file, string args)
		{
			var psi = new ProcessStartInfo(file, args) { UseShellExecute = false, WorkingDirectory = dir };
			foreach (var v in new[] { "MONO_REGISTRY_PATH:reg", "XDG_DATA_HOME:home", "ProgramData:programdata", "TMPDIR:tmp", "SQLSTANDIN_ROOT:sql" })
				psi.EnvironmentVariables[v.Split(':')[0]] = Directory.CreateDirectory(Path.Combine(dir, v.Split(':')[1])).FullName;
			psi.EnvironmentVariables["PATH"] = Path.Combine(dir, "path") + ":" + psi.EnvironmentVariables["PATH"];
			psi.EnvironmentVariables["MONO_IOMAP"] = "all";
			return Process.Start(psi);
		}

		[Fact]
		public void NewerModulePackageHandsOverToMsiexec()
		{
			// Module 1.2.0.0 (the admin program is 1.1.0.0), built like samples/packages
			string src = Path.Combine(bin, "..", "samples", "packages"), pkg = Directory.CreateDirectory(Path.Combine(dir, "src", "Module")).FullName;
			File.Copy(Path.Combine(src, "signing.pfx"), Path.Combine(dir, "src", "signing.pfx"));
			foreach (var f in new[] { "all.sql", "package.xml", "setup.msi" })
				File.WriteAllText(Path.Combine(pkg, f), File.ReadAllText(Path.Combine(src, "Module", f)).Replace("1.1.0.0", "1.2.0.0"));
			using (var p = Start("mono", "\"" + Path.Combine(src, "obj", "tool", "MakePackages.exe") + "\" \"" + Path.Combine(dir, "src") + "\" \"" + dir + "\""))
				p.WaitForExit();
			string log = Path.Combine(dir, "msiexec.log"), msiexec = Path.Combine(Directory.CreateDirectory(Path.Combine(dir, "path")).FullName, "msiexec");
			File.WriteAllText(msiexec, "#!/bin/sh\necho \"$PPID $*\" >> " + log + "\n" + bin + "/msiexec \"$@\"\necho end >> " + log + "\n");
			using (var p = Process.Start("chmod", "+x " + msiexec))
				p.WaitForExit();

			using (var p = Start("mono", "\"" + Path.Combine(bin, "Admin.exe") + "\" --command update \"~\" --search \"" + Path.Combine(dir, "Data") + "\""))
				Assert.True(p.WaitForExit(120000), "Admin.exe ends");
			// the stand-in restarts the admin program with its command, which, still 1.1.0.0, hands over once more: wait for both
			for (int i = 0; i < 120 && (!File.Exists(log) || File.ReadAllLines(log).Count(l => l == "end") < 2); i++)
				Thread.Sleep(1000);
			string[] calls = File.ReadAllLines(log);
			string setup = Path.Combine(dir, "tmp", "lanvotro", "Setup", "setup.msi");
			Assert.Equal(new[] { "/i " + setup + " /qb ADMINARGS=--command update " + Environment.MachineName + "\\CKTWHEALTH --search " + Path.Combine(dir, "Data"), "end" },
				calls.Take(2).Select(l => l == "end" ? l : l.Substring(l.IndexOf(' ') + 1)));
			Assert.Contains("ProductVersion=1.2.0.0", File.ReadAllText(setup));
			Assert.Contains("1.2.0.0", File.ReadAllText(Path.Combine(dir, "reg", "LocalMachine", "software", "microsoft", "windows", "currentversion", "uninstall", "{6f0e2c1a-3b4d-4e5f-8a9b-0c1d2e3f4a5b}", "values.xml")));
			int second = int.Parse(calls[2].Split(' ')[0]);
			for (int i = 0; i < 60 && Directory.Exists("/proc/" + second); i++)
				Thread.Sleep(500);
		} // proc NewerModulePackageHandsOverToMsiexec
	} // class AdminUpdateTests
}
