/*
 * Drives PUDataBaseForm through reflection, calling its non-public methods and reading its
 * non-public fields by name. It runs against an instance that the constructor installs by starting
 * SQLEXPR_GER.exe under mono with a registry folder of its own. The constructor then fills
 * CommandLineParser, connects the form with a login built from those parameters and fills the
 * database list, so every test starts on a connected form. Dispose disposes the form and stops and
 * removes the instance. A renamed member of the form makes these tests fail at run time, not when
 * they are compiled.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using LanvoTro.PUDataBase;
using PU.Utils.Shell;
using RaldaRix.Core.Data;
using RaldaRix.Packages.Script;
using ScintillaNet;
using Xunit;

namespace Tests
{
	/// <summary>PUDataBase's form as Program.Main joins it, on an instance of the SQL Server stand-in (tests/App.config maps
	/// System.Data.SqlClient to it), logged in with the command line that the admin's pudatabase command passes.</summary>
	public class PUDataBaseTests : IDisposable
	{
		/// <summary>
		/// Goes two folders up from the test assembly's base directory into bin, where the programs
		/// under test are kept.
		/// </summary>
		private static readonly string bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "bin"));
		/// <summary>
		/// A fresh folder for each test instance; SQLSTANDIN_ROOT and MONO_REGISTRY_PATH both point
		/// into it.
		/// </summary>
		private readonly string dir = Path.Combine(Path.GetTempPath(), "pudb" + Guid.NewGuid().ToString("N"));
		private readonly PUDataBaseForm form;

		public PUDataBaseTests()
		{
			Environment.SetEnvironmentVariable("SQLSTANDIN_ROOT", dir);
			// Standard output is redirected and read to the end before WaitForExit, so a full pipe
			// cannot stall the installer.
			var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(bin, "SQLEXPR_GER.exe") + "\" /Q /ACTION=Install /INSTANCENAME=PUDB /SECURITYMODE=SQL /SAPWD=geheim /IACCEPTSQLSERVERLICENSETERMS") { UseShellExecute = false, RedirectStandardOutput = true };
			psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(dir, "reg");
			using (var p = Process.Start(psi))
			{
				p.StandardOutput.ReadToEnd();
				p.WaitForExit();
			}

			// Must run before Login, which reads the instance and the user name back from
			// CommandLineParser.Parameters.
			CommandLineParser.Init(new[] { "/instance:" + Environment.MachineName + "\\PUDB", "/username:sa" });
			form = new PUDataBaseForm();
			Call("SetConnection", Login("geheim").ConnectionString);
			Call("FillDatabaseDropdown");
		}

		public void Dispose()
		{
			form.Dispose();
			Environment.SetEnvironmentVariable("SQLSTANDIN_ROOT", null);
			Instances.StopAndDelete(bin, dir, "MSSQL$PUDB");
		}

		private static ConnectionForm Login(string password)
		{
			return new ConnectionForm { DataSource = CommandLineParser.Parameters["instance"], UserName = CommandLineParser.Parameters["username"], Password = password };
		}

		private object Get(string name)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
			FieldInfo fi = typeof(PUDataBaseForm).GetField(name, flags);
			// Falls back to a property of the same name when no field matches; if neither exists,
			// GetProperty returns null and the call throws NullReferenceException.
			return fi != null ? fi.GetValue(form) : typeof(PUDataBaseForm).GetProperty(name, flags).GetValue(form);
		}

		/// <summary>
		/// Searches only non-public instance methods, so a public method with the given name is not
		/// found.
		/// </summary>
		private object Call(string name, params object[] args) { return typeof(PUDataBaseForm).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, args); }
		private ScriptRunner Runner { get { return (ScriptRunner)Get("ScriptRunner"); } }
		private Scintilla Editor { get { return (Scintilla)Get("scriptContentBox"); } }
		/// <summary>
		/// Reads a string from the assembly's Resources class through its non-public static
		/// property.
		/// </summary>
		private static string Resource(string name) { return (string)typeof(PUDataBaseForm).Assembly.GetType("LanvoTro.PUDataBase.Properties.Resources").GetProperty(name, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null); }

		/// <summary>
		/// The line " go " is the only batch separator here; the other GO words sit in a comment
		/// and in a string literal. The two selects after it both return a column named id.
		/// </summary>
		private const string script = "create table kunde (id int, name nvarchar(50))\ninsert into kunde values (1, 'Meier') -- GO\ninsert into kunde values (2, 'Schulz; \"Sohn\" GO')\n go \nselect * from kunde\nselect k.id, b.id from kunde k, kunde b where k.id = b.id\n";

		[Fact]
		public void CommandLineNamesAndValues()
		{
			// Names match without regard to case. The value keeps any later colon, as in ".\CK:1".
			// A switch without a value gives an empty string, and an unknown name gives null.
			CommandLineParser.Init(new[] { "/instance:.\\CK:1", "/USERNAME:sa", "/flag", "frei" });
			Assert.Equal(".\\CK:1", CommandLineParser.Parameters["instance"]);
			Assert.Equal("sa", CommandLineParser.Parameters["username"]);
			Assert.Equal("", CommandLineParser.Parameters["flag"]);
			Assert.Null(CommandLineParser.Parameters["password"]);
		}

		[Fact]
		public void LoginConnectsAndListsTheDatabases()
		{
			Assert.Equal(new[] { "master", "model", "msdb", "tempdb" }, ((ToolStripComboBox)Get("comboBoxDatabases")).Items.Cast<string>());
			Assert.Equal("Server: " + Environment.MachineName + "\\PUDB", ((ToolStripItem)Get("connectionLabel")).Text);
			// A wrong password makes DBCon throw a SqlException with number 18456, the server's
			// login-failed error.
			Assert.Equal(18456, Assert.Throws<SqlException>(() => new DBCon(Login("falsch").ConnectionString, true)).Number);
		}

		[Fact]
		public void ScriptBatchesGiveOneGridPerSelectWithUniqueColumnsAndRowsAffected()
		{
			Runner.RunText(script);
			// There is one toolbar button per select, numbered from 1. Buttons whose Tag is not a
			// ConSqlExecQuery are left out by the filter.
			Assert.Equal(new[] { "1", "2" }, ((ToolStrip)Get("queriesToolStrip")).Items.OfType<ToolStripButton>().Where(b => b.Tag is ConSqlExecQuery).Select(b => b.Text));
			var cols = ((ConSqlExecQuery)Get("lastResult")).Data.Columns.Cast<System.Data.DataColumn>();
			// The duplicate column name gets a suffix in the DataTable, while the HeaderText
			// extended property keeps the name that is shown.
			Assert.Equal(new[] { "id", "id1" }, cols.Select(c => c.ColumnName));
			Assert.Equal(new[] { "id", "id" }, cols.Select(c => c.ExtendedProperties["HeaderText"]));
			// Only the two inserts are counted; the create table adds no line to the messages box.
			Assert.Equal("[Information] 2 Zeilen betroffen\n", ((RichTextBox)Get("messagesBox")).Text);
		}

		[Fact]
		public void DecimalColumnsShowTheirScaleAndATableCreationChangesNoRows()
		{
			// This first run gives one affected row. The messages box checked after the second run
			// shows only that run's two inserts, so each run starts with an empty box.
			Runner.RunText("create table a (x int)\ninsert into a values (1)");
			Runner.RunText("create table kunde (id int, umsatz decimal(10,2))\ninsert into kunde values (1, 1234.5)\ninsert into kunde values (2, 20)\ngo\nselect * from kunde");
			var grid = (DataGridView)typeof(ConSqlExecQuery).GetField("grdData", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Get("lastResult"));
			// decimal(10,2) gives the grid column a format with two decimal places and a group
			// separator.
			Assert.Equal("#,##0.00", grid.Columns[1].CellTemplate.Style.Format);
			Assert.Equal("[Information] 2 Zeilen betroffen\n", ((RichTextBox)Get("messagesBox")).Text);
		}

		[Fact]
		public void StopEndsTheRunningScript()
		{
			// A recursive query that keeps running until it is cancelled. It runs on a worker task
			// so this thread is free to call Cancel.
			Task run = Task.Run(() => Runner.RunText("with n(i) as (select 1 union all select i + 1 from n where i < 1000000000) select count(*) from n"));
			Thread.Sleep(500);
			Runner.Cancel();
			// After Cancel the running command fails, and RunText lets that SqlException out of
			// the task, where Wait wraps it in an AggregateException.
			Assert.True(Assert.Throws<AggregateException>(() => run.Wait(20000)).InnerException is SqlException);
		}

		[Fact]
		public void RunAndSaveWritesOneCsvPerResult()
		{
			CultureInfo ci = Thread.CurrentThread.CurrentCulture;
			// The expected separator below is a semicolon. The culture is set to de-DE only for
			// the run and restored in finally, so other tests keep the thread's culture.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				// Runs only the create and insert part of the script, before resultOutputFile is
				// set, so no CSV is written for it.
				Runner.RunText(script.Substring(0, script.IndexOf("select")));
				typeof(PUDataBaseForm).GetField("resultOutputFile", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, Path.Combine(dir, "out.csv"));
				Runner.RunText("select id, name from kunde order by id\nselect count(*) as n from kunde");
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = ci;
			}
			// A value that holds the separator or quotes is wrapped in quotes, and its inner
			// quotes are doubled.
			Assert.Equal(new[] { "id;name", "1;Meier", "2;\"Schulz; \"\"Sohn\"\" GO\"" }, File.ReadAllLines(Path.Combine(dir, "out.csv")));
			// The second result set goes to a file named after the first, with _01 added before
			// the extension.
			Assert.Equal(new[] { "n", "2" }, File.ReadAllLines(Path.Combine(dir, "out_01.csv")));
		}

		[Fact]
		public void HistoryGoesBackAndForth()
		{
			var history = (CommandHistoryData)Get("History");
			history.AddCommand("select 1");
			history.AddCommand("select 2");
			history.AddCommand("select 1");
			Editor.Text = "select 1";
			// The editor already shows the newest entry, so Prev goes to "select 2". Moving Next
			// past the newest entry empties the editor.
			Call("DoPrevCommand");
			Assert.Equal("select 2", Editor.Text);
			Call("DoNextCommand");
			Assert.Equal("select 1", Editor.Text);
			Call("DoNextCommand");
			Assert.Equal("", Editor.Text);
		}

		[Fact]
		public void CkScriptOpensInTheScriptFrame()
		{
			string file = Path.Combine(dir, "a.ckscript");
			// The .ckscript file is base64 of an XML document, and its content64 element is itself
			// base64 of the SQL text.
			string xml = "<script><ckId>" + Guid.NewGuid() + "</ckId><name>Kunden</name><content64>" + Convert.ToBase64String(Encoding.Default.GetBytes("select * from kunde")) + "</content64></script>";
			File.WriteAllText(file, Convert.ToBase64String(Encoding.Default.GetBytes(xml)));
			var ck = new CkScriptGeneratorUtils.CkScript();
			Assert.True(ck.Load(file));
			// The ScriptFrame resource is a format string that takes the script content as its
			// first argument.
			Assert.Contains("select * from kunde", String.Format(Resource("ScriptFrame"), ck.Content));

			Call("DoNew");
			// DoNew resets the window title to the state with no file open.
			Assert.Equal("PUDataBase - keine Datei geöffnet", form.Text);
		}

		[Fact]
		public void SnippetsBySectionAndTheDatabaseScripts()
		{
			// The DATABASESCRIPTS rows fill the last submenu. The stored script starts with a
			// space and ends with a newline, and neither is kept in the editor, as the final
			// assert shows.
			Runner.RunText("create table DATABASESCRIPTS (NAME nvarchar(50), CKID nvarchar(40), SCRIPT nvarchar(400))\ninsert into DATABASESCRIPTS values ('Kunden', 'k1', ' select * from kunde\n')");
			var menu = (ToolStripMenuItem)Get("snippetsToolStripMenuItem");
			// The menu is filled by its DropDownOpening handler, so the test calls the handler
			// directly.
			Call("OnSnippetsToolStripMenuItemDropDownOpening", menu, EventArgs.Empty);
			Assert.Equal(new[] { "Abfragen", "Vorlagen", "Anzahl Zeilen", "Datenbank-Scripts" }, menu.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));

			Editor.Text = "";
			((ToolStripMenuItem)menu.DropDownItems[3]).DropDownItems[0].PerformClick();
			Assert.Equal("select * from kunde", Editor.Text);
		}
	}
}
