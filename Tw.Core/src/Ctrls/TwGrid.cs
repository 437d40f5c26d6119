using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;

using RaldaRix.Core.Data;

namespace RaldaRix.Core.Ctrls
{
	#region -- class TwGrid -----------------------------------------------------------

	/// <summary>
	/// DataGridView with a selection bar painted over the selected rows, an own cell tooltip
	/// (GetToolTip, independent of ShowCellToolTips), access to the bound DataRowViews and a CSV
	/// export of what the grid shows.
	/// </summary>
	public class TwGrid : DataGridView
	{
		#region -- class GetToolTipArgs -----------------------------------------------

		/// <summary>Asks for the tooltip of the cell under the mouse.</summary>
		public class GetToolTipArgs : EventArgs
		{
			private readonly HitTestInfo hitTest;
			private string sToolTip = null;

			public GetToolTipArgs(HitTestInfo hitTest)
			{
				this.hitTest = hitTest;
			} // ctor

			/// <summary>Sets the text of the tooltip, null or empty shows none.</summary>
			public void SetToolTip(string sText)
			{
				sToolTip = sText;
			} // proc SetToolTip

			/// <summary>Cell under the mouse (RowIndex/ColumnIndex -1 for the headers).</summary>
			public HitTestInfo HitTest { get { return hitTest; } }
			/// <summary>Text set by SetToolTip.</summary>
			public string ToolTip { get { return sToolTip; } }
		} // class GetToolTipArgs

		#endregion

		private TwGridShowSelectionType iShowSelectionBar = TwGridShowSelectionType.Never;

		private ToolTip oToolTip = null;
		private int iToolTipColumn = -2;
		private int iToolTipRow = -2;
		private string sToolTipText = null;

		/// <summary>Raised when the mouse enters another cell; the handler sets the tooltip text.</summary>
		public event EventHandler<GetToolTipArgs> GetToolTip;

		#region -- Ctor/Dtor ----------------------------------------------------------

		public TwGrid()
		{
		} // ctor

		protected override void Dispose(bool disposing)
		{
			if (disposing && oToolTip != null)
			{
				oToolTip.Dispose();
				oToolTip = null;
			}
			base.Dispose(disposing);
		} // proc Dispose

		#endregion

		#region -- Selection bar ------------------------------------------------------

		protected override void OnRowPostPaint(DataGridViewRowPostPaintEventArgs e)
		{
			base.OnRowPostPaint(e);

			if (iShowSelectionBar == TwGridShowSelectionType.Never || (e.State & DataGridViewElementStates.Selected) == 0)
				return;

			// The bar covers the cells of the row, not the row header.
			Rectangle rc = e.RowBounds;
			int iLeft = rc.Left + (RowHeadersVisible ? RowHeadersWidth : 0);
			int iWidth = 0;
			foreach (DataGridViewColumn col in Columns)
			{
				if (col.Visible)
					iWidth += col.Width;
			}
			int iRight = Math.Min(rc.Right, iLeft + iWidth - HorizontalScrollingOffset);
			rc = Rectangle.FromLTRB(iLeft, rc.Top, iRight, rc.Bottom - 1);
			if (rc.Width <= 1 || rc.Height <= 1)
				return;

			// Stronger while the grid has the focus, so an inactive grid still shows its row.
			Color clr = SystemColors.Highlight;
			bool lFocused = ContainsFocus;
			using (SolidBrush brush = new SolidBrush(Color.FromArgb(lFocused ? 72 : 40, clr)))
				e.Graphics.FillRectangle(brush, rc.Left, rc.Top, rc.Width, rc.Height);
			using (Pen pen = new Pen(Color.FromArgb(lFocused ? 255 : 128, clr)))
				e.Graphics.DrawRectangle(pen, rc.Left, rc.Top, rc.Width - 1, rc.Height - 1);
		} // proc OnRowPostPaint

