/*
 * Tests the client update service over .NET remoting against a database instance that holds the
 * Core package: connecting and disconnecting instances, uninstall scripts, the settings dialog,
 * shortcut visibility and warnings about the age of the last backup. Client2Fixture is built once
 * for the class. It installs the instance, sets ExtrasPathUNC, initialises AppEnv, starts
 * UpdateService and gets a remoting proxy through the port found in the registry. Every test talks
 * to that proxy. UndoTask is a client command that install scripts can use after "import Tests";
 * it adds "note" lines to the uninstall script. The log named by CLIENTTEST_LOG shows which note
 * commands ran.
 */
using System;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Neo.Lib.Stuff;
using RaldaRix.Admin.Client;
using RaldaRix.Admin.Client.HelperClasses;
using RaldaRix.Admin.Client.Tasks;
using RaldaRix.Core;
using RaldaRix.Core.Data;
using RaldaRix.Core.Stuff;
using Xunit;

namespace Tests
{
	/// <summary>An install command of the tests' own: asks for "note &lt;arg&gt;" in the module's uninstall script.</summary>
	[ClientTask("undo")]
	public class UndoTask : TaskBase
	{
		/// <summary>
		/// The arguments after the command name; Execute uses only the first.
		/// </summary>
		private readonly string[] args;

		public UndoTask(IServiceProvider sp, string[] args) : base(sp) { this.args = args; }

		public override int Prepare() { return 1; }

		/// <summary>
		/// Adds one line to the module's uninstall script. The install test expects these lines in
		/// the reverse order of the undo commands.
		/// </summary>
		public override void Execute() { Install.AddUninstall("note " + args[0]); }
	}

