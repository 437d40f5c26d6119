/*
 * Checks TwBrowser in a shown form. Text typed into the filter boxes in the column headers becomes
 * the DataView's RowFilter, SetNewFilter fills the boxes back from a filter string, and hiding the
 * filter row clears the filter. A second class sets XDG_DATA_HOME to a temporary folder and
 * initialises AppEnv. It checks that a stored setting wins over the control's value later, and
 * that a column switched off for printing opens unticked in the print layout.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using RaldaRix.Core;
using RaldaRix.Core.Ctrls;
using RaldaRix.Core.Data;
using RaldaRix.Core.Print;
using Xunit;

namespace Tests
{
	public class TwBrowserTests
	{
		private static Control FilterBox(TwBrowser browser, string column)
		{
			// Browser columns are named col plus the upper-case column name; each column's header
			// cell carries its filter box.
			return (Control)((TwBrowserColumnFilterHeaderCell)browser.View.Columns[column].HeaderCell).FilterControl;
		}

		[Fact]
		public void FilterTextInTheHeaderFiltersTheRowsAndIsReadBackFromTheRowFilter()
		{
			var dt = new DataTable("Artikel");
			dt.Columns.Add("Nr", typeof(int));
			dt.Columns.Add("Name", typeof(string));
			dt.Columns.Add("Preis", typeof(decimal));
			dt.Columns.Add("Datum", typeof(DateTime));
			dt.Rows.Add(1, "Schraube", 1.5m, new DateTime(2026, 1, 5));
			dt.Rows.Add(2, "Mutter", 3m, new DateTime(2026, 2, 5));
			dt.Rows.Add(3, "Schelle", 7m, new DateTime(2026, 3, 5));
			dt.Rows.Add(4, "Sch'loss", 12m, new DateTime(2026, 4, 5));

			using (var form = new Form())
			{
				var browser = new TwBrowser { Dock = DockStyle.Fill };
				// The browser gets its columns through this event; each DataTable column becomes
				// one browser column.
				browser.VirtualColumnsCreate += (sender, e) =>
				{
					foreach (DataColumn col in dt.Columns)
						e.Columns.Add(e.CreateColumn(col.ColumnName));
				};
				form.Controls.Add(browser);
				browser.DataView = dt.DefaultView;
				form.Show();
				// DoEvents lets the shown form handle pending messages before the header boxes are
				// used.
				browser.FilterVisible = true;
				Application.DoEvents();

				FilterBox(browser, "colNAME").Text = "Sch";
				// A text column gets a like filter with the typed text as a prefix; three of the
				// four names start with Sch.
				Assert.Equal("( Name like 'Sch%')", browser.DataView.RowFilter);
				Assert.Equal(3, browser.View.Rows.Count);

				FilterBox(browser, "colPREIS").Text = ">2";
				Assert.Equal("( Name like 'Sch%') and ( Preis > 2)", browser.DataView.RowFilter);
				// The filters of several columns are joined with and; only Nr 3 and 4 start with
				// Sch and cost more than 2.
				Assert.Equal(new[] { 3, 4 }, new[] { (int)browser.DataView[0]["Nr"], (int)browser.DataView[1]["Nr"] });

				// a leading * matches anywhere, a quote is dropped
				FilterBox(browser, "colNAME").Text = "*l'l";
				// The changed column's part moves to the end of the filter; only Schelle contains
				// ll and costs more than 2.
				Assert.Equal("( Preis > 2) and ( Name like '%ll%')", browser.DataView.RowFilter);
				Assert.Equal("Schelle", browser.DataView[0]["Name"]);
				Assert.Single(browser.View.Rows.Cast<DataGridViewRow>());

				// a new filter replaces the old one and the header boxes show its parts
				browser.SetNewFilter("( Preis < 5)");
				Assert.Equal("", FilterBox(browser, "colNAME").Text);
				Assert.Equal("<5", FilterBox(browser, "colPREIS").Text.Replace(" ", ""));
				// Nr 1 and 2 are the only rows that cost less than 5.
				Assert.Equal(2, browser.DataView.Count);

				// hiding the filter clears it
				browser.FilterVisible = false;
				Assert.Equal("", browser.DataView.RowFilter);
				Assert.Equal(4, browser.View.Rows.Count);
			}
		}
	}

	/// <summary>
	/// The collection keeps xunit from running these tests in parallel with the others in "AppEnv",
	/// because they change the process-wide XDG_DATA_HOME and AppEnv.
	/// </summary>
	[Collection("AppEnv")]
	public class TwBrowserSettingsTests : IDisposable
	{
		private readonly string dir = Path.Combine(Path.GetTempPath(), "browser" + Guid.NewGuid().ToString("N"));
		private readonly string oldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
		private readonly DataTable dt = new DataTable("Artikel");

		public TwBrowserSettingsTests()
		{
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
			// Init runs after XDG_DATA_HOME points at the test folder; Dispose calls Done and then
			// restores the old value.
			AppEnv.Init("BrowserTest", "1.0", new AppData(new AppDataFiles()));
			dt.Columns.Add("Nr", typeof(int));
			dt.Columns.Add("Name", typeof(string));
			dt.Rows.Add(1, "Schraube");
		}

		public void Dispose()
		{
			AppEnv.Done();
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldDataHome);
			if (Directory.Exists(dir))
				Directory.Delete(dir, true);
		}

		private TwBrowser ShowBrowser(Form form, bool filterVisible)
		{
			// SectionId names the settings section that browser.Section reads and writes.
			var browser = new TwBrowser { Dock = DockStyle.Fill, SectionId = "Test" };
			browser.VirtualColumnsCreate += (sender, e) =>
			{
				foreach (DataColumn col in dt.Columns)
					e.Columns.Add(e.CreateColumn(col.ColumnName));
			};
			form.Controls.Add(browser);
			browser.DataView = dt.DefaultView;
			// FilterVisible is set before Show; the next test shows that a stored value replaces
			// it when the browser is shown.
			browser.FilterVisible = filterVisible;
			form.Show();
			Application.DoEvents();
			return browser;
		}

		[Fact]
		public void FilterRowKeepsTheControlsValueUntilTheSettingIsStored()
		{
			using (var form = new Form())
			{
				var browser = ShowBrowser(form, true);
				Assert.True(browser.FilterVisible);
				// Setting the control's value alone stores nothing; only the change on the next
				// line writes false.
				Assert.Null(browser.Section.Values["FilterVisible"]);

				browser.FilterVisible = false;
				Assert.Equal(false, browser.Section.Values["FilterVisible"]);
			}

			// the stored setting wins over the control's value on the next start
			using (var form = new Form())
				Assert.False(ShowBrowser(form, true).FilterVisible);
		}

		private static T FindControl<T>(Control parent) where T : Control
		{
			foreach (Control c in parent.Controls)
			{
				// Depth first: a child of the wanted type is returned before its own children are
				// searched, and null means there is no match in the tree.
				T found = c as T ?? FindControl<T>(c);
				if (found != null)
					return found;
			}
			return null;
		}

		[Fact]
		public void ColumnSwitchedOffForPrintingOpensUntickedWithItsScreenWidth()
		{
			using (var form = new Form())
			{
				var browser = ShowBrowser(form, false);
				// A print width of 0 marks the column as switched off for printing.
				browser.Section.Values["Print\\colNAME@column\\width"] = 0;

				object ticked = null;
				int width = 0;
				EventHandler idle = null;
				// PrintBrowser shows the preview modally, so the check runs in an Idle handler.
				// Once the preview is open, the handler unhooks itself, reads the tick and the
				// width of the column in the layout grid, and closes the preview so that
				// PrintBrowser returns.
				idle = (sender, e) =>
				{
					var preview = Application.OpenForms.OfType<PrintPreviewForm>().FirstOrDefault();
					if (preview == null)
						return;
					Application.Idle -= idle;
					var layout = FindControl<TwGrid>(preview);
					ticked = layout["colNAME", 0].Value;
					width = layout.Columns["colNAME"].Width;
					preview.Close();
				};
				Application.Idle += idle;
				browser.PrintBrowser();

				Assert.Equal(false, ticked);
				// The layout shows the column's screen width, not the stored 0.
				Assert.Equal(browser.View.Columns["colNAME"].Width, width);
			}
		}
	}
}
