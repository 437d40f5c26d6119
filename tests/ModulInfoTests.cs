/*
 * Builds a fresh instance per test. The constructor points SQLSTANDIN_ROOT and XDG_DATA_HOME at a
 * temp folder, starts AppEnv, runs setup, loads the Core, Module and DistributeClients scripts
 * with the CLR and DataPath settings, then installs the module through Admin.exe. The test reads
 * the module's row, builds a ModulInfoAction and drives its window with two timers: one reads the
 * temporary manual copy and closes the error box, the other records the window's texts and clicks
 * the list and the action link. Dispose clears the command queue, ends AppEnv, restores the
 * environment and removes the service and folder.
 */
using System;
using System.ComponentModel.Design;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using RaldaRix.Admin;
using RaldaRix.Admin.Commands.Module;
using RaldaRix.Admin.Instance;
using RaldaRix.Core;
using RaldaRix.Core.Data;
using RaldaRix.Core.Stuff;
using Xunit;

namespace Tests
{
	/// <summary>"Info" on a product line of the overview: ModulInfoWindow for Terminplaner, installed by `module ~ Install` of
	/// bin/Admin.exe on an instance of the SQL Server stand-in in folders of the test's own.</summary>
	[Collection("AppEnv")]
	public class ModulInfoTests : IDisposable
	{
		private static readonly string bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "bin"));
		/// <summary>
		/// One folder per test, so each test's registry, instance files and data stay separate.
		/// </summary>
		private readonly string dir = Path.Combine(Path.GetTempPath(), "mi" + Guid.NewGuid().ToString("N"));
		private readonly Guid guid = new Guid("E491CA78-9C3F-4CA0-9416-AE71CB4137B1");
		private readonly string oldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

		public ModulInfoTests()
		{
			// Set in this process so the in-process connection finds the same instance files as
			// the child processes, which Instances.Run points there too.
			Environment.SetEnvironmentVariable("SQLSTANDIN_ROOT", Path.Combine(dir, "sql"));
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(dir, "home"));
			// A unique application name keeps each test's AppEnv settings apart.
			AppEnv.Init("AdminTest" + Guid.NewGuid().ToString("N"), "1.1", new AppData(new AppDataFiles()));
			Instances.Run(bin, dir, "SQLEXPR_GER.exe", "/Q /ACTION=Install /INSTANCENAME=CKTWHEALTH /SECURITYMODE=SQL /SAPWD=geheim /ADDCURRENTUSERASSQLADMIN /IACCEPTSQLSERVERLICENSETERMS");
			string root = Path.Combine(bin, "..", "samples", "packages");
			// Instances.Sql splits each script at its GO lines; the DataPath folder is created
			// first so ConfigSet gets its full path.
			using (DBCon con = Instances.Connect())
				Instances.Sql(con, new[] { "Core", "Module", "DistributeClients" }.Select(p => File.ReadAllText(Path.Combine(root, p, "all.sql")))
					.Concat(new[] { "exec sp_configure 'clr enabled', 1; reconfigure", "exec Core.dbo.ConfigSet 'DataPath', '" + Directory.CreateDirectory(Path.Combine(dir, "db")).FullName + "'" }).ToArray());
			Instances.Run(bin, dir, "Admin.exe", "--quiet --command module ~ Install " + guid + " --internal --nobackup --search \"" + Path.Combine(bin, "Data") + "\"");
		}

		public void Dispose()
		{
			CommandLoop.PrepareRestart(false); // leert die Warteschlange
			AppEnv.Done();
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldDataHome);
			Environment.SetEnvironmentVariable("SQLSTANDIN_ROOT", null);
			Instances.StopAndDelete(bin, dir, "MSSQL$CKTWHEALTH");
		}

		[Fact]
		public void InfoListsVersionManualAndActionWhoseLinkQueuesModaction()
		{
			// the instance is not in this process's registry: it is reached as a remote one, as the Windows user
			var sp = new ServiceContainer();
			sp.AddService(typeof(LogFile), new LogFile(Path.Combine(dir, "admin.log")));
			using (var inst = new ServerInstance(sp, Environment.MachineName + "\\CKTWHEALTH", null, ServerReadState.None))
			{
				inst.LoginType = LoginType.Integrated;
				ModulInfoAction info;
				using (DbCommand cmd = inst.Connection.CreateCommand("select Name, Beschreibung, Version, ScriptVersion, Datum, Icon from Module.dbo.Modul where ID = @guidID"))
				{
					inst.Connection.AddParameter(cmd, "@guidID", DbType.Guid, 0, ParameterDirection.Input, guid);
					using (DbDataReader r = cmd.ExecuteReader())
					{
						// Read's result is not checked, so if the install failed the GetString
						// calls throw instead.
						r.Read();
						info = new ModulInfoAction(inst, guid, r.GetString(0), r.GetString(1), new Version(r.GetString(2)), r.GetInt32(3), r.GetDateTime(4), (byte[])r.GetValue(5));
					}
				}

				CommandLoop.AddCommand("overview"); // the window is opened from the overview, which Program.Main queues by its name
				// This empties the queue, so at the end the same call returns only the command
				// queued by the link.
				CommandLoop.PrepareRestart(false);
				string sShown = null, sText = null;
				// Windows Forms timers tick on the UI thread only while a message loop runs, which
				// must be the case while AddCommand shows the window.
				using (var tBox = new Timer { Interval = 100 })
				using (var t = new Timer { Interval = 100 })
				{
					// Mono starts no program for the manual: while the code's error box ("Access denied") shows, the double-click's
					// copy loaded through Core.dbo.FileLoad is read; closing the box deletes it
					tBox.Tick += (s, e) =>
					{
						Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
						if (box == null)
							return;
						// The newest tmp*.Handbuch.txt in the temp folder is taken as the copy
						// just written by the double-click.
						sText = File.ReadAllText(new DirectoryInfo(Path.GetTempPath()).GetFiles("tmp*.Handbuch.txt").OrderBy(f => f.LastWriteTimeUtc).Last().FullName);
						box.Close();
					};
					tBox.Start();
					t.Tick += (s, e) =>
					{
						ModulInfoWindow wnd = Application.OpenForms.OfType<ModulInfoWindow>().FirstOrDefault(f => f.Visible);
						if (wnd == null || sShown != null)
							return;
						ListBox lst = wnd.Controls.OfType<ListBox>().Single();
						sShown = String.Join("|", wnd.Controls.OfType<Label>().Where(l => l.Text.StartsWith("Version")).Select(l => l.Text.Substring(0, 29))
							.Concat(lst.Items.Cast<DataRowView>().Select(r => Path.GetFileName((string)r["FullPath"])))
							.Concat(wnd.Controls.OfType<LinkLabel>().Select(l => l.Text)));
						lst.SelectedIndex = 0;
						typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(lst, new object[] { EventArgs.Empty });
						LinkLabel link = wnd.Controls.OfType<LinkLabel>().First(l => l.Tag != null);
						typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
					};
					t.Start();
					Assert.True(info.AddCommand(null));
				}
				Assert.Equal("Version 1.0.0.0 / Skript 0.01|Handbuch.txt|&Zurück|Erledigte Termine löschen", sShown);
				Assert.Equal(File.ReadAllText(Path.Combine(bin, "..", "samples", "modules", "Terminplaner", "Handbuch.txt")), sText);
				// The link queued modaction with machine\instance, the GUID, the action name and
				// an empty argument, returned here as the restart command line.
				Assert.Equal(" --command modaction " + Environment.MachineName + "\\CKTWHEALTH " + guid + " bereinigen \"\"", CommandLoop.PrepareRestart(false));
			}
		}
	}
}
