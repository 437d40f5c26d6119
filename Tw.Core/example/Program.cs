/*
 * Runs a demo window for the library's controls and dialogs on data it builds itself. Main starts
 * AppEnv, shows a form with a filterable TwBrowser over a generated table, and adds a toolbar
 * whose buttons open the connect dialog, an exception display and an input dialog. AppEnv.Done in
 * the finally block disposes the settings files even if the form throws.
 */
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;

using RaldaRix.Core.Ctrls;
using RaldaRix.Core.Data;

namespace RaldaRix.Core.Example
{
	#region -- class Program ----------------------------------------------------------

	/// <summary>Öffnet die Fenster der Bibliothek, die kein Programm der Suite öffnet, auf Daten, die es selbst erzeugt.</summary>
	internal static class Program
	{
		[STAThread]
		private static void Main()
		{
			Application.EnableVisualStyles();
			// AppEnv.Init throws if called a second time, so it runs once, before any window is
			// built.
			AppEnv.Init("Tw.Core.Example", "1.0", new AppData(new AppDataAutoSaveFiles(0)));
			try
			{
				using (var frm = new Form { Text = "Tw.Core Beispiel", Width = 720, Height = 420 })
				{
					// Browser auf einer Tabelle mit Filterkopf; Spalten, erweiterter Filter und Druckvorschau über sein Kontextmenü
					var browser = new TwBrowser { Dock = DockStyle.Fill, SectionId = "Beispiel", Description = "Artikel", PrintTitle = "Artikel" };
					// The handler creates the same four column names that CreateData gives the
					// DataTable.
					browser.VirtualColumnsCreate += (sender, e) =>
					{
						foreach (var name in new[] { "Nr", "Name", "Preis", "Datum" })
						{
							var col = e.CreateColumn(name);
							col.HeaderText = name;
							e.Columns.Add(col);
						}
					};
					browser.DataView = CreateData().DefaultView;
					browser.FilterVisible = true;

					var tools = new ToolStrip();
					tools.Items.Add("Verbinden...", null, (sender, e) => ShowConnect(frm));
					tools.Items.Add("Fehler anzeigen", null, (sender, e) => new InvalidOperationException("Beispielfehler", new IOException("Innerer Fehler")).ShowException(frm, "Ein Fehler zum Anzeigen."));
					tools.Items.Add("Eingabe...", null, (sender, e) =>
					{
						var text = "Hallo";
						// The caption changes only when Input returns true; the edited text comes
						// back through ref.
						if (StdDias.Input(frm, "Eingabe", "Text", 40, ref text))
							frm.Text = "Tw.Core Beispiel - " + text;
					});

					frm.Controls.Add(browser);
					// The toolbar is added after the Fill browser, so docking places it at the top
					// before the browser fills the remaining space.
					frm.Controls.Add(tools);
					Application.Run(frm);
				}
			}
			finally
			{
				AppEnv.Done();
			}
		} // proc Main

		private static DataTable CreateData()
		{
			var dt = new DataTable("Artikel");
			dt.Columns.Add("Nr", typeof(int));
			dt.Columns.Add("Name", typeof(string));
			dt.Columns.Add("Preis", typeof(decimal));
			dt.Columns.Add("Datum", typeof(DateTime));
			var names = new[] { "Schraube", "Mutter", "Dübel", "Nagel", "Winkel", "Haken", "Scharnier", "Kette" };
			// This builds 24 rows. For example, i = 9 gives Nr 10, "Mutter 2", a price of 0.15 ×
			// 10 × 5 = 7.50, and a date 99 days later.
			for (var i = 0; i < names.Length * 3; i++)
				dt.Rows.Add(i + 1, names[i % names.Length] + " " + (i / names.Length + 1), Math.Round(0.15m * (i + 1) * (i % 5 + 1), 2), new DateTime(2026, 1, 1).AddDays(i * 11));
			return dt;
		} // func CreateData

		private static void ShowConnect(IWin32Window owner)
		{
			// SQLite über Mono.Data.Sqlite als Provider, Datei im Temp-Ordner
			using (var con = new DBCon())
			{
				con.Provider = "Mono.Data.Sqlite";
				// The file stays in the temp folder between runs, so the visit count keeps
				// growing.
				con.ConnectionStringObject["Data Source"] = Path.Combine(Path.GetTempPath(), "Tw.Core.Example.db");
				using (var frm = new frmConnect(con, "Beispiel\\Verbindung"))
				{
					if (frm.ShowDialog(owner) == DialogResult.OK)
					{
						// Because of "if not exists", later connects reuse the table and its rows.
						con.ExecuteNonQueryCommand("create table if not exists Besuch (Zeit text)");
						using (var cmd = con.CreateCommand("insert into Besuch (Zeit) values (@Zeit)"))
						{
							// The "s" format stores the time as sortable ISO text.
							con.AddParameter(cmd, "@Zeit", DateTime.Now.ToString("s"));
							cmd.ExecuteNonQuery();
						}
						MessageBox.Show(owner, String.Format("Verbunden mit {0}, {1} Besuche.", con.Connection.DataSource, con.ExecuteScalarCommand("select count(*) from Besuch")), "Verbinden");
					}
				}
			}
		} // proc ShowConnect
	} // class Program

	#endregion
}
