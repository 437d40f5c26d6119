/*
 * Runs the admin program as a child process against a freshly installed database instance. It
 * checks backup, restore, cron job and service commands by their effects: files in the backup
 * folder, rows in the Core and Module tables, and the service state. The constructor installs and
 * starts the instance under a per-test folder, loads the packages' all.sql scripts, enables CLR
 * and sets the backup path; Dispose stops and deletes it. The two blocker tests instead call
 * SecureBackupTask.SingleConnectionBlocker in process and drive its dialog through WizardUI.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using RaldaRix.Admin.Commands.Backup;
using RaldaRix.Admin.UI;
using RaldaRix.Core.Data;
using Xunit;

namespace Tests
{
	/// <summary>Backup, restore and cron jobs of bin/Admin.exe (run as a child, as a user starts it) on an instance
	/// of the SQL Server stand-in with the system modules' scripts of samples/packages, in folders of the test's own.</summary>
	public class BackupTests : IDisposable
	{
		/// <summary>
		/// bin lies two folders above the test assembly.
		/// </summary>
		private static readonly string bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "bin"));
		private readonly string dir = Path.Combine(Path.GetTempPath(), "bak" + Guid.NewGuid().ToString("N"));
		private readonly string dataSource = Environment.MachineName + "\\CKTWHEALTH";
		/// <summary>
		/// ID of the cron definition the constructor inserts; the cronjob test uses it.
		/// </summary>
		private const string jobID = "8E1F6C36-2E0B-4C3B-9D7A-1B2C3D4E5F60";

		public BackupTests()
		{
			Environment.SetEnvironmentVariable("SQLSTANDIN_ROOT", Path.Combine(dir, "sql"));
			Run("SQLEXPR_GER.exe", "/Q /ACTION=Install /INSTANCENAME=CKTWHEALTH /SECURITYMODE=SQL /SAPWD=geheim /ADDCURRENTUSERASSQLADMIN /IACCEPTSQLSERVERLICENSETERMS");
			Run("sc.exe", "start MSSQL$CKTWHEALTH");
			string root = Path.Combine(bin, "..", "samples", "packages");
			// The three package scripts are joined by GO separators into one batch, followed by
			// the CLR setting, the backup path and the cron definition.
			Sql(String.Join("\nGO\n", new[] { "Core", "Module", "DistributeClients" }.Select(p => File.ReadAllText(Path.Combine(root, p, "all.sql")))),
				"exec sp_configure 'clr enabled', 1; reconfigure",
				"exec Core.dbo.ConfigSet 'BackupPath', '" + Path.Combine(dir, "backup") + "'",
				"insert into Module.dbo.CronDef (ID, Name, Description) values ('" + jobID + "', 'Aufräumen', 'Löscht alte Protokolle')");
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("SQLSTANDIN_ROOT", null);
			Instances.StopAndDelete(bin, dir, "MSSQL$CKTWHEALTH");
		}

		private string Run(string program, string args)
		{
			// Each child gets its own registry path, data home and path mapping inside the test
			// folder.
			var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(bin, program) + "\" " + args) { UseShellExecute = false, RedirectStandardOutput = true };
			psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(dir, "reg");
			psi.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(dir, "home");
			psi.EnvironmentVariables["MONO_IOMAP"] = "all";
			using (var p = Process.Start(psi))
			{
				// Output is read to the end before waiting, so a child that fills the pipe cannot
				// block. The 120-second wait fails the test instead of hanging it.
				string output = p.StandardOutput.ReadToEnd();
				Assert.True(p.WaitForExit(120000));
				return output;
			}
		}

		/// <summary>The admin program in quiet mode: no pages, errors only in its log.</summary>
		private void Admin(string args) { Run("Admin.exe", "--quiet --command " + args); }

		private DBCon Connect(string appName)
		{
			// Pooling=false makes each DBCon a separate connection, and Application Name is the
			// name the blocker dialog lists for it.
			return new DBCon("Provider=System.Data.SqlClient;Data Source=" + dataSource + ";Application Name=" + appName + ";Pooling=false;Initial Catalog=master;Integrated Security=true", true);
		}

		private object Sql(params string[] batches)
		{
			using (DBCon con = Connect("Admin_Test"))
				return Instances.Sql(con, batches);
		}

		[Fact]
		public void BackupMakesAFileThatUnmixListsAndTheLastBackup()
		{
			Admin("backup ~ Erstes \"Vor dem Test\"");

			// With -list -computer, Unmix prints lines the test searches for: an L> entry for each
			// database file and X> lines with the description and creation data.
			string list = Run("Unmix.exe", "\"" + Path.Combine(dir, "backup", "Erstes.mbakz") + "\" -list -computer");
			Assert.Contains("L>\"Core.db\"", list);
			Assert.Contains("L>\"Module.db\"", list);
			Assert.Contains("X>Description=Vor dem Test", list);
			Assert.Contains("X>Created=", list);
			// The newest finished, error-free row of type 'B' must carry the backup's name.
			Assert.Equal("Erstes", Sql("select top 1 Name from Core.dbo.Backups where Type = 'B' and Finish is not null and Error is null order by Start desc"));
		}

		[Fact]
		public void BackupToAFileTakesTheConfiguredFormat()
		{
			Sql("exec Core.dbo.ConfigSet 'BackupType', '.mbak.gz'");
			Directory.CreateDirectory(Path.Combine(dir, "out"));

			Admin("backup ~ \"" + Path.Combine(dir, "out", "a.mbak.gz") + "\""); // .mbak.gz stays, not read as .mbak
			Admin("backup ~ \"" + Path.Combine(dir, "out", "b.mbak") + "\"");

			// b.mbak is written as b.mbak.gz, because the configured BackupType decides the
			// format.
			Assert.Equal(new[] { "a.mbak.gz", "b.mbak.gz" }, Directory.GetFiles(Path.Combine(dir, "out")).Select(Path.GetFileName).OrderBy(f => f));
			Assert.Contains("L>\"Core.db\"", Run("Unmix.exe", "\"" + Path.Combine(dir, "out", "b.mbak.gz") + "\" -list -computer"));
			Assert.Empty(Directory.GetFiles(Path.Combine(dir, "backup"))); // moved out of the backup folder
		}

		[Fact]
		public void RestoreBringsBackTheBackedUpRows()
		{
			Admin("backup ~ Erstes");
			Sql("insert into DistributeClients.dbo.Clients (Computer, Version) values ('PC1', '1.0')");

			Admin("restore ~ Erstes");

			Assert.Equal(0, Sql("select count(*) from DistributeClients.dbo.Clients"));
			// The Backups table holds a 'B' row and then an 'R' row, in start order.
			Assert.Equal("B R", Sql("select group_concat(Type, ' ') from (select Type from Core.dbo.Backups order by Start)"));
		}

		/// <summary>
		/// ShowDialog calls a function the test supplies, so a test can act on the dialog or return
		/// a result itself.
		/// </summary>
		private sealed class WizardUI : IWizardUI
		{
			public Func<IWizardShowDialog, DialogResult> Show;
			public DialogResult ShowDialog(IWizardShowDialog oDialog) { return Show(oDialog); }
			public bool CanCancel { get; set; }
			public IntPtr Handle { get { return IntPtr.Zero; } }
		}

		[Fact]
		public void BlockerListsOtherConnectionsAndGoesOnOnceTheyClose()
		{
			string[] listed = null;
			using (DBCon con = Connect("Admin_Restore"))
			{
				// A second connection under another application name, so the blocker finds a
				// connection other than its own.
				DBCon other = Connect("Terminplaner");
				var ui = new WizardUI
				{
					Show = d =>
					{
						// A WinForms timer ticks every 200 ms on the dialog's message loop until
						// the blocked-connection dialog is open. It then records the list rows as
						// computer|application|user, closes the other connection and clicks retry.
						using (var t = new System.Windows.Forms.Timer { Interval = 200 })
						{
							t.Tick += (s, e) =>
							{
								Form f = Application.OpenForms.OfType<ConnectionBlockedDialog>().FirstOrDefault();
								if (f == null)
									return;
								t.Stop();
								listed = f.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>().Select(i => String.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(x => x.Text))).ToArray();
								other.Dispose();
								f.Controls.OfType<Button>().Single(b => b.Text == "&Wiederholen").PerformClick();
							};
							t.Start();
							return d.ShowDialog(null);
						}
					}
				};
				// The test expects this call to return once the other connection is closed and
				// retry is clicked.
				SecureBackupTask.SingleConnectionBlocker(null, con, ui);
			}
			Assert.Equal(new[] { Environment.MachineName + "|Terminplaner|" + Environment.UserDomainName + "\\" + Environment.UserName }, listed);
		}

		[Fact]
		public void BlockerEndsTheTaskOnCancel()
		{
			using (DBCon con = Connect("Admin_Restore"))
			using (Connect("Terminplaner"))
			{
				bool aborted = false;
				// On Cancel the test expects a ThreadAbortException. Running the blocker on its
				// own thread lets the test catch the abort and reset it.
				var t = new Thread(() =>
				{
					try { SecureBackupTask.SingleConnectionBlocker(null, con, new WizardUI { Show = d => DialogResult.Cancel }); }
					catch (ThreadAbortException) { aborted = true; Thread.ResetAbort(); }
				});
				t.Start();
				// Join with a 30-second timeout, so a blocker that never ends fails the test
				// instead of hanging it.
				Assert.True(t.Join(30000) && aborted);
			}
		}

		[Fact]
		public void CronJobIsActivatedAtATimeAndDeactivatedWithout()
		{
			// With a time such as 02:30, the job is activated and Barrier is set to that time
			// today; without a time, both Active and Barrier are cleared.
			Admin("cronjob ~ " + jobID + " 02:30");
			Assert.Equal(DateTime.Today.AddHours(2.5), Sql("select Barrier from Module.dbo.CronDef where Active = 1"));

			Admin("cronjob ~ " + jobID);
			Assert.Equal(0, Convert.ToInt32(Sql("select count(*) from Module.dbo.CronDef where Active = 1 or Barrier is not null")));
		}

		[Fact]
		public void ServiceStartsTheCronService()
		{
			// A service for Admin.Cron.exe; finally stops it, so it does not keep running after
			// the test.
			Run("sc.exe", "create DorleNo_Cron binPath= \"" + Path.Combine(bin, "Admin.Cron.exe") + "\"");
			try
			{
				Admin("service Start @DorleNo_Cron");
				Assert.Contains("RUNNING", Run("sc.exe", "query DorleNo_Cron"));
			}
			finally
			{
				Run("sc.exe", "stop DorleNo_Cron");
			}
		}
	}
}
