using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

using System.Windows.Forms.VisualStyles;
using System.Drawing.Drawing2D;
using RaldaRix.Core.Stuff;

namespace RaldaRix.Core.Ctrls
{
	/// <summary>
	/// Paint the header of the datagridview with visual styles.
	/// </summary>
	public static class TwGridHeaderPaint
	{
		/// <summary>
		/// Paint background.
		/// </summary>
		/// <param name="g">Graphics.</param>
		/// <param name="renderer">Visual Style.</param>
		/// <param name="rcBounds">Size of the background.</param>
		public static void BackGround(Graphics g, VisualStyleRenderer renderer, Rectangle rcBounds)
		{
			if (Application.RenderWithVisualStyles)
			{
				// The background is drawn 8 pixels wider than rcBounds; a 100 pixel wide area is
				// drawn 108 wide.
				Rectangle rcShadow = new Rectangle(rcBounds.Left, rcBounds.Top, rcBounds.Width + 8, rcBounds.Height);
				renderer.DrawBackground(g, rcShadow);
			}
			else
				g.FillRectangle(SystemBrushes.Control, rcBounds);
		} // close func

		/// <summary>
		/// Paints the border of the headercolumn with visual styles.
		/// </summary>
		/// <param name="g">Graphics to draw the border.</param>
		/// <param name="rc">Area of the column.</param>
		/// <param name="grd">DataGridView that is parent of the column.</param>
		/// <param name="iCol">Column to draw.</param>
		public static void Borders(Graphics g, Rectangle rc, DataGridView grd, int iCol)
		{
			// The first scrolling column gets no left border line, except when the grid sits in a
			// TwBrowser, where a column index of 0 or more brings the line back.
			bool lDrawLeftBorder = !(iCol == grd.FirstDisplayedScrollingColumnIndex);
			if (lDrawLeftBorder)
			{
				TwBrowser browser = grd.Parent as TwBrowser;
				if (browser != null)
				{
					lDrawLeftBorder = (iCol >= 0);
				}
			}
			if (Application.RenderWithVisualStyles)
			{
				if (lDrawLeftBorder)
					g.DrawLine(SystemPens.ActiveBorder, rc.Left, rc.Top + 4, rc.Left, rc.Bottom - 6);
				using (Pen p = new Pen(TwColors.BrowserCaption))
				{
					g.DrawLine(p, rc.Left, rc.Bottom - 1, rc.Right - 1, rc.Bottom - 1);
				}
			}
			else
			{
				g.DrawLine(SystemPens.ControlDark, rc.Left, rc.Bottom - 1, rc.Right - 1, rc.Bottom - 1);
				if (lDrawLeftBorder)
					g.DrawLine(SystemPens.ControlDark, rc.Left, rc.Top, rc.Left, rc.Bottom - 2);

				// With a left border the highlight starts one pixel further right so it does not
				// paint over the dark border line.
				int iRight = lDrawLeftBorder ? rc.Left + 1 : rc.Left;
                g.DrawLine(SystemPens.ControlLightLight, iRight, rc.Top, rc.Right - 1, rc.Top);
                // The left highlight is left out on the first scrolling column only while row
                // headers are shown.
                if (iCol != grd.FirstDisplayedScrollingColumnIndex || grd.RowHeadersVisible == false)
                    g.DrawLine(SystemPens.ControlLightLight, iRight, rc.Top + 1, iRight, rc.Bottom - 2);
			}
		} // proc Border

