/*
 * Runs a copy of Start.exe under mono in a temporary folder with its own registry, PATH, HOME and
 * log file. The checks use the log and the console output: whether the launcher installed
 * Admin/Setup.msi through msiexec, which arguments it passed to the admin program found through
 * the registry value Location, and which message box it showed. ReadLog returns the log and
 * deletes it, so each call sees only what happened since the previous one.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security;
using System.Text;
using System.Threading;
using Xunit;

namespace Tests
{
	/// <summary>Runs a copy of bin/Start.exe as a child process, with a registry of its own (MONO_REGISTRY_PATH),
	/// an admin program that records its arguments, and an msiexec on the PATH that records its call before
	/// handing it on to the msiexec stand-in. The tests run as root (an administrator to Mono).</summary>
	public class StartTests : IDisposable
	{
		private static readonly string bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "bin"));
		private readonly string dir = Path.Combine(Path.GetTempPath(), "start" + Guid.NewGuid().ToString("N"));
		private string Log { get { return Path.Combine(dir, "log"); } }
		private string Admin { get { return Path.Combine(dir, "admin.sh"); } }

		public StartTests()
		{
			// Admin holds the setup package, and path holds the logging msiexec script that
			// RunStart puts first on PATH.
			Directory.CreateDirectory(Path.Combine(dir, "Admin"));
			Directory.CreateDirectory(Path.Combine(dir, "path"));
			foreach (var f in new[] { "Start.exe", "Microsoft.ExceptionMessageBox.dll", "Microsoft.Deployment.WindowsInstaller.dll" })
				File.Copy(Path.Combine(bin, f), Path.Combine(dir, f));
			// The script discards its own output and writes each argument in brackets on one line.
			// It then waits a second before logging admin-end, so admin-end appears only if the
			// launcher waited for it.
			File.WriteAllText(Admin, "#!/bin/sh\nexec >/dev/null 2>&1\nfor a in \"$@\"; do printf '[%s]' \"$a\" >> " + Log + "; done\necho >> " + Log + "\nsleep 1\necho admin-end >> " + Log + "\n");
			File.WriteAllText(Path.Combine(dir, "path", "msiexec"), "#!/bin/sh\necho \"msiexec $*\" >> " + Log + "\nexec " + bin + "/msiexec \"$@\"\n");
			// Mode 777 lets the unprivileged user in RunStart run the script and write the log.
			Exec("chmod", "777 " + dir + " " + Admin + " " + Path.Combine(dir, "path", "msiexec"));
		}

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		private static void Exec(string file, string args)
		{
			using (var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false }))
				p.WaitForExit();
		}

		private void SetLocation(string key, string value)
		{
			// Lays the key out as folders under reg/LocalMachine, in lower case with slashes, with
			// a values.xml that holds one string value named Location.
			var d = Path.Combine(dir, "reg", "LocalMachine", key.ToLowerInvariant().Replace('\\', '/'));
			Directory.CreateDirectory(d);
			// SecurityElement.Escape keeps characters such as & or < in the path from breaking the
			// XML.
			File.WriteAllText(Path.Combine(d, "values.xml"), "<values><value name=\"Location\" type=\"string\">" + SecurityElement.Escape(value) + "</value></values>");
		}

		private static void WritePackage(string path, string version)
		{
			// Every package has the same ProductCode, so only the version tells the packages
			// apart.
			File.WriteAllText(path, "ProductCode={6F0E2C1A-3B4D-4E5F-8A9B-0C1D2E3F4A5B}\nProductName=lanvotro\nProductVersion=" + version + "\n");
		}

		private void Install(string version)
		{
			WritePackage(Path.Combine(dir, "installed.msi"), version);
			// Installs through bin/msiexec directly, not through the logging script, so installs
			// made by the test stay out of the log.
			var psi = new ProcessStartInfo(Path.Combine(bin, "msiexec"), "/i \"" + Path.Combine(dir, "installed.msi") + "\" /qb") { UseShellExecute = false };
			psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(dir, "reg");
			using (var p = Process.Start(psi))
				p.WaitForExit();
		}

		private string[] ReadLog()
		{
			// A missing log gives an empty array; deleting it after reading makes the next call
			// start empty.
			var lines = File.Exists(Log) ? File.ReadAllLines(Log) : new string[0];
			File.Delete(Log);
			return lines;
		}

		/// <summary>Runs the launcher until it ends or its box is on the screen; the modal box is closed by ending the process.</summary>
		private string RunStart(bool asNobody, string args)
		{
			var start = Path.Combine(dir, "Start.exe") + " " + args;
			// setpriv switches to user nobody and group nogroup, so the launcher runs without
			// administrator rights.
			var psi = asNobody
				? new ProcessStartInfo("setpriv", "--reuid=nobody --regid=nogroup --clear-groups mono " + start)
				: new ProcessStartInfo("mono", start);
			psi.UseShellExecute = false;
			psi.WorkingDirectory = dir;
			psi.RedirectStandardOutput = psi.RedirectStandardError = true;
			psi.EnvironmentVariables["MONO_IOMAP"] = "all";
			psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(dir, "reg");
			// The folder with the logging msiexec comes before bin, so the launcher's msiexec call
			// is logged and then passed on.
			psi.EnvironmentVariables["PATH"] = Path.Combine(dir, "path") + ":" + bin + ":" + Environment.GetEnvironmentVariable("PATH");
			psi.EnvironmentVariables["HOME"] = dir;
			var xauth = Environment.GetEnvironmentVariable("XAUTHORITY");
			if (asNobody && xauth != null)
			{
				// The X authority file is copied and made readable because it has to be read by
				// user nobody.
				File.Copy(xauth, Path.Combine(dir, "xauth"));
				Exec("chmod", "644 " + Path.Combine(dir, "xauth"));
				psi.EnvironmentVariables["XAUTHORITY"] = Path.Combine(dir, "xauth");
			}
			var output = new StringBuilder();
			using (var p = new Process { StartInfo = psi })
			{
				// Both output streams append to one builder under a lock, because the handlers run
				// on other threads.
				DataReceivedEventHandler read = (s, e) => { lock (output) output.AppendLine(e.Data); };
				p.OutputDataReceived += read;
				p.ErrorDataReceived += read;
				p.Start();
				p.BeginOutputReadLine();
				p.BeginErrorReadLine();
				// Polls up to 600 times at 100 ms, about a minute. It stops early once the process
				// ends or prints "ExceptionMessageBox:".
				for (var i = 0; i < 600 && !p.HasExited && !output.ToString().Contains("ExceptionMessageBox:"); i++)
					Thread.Sleep(100);
				if (!p.HasExited)
					p.Kill();
				// WaitForExit after Kill lets the asynchronous readers finish before the output is
				// returned.
				p.WaitForExit();
				lock (output)
					return output.ToString();
			}
		}

		[Fact]
		public void WithoutAdministratorRightsTheBoxSaysSoAndNothingStarts()
		{
			SetLocation(@"Software\RaldaRix\Admin.Server", Admin);
			WritePackage(Path.Combine(dir, "Admin", "Setup.msi"), "2.0");

			// Runs as nobody, so the launcher lacks administrator rights.
			var output = RunStart(true, "Kunde");

			Assert.Contains("ExceptionMessageBox: Start: Sie ben", output);
			Assert.Contains("zum Start dieses Programms administrative Rechte.", output);
			Assert.Contains("Starten Sie dieses Programm als Administrator.", output);
			Assert.Empty(ReadLog());
		}

		[Fact]
		public void WithoutLocationOrWithAStaleOneTheProgramIsNotFound()
		{
			WritePackage(Path.Combine(dir, "Admin", "Setup.msi"), "2.0");
			// null leaves the registry key unset; the second value names a file that does not
			// exist.
			foreach (var location in new[] { null, Path.Combine(dir, "gone.sh") })
			{
				if (location != null)
					SetLocation(@"Software\RaldaRix\Admin.Server", location);

				var output = RunStart(false, "Kunde");

				Assert.Contains("ExceptionMessageBox: Start: Das Programm \"lanvotro Administrator\" wurde auf Ihrem Computer nicht gefunden.", output);
				Assert.Contains("dieses Update nur an Ihrem Server installieren.", output);
				Assert.Empty(ReadLog());
			}
		}

		[Fact]
		public void NewerSetupIsInstalledBeforeTheAdminProgramStartsAndOnlyOnce()
		{
			SetLocation(@"Software\Wow6432Node\RaldaRix\Admin.Server", Admin);
			WritePackage(Path.Combine(dir, "Admin", "Setup.msi"), "2.0");

			RunStart(false, "Kunde");
			var first = ReadLog();
			RunStart(false, "Kunde");
			var second = ReadLog();

			// The first run installs the newer setup before the admin program starts. The second
			// run finds 2.0 installed and only runs the admin program, which leaves two log lines:
			// its arguments and admin-end.
			Assert.Equal("msiexec /i " + dir + "/Admin\\Setup.msi /qb", first[0]);
			Assert.StartsWith("[--command][update][Kunde]", first[1]);
			Assert.StartsWith("[--command][update][Kunde]", second[0]);
			Assert.Equal(2, second.Length);
		}

		[Fact]
		public void AdminProgramGetsTheUpdateCommandAndTheLauncherWaitsForIt()
		{
			SetLocation(@"Software\RaldaRix\Admin.Server", Admin);
			// Each pair holds the launcher's arguments and the name the admin program should get:
			// a single argument is passed on, while none or more than one become ~.
			foreach (var c in new[] { Tuple.Create("Kunde", "Kunde"), Tuple.Create("", "~"), Tuple.Create("Kunde Meier", "~") })
			{
				var output = RunStart(false, c.Item1);

				Assert.Equal(new[] { "[--command][update][" + c.Item2 + "][--search][" + dir + "/Data]", "admin-end" }, ReadLog());
				Assert.Contains("p.StartInfo.Arguments: --command update " + c.Item2 + " --search \"" + dir + "/Data\"", output);
			}
		}

		[Fact]
		public void SetupRunsUnlessTheInstalledProductIsAtLeastAsNew()
		{
			SetLocation(@"Software\RaldaRix\Admin.Server", Admin);
			// Each pair holds the version of Setup.msi and whether msiexec should run against an
			// installed 2.0. A file that is not a package also leads to an msiexec call. Install
			// runs in every round, so the installed version is always 2.0 before the launcher
			// starts.
			foreach (var c in new[] { Tuple.Create("1.5", false), Tuple.Create("2.0", false), Tuple.Create("2.1", true), Tuple.Create((string)null, true) })
			{
				Install("2.0");
				var setup = Path.Combine(dir, "Admin", "Setup.msi");
				if (c.Item1 == null)
					File.WriteAllText(setup, "kein Paket\n");
				else
					WritePackage(setup, c.Item1);

				RunStart(false, "Kunde");

				var log = ReadLog();
				Assert.Equal(c.Item2, log[0].StartsWith("msiexec "));
				// The admin program runs last in every case, after any install.
				Assert.Equal("admin-end", log[log.Length - 1]);
			}
		}
	}
}
