/*
 * Prints the rows of a TwGrid as a table on a PrintDocument, one PrintPage event per sheet.
 * ConnectToPreviewForm must run first: it hooks pd_PrintPage and supplies the GridViewer whose
 * column layout decides which columns print and how wide. On the first page CalculatePageMetrics
 * computes the page and row rectangles and the column widths, and splits columns too wide for one
 * page into column collections. Each sheet draws the title, the column titles and the footer, then
 * rows until full. With several collections the same rows print once per collection, and all state
 * is reset after the last sheet.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;
using System.Data;

using RaldaRix.Core.Ctrls;
using RaldaRix.Core.Stuff;

namespace RaldaRix.Core.Print
{
	public class TwBrowserPrintEngine : IDisposable
	{
		private GridViewer viewer;
		private TwGrid grdData;
		private PrintDocument pdUsed;
		private PrintPageEventHandler evPrintPage;
		private string sTitle;

		private Font fntTitle;
		private Font fntData;
		private Font fntFooter;
		private SolidBrush brText;
		private StringFormat fmtText;

		private RectangleF rcPageBounds;
		private RectangleF rcRowsBounds;
		/// <summary>
		/// Top and height of the row area on pages that carry the title; PrintHeaderAndFooter moves
		/// the area up by the title height on pages without it.
		/// </summary>
		private float[] fRowsCoord;
		private float fHeaderHeight;
		private float fColHdrTop;
		private float fColHeaderHeight;
		private float fRowHeight;
		private float fFooterHeight;

		/// <summary>
		/// Index of the next grid row; rewound to the page's first row while further column
		/// collections of those rows remain.
		/// </summary>
		private int iCurrentRow;
		private int iPageNumber;
		private int iTotalPages;
		private float fCurrentY;

		private List<float> aColumnsWidth;
		private List<StringAlignment> aColumnsAlign;
		/// <summary>
		/// Each entry is an inclusive pair {first, last} of column indexes that fit side by side on
		/// one page.
		/// </summary>
		private List<int[]> aColumnCollection;
		private int iCurCollection;
		private int iColumnCollections;

		#region -- Dispose ------------------------------------------------------------

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				pdUsed.PrintPage -= evPrintPage;
				Procs.FreeAndNil(ref fntTitle);
				Procs.FreeAndNil(ref fntData);
				Procs.FreeAndNil(ref fntFooter);
				Procs.FreeAndNil(ref brText);
				Procs.FreeAndNil(ref fmtText);
			}
		} // proc Dispose

		#endregion

		#region -- Init ---------------------------------------------------------------

		public TwBrowserPrintEngine(TwGrid oGrid, string sTitle)
		{
			grdData = oGrid;       
			this.sTitle = sTitle;

			fntTitle = new Font("Verdana", 12, FontStyle.Bold, GraphicsUnit.Point);
			fntData = new Font("Times New Roman", 9, FontStyle.Regular, GraphicsUnit.Point);
			fntFooter = new Font("Times New Roman", 6, FontStyle.Regular, GraphicsUnit.Point);
			brText = new SolidBrush(Color.Black);
			fmtText = new StringFormat(StringFormatFlags.NoWrap | StringFormatFlags.LineLimit);
			fmtText.Trimming = StringTrimming.EllipsisCharacter;
			fmtText.LineAlignment = StringAlignment.Center;

			aColumnsWidth = new List<float>();
			aColumnsAlign = new List<StringAlignment>();
			aColumnCollection = new List<int[]>();
		} // ctor

		public void ConnectToPreviewForm(GridViewer oViewer, PrintDocument oPD)
		{
			viewer = oViewer;
			pdUsed = oPD;
			pdUsed.PrintPage += evPrintPage = new PrintPageEventHandler(pd_PrintPage);
		} // proc ConnectToPreviewForm

		internal int ColumnCollections
		{
			// Gives at least 1, because collections are counted only once metrics are computed on
			// the first page.
			get { return iColumnCollections == 0 ? 1 : iColumnCollections; }
		} // prop ColumnCollections

		#endregion

		#region -- Printing -----------------------------------------------------------

		protected virtual bool HeaderOnEachPage => true;

		protected virtual void PrintPageHeader(Graphics g, RectangleF bounds)
		{
			g.DrawString(sTitle, fntTitle, brText, bounds.Left, bounds.Top);
		} // proc PrintPageHeader

		protected virtual void PrintPageFooter(Graphics g, RectangleF bounds,
			int curpage, int totalpages, int subpage)
		{
			float y = bounds.Top + bounds.Height - fFooterHeight;

			// draw nice horizontal line.
			using (Pen p = new Pen(Color.Black, 0.4F))
				g.DrawLine(p, bounds.Left, y, bounds.Left + bounds.Width, y);
			// The footer text line starts 7.87 units below the rule, which is MM2Unit(2), i.e. 2
			// mm.
			RectangleF rcLayout = new RectangleF(bounds.Left, y + 7.87F, bounds.Width, g.MeasureString("0", fntFooter).Height);

			// print the date.
			fmtText.Alignment = StringAlignment.Near;
			g.DrawString("Ausdruck vom: " + DateTime.Today.ToString("d"), fntFooter, brText, rcLayout, fmtText);

			// print page info.
			fmtText.Alignment = StringAlignment.Far;
			// subpage is -1 for an unsplit grid, otherwise the 1-based collection, so page 3 of
			// the second collection reads 3.2.
			if (subpage > 0)
				g.DrawString(String.Format("Seite: {0}.{1} von {2}", curpage, subpage, totalpages), fntFooter, brText, rcLayout, fmtText);
			else
				g.DrawString(String.Format("Seite: {0} von {1}", curpage, totalpages), fntFooter, brText, rcLayout, fmtText);
		} // proc PrintPageFooter

		private void PrintHeaderAndFooter(Graphics g)
		{
			// The page number advances only with the first collection, so all collections of the
			// same rows share one number.
			if (iCurCollection == 0)
				iPageNumber++;

			// drawing heading in first top
			float fColHeaderTop = fColHdrTop;
			if (fHeaderHeight > 0)
			{
				// On pages without the title, the column header moves up to the page top and the
				// row area grows by the title height.
				if (iCurrentRow == 0 || this.HeaderOnEachPage)
				{
					PrintPageHeader(g, rcPageBounds);
					rcRowsBounds.Y = fRowsCoord[0];
					rcRowsBounds.Height = fRowsCoord[1];
				}
				else
				{
					fColHeaderTop = rcPageBounds.Top;
					rcRowsBounds.Y = fRowsCoord[0] - (fColHdrTop - rcPageBounds.Top);
					rcRowsBounds.Height = fRowsCoord[1] + (fColHdrTop - rcPageBounds.Top);
				}
			}

			// nice rectangle around heading row.
			using (Pen p = new Pen(Color.Black, 0.2f))
				g.DrawRectangle(p, rcPageBounds.Left, fColHeaderTop, rcPageBounds.Width, fColHeaderHeight);

			// draw names of columns.
			RectangleF rectCol = new RectangleF(rcRowsBounds.Left, fColHeaderTop, 0, fColHeaderHeight);
			for (int i = (int)aColumnCollection[iCurCollection].GetValue(0); i <= (int)aColumnCollection[iCurCollection].GetValue(1); i++)
			{
				// Columns not marked for print have width 0 and are skipped, so they take no
				// space.
				if (aColumnsWidth[i] != 0)
				{
					fmtText.Alignment = aColumnsAlign[i];
					rectCol.Width = aColumnsWidth[i];

					g.DrawString(grdData.Columns[i].HeaderText, fntData, brText, rectCol, fmtText);

					rectCol.X += aColumnsWidth[i];
				}
			} // for i

			if (fFooterHeight > 0)
				PrintPageFooter(g, rcPageBounds, iPageNumber, iTotalPages, iColumnCollections == 1 ? -1 : iCurCollection + 1);

			// draw lines of data grid with contents.        
			fCurrentY = rcRowsBounds.Top;
		} // proc PrintHeaderAndFooter

		/// <summary>
		/// Draws rows for the current collection. If the page fills and more collections remain, it
		/// rewinds iCurrentRow to the page's first row and moves to the next collection. If the
		/// page fills on the last collection, it returns to collection 0 and goes on with the next
		/// row. Running out of rows also rewinds while collections remain. The result is true when
		/// another sheet must follow.
		/// </summary>
		private bool PrintRows(Graphics g)
		{
			int iCurrentRowBackup = iCurrentRow;
			RectangleF rcRow = new RectangleF(0, fCurrentY, 0, fRowHeight);

			// show rows until end of group of columns or end of rows.
			while (iCurrentRow < grdData.Rows.Count)
			{
				rcRow.X = rcRowsBounds.Left;
				for (int i = (int)aColumnCollection[iCurCollection].GetValue(0); i <= (int)aColumnCollection[iCurCollection].GetValue(1); i++)
				{
					// output of all cells in row.
					if (aColumnsWidth[i] != 0)
					{
						fmtText.Alignment = aColumnsAlign[i];
						rcRow.Width = aColumnsWidth[i];
						g.DrawString(grdData.Rows[iCurrentRow].Cells[i].EditedFormattedValue.ToString(), fntData, brText, rcRow, fmtText);

						rcRow.X += aColumnsWidth[i];
					}
				} // for i

				// on end next page.
				fCurrentY += fRowHeight;
				// Looks one row ahead: a new sheet starts when the next row would reach past the
				// bottom of the row area.
				if (fCurrentY + fRowHeight > rcRowsBounds.Top + rcRowsBounds.Height)
				{
					if (iCurCollection < iColumnCollections - 1)
						break;

					iCurCollection = 0;
					iCurrentRow++;

					return iCurrentRow < grdData.Rows.Count;
				}
				else
				{
					iCurrentRow++;
					rcRow.Y = fCurrentY;
				}
			} // while currow

			// prepare next print.
			iCurCollection++;
			if (iCurCollection < iColumnCollections)
				iCurrentRow = iCurrentRowBackup;

			// return true if next column or next page
			return iCurCollection < iColumnCollections;
		} // proc PrintRows

		private bool PrintPage(Graphics g)
		{
			try
			{
				// iPageNumber is 0 only before the first sheet, and ResetPrintData sets it back,
				// so metrics are recomputed on every print run.
				if (iPageNumber == 0) // calculate metrics
					CalculatePageMetrics(g);

				PrintHeaderAndFooter(g);
				return PrintRows(g);
			}
			catch (Exception e)
			{
				// Any error is reported and ends the document, since false stops further pages.
				MessageBox.Show(String.Format("Drucken fehlgeschlagen:\n{0}", e.Message), "Fehler",
					MessageBoxButtons.OK, MessageBoxIcon.Error);

				// return false when abort print
				return false;
			}
		} // func PrintPage

		private void pd_PrintPage(object sender, PrintPageEventArgs e)
		{
			// Mono places text on a printer page in points whatever the page unit, so the page is
			// drawn in points scaled to hundredths of an inch (the same unit on Windows).
			if (!pdUsed.PrintController.IsPreview)
			{
				e.Graphics.PageUnit = GraphicsUnit.Point;
				e.Graphics.ScaleTransform(0.72F, 0.72F);
			}
			// Leaving HasMorePages false ends the document, so the state is cleared for the next
			// run.
			bool bMorePages = PrintPage(e.Graphics);
			if (bMorePages)
				e.HasMorePages = true;
			else
				ResetPrintData();
		} // proc pd_PrintPage

		/// <summary>
		/// The lists must be cleared because CalculatePageMetrics appends to them; otherwise a
		/// second run would hold every column twice.
		/// </summary>
		private void ResetPrintData()
		{
			iPageNumber = iCurCollection = iCurrentRow = 0;

			aColumnCollection.Clear();
			aColumnsWidth.Clear();
			aColumnsAlign.Clear();
		} // proc ResetPrintData

		#endregion

		#region -- CalculatePageMetrics -----------------------------------------------

		private float MM2Unit(int mm)
		{
			// Converts millimetres to hundredths of an inch, e.g. 25 mm gives 98.43.
			return (float)mm / 25.4F * 100;
		} // func MM2Unit

		protected virtual void GetHeaderAndFooterHeight(Graphics g, out float headerHeight, out float footerHeight)
		{
			// An empty title gives a header height of 0, which makes PrintHeaderAndFooter skip the
			// title on every page; 11.81 adds 3 mm of spacing.
			if (String.IsNullOrEmpty(sTitle))
				headerHeight = 0;
			else
				headerHeight = g.MeasureString("Title", fntTitle).Height + 11.81F;

			footerHeight = g.MeasureString("0", fntFooter).Height + 11.81F;
		} // func GetHeaderAndFooterHeight

		protected virtual Padding PageMargins(bool landscape)
		{
			// Margins in millimetres as left, top, right, bottom; portrait leaves 25 mm on the
			// left.
			if (landscape)
				return new Padding(15, 20, 15, 20);
			else
				return new Padding(25, 20, 15, 15);
		} // proc PageMargins

		private void CalculatePageMetrics(Graphics g)
		{
			// Require margin
			Padding oMargins = PageMargins(pdUsed.DefaultPageSettings.Landscape);

			// calc entire page area relative to corner of paper.
			float fMarginLeft = MM2Unit(oMargins.Left);
			float fMarginTop = MM2Unit(oMargins.Top);
			float fMarginRight = MM2Unit(oMargins.Right);
			float fMarginBottom = MM2Unit(oMargins.Bottom);
			// Subtracting the hard margins moves the margins from the paper edge into drawing
			// coordinates, whose origin lies at the printable area.
			rcPageBounds = new RectangleF(
				fMarginLeft - pdUsed.DefaultPageSettings.HardMarginX,
				fMarginTop - pdUsed.DefaultPageSettings.HardMarginY,
				pdUsed.DefaultPageSettings.Bounds.Width - fMarginLeft - fMarginRight,
				pdUsed.DefaultPageSettings.Bounds.Height - fMarginTop - fMarginBottom
			);

			// calculate header and footer height
			GetHeaderAndFooterHeight(g, out fHeaderHeight, out fFooterHeight);

			// calculate all heights
			fColHdrTop = rcPageBounds.Top + fHeaderHeight;
			fColHeaderHeight = g.MeasureString("Header0", fntData).Height * 1.4f;
			fRowHeight = g.MeasureString("Data0", fntData).Height * 1.2f;

			// calculate of heading of all data rows (and entire rectangle)
			float fRowsBottom = rcPageBounds.Top + rcPageBounds.Height - fFooterHeight;

			fRowsCoord = new float[2];
			// The row area starts 2 mm below the column header and ends 2 mm above the footer.
			fRowsCoord[0] = fColHdrTop + fColHeaderHeight + 7.87F;
			fRowsCoord[1] = fRowsBottom - fRowsCoord[0] - 7.87F;

			// Inset by 1 mm on each side: 3.94 on the left, 7.87 off the total width.
			rcRowsBounds = new RectangleF(
				rcPageBounds.Left + 3.94F,
				fRowsCoord[0],
				rcPageBounds.Width - 7.87F,
				fRowsCoord[1]
			);

			// calculate width of columns
			float fRowsWidthResolution;
			using (Graphics gGrid = grdData.CreateGraphics())
				fRowsWidthResolution = 100F / gGrid.DpiX;
			float fTotalWidth = 0F;
			foreach (DataGridViewColumn oCol in grdData.Columns)
			{
				// calculate width.
				float fColumnWidth = 0;
				if (viewer.ColumnLayOut.ContainsKey(oCol.Name) && viewer.ColumnLayOut[oCol.Name].Print == true)
				{
					Font fntGridCell = oCol.DefaultCellStyle.Font == null ? grdData.DefaultCellStyle.Font : oCol.DefaultCellStyle.Font;
					// Ratio of print-font width to grid-font width, so a column keeps room for
					// about as many characters as on screen.
					float fForExactPrint = g.MeasureString("xxx", fntData).Width / g.MeasureString("xxx", fntGridCell).Width;

					// E.g. a 150 pixel column at 96 dpi with equal fonts becomes 156.25 units; it
					// is capped at half the row area width.
					fColumnWidth = viewer.ColumnLayOut[oCol.Name].Width * fForExactPrint * fRowsWidthResolution;

					// column only fits on page divided by half.
					if(fColumnWidth > rcRowsBounds.Width * 0.5F)
						fColumnWidth= rcRowsBounds.Width * 0.5F;
				}
				aColumnsWidth.Add(fColumnWidth);
				fTotalWidth += fColumnWidth;

				// cell alignment.
				switch (oCol.DefaultCellStyle.Alignment)
				{
					case DataGridViewContentAlignment.MiddleCenter:
						aColumnsAlign.Add(StringAlignment.Center);
						break;
					case DataGridViewContentAlignment.MiddleRight:
						aColumnsAlign.Add(StringAlignment.Far);
						break;
					default:
						aColumnsAlign.Add(StringAlignment.Near);
						break;
				}
			} // foreach col

			// does all the columns fit?
			int iStart = 0;
			int iEnd = grdData.Columns.Count - 1;
			// Greedy split: when adding column i overflows, the current run ends at i-1 and a new
			// one starts at i. E.g. widths 300, 300, 300 on a 700 wide area give {0,1} and {2,2}.
			if (fTotalWidth > rcRowsBounds.Width) // do not fit
			{
				// calculate how many columns fit into one page.
				float fNewWidth = 0;
				for (int i = 0; i < grdData.Columns.Count; i++)
				{
					fNewWidth += aColumnsWidth[i];

					// sum of columns width wider as page.
					if (fNewWidth > rcRowsBounds.Width)
					{
						aColumnCollection.Add(new int[] { iStart, i - 1 });
						iStart = i;
						fNewWidth = aColumnsWidth[i];
					}
					iEnd = i;
				}
			}
			// The last open run is always added, which is the single pair {0, count-1} when
			// everything fits.
			aColumnCollection.Add(new int[] { iStart, iEnd });
			iColumnCollections = aColumnCollection.Count;

			// calculate total pages number
			iCurCollection = 0;
			iTotalPages = 1;

			// Counts sheets for one collection. The first holds the rows that fit the row area,
			// and each further sheet holds as many as fit the height available there. E.g. 100
			// rows at 40 per sheet: 60 left gives 2 pages, 20 left gives 3.
			int iRestRows = grdData.Rows.Count - (int)(rcRowsBounds.Height / fRowHeight);
			float fHeightForData = rcRowsBounds.Height;
			// Without a title on later pages, they gain the title height for rows.
			if (!this.HeaderOnEachPage)
				fHeightForData += fColHdrTop - rcPageBounds.Top;

			while (iRestRows > 0)
			{
				iTotalPages++;
				iRestRows -= (int)(fHeightForData / fRowHeight);
			}
		} // proc CalculatePageMetrics

		#endregion
	} // class TwBrowserPrintEngine
}