		/// <summary>
		/// Paints the text of the headercolumn.
		/// </summary>
		/// <param name="g">Graphics to draw the text.</param>
		/// <param name="rc">Area of the column.</param>
		/// <param name="grd">DataGridView that is parent of the column.</param>
		/// <param name="iCol">Column to draw.</param>
		public static void Foreground(Graphics g, Rectangle rc, DataGridView grd, int iCol)
		{
			// Set format of string.
			StringFormat format = new StringFormat();
			format.LineAlignment = StringAlignment.Center;
			format.Trimming = StringTrimming.EllipsisCharacter;
			format.FormatFlags = StringFormatFlags.NoWrap;

			// Select alignment
			DataGridViewHeaderCell hdr = grd.Columns[iCol].HeaderCell;
			switch (hdr.Style.Alignment)
			{
				case DataGridViewContentAlignment.MiddleCenter:
					format.Alignment = StringAlignment.Center;
					// Centred text loses 4 pixels of width, right-aligned text loses 2, and
					// left-aligned text is moved right 1 pixel on the first scrolling column and 2
					// pixels on the others.
					rc.Width -= 4;
					break;
				case DataGridViewContentAlignment.MiddleRight:
					format.Alignment = StringAlignment.Far;
					rc.Width -= 2;
					break;
				default:
					format.Alignment = StringAlignment.Near;
					rc.X += (iCol == grd.FirstDisplayedScrollingColumnIndex ? 1 : 2);
					break;
			} // switch

			// use font
			Font fnt;
			// The font comes from the header style first, then the column default style, then the
			// grid default style.
			if (hdr.Style.Font != null)
				fnt = hdr.Style.Font;
			else if (grd.Columns[iCol].DefaultCellStyle.Font != null)
				fnt = grd.Columns[iCol].DefaultCellStyle.Font;
			else
				fnt = grd.DefaultCellStyle.Font;

			string sText = grd.Columns[iCol].HeaderText;

			// Draw string.
			g.DrawString(sText, fnt, SystemBrushes.WindowText, rc, format);

			// Draw the sort arrow.
			if (grd.SortedColumn != null && grd.SortedColumn.SortMode == DataGridViewColumnSortMode.Automatic && iCol == grd.SortedColumn.Index)
			{
				// Messure width of the string
				CharacterRange[] charRanges = new CharacterRange[] { new CharacterRange(0, sText.Length) };
				// The measurement reuses the same format and the reduced rc, so the measured width
				// matches the text as drawn.
				format.SetMeasurableCharacterRanges(charRanges);
				Region[] charRegion = g.MeasureCharacterRanges(sText, fnt, rc, format);
				int iTextWidth;
				if (charRegion.Length == 0)
					iTextWidth = 0;
				else
				{
					RectangleF rcfTextBounds = charRegion[0].GetBounds(g);
					iTextWidth = Rectangle.Round(rcfTextBounds).Width;
				} // if charRegion.length

				// Set x position
				int iSortPosX;
				if (format.Alignment == StringAlignment.Far)
				{
					// With right alignment the arrow is drawn 11 pixels left of the text, e.g.
					// rc.Right 200 and text 60 wide give x = 129.
					iSortPosX = rc.Right - iTextWidth - 11;
				}
				else if (format.Alignment == StringAlignment.Center)
				{
					// Centred, the arrow sits 2 pixels past the end of the text, e.g. X 0, width
					// 100 and text 40 give 30 + 40 + 2 = 72.
					iSortPosX = rc.X + (rc.Width - iTextWidth) / 2 + iTextWidth + 2;
				}
				else
				{
					iSortPosX = rc.X + iTextWidth + 4;
				}

				// Set y position
				int iSortPosY = rc.Height / 2 - 1;

				// Draw arrow.
				if (grd.SortOrder == SortOrder.Descending)
				{
					// Descending order draws a downward triangle 9 pixels wide and 5 high.
					Point[] arrow = new Point[]
					{
						new Point(iSortPosX, iSortPosY), new Point(iSortPosX + 9, iSortPosY),
						new Point(iSortPosX + 4, iSortPosY + 5)
					};
					g.FillPolygon(SystemBrushes.ControlDark, arrow);
				}
				else
				{
					Point[] arrow = new Point[]
					{
						new Point(iSortPosX - 1, iSortPosY + 5), new Point(iSortPosX + 4, iSortPosY - 1),
						new Point(iSortPosX + 9, iSortPosY + 5)
					};
					g.FillPolygon(SystemBrushes.ControlDark, arrow);
				} // if
			} // if 

			// Dispose is never reached if drawing throws.
			format.Dispose();
		} // proc HeaderForecolor
	} // class TwGridHeaderPaint

}