	/// <summary>An instance of the SQL Server stand-in with the Core database, and the client service of this process
	/// served on loopback, as ClientService starts it.</summary>
	public class Client2Fixture : IDisposable
	{
		/// <summary>
		/// Root lies two folders above the test assembly.
		/// </summary>
		public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", ".."));
		public readonly string Dir = Path.Combine(Path.GetTempPath(), "client2" + Guid.NewGuid().ToString("N"));
		public readonly string DataSource = Environment.MachineName + "\\CLIENT2";
		/// <summary>The service keeps its instances beside the folder of its assembly.</summary>
		public readonly string Base = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(typeof(UpdateService).Assembly.Location)), "Instances");
		private readonly string oldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
		private readonly UpdateService service;
		public readonly IUpdateService Remote;

		public Client2Fixture()
		{
			Environment.SetEnvironmentVariable("SQLSTANDIN_ROOT", Path.Combine(Dir, "sql"));
			// ProgramData and XDG_DATA_HOME are redirected into Dir, so that data written under
			// these locations stays in the temporary folder.
			Environment.SetEnvironmentVariable("ProgramData", Path.Combine(Dir, "data"));
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Dir, "home"));
			Instances.Run(Path.Combine(Root, "bin"), Dir, "SQLEXPR_GER.exe", "/Q /ACTION=Install /INSTANCENAME=\"CLIENT2\" /SECURITYMODE=SQL /SAPWD=\"geheim\" /ADDCURRENTUSERASSQLADMIN /IACCEPTSQLSERVERLICENSETERMS");
			using (DBCon con = Connect())
			{
				Instances.Sql(con, File.ReadAllText(Path.Combine(Root, "samples", "packages", "Core", "all.sql")));
				// Points the service at Dir\extras, where the install test puts its module setup
				// files.
				Execute(con, "insert into Core.dbo.Config (ID, Value) values ('ExtrasPathUNC', @v)", Path.Combine(Dir, "extras"));
			}

			AppEnv.Init("Admin.ClientSv", "1.0", new AppData(new AppDataFiles()));
			service = new UpdateService(new LogFile(Path.Combine(Dir, "sv.log")));
			// The tests expect RegisterCommunication to leave the port in the registry key read
			// next; the proxy then connects over TCP to loopback on that port.
			service.RegisterCommunication();
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(UpdateService.StateRegKey))
				Remote = (IUpdateService)Activator.GetObject(typeof(IUpdateService), "tcp://127.0.0.1:" + key.GetValue("port") + "/UpdateService.rem");
		}

		public DBCon Connect()
		{
			return new DBCon("Provider=System.Data.SqlClient;Data Source=" + DataSource + ";Pooling=false;Initial Catalog=master;Integrated Security=true", true);
		}

		public static void Execute(DBCon con, string sql, object value)
		{
			using (DbCommand cmd = con.CreateCommand(sql))
			{
				con.AddParameter(cmd, "@v", value);
				cmd.ExecuteNonQuery();
			}
		}

		public void Dispose()
		{
			// Teardown runs in this order: unregister remoting, end AppEnv, delete the instance
			// folders, restore the variables, then stop and delete the database instance.
			service.UnregisterCommunication();
			AppEnv.Done();
			if (Directory.Exists(Base))
				Directory.Delete(Base, true);
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldDataHome);
			Environment.SetEnvironmentVariable("SQLSTANDIN_ROOT", null);
			Instances.StopAndDelete(Path.Combine(Root, "bin"), Dir, "MSSQL$CLIENT2");
		}
	}

	/// <summary>The client's disconnect, reconnect and settings through the service over remoting, and the
	/// rules of the scripts and the shortcut list.</summary>
	[Collection("AppEnv")]
	public class Client2Tests : IClassFixture<Client2Fixture>
	{
		private readonly Client2Fixture fx;
		private readonly string log;

		public Client2Tests(Client2Fixture fx)
		{
			this.fx = fx;
			// Each test gets a fresh log file through CLIENTTEST_LOG, so the note lines of
			// different tests do not mix.
			log = Path.Combine(fx.Dir, Guid.NewGuid().ToString("N") + ".log");
			Environment.SetEnvironmentVariable("CLIENTTEST_LOG", log);
		}

		/// <summary>Connects the instance and gives it one module with the shortcuts and uninstall script an install leaves.</summary>
		private InstanceInfo ConnectWithModule(string shortcuts, string uns)
		{
			// Connect returns the instance's name, and its folder under Base holds config.xml. The
			// module element goes in just before the closing instance tag. If uns is given, the
			// uninstall script is written too, named by the module id without dashes.
			string name = fx.Remote.Connect(new ConnectData(ConnectType.Integrated, fx.DataSource, null));
			Guid id = Guid.NewGuid();
			string dir = Path.Combine(fx.Base, name);
			string config = Path.Combine(dir, "config.xml");
			File.WriteAllText(config, File.ReadAllText(config).Replace("</instance>", "<module id=\"" + id + "\" name=\"M\" version=\"1.0.0.0\">" + shortcuts + "</module></instance>"));
			if (uns != null)
				File.WriteAllText(Path.Combine(dir, id.ToString("N") + ".uns"), uns);
			return fx.Remote.GetInstances().Single(i => i.Name == name);
		}

		[Fact]
		public void DisconnectRunsTheUninstallScriptAndRemovesTheInstance()
		{
			// Comment lines, imports and note lines. Quoted arguments and an empty one make "a
			// b||c" in the log.
			InstanceInfo info = ConnectWithModule("", "# Serverscript\nIMPORT Tests\nimport %remote%\\Fehlt.dll\n\nnote \"a b\" \"\" c\n# Auto generated at install\nnote zwei\n");

			fx.Remote.Disconnect(info.Name);

			Assert.Equal("x:a b||c\nx:zwei\n", File.ReadAllText(log)); // the %remote% import needs an install: skipped
			Assert.False(Directory.Exists(Path.Combine(fx.Base, info.Name)));
			// Once the last instance is gone, GetInstances returns null, not an empty array.
			Assert.Null(fx.Remote.GetInstances());
		}

		[Fact]
		public void SettingsDialogKeepsTheSettingsInTheServiceAndReconnectKeepsTheTimeout()
		{
			InstanceInfo info = ConnectWithModule("", null);
			try
			{
				using (var dlg = new ConfigurationDialog(fx.Remote, info, false))
				{
					// The text boxes are taken in control order: proxy address, user name,
					// password; the numeric box is the timeout.
					dlg.Controls.OfType<CheckBox>().First(c => c.Text == "Proxy verwenden").Checked = true;
					TextBox[] texts = dlg.Controls.OfType<TextBox>().ToArray();
					texts[0].Text = "http://127.0.0.1:3128";
					texts[1].Text = "hans";
					texts[2].Text = "geheim";
					dlg.Controls.OfType<NumericUpDown>().Single().Value = 45;
					dlg.Show();
					((Button)dlg.AcceptButton).PerformClick();
				}

				string stored = AppEnv.Data.Sections["Update"].Values.GetString("ProxyPassword");
				// The password is kept encrypted in the settings, and Strs.DecryptString gives the
				// plain text back.
				Assert.NotEqual("geheim", stored);
				Assert.Equal("geheim", Strs.DecryptString(stored));
				Assert.Equal(true, fx.Remote.GetConfigValue("UseProxy"));
				Assert.Equal("hans", fx.Remote.GetConfigValue("ProxyUserName"));

				// After Reconnect, a new dialog still shows the password and the timeout of 45.
				fx.Remote.Reconnect(info);
				using (var dlg = new ConfigurationDialog(fx.Remote, info, false))
				{
					Assert.Equal("geheim", dlg.Controls.OfType<TextBox>().ToArray()[2].Text);
					Assert.Equal(45, dlg.Controls.OfType<NumericUpDown>().Single().Value);
				}
			}
			finally
			{
				fx.Remote.Disconnect(info.Name);
			}
		}

		[Fact]
		public void InstallWritesTheUninstallScriptInReverseOrderAfterTheServerScript()
		{
			string setup = Path.Combine(fx.Dir, "extras", "Modules", Guid.Empty.ToString("D"), "setup");
			Directory.CreateDirectory(setup);
			File.WriteAllText(Path.Combine(setup, "install.cmd"), "import Tests\nundo eins\nundo zwei\n");
			File.WriteAllText(Path.Combine(setup, "uninstall.cmd"), "note server");
			string inst = Path.Combine(fx.Dir, "inst");
			Directory.CreateDirectory(inst);

			// The install runs in a separate AppDomain through UpdateDomain, with the same base
			// folder and configuration file, so the test assembly and its undo command can load
			// there. The domain is unloaded in finally.
			AppDomain domain = AppDomain.CreateDomain("Client2Test", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.SetupInformation.ApplicationBase, ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile });
			try
			{
				UpdateDomain ud = (UpdateDomain)domain.CreateInstanceAndUnwrap(typeof(UpdateDomain).Assembly.FullName, typeof(UpdateDomain).FullName);
				// The setup folder is named by the empty Guid in "D" form, and the expected
				// uninstall script by the same Guid in "N" form.
				ud.Run(new ClientTestHost(), "Provider=System.Data.SqlClient;Data Source=" + fx.DataSource + ";Pooling=false;Initial Catalog=master;Integrated Security=true", new InstanceInfo("T", inst, NeoXmlNode.FromString("<instance/>")), new IUpdateItem[] { new ClientTestItem { Type = UpdateType.Install } });
				ud.Dispose();
			}
			finally
			{
				AppDomain.Unload(domain);
			}
			// The server's uninstall script comes first under its header. Then the generated lines
			// follow, with "undo zwei" before "undo eins".
			Assert.Equal(new[] { "# Serverscript", "note server", "# Auto generated at install", "note zwei", "note eins" }, File.ReadAllLines(Path.Combine(inst, Guid.Empty.ToString("N") + ".uns")));
		}

		[Fact]
		public void ShortCutsAreFilteredByTheirVisibleSqlCommand()
		{
			// A shortcut whose visibleSqlCommand returns 0 is hidden, one returning 1 is shown,
			// and one without the attribute is shown as well.
			InstanceInfo info = ConnectWithModule("<shortcut id=\"aus\" visibleSqlCommand=\"select 0\" /><shortcut id=\"an\" visibleSqlCommand=\"select 1\" /><shortcut id=\"immer\" />", null);
			try
			{
				Exception e;
				ShortCutInfo[] shortcuts = fx.Remote.GetShortCuts(info.Name, out e);
				Assert.Equal(new[] { false, true, true }, new[] { "aus", "an", "immer" }.Select(n => shortcuts.Single(s => s.Name == n).Visible));
			}
			finally
			{
				fx.Remote.Disconnect(info.Name);
			}
		}

		[Fact]
		public void TheLastBackupWarnsAfterFourAndFailsAfterSevenDays()
		{
			InstanceInfo info = ConnectWithModule("", null);
			try
			{
				// Collects the types of those shortcuts whose description mentions
				// "Datensicherung".
				Func<ShortCutType[]> status = () =>
				{
					Exception e;
					return fx.Remote.GetShortCuts(info.Name, out e).Where(s => s.Description != null && s.Description.Contains("Datensicherung")).Select(s => s.Type).ToArray();
				};
				Assert.Equal(new[] { ShortCutType.ServiceException }, status()); // no backup at all
				// Each case replaces the Backups table with one backup N days old. 8 days gives
				// ServiceException, 5 gives ServiceWarning and 3 gives none, which matches a
				// warning after four days and a failure after seven.
				using (DBCon con = fx.Connect())
					foreach (var c in new[] { Tuple.Create(-8, new[] { ShortCutType.ServiceException }), Tuple.Create(-5, new[] { ShortCutType.ServiceWarning }), Tuple.Create(-3, new ShortCutType[0]) })
					{
						Client2Fixture.Execute(con, "delete from Core.dbo.Backups; insert into Core.dbo.Backups (Name, Type, Start, Finish) values ('b', 'B', @v, @v)", DateTime.Now.AddDays(c.Item1));
						Assert.Equal(c.Item2, status());
					}
			}
			finally
			{
				fx.Remote.Disconnect(info.Name);
			}
		}
	}
}