		protected override void OnEnter(EventArgs e)
		{
			base.OnEnter(e);
			InvalidateSelectionBar();
		} // proc OnEnter

		protected override void OnLeave(EventArgs e)
		{
			base.OnLeave(e);
			InvalidateSelectionBar();
		} // proc OnLeave

		private void InvalidateSelectionBar()
		{
			if (iShowSelectionBar != TwGridShowSelectionType.Never)
				Invalidate();
		} // proc InvalidateSelectionBar

		#endregion

		#region -- ToolTip ------------------------------------------------------------

		protected virtual void OnGetToolTip(GetToolTipArgs e)
		{
			if (GetToolTip != null)
				GetToolTip(this, e);
		} // proc OnGetToolTip

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			if (GetToolTip == null)
				return;

			// Only a change of the cell asks again, so the tooltip does not flicker.
			HitTestInfo hit = HitTest(e.X, e.Y);
			if (hit.ColumnIndex == iToolTipColumn && hit.RowIndex == iToolTipRow)
				return;
			iToolTipColumn = hit.ColumnIndex;
			iToolTipRow = hit.RowIndex;

			string sText = null;
			if (hit.Type != DataGridViewHitTestType.None)
			{
				GetToolTipArgs a = new GetToolTipArgs(hit);
				OnGetToolTip(a);
				sText = a.ToolTip;
			}
			SetCellToolTip(sText);
		} // proc OnMouseMove

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			iToolTipColumn = iToolTipRow = -2;
			SetCellToolTip(null);
		} // proc OnMouseLeave

		private void SetCellToolTip(string sText)
		{
			if (String.IsNullOrEmpty(sText))
				sText = null;
			if (sText == sToolTipText)
				return;
			sToolTipText = sText;

			if (oToolTip == null)
			{
				if (sText == null)
					return;
				oToolTip = new ToolTip();
				oToolTip.ShowAlways = true;
			}
			// Removing the tool hides a shown tip, so the next cell's text starts with the
			// normal delay.
			oToolTip.SetToolTip(this, null);
			if (sText != null)
				oToolTip.SetToolTip(this, sText);
		} // proc SetCellToolTip

		#endregion

		#region -- DataSource ---------------------------------------------------------

		/// <summary>Gives bound columns the type of their field before the DataSourceChanged handlers
		/// read it, as .NET does; Mono leaves ValueType empty.</summary>
		protected override void OnDataSourceChanged(EventArgs e)
		{
			IListSource src = DataSource as IListSource;
			ITypedList list = (src != null ? src.GetList() : DataSource) as ITypedList;
			foreach (DataGridViewColumn col in Columns)
			{
				PropertyDescriptor prop = list == null || String.IsNullOrEmpty(col.DataPropertyName) ? null : list.GetItemProperties(null).Find(col.DataPropertyName, true);
				if (col.ValueType == null && prop != null)
					col.ValueType = prop.PropertyType;
			}
			base.OnDataSourceChanged(e);
		} // proc OnDataSourceChanged

		#endregion

		#region -- DataRowView --------------------------------------------------------

		/// <summary>Row of the bound DataView (or BindingSource over a DataTable) behind the grid row.</summary>
		/// <param name="iRow">Index of the grid row.</param>
		/// <returns><c>null</c>, if the index is out of range or the grid is not bound to DataRowViews.</returns>
		public DataRowView GetDataRowView(int iRow)
		{
			if (iRow < 0 || iRow >= RowCount)
				return null;

			// The list of the currency manager is read, because Rows[iRow] would unshare the row
			// (GetDataRowView is called from CellFormatting for every painted cell).
			if (DataSource != null && BindingContext != null)
			{
				CurrencyManager cm = BindingContext[DataSource, DataMember] as CurrencyManager;
				if (cm != null)
					return iRow < cm.Count ? cm.List[iRow] as DataRowView : null;
			}

			return Rows[iRow].DataBoundItem as DataRowView;
		} // func GetDataRowView

		/// <summary>DataRowView of the row with the current cell, or <c>null</c>.</summary>
		public DataRowView GetCurrentDataRowView()
		{
			return GetDataRowView(CurrentCellAddress.Y);
		} // func GetCurrentDataRowView

		#endregion

		#region -- Export -------------------------------------------------------------

		/// <summary>Asks for a file and writes the visible columns and rows as CSV.</summary>
		public void ExportToCSV()
		{
			using (SaveFileDialog dlg = new SaveFileDialog())
			{
				dlg.Title = "Exportieren";
				dlg.Filter = "CSV-Datei (*.csv)|*.csv|Alle Dateien (*.*)|*.*";
				dlg.DefaultExt = "csv";
				dlg.AddExtension = true;
				dlg.OverwritePrompt = true;
				if (dlg.ShowDialog(FindForm()) != DialogResult.OK)
					return;

				ExportToCSV(dlg.FileName);
			}
		} // proc ExportToCSV

		/// <summary>
		/// Writes the visible columns (in display order, with their header text) and the visible
		/// rows as CSV: the text the grid shows, separated by the list separator of the current
		/// culture, UTF-8 with BOM so Excel reads the umlauts.
		/// </summary>
		private void ExportToCSV(string sFileName)
		{
			// Image and button columns have no text, columns without a header are fillers.
			List<DataGridViewColumn> cols = new List<DataGridViewColumn>();
			foreach (DataGridViewColumn col in Columns)
			{
				if (col.Visible && !(col is DataGridViewImageColumn) && !(col is DataGridViewButtonColumn) && !String.IsNullOrEmpty(col.HeaderText))
					cols.Add(col);
			}
			cols.Sort((a, b) => a.DisplayIndex - b.DisplayIndex);
			int iCols = cols.Count;

			string sSep = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
			Cursor oldCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				using (StreamWriter sw = new StreamWriter(sFileName, false, Encoding.UTF8))
				{
					for (int i = 0; i < iCols; i++)
					{
						if (i > 0)
							sw.Write(sSep);
						sw.Write(DBConExtra.CsvField(cols[i].HeaderText, sSep));
					}
					sw.WriteLine();

					for (int r = 0; r < RowCount; r++)
					{
						DataGridViewRow row = Rows[r];
						if (!row.Visible || row.IsNewRow)
							continue;

						for (int i = 0; i < iCols; i++)
						{
							if (i > 0)
								sw.Write(sSep);
							object v = row.Cells[cols[i].Index].FormattedValue;
							sw.Write(DBConExtra.CsvField(v == null || v == DBNull.Value ? String.Empty : Convert.ToString(v, CultureInfo.CurrentCulture), sSep));
						}
						sw.WriteLine();
					}
				}
			}
			finally
			{
				Cursor.Current = oldCursor;
			}
		} // proc ExportToCSV

		#endregion

		#region -- Properties ---------------------------------------------------------

		/// <summary>Vertical scroll bar of the grid (protected in DataGridView).</summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ScrollBar VertScrollBar { get { return VerticalScrollBar; } }

		/// <summary>Horizontal scroll bar of the grid (protected in DataGridView).</summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ScrollBar HorzScrollBar { get { return HorizontalScrollBar; } }

		[Description("Gibt an, wie der SelectionBar auf dem Grid angezeigt werden soll."),
		Browsable(true), Category("Appearance"), DefaultValue(TwGridShowSelectionType.Never)]
		public TwGridShowSelectionType ShowSelectionBar
		{
			get { return iShowSelectionBar; }
			set
			{
				if (iShowSelectionBar != value)
				{
					iShowSelectionBar = value;
					Invalidate();
				}
			}
		} // prop ShowSelectionBar

		#endregion
	} // class TwGrid

	#endregion
} // namespace RaldaRix.Core.Ctrls
