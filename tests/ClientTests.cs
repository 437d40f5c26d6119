/*
 * Runs the client's uninstall scripts, its remoting service and its restart argument in isolation.
 * NoteTask is a script command registered as "note" that logs its arguments and its rollbacks to
 * the file named by CLIENTTEST_LOG. RunScript writes one or two scripts, runs them through
 * UpdateDomain in a new AppDomain and returns that log, and the tests compare it with the expected
 * order of runs and rollbacks. The stub item and host derive from MarshalByRefObject, so the other
 * AppDomain calls them through proxies.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Neo.Lib.Stuff;
using RaldaRix.Admin.Client;
using RaldaRix.Admin.Client.Commands;
using RaldaRix.Admin.Client.Tasks;
using RaldaRix.Core.Stuff;
using Xunit;

namespace Tests
{
	/// <summary>A script command of the tests' own: writes its arguments (x:) and its rollback (r:) to $CLIENTTEST_LOG; "fail" throws.</summary>
	[ClientTask("note")]
	public class NoteTask : TaskBase
	{
		private readonly string[] args;

		public NoteTask(IServiceProvider sp, string[] args) : base(sp) { this.args = args; }

		public override int Prepare() { return 1; }

		public override void Execute()
		{
			// A task whose first argument is fail throws before writing anything, yet its Rollback
			// is still logged, as the failing test shows.
			if (args[0] == "fail")
				throw new InvalidOperationException("fail");
			File.AppendAllText(Environment.GetEnvironmentVariable("CLIENTTEST_LOG"), "x:" + String.Join("|", args) + "\n");
		}

		public override void Rollback() { File.AppendAllText(Environment.GetEnvironmentVariable("CLIENTTEST_LOG"), "r:" + args[0] + "\n"); }
	}

	public class ClientTestItem : MarshalByRefObject, IUpdateItem
	{
		public UpdateType Type { get; set; }
		public Guid ModuleID { get; set; }
		public string Name { get { return "Test"; } }
		public string UninstallScript { get; set; }
		public ShortCutInfo[] ShortCuts { get; set; }
	}

	public class ClientTestHost : MarshalByRefObject, IUpdateHost
	{
		public void OnStatusText(string s) { }
		public void OnProgress(float f) { }
		public void OnFileBlockedStart(string f, string e) { }
		/// <summary>
		/// Every host callback is ignored, and a blocked file is answered with None.
		/// </summary>
		public FileBlockedReturn OnFileBlockedState(int i) { return FileBlockedReturn.None; }
		public void OnFileBlockedEnd() { }
		public void ShowMessage(string t, string m) { }
	}

	public class ClientTests
	{
		/// <summary>Runs a module's uninstall script in an UpdateDomain of its own AppDomain, as UpdateService.UpdateModules does.</summary>
		private static string RunScript(string script, out string uns, out Exception error, string laterScript = null)
		{
			string dir = Path.Combine(Path.GetTempPath(), "clienttest-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			// Environment variables belong to the process, so the task in the other AppDomain sees
			// the same log path.
			Environment.SetEnvironmentVariable("CLIENTTEST_LOG", Path.Combine(dir, "log.txt"));
			Environment.SetEnvironmentVariable("ProgramData", dir);
			uns = Path.Combine(dir, "m.uns");
			File.WriteAllText(uns, script);
			IUpdateItem[] items = { new ClientTestItem { Type = UpdateType.Remove, UninstallScript = uns } };
			if (laterScript != null)
			{
				File.WriteAllText(Path.Combine(dir, "later.uns"), laterScript);
				// The later item follows the first one in the same run.
				items = new IUpdateItem[] { items[0], new ClientTestItem { Type = UpdateType.Remove, UninstallScript = Path.Combine(dir, "later.uns") } };
			}

			// The new domain shares this base folder, so it can load the test assembly that the
			// scripts import.
			AppDomainSetup setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.SetupInformation.ApplicationBase };
			AppDomain domain = AppDomain.CreateDomain("ClientTest", null, setup);
			error = null;
			try
			{
				UpdateDomain ud = (UpdateDomain)domain.CreateInstanceAndUnwrap(typeof(UpdateDomain).Assembly.FullName, typeof(UpdateDomain).FullName);
				ud.Run(new ClientTestHost(), null, new InstanceInfo("T", dir, NeoXmlNode.FromString("<instance/>")), items);
				ud.Dispose();
			}
			catch (Exception e)
			{
				// The error is kept instead of thrown, so a test can still check the log and the
				// script file.
				error = e;
			}
			finally
			{
				// Unloaded in finally, on success and failure alike.
				AppDomain.Unload(domain);
			}
			string log = Path.Combine(dir, "log.txt");
			// Empty when no command wrote anything.
			return File.Exists(log) ? File.ReadAllText(log) : "";
		}

		[Fact]
		public void UninstallScriptRunsItsCommandsAndIsDeleted()
		{
			string uns;
			Exception error;
			// Comment and blank lines run nothing; quoted words stay one argument and a doubled
			// quote inside gives one quote, so the first note gets eins, zwei drei and sagt "hi".
			string log = RunScript("# Kommentar\nimport Tests\n\nnote eins \"zwei drei\" \"sagt \"\"hi\"\"\"\nnote vier\n", out uns, out error);
			Assert.Null(error);
			Assert.Equal("x:eins|zwei drei|sagt \"hi\"\nx:vier\n", log);
			// A script that ran through is deleted.
			Assert.False(File.Exists(uns));
		}

		[Fact]
		public void FailingCommandRollsBackAllAndKeepsScript()
		{
			string uns;
			Exception error;
			string log = RunScript("import Tests\nnote eins\nnote fail\n", out uns, out error);
			Assert.NotNull(error);
			// eins runs, fail throws, then both are rolled back in the order they ran.
			Assert.Equal("x:eins\nr:eins\nr:fail\n", log);
			Assert.True(File.Exists(uns));

			// A later module's failing script rolls this one back too, so its script stays for a later attempt.
			log = RunScript("import Tests\nnote eins\n", out uns, out error, "import Tests\nnote fail\n");
			Assert.NotNull(error);
			Assert.Equal("x:eins\nr:eins\nr:fail\n", log);
			Assert.True(File.Exists(uns));
		}

		[Fact]
		public void ServiceServesOverLoopbackAndPublishesItsPort()
		{
			UpdateService service = new UpdateService(new LogFile(Path.Combine(Path.GetTempPath(), "clienttest-sv.log")));
			service.RegisterCommunication();
			try
			{
				int port;
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(UpdateService.StateRegKey))
					port = (int)key.GetValue("port");
				IUpdateService remote = (IUpdateService)Activator.GetObject(typeof(IUpdateService), "tcp://127.0.0.1:" + port + "/UpdateService.rem");
				Assert.Equal(ClientControlState.Idle, remote.Ping(new Version(1, 0, 0, 0)));
				Assert.Equal(ClientControlState.Restart, remote.Ping(new Version(0, 9)));
			}
			finally
			{
				service.UnregisterCommunication();
			}
			// Unregistering removes the port value again.
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(UpdateService.StateRegKey))
				Assert.Null(key.GetValue("port"));
		}

		[Fact]
		public void RunCommandMasksDoubleDashForRestart()
		{
			// The leading double dash of the program's arguments becomes ~- in the restart
			// argument.
			Assert.Equal("--run Inst Prog ~-x \"a b\"", new RunCommand("Inst", "Prog", "--x \"a b\"").ToArgument());
		}
	}
}
