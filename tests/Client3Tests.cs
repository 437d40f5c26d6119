/*
 * Checks the client service and the StartCenter window against a database instance that holds Core
 * and Module with one installed module. Client3ServiceTests builds a fresh instance per test,
 * initialises AppEnv under a unique name, starts UpdateService in process and connects it to the
 * instance; Dispose undoes these steps in reverse. The window helpers use reflection on private
 * members of ClientWindow: they set its service, list the instances and hand command lines over as
 * the program does. ShareClientPart puts a module's setup files on the extras share and records
 * the share in Core.dbo.Config. Client3WindowTests needs only AppEnv and checks the min and close
 * commands on a bare window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using RaldaRix.Admin.Client;
using RaldaRix.Admin.Client.Commands;
using RaldaRix.Core;
using RaldaRix.Core.Data;
using RaldaRix.Core.Stuff;
using Utils.Webservice;
using Xunit;

namespace Tests
{
	/// <summary>The client service with an instance of the SQL Server stand-in (Core, Module; Terminplaner 1.0 installed) connected
	/// as the StartCenter connects it: its periodic update search and report, the StartCenter's --update (the modules' client
	/// parts) and --run, and its expert mode.</summary>
	public class Client3ServiceTests : IDisposable
	{
		private static readonly string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", ".."));
		private readonly string dir = Path.Combine(Path.GetTempPath(), "cl3" + Guid.NewGuid().ToString("N"));
		private readonly UpdateService service;
		private readonly string instance;

		public Client3ServiceTests()
		{
			Environment.SetEnvironmentVariable("SQLSTANDIN_ROOT", Path.Combine(dir, "sql"));
			Instances.Run(Path.Combine(root, "bin"), dir, "SQLEXPR_GER.exe", "/Q /ACTION=Install /INSTANCENAME=\"CKTWHEALTH\" /SECURITYMODE=SQL /SAPWD=\"geheim\" /ADDCURRENTUSERASSQLADMIN /IACCEPTSQLSERVERLICENSETERMS");
			using (DBCon con = Instances.Connect())
			{
				Instances.Sql(con, new[] { "Core", "Module" }.Select(pkg => File.ReadAllText(Path.Combine(root, "samples", "packages", pkg, "all.sql"))).ToArray());
				con.ExecuteNonQueryCommand("insert into Module.dbo.Modul (ID, ParentID, Name, Version, ScriptVersion, Active) values ('E491CA78-9C3F-4CA0-9416-AE71CB4137B1', 'E491CA78-9C3F-4CA0-9416-AE71CB4137B1', 'Terminplaner', '1.0.0.0', 1, 1)");
				con.ExecuteNonQueryCommand("insert into Module.dbo.Version (Id, ModulID, Nummer, ScriptVersion, UpdateStart, UpdateEnde) values (1, 'E491CA78-9C3F-4CA0-9416-AE71CB4137B1', '1.0.0.0', 1, current_timestamp, current_timestamp)");
				con.ExecuteNonQueryCommand("exec Module.sys.sp_addextendedproperty 'Version', '1.1.0.0'");
			}

			AppEnv.Init("Client3Test" + Guid.NewGuid().ToString("N"), "1.0", new AppData(new AppDataFiles()));
			service = new UpdateService(new LogFile(Path.Combine(dir, "ClientSv.log")));
			service.RegisterCommunication();
			string old = Path.Combine(root, "tests", "Instances", "CKTWHEALTH"); // left by a run that broke off
			if (Directory.Exists(old))
				Directory.Delete(old, true);
			// The instance name every test uses in its commands and lookups.
			instance = service.Connect(new ConnectData(ConnectType.Integrated, Environment.MachineName + "\\CKTWHEALTH", null));
		}

		public void Dispose()
		{
			service.Disconnect(instance);
			service.UnregisterCommunication();
			AppEnv.Done();
			Environment.SetEnvironmentVariable("SQLSTANDIN_ROOT", null);
			Instances.StopAndDelete(Path.Combine(root, "bin"), dir, "MSSQL$CKTWHEALTH");
		}

		[Fact]
		public void PeriodicSearchReportsInstalledVersionsAndShowsTheNewUpdate()
		{
			// the update web service stand-in on a free loopback port, with Terminplaner 1.1 in its folder (a copy of bin/Web)
			string web = Path.Combine(dir, "web");
			// Copies bin/Web recursively. Cutting the source prefix and one separator keeps each
			// file's relative path.
			foreach (string f in Directory.GetFiles(Path.Combine(root, "bin", "Web"), "*", SearchOption.AllDirectories))
			{
				string t = Path.Combine(web, f.Substring(Path.Combine(root, "bin", "Web").Length + 1));
				Directory.CreateDirectory(Path.GetDirectoryName(t));
				File.Copy(f, t);
			}
			// Binding to port 0 lets the system choose a free port. The listener is stopped at
			// once, so the web process can bind to that port.
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(root, "bin", "UpdateService.exe") + "\" \"" + web + "\" http://127.0.0.1:" + port + "/") { UseShellExecute = false, RedirectStandardOutput = true };
			using (Process web1 = Process.Start(psi))
				try
				{
					// ReadLine blocks until the process prints its first line.
					web1.StandardOutput.ReadLine(); // listening
					AppEnv.Data.Values["Update\\WebserviceAddress"] = "http://127.0.0.1:" + port + "/";
					AppEnv.Data.Values["Update\\InitialDelay"] = 1;
					service.SetConfigValue("AutomaticUpdateReport", true);
					service.SetConfigValue("AutomaticUpdateSearch", true);
					// With reporting and searching switched on, RegisterWebserviceQuery starts the
					// periodic query. The loop polls every 500 ms, up to 120 times (one minute),
					// until an update shortcut appears.
					service.RegisterWebserviceQuery();
					ShortCutInfo update = null;
					for (int i = 0; i < 120 && update == null; i++)
					{
						Thread.Sleep(500);
						Exception e;
						update = service.GetShortCuts(instance, out e).FirstOrDefault(s => s.Type == ShortCutType.ServiceUpdate);
					}
					// Disposing the timer stops further queries before the web process is killed
					// in finally.
					WebserviceHelper.WebserviceQueryTimer.Dispose();

					Assert.NotNull(update);
					// Param of the update shortcut holds pairs of module name and new version.
					Assert.Contains(new KeyValuePair<string, string>("Terminplaner", "1.1.0.0"), (List<KeyValuePair<string, string>>)update.Param);
					string log = File.ReadAllText(Path.Combine(web, "installs.log"));
					Assert.Contains("{5e9d3e1c-abda-4a3a-a878-395c4bf8bfa4} 1.1.0.0", log); // the Module database's version
					Assert.Contains("{e491ca78-9c3f-4ca0-9416-ae71cb4137b1} 1.0.0.0", log); // the installed module's update
				}
				finally
				{
					web1.Kill();
				}
		}

		/// <summary>A StartCenter on the test's service with the instances listed, as its start shows it.</summary>
		private ClientWindow OpenWindow()
		{
			var w = new ClientWindow();
			// Sets the non-public UpdateService property and calls RefreshInstances by reflection,
			// as the window's start would.
			typeof(ClientWindow).GetProperty("UpdateService", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(w, service);
			typeof(ClientWindow).GetMethod("RefreshInstances", BindingFlags.Instance | BindingFlags.NonPublic, null, Type.EmptyTypes, null).Invoke(w, null);
			return w;
		}

		/// <summary>Hands a command line to the window as its start and WndProc do.</summary>
		private static void Command(ClientWindow w, params string[] args)
		{
			// Parse has to come first: neither method takes arguments, so the command line reaches
			// them only through ArgParser's static state.
			ArgParser.Parse(args);
			foreach (string m in new[] { "EnqueueCommands", "ExecuteCommands" })
				typeof(ClientWindow).GetMethod(m, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(w, null);
		}

		/// <summary>Puts Terminplaner's client part on the extras share: install.cmd, uninstall.cmd and shortcuts.xml.</summary>
		private void ShareClientPart(string install, string uninstall, string shortcuts)
		{
			// The setup folder is named by the module's id, in lower case with dashes.
			string setup = Path.Combine(dir, "extras", "Modules", "e491ca78-9c3f-4ca0-9416-ae71cb4137b1", "setup");
			Directory.CreateDirectory(setup);
			File.WriteAllText(Path.Combine(setup, "install.cmd"), install);
			File.WriteAllText(Path.Combine(setup, "uninstall.cmd"), uninstall);
			File.WriteAllText(Path.Combine(setup, "shortcuts.xml"), shortcuts);
			using (DBCon con = Instances.Connect())
				Client2Fixture.Execute(con, "insert into Core.dbo.Config (ID, Value) values ('ExtrasPathUNC', @v)", Path.Combine(dir, "extras"));
		}

		[Fact]
		public void UpdateInstallsTheModulesClientPartAndUninstallsARemovedModule()
		{
			// commands of the tests' own: the install asks for an undo, the server's uninstall script imports them
			ShareClientPart("import Tests\nundo eins\n", "import Tests", File.ReadAllText(Path.Combine(root, "samples", "modules", "Terminplaner", "shortcuts.xml")));
			string log = Path.Combine(dir, "note.log");
			Environment.SetEnvironmentVariable("CLIENTTEST_LOG", log);
			// The module's uninstall script lies under the instance's folder, named by the module
			// id without dashes.
			string uns = Path.Combine(root, "tests", "Instances", instance, "e491ca789c3f4ca09416ae71cb4137b1.uns");
			using (ClientWindow w = OpenWindow())
			{
				// Finds the list view item for the shortcut "Terminplaner.Abfrage", or null if
				// there is none.
				Func<ListViewItem> item = () => w.Controls.Find("shortcutListView", true).OfType<ListView>().Single().Items.Cast<ListViewItem>().FirstOrDefault(i => ((ShortCutInfo)i.Tag).Name == "Terminplaner.Abfrage");
				Command(w, "--update", instance);
				Assert.Equal("Terminplaner", item().Group.Header);
				Assert.True(File.Exists(uns));

				using (DBCon con = Instances.Connect())
					con.ExecuteNonQueryCommand("delete from Module.dbo.Version; delete from Module.dbo.Modul");
				Command(w, "--update", instance);
				Assert.Null(item());
				Assert.Equal("x:eins\n", File.ReadAllText(log));
				Assert.False(File.Exists(uns));
			}
		}

		[Fact]
		public void RunStartsTheShortcutWithItsArgumentsUnlessItsRunMutexIsHeld()
		{
			string prog = Path.Combine(dir, "prog.sh");
			// A shell script that appends its arguments to prog.sh.log.
			File.WriteAllText(prog, "#!/bin/sh\necho \"$@\" >> \"$0.log\"\n");
			Process.Start("chmod", "+x \"" + prog + "\"").WaitForExit();
			// useshell: Mono's WaitForInputIdle never reports a program idle (README)
			ShareClientPart("", "", "<shortcuts><shortcut id=\"Prog\" displayname=\"Prog\" group=\"Test\" command=\"" + prog + " eins\" useshell=\"true\" runmutex=\"ClientTestRunMutex\" /></shortcuts>");
			using (ClientWindow w = OpenWindow())
			{
				// The shortcut's own argument "eins" comes first. "~-zwei" arrives as "--zwei", so
				// the tilde gives a leading dash without ArgParser reading it as an option.
				Command(w, "--run", instance, "Prog", "~-zwei", "drei vier");
				// Waits up to 10 seconds for the log to appear, then 200 ms more so the write is
				// finished.
				for (int i = 0; i < 100 && !File.Exists(prog + ".log"); i++)
					Thread.Sleep(100);
				Thread.Sleep(200);
				Assert.Equal("eins --zwei drei vier\n", File.ReadAllText(prog + ".log"));

				using (new Mutex(true, "ClientTestRunMutex")) // the program runs: its mutex stands
					Command(w, "--run", instance, "Prog");
				// After 500 ms the log is unchanged: while the mutex is held, no second run took
				// place.
				Thread.Sleep(500);
				Assert.Equal("eins --zwei drei vier\n", File.ReadAllText(prog + ".log"));
			}
		}

		[Fact]
		public void ExpertModeAddsThePUDataBaseShortcut()
		{
			string old;
			// Points the registry's Location value at the client assembly for this test; finally
			// restores the old value, or deletes it if there was none.
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\RaldaRix\Admin.Client"))
			{
				old = key.GetValue("Location") as string;
				key.SetValue("Location", typeof(ClientWindow).Assembly.Location);
			}
			try
			{
				using (ClientWindow w = OpenWindow())
				{
					InstanceInfo info = service.GetInstances().Single();
					Func<ShortCutInfo> pudb = () => w.Controls.Find("shortcutListView", true).OfType<ListView>().Single().Items.Cast<ListViewItem>().Select(i => (ShortCutInfo)i.Tag).FirstOrDefault(s => s.Name == "PUDataBase");
					w.SelectInstance(info, true);
					Assert.Null(pudb());

					w.IsExpertMode = true;
					w.SelectInstance(info, true);
					// Expected command: PUDataBase.exe beside the client assembly, with the
					// instance's data source and the user sa.
					Assert.Equal("\"" + Path.Combine(Path.GetDirectoryName(typeof(ClientWindow).Assembly.Location), "PUDataBase.exe") + "\" /instance:\"" + info.ConData.DataSource + "\"  /username:\"sa\"", pudb().Command);
					Assert.Equal("Experte", pudb().Group);
				}
			}
			finally
			{
				using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\RaldaRix\Admin.Client"))
					if (old == null)
						key.DeleteValue("Location");
					else
						key.SetValue("Location", old);
			}
		}
	}

	/// <summary>The command line jobs --min and --close on the StartCenter window (--show's ShowApp makes the native window,
	/// which under Mono outlives a test's window: tried under Xvfb, README).</summary>
	public class Client3WindowTests
	{
		[Fact]
		public void MinAndCloseCommandsWorkOnTheWindow()
		{
			// A unique application name per run; AppEnv.Done in finally ends it even if an assert
			// fails.
			AppEnv.Init("Client3Test" + Guid.NewGuid().ToString("N"), "1.0", new AppData(new AppDataFiles()));
			try
			{
				using (var w = new ClientWindow())
				{
					new MinCommand().Execute(w);
					Assert.Equal(FormWindowState.Minimized, w.WindowState);
				}
				// Not in a using block, because CloseCommand is expected to dispose the window
				// itself.
				var w2 = new ClientWindow();
				new CloseCommand().Execute(w2);
				Assert.True(w2.IsDisposed);
			}
			finally
			{
				AppEnv.Done();
			}
		}
	}
}
