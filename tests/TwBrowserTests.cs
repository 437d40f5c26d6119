using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using RaldaRix.Core.Ctrls;
using Xunit;

namespace Tests
{
	public class TwBrowserTests
	{
		private static Control FilterBox(TwBrowser browser, string column)
		{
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
				browser.VirtualColumnsCreate += (sender, e) =>
				{
					foreach (DataColumn col in dt.Columns)
						e.Columns.Add(e.CreateColumn(col.ColumnName));
				};
				form.Controls.Add(browser);
				browser.DataView = dt.DefaultView;
				form.Show();
				browser.FilterVisible = true;
				Application.DoEvents();

				FilterBox(browser, "colNAME").Text = "Sch";
				Assert.Equal("( Name like 'Sch%')", browser.DataView.RowFilter);
				Assert.Equal(3, browser.View.Rows.Count);

				FilterBox(browser, "colPREIS").Text = ">2";
				Assert.Equal("( Name like 'Sch%') and ( Preis > 2)", browser.DataView.RowFilter);
				Assert.Equal(new[] { 3, 4 }, new[] { (int)browser.DataView[0]["Nr"], (int)browser.DataView[1]["Nr"] });

				// a leading * matches anywhere, a quote is dropped
				FilterBox(browser, "colNAME").Text = "*l'l";
				Assert.Equal("( Preis > 2) and ( Name like '%ll%')", browser.DataView.RowFilter);
				Assert.Equal("Schelle", browser.DataView[0]["Name"]);
				Assert.Single(browser.View.Rows.Cast<DataGridViewRow>());

				// a new filter replaces the old one and the header boxes show its parts
				browser.SetNewFilter("( Preis < 5)");
				Assert.Equal("", FilterBox(browser, "colNAME").Text);
				Assert.Equal("<5", FilterBox(browser, "colPREIS").Text.Replace(" ", ""));
				Assert.Equal(2, browser.DataView.Count);

				// hiding the filter clears it
				browser.FilterVisible = false;
				Assert.Equal("", browser.DataView.RowFilter);
				Assert.Equal(4, browser.View.Rows.Count);
			}
		}
	}
}
