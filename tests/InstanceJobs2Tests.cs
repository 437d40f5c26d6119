using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using RaldaRix.Admin;
using RaldaRix.Admin.Commands.Instance;
using RaldaRix.Admin.Overview;
using RaldaRix.Admin.UI;
using RaldaRix.Core;
using RaldaRix.Core.Data;
using Xunit;
using ZENVEVO.Controls;

namespace Tests
{
	/// <summary>One instance of the SQL Server stand-in with the system modules' scripts for the class, in folders of its own.</summary>
	public sealed class InstanceJobs2Fixture : IDisposable
	{
		/// <summary>
		/// The bin folder two levels above the test binaries; samples lies beside it.
		/// </summary>
		public static readonly string Bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "bin"));
		public readonly string Dir = Path.Combine(Path.GetTempPath(), "inst3" + Guid.NewGuid().ToString("N"));

		public InstanceJobs2Fixture()
		{
			Environment.SetEnvironmentVariable("SQLSTANDIN_ROOT", Path.Combine(Dir, "sql"));
			// sa gets an empty password and the current user is added as admin; Dispose also stops
			// SQLBrowser, which the networking test sets to start automatically.
			Instances.Run(Bin, Dir, "SQLEXPR_GER.exe", "/Q /ACTION=Install /INSTANCENAME=CKTWHEALTH /SECURITYMODE=SQL /SAPWD=\"\" /ADDCURRENTUSERASSQLADMIN /IACCEPTSQLSERVERLICENSETERMS");
			string root = Path.Combine(Bin, "..", "samples", "packages");
			// The three package scripts are joined with GO into one batch string, followed by two
			// more batches.
			Sql(String.Join("\nGO\n", new[] { "Core", "Module", "DistributeClients" }.Select(p => File.ReadAllText(Path.Combine(root, p, "all.sql")))),
				"exec sp_configure 'clr enabled', 1; reconfigure",
				"exec Core.dbo.ConfigSet 'BackupPath', '" + Path.Combine(Dir, "backup") + "'");
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("SQLSTANDIN_ROOT", null);
			Instances.StopAndDelete(Bin, Dir, "MSSQL$CKTWHEALTH", "SQLBrowser");
		}

		public object Sql(params string[] batches)
		{
			// Tests cast the result to the selected value for one-value selects.
			using (DBCon con = Instances.Connect())
				return Instances.Sql(con, batches);
		} // func Sql
	} // class InstanceJobs2Fixture

	/// <summary>Networking, SQL Server upgrade, properties, an interrupted action, database repair and the last error: child programs in quiet mode, the pages in this process through CommandLoop.</summary>
	[Collection("AppEnv")]
	public class InstanceJobs2Tests : IClassFixture<InstanceJobs2Fixture>, IDisposable
	{
		private readonly InstanceJobs2Fixture f;
		private readonly string oldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME"), oldProgramData = Environment.GetEnvironmentVariable("ProgramData");

		public InstanceJobs2Tests(InstanceJobs2Fixture f)
		{
			this.f = f;
			Environment.SetEnvironmentVariable("SQLSTANDIN_ROOT", Path.Combine(f.Dir, "sql"));
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(f.Dir, "inproc"));
			Environment.SetEnvironmentVariable("ProgramData", Path.Combine(f.Dir, "inproc")); // the archive of Global
			// A new app name for each test keeps the AppEnv data apart; Dispose calls Done.
			AppEnv.Init("AdminTest" + Guid.NewGuid().ToString("N"), "1.1", new AppData(new AppDataFiles()));
			AppEnv.Data.Values["UI\\Wizard\\Location"] = new Point(-1, -1);
			AppEnv.Data.Values["UI\\Wizard\\Dimension"] = new Point(640, 480);
		}

		public void Dispose()
		{
			CommandLoop.PrepareRestart(false); // leert die Warteschlange
			AppEnv.Done();
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldDataHome);
			Environment.SetEnvironmentVariable("ProgramData", oldProgramData);
		}

		/// <summary>
		/// Flattens every descendant control, each parent before its children.
		/// </summary>
		private static Control[] All(Control c) { return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x))).ToArray(); }
		/// <summary>
		/// Reads a private instance field by name; a missing name throws.
		/// </summary>
		private static T Field<T>(Control c, string name) { return (T)c.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(c); }

		/// <summary>Runs the command as Program.Main does: act sees each page once, "Weiter" goes on; gives the texts of the last page, which "Fertig stellen" closes.</summary>
		private static string Wizard(Action<WizardPanel> act, string cmd, params string[] args)
		{
			string last = null;
			var seen = new HashSet<WizardPanel>();
			using (var t = new Timer { Interval = 200 })
			{
				// Ticks run on the UI thread every 200 ms while CommandLoop.Run shows the wizard.
				t.Tick += (s, e) =>
				{
					Form frm = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.GetType().Name == "frmWizard" && x.Visible);
					WizardPanel page = frm == null ? null : All(frm).OfType<WizardPanel>().FirstOrDefault();
					if (page == null)
						return;
					// seen makes act run once per page, before any click leaves it, so values it
					// sets are taken along by Weiter.
					if (seen.Add(page))
						act(page);
					// Only enabled buttons count, so a page that is still busy is waited on.
					Button[] b = frm.Controls.OfType<Button>().Where(x => x.Enabled).ToArray();
					Button finish = b.FirstOrDefault(x => x.Text == "&Fertig stellen");
					if (finish != null)
					{
						// The texts of all controls of the last page, joined by |, are kept before
						// Fertig stellen closes it; last stays null if the wizard never gets
						// there.
						last = String.Join("|", All(page).Select(c => c.Text));
						finish.PerformClick();
					}
					else
						b.FirstOrDefault(x => x.Text == "&Weiter >")?.PerformClick();
				};
				t.Start();
				CommandLoop.AddCommand(cmd, args);
				CommandLoop.Run();
			}
			return last;
		} // func Wizard

		private static string Reg(string key, string name)
		{
			return XDocument.Load(Path.Combine(key, "values.xml")).Descendants("value").Single(v => (string)v.Attribute("name") == name).Value;
		} // func Reg

		[Fact]
		public void NetworkingWritesTcpAndBrowserSettingsBeforeTheFirewallStep()
		{
			Instances.Run(InstanceJobs2Fixture.Bin, f.Dir, "Admin.exe", "--quiet --command networking ~ true 6511 true");

			string lm = Path.Combine(f.Dir, "reg", "LocalMachine");
			// The instance's folder name starts with mssql and ends in .cktwhealth; Single
			// requires exactly one match.
			string tcp = Path.Combine(Directory.GetDirectories(Path.Combine(lm, "software", "microsoft", "microsoft sql server"), "mssql*.cktwhealth").Single(), "mssqlserver", "supersocketnetlib", "tcp");
			Assert.Equal("1", Reg(tcp, "Enabled"));
			// Joined, so one check proves a fixed port and an empty dynamic port.
			Assert.Equal("6511|", Reg(Path.Combine(tcp, "ipall"), "TcpPort") + "|" + Reg(Path.Combine(tcp, "ipall"), "TcpDynamicPorts"));
			// Start 2 sets the browser service to start automatically.
			Assert.Equal("2", Reg(Path.Combine(lm, "system", "currentcontrolset", "services", "sqlbrowser"), "Start"));
		}

		[Fact]
		public void UpgradeRaisesTheVersionAfterABackupAndNoMoreUpgradeIsOffered()
		{
			Version before = new Version((string)f.Sql("select SERVERPROPERTY('ProductVersion')"));
			// The version before the run must still allow an upgrade.
			Assert.True(SqlServerUpgradeTask.IsVersionAllowed(before));

			Instances.Run(InstanceJobs2Fixture.Bin, f.Dir, "Admin.exe", "--quiet --command ugradesqlserv ~ --search \"" + Path.Combine(InstanceJobs2Fixture.Bin, "Data", "Upgrade") + "\"");

			Version after = new Version((string)f.Sql("select SERVERPROPERTY('ProductVersion')"));
			Assert.True(after > before, after.ToString());
			// The backup goes into the BackupPath that the fixture set.
			Assert.True(File.Exists(Path.Combine(f.Dir, "backup", "SqlUpgrade.mbakz")));
			Assert.False(SqlServerUpgradeTask.IsVersionAllowed(after));
		}

		[Fact]
		public void PropertiesShowTheConfigurationAndWriteAChange()
		{
			string shown = null;
			Wizard(p =>
			{
				if (p is PropertiesPanel)
				{
					// Read and changed on the first visit, before Weiter, so the change is written
					// when the wizard ends.
					shown = Field<TextBox>(p, "txtBackupPath").Text;
					Field<TextBox>(p, "txtDisplayName").Text = "Praxis Mitte";
				}
			}, "instprops", "~");

			// The page shows the backup path from Core's configuration.
			Assert.Equal(Path.Combine(f.Dir, "backup"), shown);
			Assert.Equal("Praxis Mitte", f.Sql("select Value from Core.dbo.Config where ID = 'DisplayName'"));
		}

		[Fact]
		public void IgnoreInteruptedActionShowsTheReasonAndClearsTheFlag()
		{
			// Marks an admin action as unfinished, which gives the command its reason.
			f.Sql("exec Core.dbo.ConfigSet 'InAdminOperation', 'true'");
			string[] reasons = null;
			Wizard(p =>
			{
				if (p is IgnoreInteruptedActionPanel)
					reasons = All(p).OfType<ListView>().Single().Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
			}, "IgnoreInteruptedActionCommand", "~");

			Assert.Equal(new[] { "Eine Aktion des Administrators wurde nicht abgeschlossen." }, reasons);
			Assert.Equal("false", f.Sql("select Value from Core.dbo.Config where ID = 'InAdminOperation'"));
		}

		[Fact]
		public void RepairOfAnOfflineDatabaseRunsCheckdbAndBringsItBack()
		{
			// Taken offline, so the repair page has an offline state to show.
			f.Sql("alter database DistributeClients set offline");
			string state = null;
			string end = Wizard(p =>
			{
				if (p is DatabaseRepairPanel)
					state = Field<TextBox>(p, "statusTextBox").Text;
			}, "DatabaseRepairCommand", "~", "DistributeClients");

			Assert.Equal("Offline", state);
			// end is the last page's text, which includes the CHECKDB result.
			Assert.Contains("CHECKDB found 0 allocation errors and 0 consistency errors in database 'DistributeClients'.", end);
			Assert.Equal("ONLINE", f.Sql("select state_desc from sys.databases where name = 'DistributeClients'"));
			Assert.Equal("MULTI_USER", f.Sql("select user_access_desc from sys.databases where name = 'DistributeClients'"));
		}

		[Fact]
		public void ShowErrorShowsTheErrorThatTheOverviewMet()
		{
			// With CLR off, the overview meets the error that Fehler anzeigen then shows.
			f.Sql("exec sp_configure 'clr enabled', 0; reconfigure");
			PUExceptionBox.MessageLevel level = PUExceptionBox.MessageLevelDefault;
			PUExceptionBox.MessageLevelDefault = level | PUExceptionBox.MessageLevel.WriteLog; // the box's text also goes to its log
			try
			{
				using (var t = new Timer { Interval = 200 })
				{
					// Each tick handles whichever of the overview and the error box is visible: on
					// the overview it queues the Fehler anzeigen action, and either window is then
					// closed so the loop goes on.
					t.Tick += (s, e) =>
					{
						Form frm = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Visible && (x is OverviewWindow || x.Text == PUExceptionBox.Caption));
						if (frm is OverviewWindow)
							frm.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>().Select(i => (i.Tag as CommandView)?.Action).Single(a => a?.Title == "Fehler anzeigen").AddCommand(frm);
						frm?.Close();
					};
					t.Start();
					CommandLoop.AddCommand("showexception"); // without a message too: a box without text
					CommandLoop.AddCommand("overview", ".\\CKTWHEALTH"); // not registered in this process: found as a remote instance
					CommandLoop.Run();
				}
			}
			finally
			{
				PUExceptionBox.MessageLevelDefault = level;
				// Turned back on for the other tests that share the instance.
				f.Sql("exec sp_configure 'clr enabled', 1; reconfigure");
			}
			// The log lies under the inproc folder that XDG_DATA_HOME points to.
			Assert.Contains("Die CLR-Integration des SQL Servers ist nicht aktiviert (clr enabled = False).", File.ReadAllText(Path.Combine(f.Dir, "inproc", PUExceptionBox.Caption, PUExceptionBox.Caption + ".log")));
		}
	}
}
