/*
 * Checks that the application settings store keeps values across restarts. The constructor calls
 * AppEnv.Init, and Dispose calls AppEnv.Done. In between, Restart ends one run and starts another
 * under the same application name, so the second AppData loads what the first one saved.
 * XDG_DATA_HOME points at a per-test temporary folder, so the user files land there, and Dispose
 * deletes that folder and the user path. All tests share the "AppEnv" collection because AppEnv
 * and the procedure log are process-wide static state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Neo.Lib.Stuff;
using RaldaRix.Core;
using RaldaRix.Core.Data;
using RaldaRix.Core.Stuff;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The log records each lifecycle call. The tests expect AppEnv.Init to call ArgInit and then
	/// Init, and AppEnv.Done to call Done.
	/// </summary>
	[AppStaticProcs]
	public static class AppEnvTestProcs
	{
		/// <summary>
		/// Shared by every test; the constructor clears it before each Init.
		/// </summary>
		public static readonly List<string> Log = new List<string>();

		public static void ArgInit() { Log.Add("ArgInit"); }
		/// <summary>
		/// Records whether AppEnv already counts as initialised and already has its Data; the tests
		/// expect "Init True True", so both are set before this runs.
		/// </summary>
		public static void Init() { Log.Add("Init " + AppEnv.IsInitCalled + " " + (AppEnv.Data != null)); }
		public static void Done() { Log.Add("Done"); }
	}

	/// <summary>
	/// A minimal custom object used to check that serialisable values round-trip through the
	/// settings files. Write stores Text under "text", and Read restores it with null as the
	/// default.
	/// </summary>
	public class AppEnvTestObject : IObjectSerialize
	{
		public string Text;

		public IObjectSerialize Clone() { return new AppEnvTestObject { Text = Text }; }
		public void Reset() { Text = null; }
		public void Write(NeoXmlNode xml) { xml.SetNodeValueAsString("text", Text); }
		public void Read(NeoXmlNode xml) { Text = xml.GetNodeValueAsString("text", null); }
	}

	[Collection("AppEnv")]
	public class AppEnvTests : IDisposable
	{
		/// <summary>
		/// A unique folder and application name per test instance, so runs do not share settings
		/// files.
		/// </summary>
		private readonly string dir = Path.Combine(Path.GetTempPath(), "appenv" + Guid.NewGuid().ToString("N"));
		private readonly string app = "EnvTest" + Guid.NewGuid().ToString("N");
		/// <summary>
		/// Kept so that Dispose can restore the variable for later tests.
		/// </summary>
		private readonly string oldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

		public AppEnvTests()
		{
			// Mono legt LocalApplicationData nach XDG_DATA_HOME
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
			// Cleared before Init so that the first entries in the log come from this test's own
			// Init, as the first test expects.
			AppEnvTestProcs.Log.Clear();
			AppEnv.Init(app, "1.0", new AppData(new AppDataFiles()));
		}

		public void Dispose()
		{
			// The user path is read only while IsInitCalled is true and before Done; if a test
			// left AppEnv uninitialised, no user folder is deleted.
			string userDir = AppEnv.IsInitCalled ? AppEnv.UserPathLocal.FullName : null;
			AppEnv.Done();
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldDataHome);
			if (userDir != null && Directory.Exists(userDir))
				Directory.Delete(userDir, true);
			if (Directory.Exists(dir))
				Directory.Delete(dir, true);
		}

		/// <summary>
		/// Ends the current run and starts a new one with the same application name. The Assert
		/// checks that Done reset IsInitCalled.
		/// </summary>
		private static void Restart(string app)
		{
			AppEnv.Done();
			Assert.False(AppEnv.IsInitCalled);
			AppEnv.Init(app, "1.0", new AppData(new AppDataFiles()));
		}

		[Fact]
		public void SettingsWrittenInOneRunAreReadInTheNext()
		{
			// A UTC time with sub-second ticks, so the round trip must keep both the Kind and the
			// full precision.
			var stamp = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc).AddTicks(1234567);
			var v = AppEnv.Data.Values;
			// Backslashes in a key address nested sections. "Tasks\\Backup\\Timeout" is later read
			// back both by path and as value "Timeout" of section "Tasks\\Backup".
			v["Print\\landscape"] = true;
			v["Tasks\\Backup\\Timeout"] = "600";
			v["UI\\Wizard\\Location"] = new Point(-1, 5);
			// Add creates a subsection named "1" that shares the definition of "mix". After the
			// restart it is the only non-default subsection of ValidateCache.
			var mix = AppEnv.Data.Sections["ValidateCache"].Sections["mix"].Add("1");
			mix.Values["Stamp"] = stamp;
			mix.Values["Size"] = 12345678901L;
			// "name@LocInst" names an instance of the LocInst definition. "weg" is cleared again,
			// so after the restart only "srv" still has Overview set.
			AppEnv.Data.Sections["srv@LocInst"].Values["Overview"] = true;
			AppEnv.Data.Sections["weg@LocInst"].Values["Overview"] = true;
			AppEnv.Data.Sections["weg@LocInst"].Clear();
			var path = AppEnv.Data.Sections["Update"].Sections["Path"];
			// Only "/mix" is read back as enabled, so the test expects the second Add("0") to
			// reach the same section as the first.
			path.Add("0").Values["value"] = "/mix";
			path.Add("0").Values["enabled"] = true;
			path.Add("1").Values["value"] = "/aus";
			// Instance values are a separate store; the custom object goes through its own Write
			// and Read.
			AppEnv.Data.Instance.Values["PPS2000\\Con"] = new AppEnvTestObject { Text = "a" };
			Assert.True(AppEnv.Data.Files.IsChanged());
			// Before any restart, only the first Init's two calls are logged.
			Assert.Equal(new[] { "ArgInit", "Init True True" }, AppEnvTestProcs.Log);

			Restart(app);
			// Done is logged between the runs, then the new Init calls both procedures again.
			Assert.Equal(new[] { "ArgInit", "Init True True", "Done", "ArgInit", "Init True True" }, AppEnvTestProcs.Log);
			var d = AppEnv.Data;
			// Data freshly loaded from the files counts as unchanged.
			Assert.False(d.Files.IsChanged());
			Assert.True(d.Values.GetBool("Print\\landscape"));
			// The stored string "600" is converted to a number by GetInt32.
			Assert.Equal(600, d.Values.GetInt32("Tasks\\Backup\\Timeout"));
			Assert.Equal("600", d.Sections["Tasks\\Backup"].Values.GetString("Timeout"));
			Assert.Equal(new Point(-1, 5), (Point)d.Values["UI\\Wizard\\Location"]);

			var mix2 = d.Sections["ValidateCache"].Sections.Single(s => !s.IsDefault);
			Assert.Equal("1", mix2.Name);
			Assert.Equal(d.Sections["ValidateCache\\mix"].Def, mix2.Def);
			Assert.Equal(stamp, (DateTime)mix2.Values["Stamp"]);
			Assert.Equal(DateTimeKind.Utc, ((DateTime)mix2.Values["Stamp"]).Kind);
			Assert.Equal(12345678901L, mix2.Values.GetInt64("Size"));

			Assert.Equal(new[] { "srv" }, d.Sections.Where(s => s.Def.Name == "LocInst" && !s.IsDefault && s.Values.GetBool("Overview")).Select(s => s.Name));
			var pathDef = d.Sections["Update\\Path"].Def;
			Assert.Equal(new[] { "/mix" }, d.Sections["Update"].Sections.Where(s => s.Def == pathDef && !s.IsDefault && s.Values.GetBool("enabled")).Select(s => s.Values.GetString("value")));

			var obj = (AppEnvTestObject)d.Instance.Values["PPS2000\\Con"];
			Assert.Equal("a", obj.Text);
			// The test expects IsChanged to notice an edit made directly on the object, without
			// the value being assigned again.
			obj.Text = "b";
			Assert.True(d.Files.IsChanged());

			// Defaults for missing keys: an empty string, -1 for both integer types, false for
			// bool, and null from the indexer.
			Assert.Equal("", d.Values.GetString("fehlt\\wert"));
			Assert.Equal(-1, d.Values.GetInt32("fehlt"));
			Assert.Equal(-1L, d.Values.GetInt64("fehlt"));
			Assert.False(d.Values.GetBool("fehlt"));
			Assert.Null(d.Values["fehlt"]);
		}

		[Fact]
		public void DefaultsBesideTheProgramLieUnderTheUsersValuesAndAreNotSaved()
		{
			// A defaults file named after the application, placed beside the test assembly. Its
			// values should show through where the user set none, and they should not be written
			// to the user's AppData.xml.
			string defaults = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, app + ".defaults.xml");
			File.WriteAllText(defaults, "<appdata><value name='CommandTimeout' type='System.Int32'>30</value><section name='Tasks'><section name='Backup'><value name='Timeout'>0</value></section></section>"
				+ "<section name='LocInst'><value name='LoginType' type='System.Int32'>1</value></section></appdata>");
			try
			{
				Restart(app);
				var d = AppEnv.Data;
				Assert.Equal(30, d.Values.GetInt32("CommandTimeout"));
				Assert.Equal(0, d.Values.GetInt32("Tasks\\Backup\\Timeout"));
				// Values of the plain LocInst section in the defaults also apply to the instance
				// "srv@LocInst".
				Assert.Equal(1, d.Sections["srv@LocInst"].Values.GetInt32("LoginType"));
				// A clone's copy sees the default "0" as well.
				Assert.Equal("0", new AppDataSectionInstanceClone(d.Sections["Tasks\\Backup"]).Copy.Values.GetString("Timeout"));
				// Only this user-set value should be saved; after the restart it overrides the
				// default of 30.
				d.Values["CommandTimeout"] = 60;

				Restart(app);
				Assert.Equal(60, AppEnv.Data.Values.GetInt32("CommandTimeout"));
				// The user file must hold neither the section nor the value that came only from
				// the defaults.
				string user = File.ReadAllText(Path.Combine(AppEnv.UserPathLocal.FullName, "AppData.xml"));
				Assert.DoesNotContain("Backup", user);
				Assert.DoesNotContain("LoginType", user);
			}
			finally
			{
				// Deleted even if an assert fails, because the file lies outside the per-test
				// temporary folder.
				File.Delete(defaults);
			}
		}

		[Fact]
		public void CloneKeepsEditsUntilUpdate()
		{
			// clone.Copy is a working copy: edits to it leave the section untouched until Update.
			// Clear drops those edits and resets the copy to the section's current values.
			var section = AppEnv.Data.Sections["Update"];
			section.Values["WebProxy"] = "alt";
			var clone = new AppDataSectionInstanceClone(section);
			clone.Copy.Values["WebProxy"] = "neu";
			clone.Copy.Sections["Path"].Add("0").Values["value"] = "/x";
			Assert.Equal("alt", section.Values.GetString("WebProxy"));
			Assert.Empty(section.Sections);

			clone.Clear();
			Assert.Equal("alt", clone.Copy.Values.GetString("WebProxy"));
			clone.Copy.Values["WebProxy"] = "neu";
			clone.Copy.Sections["Path"].Add("0").Values["value"] = "/x";
			clone.Update();
			Assert.Equal("neu", AppEnv.Data.Values.GetString("Update\\WebProxy"));
			Assert.Equal("/x", section.Sections.Single().Values.GetString("value"));
			// After Update, a subsection added in the copy has the definition of the original's
			// "Path" subsection.
			Assert.Same(section.Sections["Path"].Def, section.Sections.Single().Def);
		}

		[Fact]
		public void BoundControlsUpdateTheSectionValues()
		{
			// The section serves as a binding source whose values can be bound by name, as
			// FilterVisible and Title are below.
			var section = AppEnv.Data.Sections["grid@Browser"];
			section.Values["Title"] = "alt";
			using (var form = new Form())
			{
				var chk = new CheckBox();
				var txt = new TextBox();
				form.Controls.Add(chk);
				form.Controls.Add(txt);
				form.Show(); // Mono bindet erst an erzeugte Steuerelemente
				// OnPropertyChanged writes each change of the control into the section at once,
				// without waiting for validation.
				chk.DataBindings.Add("Checked", section, "FilterVisible", true, DataSourceUpdateMode.OnPropertyChanged);
				txt.DataBindings.Add("Text", section, "Title", true, DataSourceUpdateMode.OnPropertyChanged);
				Assert.Equal("alt", txt.Text);

				chk.Checked = true;
				txt.Text = "neu";
				Assert.True(section.Values.GetBool("FilterVisible"));
				Assert.Equal("neu", section.Values.GetString("Title"));

				// In the other direction, setting the value updates the bound check box.
				section.Values["FilterVisible"] = false;
				Assert.False(chk.Checked);
			}
			// Edits made through the bindings mark the settings as changed.
			Assert.True(AppEnv.Data.Files.IsChanged());
		}
	}
}
