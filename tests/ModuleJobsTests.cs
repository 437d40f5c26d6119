using System;
using System.Data.Common;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using RaldaRix.Admin;
using RaldaRix.Admin.Commands.Module;
using RaldaRix.Admin.Instance;
using RaldaRix.Admin.UI;
using RaldaRix.Core;
using RaldaRix.Core.Data;
using Xunit;

namespace Tests
{
	/// <summary>An instance of the SQL Server stand-in with its system modules (`instcheck`) and the sample modules in two
	/// search folders of its own: v10 (Terminplaner 1.0, Laborbuch 1.0), v11 (Terminplaner 1.1 of bin/Web).</summary>
	public sealed class ModuleJobsInstance : IDisposable
	{
		public static readonly string Bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "bin"));
		public readonly string Dir = Path.Combine(Path.GetTempPath(), "modjobs" + Guid.NewGuid().ToString("N"));

		public ModuleJobsInstance()
		{
			Environment.SetEnvironmentVariable("SQLSTANDIN_ROOT", Path.Combine(Dir, "sql"));
			Run("SQLEXPR_GER.exe", "/Q /ACTION=Install /INSTANCENAME=CKTWHEALTH /SECURITYMODE=SQL /SAPWD=\"\" /ADDCURRENTUSERASSQLADMIN /IACCEPTSQLSERVERLICENSETERMS");
			Run("sc.exe", "create DorleNo_Cron binPath= Admin.Cron.exe start= auto");
			Run("Admin.exe", String.Format("--command instcheck CKTWHEALTH False \"{0}/Data\" \"{0}/Log\" \"{0}/Backup\" --quiet --search \"{1}\"", Path.Combine(Dir, "paths"), Path.Combine(Bin, "Data")));
			Directory.CreateDirectory(Path.Combine(Dir, "v10"));
			Directory.CreateDirectory(Path.Combine(Dir, "v11"));
			File.Copy(Path.Combine(Bin, "Data", "Terminplaner.mix"), Path.Combine(Dir, "v10", "Terminplaner.mix"));
			File.Copy(Path.Combine(Bin, "Data", "Laborbuch.mix"), Path.Combine(Dir, "v10", "Laborbuch.mix"));
			File.Copy(Path.Combine(Bin, "Web", "Data", "Terminplaner.mix"), Path.Combine(Dir, "v11", "Terminplaner.mix"));
		} // ctor

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("SQLSTANDIN_ROOT", null);
			Instances.StopAndDelete(Bin, Dir, "DorleNo_Cron", "MSSQL$CKTWHEALTH");
		} // proc Dispose

		/// <summary>Runs a program of bin/ with the registry, SQL Server stand-in and settings of the instance's folder.</summary>
		public void Run(string program, string arguments)
		{
			var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, program) + "\" " + arguments) { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = Bin };
			psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Dir, "reg");
			psi.EnvironmentVariables["SQLSTANDIN_ROOT"] = Path.Combine(Dir, "sql");
			psi.EnvironmentVariables["ProgramData"] = Path.Combine(Dir, "cdata");
			psi.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(Dir, "chome");
			psi.EnvironmentVariables["MONO_IOMAP"] = "all";
			psi.EnvironmentVariables["PATH"] = Bin + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
			using (var p = Process.Start(psi))
			{
				p.BeginOutputReadLine(); // not to the end: instcheck starts Admin.Client.exe, which keeps the output open
				Assert.True(p.WaitForExit(180000), program + " " + arguments);
			}
		} // proc Run

		/// <summary>Names of Module.dbo.Modul, ordered.</summary>
		public string Modules(string sql = "select group_concat(Name, ',') from (select Name from Modul where Hidden = 0 order by Name)")
		{
			using (DbConnection con = DbProviderFactories.GetFactory("Mono.Data.Sqlite").CreateConnection())
			{
				con.ConnectionString = "Data Source=" + Path.Combine(Dir, "sql", "CKTWHEALTH", "Module.db");
				con.Open();
				using (DbCommand cmd = con.CreateCommand())
				{
					cmd.CommandText = sql;
					return Convert.ToString(cmd.ExecuteScalar());
				}
			}
		} // func Modules
	} // class ModuleJobsInstance

	/// <summary>The module wizard, `module ... --internal` and the archive commands on one instance;
	/// each test leaves the instance with its system modules only.</summary>
	[Collection("AppEnv")]
	public class ModuleJobsTests : IClassFixture<ModuleJobsInstance>, IDisposable
	{
		private const string terminplaner = "E491CA78-9C3F-4CA0-9416-AE71CB4137B1";
		private const string laborbuch = "A51D3196-FBCB-49F0-A29B-C6CB798379FB";
		private readonly ModuleJobsInstance inst;
		private readonly string oldProgramData = Environment.GetEnvironmentVariable("ProgramData");
		private readonly string oldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

		public ModuleJobsTests(ModuleJobsInstance inst)
		{
			this.inst = inst;
		}

		public void Dispose()
		{
			CommandLoop.PrepareRestart(false);
			AppEnv.Done();
			Environment.SetEnvironmentVariable("ProgramData", oldProgramData);
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldDataHome);
		}

		/// <summary>The admin program in this process, with the search folders in its settings (`Update\Path`).</summary>
		private void InitAdmin(params string[] searchFolders)
		{
			string run = Path.Combine(inst.Dir, Guid.NewGuid().ToString("N"));
			Environment.SetEnvironmentVariable("ProgramData", Path.Combine(run, "data"));
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(run, "home"));
			AppEnv.Init("AdminJobs", "1.1", new AppData(new AppDataFiles()));
			AppEnv.Data.Values["UI\\Wizard\\Location"] = new Point(-1, -1);
			AppEnv.Data.Values["UI\\Wizard\\Dimension"] = new Point(520, 420);
			foreach (string folder in searchFolders)
				AddSearchPath(folder);
		} // proc InitAdmin

		private void AddSearchPath(string folder)
		{
			AppDataSectionInstance s = AppEnv.Data.Sections["Update"].Sections["Path"].Add(Guid.NewGuid().ToString("N"));
			s.Values["value"] = Path.Combine(inst.Dir, folder);
			s.Values["enabled"] = true;
		} // proc AddSearchPath

		/// <summary>Runs a command as Program.Main does; each new wizard page goes through onPage once, then "Weiter";
		/// a question is answered "Yes"; the last page (its labels are returned) is closed with "Fertig stellen".</summary>
		private static string RunCommand(Action<Control> onPage, params string[] cmd)
		{
			string sPage = null;
			Control last = null, clicked = null;
			using (Timer t = new Timer { Interval = 100 })
			{
				t.Tick += (s, e) =>
				{
					Button yes = Application.OpenForms.Cast<Form>().SelectMany(f => f.Controls.OfType<Button>()).FirstOrDefault(b => b.Text.Replace("&", "") == "Yes");
					if (yes != null)
					{
						yes.PerformClick();
						return;
					}
					Form frm = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "frmWizard");
					Control page = frm?.Controls.OfType<Panel>().SelectMany(p => p.Controls.OfType<WizardPanel>()).FirstOrDefault();
					if (page == null)
						return;
					if (page != last)
						onPage(last = page);
					Button next = frm.Controls.OfType<Button>().First(b => b.Text == "&Weiter >");
					Button finish = frm.Controls.OfType<Button>().First(b => b.Text == "&Fertig stellen");
					if (next.Enabled && page != clicked)
					{
						clicked = page;
						frm.BeginInvoke((Action)next.PerformClick); // after the tick: Mono fires no tick while one runs (a question of the page)
					}
					else if (finish.Enabled && !next.Enabled)
					{
						sPage = String.Join("|", page.Controls.OfType<Label>().Select(l => l.Text));
						finish.PerformClick();
					}
				};
				t.Start();
				CommandLoop.AddCommand(cmd[0], cmd.Skip(1).ToArray());
				CommandLoop.Run();
			}
			return sPage;
		} // func RunCommand

		/// <summary>Checks or unchecks products in ModulUpdateInstallPanel as a click does; returns the listed names.</summary>
		private static string[] Choose(Control page, bool lCheck, params string[] names)
		{
			TreeView tvw = page.Controls.OfType<TreeView>().Single();
			foreach (TreeNode tn in tvw.Nodes.Cast<TreeNode>().Where(n => names.Contains(n.Text)))
			{
				tn.Checked = lCheck;
				typeof(TreeView).GetMethod("OnAfterCheck", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tvw, new object[] { new TreeViewEventArgs(tn, TreeViewAction.ByMouse) });
			}
			return tvw.Nodes.Cast<TreeNode>().Select(n => n.Text + (n.Checked ? "+" : "")).ToArray();
		} // func Choose

		[Fact]
		public void TheWizardInstallsTwoModulesThenRemovesOneAfterTheConfirmationAndUpdatesTheOther()
		{
			InitAdmin(Path.Combine(ModuleJobsInstance.Bin, "Data")); // with the system packages the wizard needs
			string[] listed = null;
			var lists = new System.Collections.Generic.List<string>();
			Func<bool, string[], Action<Control>> choose = (lCheck, names) => p =>
			{
				if (p is ModulUpdateInstallPanel)
					listed = Choose(p, lCheck, names);
				else if (p is RemoveInfoPanel || p is UpdateInfoPanel)
				{
					lists.Add(p.GetType().Name + ":" + String.Join(",", p.Controls.OfType<DataGridView>().Single().Rows.Cast<DataGridViewRow>().Select(r => r.Cells[1].Value)));
					if (p is RemoveInfoPanel)
						p.Controls.OfType<CheckBox>().Single().Checked = true; // the warning read
				}
			};
			RunCommand(choose(true, new[] { "Terminplaner", "Laborbuch" }), "module", "~");
			Assert.Equal(new[] { "Client-Verteilung+", "Core+", "Laborbuch+", "Modulverwaltung+", "Praxisstatistik - keine Lizenz", "Terminplaner+" }, listed);
			Assert.Equal("Laborbuch,Terminplaner", inst.Modules());

			AddSearchPath("v11"); // Terminplaner 1.1: the wizard also updates it
			RunCommand(choose(false, new[] { "Laborbuch" }), "module", "~");
			Assert.Equal(new[] { "RemoveInfoPanel:Laborbuch", "UpdateInfoPanel:Terminplaner" }, lists);
			Assert.Equal("Terminplaner 1.1.0.0", inst.Modules("select Name || ' ' || Version from Modul where Hidden = 0"));
			Assert.False(File.Exists(Path.Combine(inst.Dir, "paths", "Data", "Laborbuch.mdf"))); // unins.sql dropped its database

			RunCommand(choose(false, new[] { "Terminplaner" }), "module", "~");
			Assert.Equal("", inst.Modules());
		}

		[Fact]
		public void ModuleActionsRunOnlyInternalAndTheScriptsFromTheInstalledVersionOn()
		{
			var e = Assert.Throws<Exception>(() => new ModulCommand("~", false) { Action = ModulAction.Install, Moduls = new[] { new Guid(terminplaner) } }.Run());
			Assert.Equal(typeof(ModulCommand).Assembly.GetType("RaldaRix.Admin.Properties.Resources").GetProperty("ErrorNoInternCommitted", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null), e.Message);

			string search = " --internal -q --nobackup --search \"" + Path.Combine(inst.Dir, "v10") + "\"";
			inst.Run("Admin.exe", "--command module ~ Install " + terminplaner + " " + laborbuch + search);
			Assert.Equal("Laborbuch,Terminplaner", inst.Modules());
			// $(dbfile): the database in the instance's DataPath; all.sql ran after 1.sql
			Assert.True(File.Exists(Path.Combine(inst.Dir, "paths", "Data", "Terminplaner.mdf")));
			Assert.Equal("1", inst.Modules("select count(*) from ModulBefehl where Name = 'bereinigen'"));

			// 1.1 from the second folder: only 2.sql runs (1.sql again would fail on its table)
			inst.Run("Admin.exe", "--command module ~ Update " + terminplaner + search + " \"" + Path.Combine(inst.Dir, "v11") + "\"");
			Assert.Equal("1.1.0.0 2", inst.Modules("select Version || ' ' || ScriptVersion from Modul where Name = 'Terminplaner'"));

			inst.Run("Admin.exe", "--command module ~ Remove " + terminplaner + " " + laborbuch + search);
			Assert.Equal("", inst.Modules());
			Assert.False(File.Exists(Path.Combine(inst.Dir, "paths", "Data", "Terminplaner.mdf")));
		}

		[Fact]
		public void TheArchiveCommandsUpdateExportCleanAndValidate()
		{
			InitAdmin("v10", "v11");
			Action<Control> none = p => { };
			RunCommand(none, "arcupd", "~", "Terminplaner", "Laborbuch");
			Assert.Equal("1.1.0.0", Global.Archive.Packages["Terminplaner", true].Version.ToString()); // the newest of both folders
			Assert.NotNull(Global.Archive.Packages["Laborbuch", false]);
			// the validate cache: one entry per file read, with its size
			var cache = AppEnv.Data.Sections["ValidateCache"].Sections.Where(s => !s.IsDefault).ToArray();
			Assert.Equal(3, cache.Length);
			Assert.All(cache, s => Assert.Equal(new FileInfo((string)s.Values["Path"]).Length, s.Values.GetInt64("Size")));

			string mix = Path.Combine(inst.Dir, "export.mix");
			RunCommand(none, "arcexp", mix, "false", "~", "Terminplaner");
			var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(ModuleJobsInstance.Bin, "Unmix.exe") + "\" \"" + mix + "\" -list") { UseShellExecute = false, RedirectStandardOutput = true };
			string list;
			using (Process p = Process.Start(psi))
			{
				list = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
			}
			Assert.Contains("all.sql", list);
			Assert.Contains("Terminplaner.Tasks.dll", list);
			Assert.DoesNotContain("Laborbuch", list);

			RunCommand(none, "arccls", "Laborbuch");
			Assert.Null(Global.Archive.Packages["Laborbuch", false]);
			Assert.NotNull(Global.Archive.Packages["Terminplaner", false]);

			string arc = Path.Combine(Global.ArchivePath, "Archive.mix");
			byte[] b = File.ReadAllBytes(arc);
			b[b.Length - 1] ^= 0xFF; // the last byte belongs to the last file of the archive
			File.WriteAllBytes(arc, b);
			Assert.Contains("Das lokale Archiv ist beschädigt.", RunCommand(none, "arcval", "true"));
		}
	}
}
