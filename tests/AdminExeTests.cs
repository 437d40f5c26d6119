/*
 * Tests the admin program's windows by queuing a command on CommandLoop and running the loop,
 * while a timer looks for the window the command should show, reads it and closes it so that the
 * loop can return. The constructor points ProgramData and XDG_DATA_HOME into a fresh temp folder
 * and starts AppEnv under a unique name, with wizard position and size values preset. Dispose
 * empties the command queue, ends AppEnv, restores XDG_DATA_HOME and deletes the folder.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using RaldaRix.Admin;
using RaldaRix.Admin.Overview;
using RaldaRix.Core;
using RaldaRix.Core.Data;
using Xunit;

namespace Tests
{
	/// <summary>The admin program's windows, driven through CommandLoop as Program.Main drives it.</summary>
	[Collection("AppEnv")]
	public class AdminExeTests : IDisposable
	{
		private readonly string dir = Path.Combine(Path.GetTempPath(), "adminexe" + Guid.NewGuid().ToString("N"));
		private readonly string oldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

		public AdminExeTests()
		{
			Environment.SetEnvironmentVariable("ProgramData", Path.Combine(dir, "programdata"));
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
			AppEnv.Init("AdminTest" + Guid.NewGuid().ToString("N"), "1.1", new AppData(new AppDataFiles()));
			AppEnv.Data.Values["UI\\Wizard\\Location"] = new Point(-1, -1);
			AppEnv.Data.Values["UI\\Wizard\\Dimension"] = new Point(640, 480);
		}

		public void Dispose()
		{
			CommandLoop.PrepareRestart(false); // leert die Warteschlange
			AppEnv.Done();
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldDataHome);
			Directory.Delete(dir, true);
		}

		/// <summary>Runs the command; the first window of type T that shows is read by read and closed.</summary>
		private static R RunUntil<T, R>(string sCmd, Func<T, R> read) where T : Form
		{
			R result = default(R);
			// This is a Windows Forms timer, so Tick runs on the test thread, the one that calls
			// CommandLoop.Run and shows the windows.
			using (Timer t = new Timer { Interval = 100 })
			{
				t.Tick += (s, e) =>
				{
					T frm = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
					if (frm != null)
					{
						// The timer stops before read and Close, so the window is read and closed
						// once even if closing takes several more ticks.
						t.Stop();
						result = read(frm);
						frm.Close();
					}
				};
				t.Start();
				CommandLoop.AddCommand(sCmd);
				CommandLoop.Run();
			}
			// If no visible window of type T ever showed, the result stays default(R), for example
			// null for an array.
			return result;
		}

		[Fact]
		public void OverviewWithoutInstanceShowsTheStandardInstanceNotInstalled()
		{
			ListViewItem[] items = RunUntil<OverviewWindow, ListViewItem[]>("overview", f => f.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>().ToArray());

			// Expects exactly one row: its status text is "Nicht installiert" and its second
			// column offers "Installieren".
			Assert.Equal("Nicht installiert|Installieren", String.Join("|", items.Select(i => i.Text + "|" + i.SubItems[1].Text)));
			// the action queues the install of the instance by its name
			((CommandView)items[0].Tag).Action.AddCommand(null);
			// PrepareRestart returns the queued commands as a command line and empties the queue,
			// so only the command that the action queued shows here.
			Assert.Equal(" --command install CKTWHEALTH False", CommandLoop.PrepareRestart(false));
		}

		[Fact]
		public void HelpListsAllTwentyFiveCommands()
		{
			typeof(RaldaRix.Admin.Commands.OverviewCommand).ToString(); // Admin.exe's commands are in the collection
			string sText = RunUntil<RaldaRix.Admin.UI.ParameterHelpWindow, string>("help", f => f.Controls.OfType<TextBoxBase>().Single().Text);

			// Each command's line in the help text starts with "-- ", and its second word is the
			// name. The names are sorted case-insensitively, so the check does not depend on the
			// order of the help text.
			string[] names = sText.Split('\n').Where(l => l.StartsWith("-- ")).Select(l => l.Split(' ')[1]).OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToArray();
			Assert.Equal("arccls arcexp arcupd arcval backup config cronjob DatabaseRepairCommand eventview help IgnoreInteruptedActionCommand install instcheck instprops instsqlserv " +
				"modaction module networking overview pudatabase restore service showexception ugradesqlserv update", String.Join(" ", names));
		}
	}
}
