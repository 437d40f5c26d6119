/*
 * Tests the admin program's instance jobs. Some tests run setup, sc.exe and Admin.exe as mono
 * processes in a fresh temp folder through Instances.Run, then read the instance's SQLite files
 * under dir/sql with Scalar. Others call panels, helpers and checks in process, reaching
 * non-public members through reflection. Each process test stops its services and deletes its
 * folder in a finally block, so a failed assertion still cleans up.
 */
using System;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using RaldaRix.Admin.Commands.Instance;
using RaldaRix.Admin.Instance;
using RaldaRix.Admin.UI;
using RaldaRix.Core.Stuff;
using Xunit;

namespace Tests
{
	/// <summary>The instance jobs of the admin program.</summary>
	public class InstanceJobsTests
	{
		private static readonly string bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "bin"));

		/// <summary>
		/// Returns the exit code for the caller to check; Instances.Run itself fails the test when
		/// the process does not end within its wait.
		/// </summary>
		private static int Run(string dir, string program, string arguments) { return Instances.Run(bin, dir, program, arguments); }

		/// <summary>
		/// Opens the file through the Mono.Data.Sqlite provider factory and returns the first
		/// column of the first row, or null when the query yields no row.
		/// </summary>
		private static object Scalar(string file, string sql)
		{
			using (DbConnection con = DbProviderFactories.GetFactory("Mono.Data.Sqlite").CreateConnection())
			{
				con.ConnectionString = "Data Source=" + file;
				con.Open();
				using (DbCommand cmd = con.CreateCommand())
				{
					cmd.CommandText = sql;
					return cmd.ExecuteScalar();
				}
			}
		} // func Scalar

		[Fact]
		public void InstcheckInstallsTheSystemModules()
		{
			// The dashless GUID gives each run its own folder, so no registry or instance files
			// are shared between runs.
			string dir = Path.Combine(Path.GetTempPath(), "instcheck" + Guid.NewGuid().ToString("N"));
			try
			{
				Assert.Equal(0, Run(dir, "SQLEXPR_GER.exe", "/Q /ACTION=Install /INSTANCENAME=\"CKTWHEALTH\" /SECURITYMODE=SQL /SAPWD=\"\" /ADDCURRENTUSERASSQLADMIN /IACCEPTSQLSERVERLICENSETERMS"));
				Assert.Equal(0, Run(dir, "sc.exe", "create DorleNo_Cron binPath= Admin.Cron.exe start= auto"));
				string paths = Path.Combine(dir, "paths");
				Assert.Equal(0, Run(dir, "Admin.exe", String.Format("--command instcheck CKTWHEALTH False \"{0}/Data\" \"{0}/Log\" \"{0}/Backup\" --quiet --search \"{1}\"", paths, Path.Combine(bin, "Data"))));

				string instance = Path.Combine(dir, "sql", "CKTWHEALTH");
				Assert.True(new[] { "Core", "Module", "DistributeClients" }.All(db => File.Exists(Path.Combine(instance, db + ".db"))));
				// The data folder passed to instcheck is stored verbatim as DataPath in Core's
				// Config table.
				Assert.Equal(paths + "/Data", Scalar(Path.Combine(instance, "Core.db"), "select Value from Config where ID = 'DataPath'"));
				Assert.Equal("1.1.0.0", Scalar(Path.Combine(instance, "Core.db"), "select value from sys_extended_properties where name = 'Version'"));
				// Convert.ToInt64 keeps the comparison independent of the integer type the
				// provider boxes.
				Assert.Equal(1L, Convert.ToInt64(Scalar(Path.Combine(instance, "master.db"), "select value_in_use from sys_configurations where name = 'clr enabled'")));
				// The subquery sorts the hidden module names and group_concat joins them with
				// commas, so exactly these three must be hidden.
				Assert.Equal("Client-Verteilung,Core,Modulverwaltung", Scalar(Path.Combine(instance, "Module.db"), "select group_concat(Name) from (select Name from Modul where Hidden = 1 order by Name)"));
			}
			finally
			{
				Instances.StopAndDelete(bin, dir, "DorleNo_Cron", "MSSQL$CKTWHEALTH");
			}
		}

		[Fact]
		public void ServiceStopsAndStartsTheInstanceAndTheCronService()
		{
			string dir = Path.Combine(Path.GetTempPath(), "inst2" + Guid.NewGuid().ToString("N"));
			// Reads the second line of a service's .state file in the test's registry folder; the
			// file names are the lower-case service names.
			Func<string, string> state = name => File.ReadAllLines(Path.Combine(dir, "reg", "services", name + ".state"))[1];
			try
			{
				Assert.Equal(0, Run(dir, "SQLEXPR_GER.exe", "/Q /ACTION=Install /INSTANCENAME=\"CKTWHEALTH\" /SECURITYMODE=SQL /SAPWD=\"\" /IACCEPTSQLSERVERLICENSETERMS"));
				Assert.Equal(0, Run(dir, "sc.exe", "create DorleNo_Cron binPath= Admin.Cron.exe start= auto"));
				// The exit code is left unchecked, so only the state files show the effect; the
				// dot names the local machine.
				Run(dir, "Admin.exe", "--command service Stop \".\\CKTWHEALTH\" --quiet");
				Assert.Equal("1", state("mssql$cktwhealth"));
				Run(dir, "Admin.exe", "--command service Start \".\\CKTWHEALTH\" --quiet");
				Assert.Equal("4", state("mssql$cktwhealth"));
				Assert.Equal("4", state("dorleno_cron"));
			}
			finally
			{
				Instances.StopAndDelete(bin, dir, "DorleNo_Cron", "MSSQL$CKTWHEALTH");
			}
		}

		[Fact]
		public void PathProposalIsTheFixedDriveWithMostFreeSpaceOfAtLeast4GB()
		{
			// Fixed drives with at least 4 GB free (4L << 30 = 4,294,967,296 bytes), roomiest
			// first; the long literal keeps the shift out of int range.
			var ok = DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed && d.AvailableFreeSpace >= 4L << 30).OrderByDescending(d => d.AvailableFreeSpace).ToArray();
			using (var panel = new SystemPathPanelEasy())
			{
				// Init is non-public on WizardPanel, so reflection calls it with a null first
				// argument and a CheckTask.
				typeof(WizardPanel).GetMethod("Init", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(panel, new object[] { null, new CheckTask("x", null, null, null) });
				Func<string, Control> field = name => (Control)typeof(SystemPathPanelEasy).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(panel);
				Assert.Equal(ok.Length, ((ListView)field("lstDrives")).Items.Count);
				// The proposal is a fixed folder name under the root of the roomiest drive; ok[0]
				// throws when no drive qualifies.
				Assert.Equal(Path.Combine(ok[0].RootDirectory.FullName, "LanvoTro"), field("txtDataDir").Text);
			}
		}

		[Fact]
		public void InstanceNameRules()
		{
			// Seventeen characters exceed the limit; the checks look for fragments of the German
			// messages, so they depend on those texts.
			Assert.Contains("16 Zeichen", Assert.Throws<WizardException>(() => CreateTask.CheckInstanceName(false, "ABCDEFGHIJKLMNOPQ")).Message);
			Assert.Contains("reserviert", Assert.Throws<WizardException>(() => CreateTask.CheckInstanceName(false, "Select")).Message);
			Assert.Contains("ungültige", Assert.Throws<WizardException>(() => CreateTask.CheckInstanceName(false, "1ABC")).Message);
			Assert.Contains("ungültige", Assert.Throws<WizardException>(() => CreateTask.CheckInstanceName(false, "AB-C")).Message);
			CreateTask.CheckInstanceName(false, "Praxis_2");
			// With true the checks are skipped: a leading digit and dashes pass.
			CreateTask.CheckInstanceName(true, "1-reserviert-aber-still");
		}

		[Fact]
		public void APortAfterTheMachineNameMeansItsDefaultInstance()
		{
			string machine, name;
			ServerInstance.SplitDataSourceName("srv,1433", out machine, out name);
			Assert.Equal("srv", machine);
			Assert.Equal("MSSQLServer", name);
		}

		[Fact]
		public void FreePortSearchSkipsAPortInUse()
		{
			var used = new TcpListener(IPAddress.Any, 0);
			used.Start();
			try
			{
				int port = ((IPEndPoint)used.LocalEndpoint).Port;
				// The search begins at the busy port and must return a higher one.
				Assert.True(Procs.GetFreeTcpPort(port) > port);
			}
			finally
			{
				used.Stop();
			}
		}

		[Fact]
		public void SetupExitCodeMessages()
		{
			MethodInfo translate = typeof(CreateTask).Assembly.GetType("RaldaRix.Admin.Helper.SqlServerHelper").GetMethod("TranslateSqlServerErrorCode");
			Func<uint, string> text = code => (string)translate.Invoke(null, new object[] { code });
			// Carriage returns are removed so either line ending matches.
			Assert.Equal("Der SQL Server konnte nicht installiert werden.\nDie nötigen Rechte fehlen.", text(0x84BE0007).Replace("\r", ""));
			Assert.StartsWith("Der Computer muss neu gestartet werden", text(0x00010BC2)); // 3010 in the low word
			Assert.Equal("", text(0x84B40001));
		}

		[Fact]
		public void RepairStatementsForEachOption()
		{
			// The closing bracket in the database name must appear doubled as ]] inside the
			// brackets of every statement, following T-SQL's quoting rule.
			var panel = new DatabaseRepairPanel(new DatabaseRepairTask(null, "srv\\x", new DatabaseState("Co]re", DatabaseState.DatabaseStates.Suspect)));
			using (var frm = new Form { Controls = { panel } })
			{
				frm.Show();
				Func<string, string> choose = name =>
				{
					RadioButton rb = All(panel).OfType<RadioButton>().Single(c => c.Name == name);
					// Unchecking first forces a real change of Checked even when the button is
					// already selected, so the text is rebuilt.
					rb.Checked = false;
					rb.Checked = true;
					// Line endings are normalized and doubled breaks collapsed before comparing.
					return All(panel).OfType<TextBox>().Single(c => c.Multiline).Text.Replace("\r\n", "\n").Replace("\n\n", "\n").Trim();
				};
				Assert.Equal("ALTER DATABASE [Co]]re] SET SINGLE_USER;\nDBCC CHECKDB ([Co]]re], REPAIR_ALLOW_DATA_LOSS);\nALTER DATABASE [Co]]re] SET ONLINE;\nALTER DATABASE [Co]]re] SET MULTI_USER;", choose("repairAllowDataLossButton"));
				Assert.Equal("ALTER DATABASE [Co]]re] SET SINGLE_USER;\nDBCC CHECKDB ([Co]]re], REPAIR_REBUILD);\nALTER DATABASE [Co]]re] SET ONLINE;\nALTER DATABASE [Co]]re] SET MULTI_USER;", choose("repairRebuildButton"));
				Assert.Equal("ALTER DATABASE [Co]]re] SET ONLINE;", choose("noRepairButton"));
				// Checking the single check box adds an EMERGENCY step first; choosing again
				// rebuilds the text with it.
				All(panel).OfType<CheckBox>().Single().Checked = true;
				Assert.StartsWith("ALTER DATABASE [Co]]re] SET EMERGENCY;\nALTER DATABASE [Co]]re] SET SINGLE_USER;", choose("repairRebuildButton"));
			}
		}

		/// <summary>
		/// Collects all descendants depth first, each child before its own children; the root
		/// itself is left out.
		/// </summary>
		private static Control[] All(Control c) { return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x))).ToArray(); }
	}
}
