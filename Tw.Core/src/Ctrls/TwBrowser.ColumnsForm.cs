/*
 * Lets the user choose which description columns of a browser grid are shown. Init must run first:
 * it fills a checked list with those columns, ticked by their current visibility. Pressing OK
 * writes the ticks back to the columns and keeps a separate filler column in step with fill-mode
 * columns. The Reset button only closes the dialog with DialogResult.No and has no handler here.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RaldaRix.Core.Stuff;

namespace RaldaRix.Core.Ctrls
{
	#region -- class BrowserColumnsForm -----------------------------------------------

	internal class BrowserColumnsForm : Form
	{
		private DataGridViewColumn colDummy;

		private IContainer components = null;
		private TwButton cmdOk;
		private TwButton cmdCancel;
		private CheckedListBox lstColumns;
		private TwButton cmdReset;

		public BrowserColumnsForm()
		{
			InitializeComponent();
		} // ctor

		public void Init(TwBrowser browser, DataGridViewColumn colDummy)
		{
			// Kept for cmdOk_Click, which toggles this column whenever a fill-mode column changes
			// visibility; it may be null.
			this.colDummy = colDummy;
			Boolean lSkip = true;

			lstColumns.BeginUpdate();
			try
			{
				lstColumns.Items.Clear();
				// The first grid column is always passed over, whatever its type; later columns
				// are listed only if they are TwBrowserDescriptionColumn, so other column kinds
				// never show up in the list.
				foreach (DataGridViewColumn col in browser.View.Columns)
				{
					if (lSkip) // Skip Tag-Reset-Column
						lSkip = false;
					else
					{
						TwBrowserDescriptionColumn colBrowse = col as TwBrowserDescriptionColumn;
						if (colBrowse != null)
							lstColumns.Items.Add(colBrowse, colBrowse.Visible);
					}
				}
			}
			finally
			{
				lstColumns.EndUpdate();
			}
		} // proc Init
		
		// -- Event Handlers ----------------------------------------------------

		private void lstColumns_Format(object sender, ListControlConvertEventArgs e)
		{
			// Items are the column objects themselves, so the list shows their header text;
			// anything else shows as "<Error>".
			DataGridViewColumn col = e.ListItem as DataGridViewColumn;
			if (col != null)
				e.Value = col.HeaderText;
			else
				e.Value = "<Error>";
		} // event lstColumns_Format

		/// <summary>
		/// Only columns whose tick differs from their current Visible are touched, so pressing OK
		/// without changes does nothing.
		/// </summary>
		private void cmdOk_Click(object sender, EventArgs e)
		{
			// Will save the state of columns
			for (int i = 0; i < lstColumns.Items.Count; i++)
			{
				DataGridViewColumn col = lstColumns.Items[i] as DataGridViewColumn;
				if (col != null)
				{
					Boolean lVisible = col.Visible;
					Boolean lChecked = lstColumns.GetItemChecked(i);

					if (lVisible != lChecked)
					{
						// The filler column takes the column's old visibility: hiding a fill
						// column shows the filler, and showing one hides it.
						if (col.AutoSizeMode == DataGridViewAutoSizeColumnMode.Fill && colDummy != null)
							colDummy.Visible = lVisible;

						col.Visible = lChecked;

						// A column being hidden also loses its filter text, so no filter keeps
						// applying to a column the user cannot see.
						if (!lChecked)
						{
							TwBrowserColumnFilterHeaderCell cellFilter = col.HeaderCell as TwBrowserColumnFilterHeaderCell;

							if (cellFilter != null &&
								 cellFilter.FilterControl != null)
								cellFilter.FilterControl.FilterExpression = String.Empty;
						}
					}
				}
			}
		} // event cmdOk_Click

		#region -- Designer ---------------------------------------------------------

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		} // proc Dispose

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(BrowserColumnsForm));
			this.cmdOk = new TwButton();
			this.cmdCancel = new TwButton();
			this.lstColumns = new CheckedListBox();
			this.cmdReset = new TwButton();
			this.SuspendLayout();
			// 
			// cmdOk
			// 
			this.cmdOk.DialogResult = DialogResult.OK;
			resources.ApplyResources(this.cmdOk, "cmdOk");
			this.cmdOk.Name = "cmdOk";
			this.cmdOk.Click += new EventHandler(this.cmdOk_Click);
			// 
			// cmdCancel
			// 
			this.cmdCancel.DialogResult = DialogResult.Cancel;
			resources.ApplyResources(this.cmdCancel, "cmdCancel");
			this.cmdCancel.Name = "cmdCancel";
			// 
			// lstColumns
			// 
			this.lstColumns.CheckOnClick = true;
			this.lstColumns.FormattingEnabled = true;
			resources.ApplyResources(this.lstColumns, "lstColumns");
			this.lstColumns.Name = "lstColumns";
			this.lstColumns.Format += new ListControlConvertEventHandler(this.lstColumns_Format);
			// 
			// cmdReset
			// 
			this.cmdReset.DialogResult = DialogResult.No;
			resources.ApplyResources(this.cmdReset, "cmdReset");
			this.cmdReset.Name = "cmdReset";
			// 
			// BrowserColumnsForm
			// 
			this.AcceptButton = this.cmdOk;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.cmdCancel;
			this.Controls.Add(this.cmdReset);
			this.Controls.Add(this.lstColumns);
			this.Controls.Add(this.cmdCancel);
			this.Controls.Add(this.cmdOk);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "BrowserColumnsForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
		} // proc InitializeComponent

		#endregion
	} // class BrowserColumnsForm

	#endregion
}
