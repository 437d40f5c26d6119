/*
 * Tests the admin library's command queue: how positional arguments map onto parameters, how the
 * restart line quotes arguments and adds options, that "~" stands for the standard instance, the
 * help page, and arcval and arccls run through their wizard on an empty local archive. Each test
 * sets ProgramData to a shared folder and XDG_DATA_HOME to a folder of its own. Dispose empties
 * the queue, resets expert mode, ends AppEnv and deletes both folders.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using RaldaRix.Admin;
using RaldaRix.Core;
using RaldaRix.Core.Data;
using Xunit;

namespace Tests
{
	/// <summary>
	/// xUnit runs tests of one collection one after another, which matters because they share
	/// AppEnv, Global and the process environment variables.
	/// </summary>
	[Collection("AppEnv")]
	public class AdminLibTests : IDisposable
	{
		// CommonApplicationData (Global.ArchivePath) folgt %ProgramData%; es bleibt für den Prozess
		// gesetzt, damit auch andere Tests, deren AppEnv.Init Global mitläuft, nicht nach /usr/share schreiben.
		private static readonly string commonData = Path.Combine(Path.GetTempPath(), "adminlib-programdata");
		private readonly string dataHome = Path.Combine(Path.GetTempPath(), "adminlib" + Guid.NewGuid().ToString("N"));
		private readonly string oldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

		public AdminLibTests()
		{
			Environment.SetEnvironmentVariable("ProgramData", commonData);
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
		}

		public void Dispose()
		{
			CommandLoop.PrepareRestart(false); // leert die Warteschlange
			Global.IsExpertMode = false;
			AppEnv.Done();
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldDataHome);
			if (Directory.Exists(dataHome))
				Directory.Delete(dataHome, true);
			if (Directory.Exists(commonData))
				Directory.Delete(commonData, true);
		}

		/// <summary>
		/// Returns the restart line of this one command. PrepareRestart also empties the queue, so
		/// each call sees only its own command.
		/// </summary>
		private static string Queued(string sCmd, params string[] args)
		{
			CommandLoop.AddCommand(sCmd, args);
			return CommandLoop.PrepareRestart(false);
		}

		[Fact]
		public void PositionalArgumentsMapToParameters()
		{
			// arcexp: FileName (1), Update (2), DataSource (3, optional), Packages (10, Array)
			Assert.Equal(" --command arcexp a.mix True srv p1 p2", Queued("arcexp", "a.mix", "true", "srv", "p1", "p2"));
			// Missing optional parameters are written as "" each, and "false" is written as False.
			Assert.Equal(" --command arcexp a.mix False \"\" \"\"", Queued("arcexp", "a.mix", "false"));
			Assert.Equal(" --command arcval False", Queued("arcval"));
			// Update (parameter 2) is required, so FileName alone throws.
			Assert.Contains("nicht optional", Assert.Throws<ArgumentException>(() => Queued("arcexp", "a.mix")).Message);
			// arcval takes one parameter, so a second argument is rejected.
			Assert.Throws<ArgumentException>(() => Queued("arcval", "true", "zuviel"));
			// "vielleicht" is not a boolean, so any exception is accepted.
			Assert.ThrowsAny<Exception>(() => Queued("arcval", "vielleicht"));
		}

		private sealed class InstanceProbe : CommandForInstance
		{
			public override void Run() { }
		}

		[Fact]
		public void TildeIsTheStandardInstance()
		{
			// "~" becomes the machine name plus \CKTWHEALTH; any other value passes unchanged.
			Assert.Equal(Environment.MachineName + "\\CKTWHEALTH", new InstanceProbe { DataSource = "~" }.DataSource);
			Assert.Equal("srv\\x", new InstanceProbe { DataSource = "srv\\x" }.DataSource);
		}

		[Fact]
		public void RestartLineQuotesAndKeepsOptions()
		{
			Global.IsExpertMode = true;
			CommandLoop.AddCommand("arccls", "a\"b", "x y", "");
			CommandLoop.AddCommand("arcval", "true");
			// An inner quote is doubled, an argument with a space is quoted, and the empty third
			// argument leaves no entry. -e appears once, after all the commands.
			Assert.Equal(" --command arccls \"a\"\"b\" \"x y\" --command arcval True -e", CommandLoop.PrepareRestart(false));
		}

		/// <summary>Führt die Befehle wie Program.Main aus; die Seite am Ende des Assistenten wird mit "Fertig stellen" geschlossen.</summary>
		private static string RunCommands(params string[][] cmds)
		{
			// Stays null if neither the help window nor an enabled finish button shows.
			string sPage = null;
			using (Timer t = new Timer { Interval = 100 })
			{
				t.Tick += (s, e) =>
				{
					// The help window is checked first. Its text is the result, and the return
					// skips the wizard check for that tick.
					Form help = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f is RaldaRix.Admin.UI.ParameterHelpWindow);
					if (help != null)
					{
						sPage = help.Controls.OfType<TextBoxBase>().Single().Text;
						help.Close();
						return;
					}
					Form frm = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "frmWizard");
					// The finish button is enabled only at the wizard's end. That page's panel
					// labels, joined with "|", become the result before the click closes the
					// wizard.
					Button cmd = frm?.Controls.OfType<Button>().FirstOrDefault(b => b.Text == "&Fertig stellen" && b.Enabled);
					if (cmd != null)
					{
						sPage = String.Join("|", frm.Controls.OfType<Panel>().SelectMany(p => p.Controls.OfType<Label>()).Select(l => l.Text));
						cmd.PerformClick();
					}
				};
				t.Start();
				foreach (string[] c in cmds)
					CommandLoop.AddCommand(c[0], c.Skip(1).ToArray());
				CommandLoop.Run();
			}
			return sPage;
		}

		[Fact]
		public void HelpListsSwitchesAndCommands()
		{
			string sText = RunCommands(new[] { "help" });
			Assert.Contains("--expert, -e", sText);
			Assert.Contains("arccls", sText);
			Assert.Contains("Eine Liste von Paketnamen.", sText);
		}

		[Fact]
		public void ArcvalAndArcclsOnTheEmptyLocalArchive()
		{
			// This test starts AppEnv itself, because it needs Global's archive.
			AppEnv.Init("AdminTest" + Guid.NewGuid().ToString("N"), "1.1", new AppData(new AppDataFiles()));
			AppEnv.Data.Values["UI\\Wizard\\Location"] = new Point(-1, -1);
			AppEnv.Data.Values["UI\\Wizard\\Dimension"] = new Point(520, 420);
			Assert.Empty(Global.Archive.Packages);
			Assert.True(File.Exists(Path.Combine(Global.ArchivePath, "..", "arc.mtx")));

			// One label reads "Vorgang wurde abgeschlossen" and the label after it is empty.
			Assert.Equal("Vorgang wurde abgeschlossen|", RunCommands(new[] { "arcval", "true" }));
			Assert.StartsWith("Vorgänge erfolgreich abgeschlossen|", RunCommands(new[] { "arccls", "*" }));
			Assert.True(File.Exists(Path.Combine(Global.ArchivePath, "Archive.mix")));
			Assert.Empty(Global.Archive.Packages);
			Assert.True(Global.Archive.Validate(true));
		}
	}
}
