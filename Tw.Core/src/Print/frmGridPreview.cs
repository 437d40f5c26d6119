/*
 * Preview window for a TwBrowser grid that hosts a GridViewer and adds a toolbar button. The
 * button opens a one-row checkbox grid in which the user picks which columns print and drags their
 * print widths. SetBrowser must run before the form loads. OnLoad then fills the viewer's
 * ColumnLayOut from stored settings, builds the grid, and only afterwards hands the browser to the
 * viewer. Apply writes the grid back into ColumnLayOut, stores each width (0 for an unprinted
 * column) in the section and invalidates the preview; Cancel only hides the panel.
 */
using System;
using System.Collections.Generic;

namespace RaldaRix.Core.Print
{
	internal class frmGridPreview : PrintPreviewForm {
		private System.Windows.Forms.ToolStripButton tlbtnCols;
		private RaldaRix.Core.Data.AppDataSectionInstance oSection;
		private RaldaRix.Core.Ctrls.TwBrowser oBrowser;
		private System.ComponentModel.IContainer components;
		private RaldaRix.Core.Ctrls.TwPanel panColumnLayout;
		private RaldaRix.Core.Ctrls.TwGrid grdColumnLayout;
		private RaldaRix.Core.Ctrls.TwPanel panel1;
		private RaldaRix.Core.Ctrls.TwButton cmdCancel;
		private RaldaRix.Core.Ctrls.TwButton cmdApply;

		public frmGridPreview() {
			InitializeComponent();

			ToolStrip.Items.Add( new System.Windows.Forms.ToolStripSeparator() );

			// CommandExec also serves the Apply and Cancel buttons and tells the three apart by
			// sender.
			tlbtnCols = new System.Windows.Forms.ToolStripButton( Properties.Resources.rsGridPreviewCustCols, Properties.Resources.imgColumnPreferences, CommandExec );
			tlbtnCols.ToolTipText = Properties.Resources.rsGridPreviewCustColsTT;
			ToolStrip.Items.Add( tlbtnCols );
		} // proc frmGridPreview

		public void SetBrowser( RaldaRix.Core.Ctrls.TwBrowser oBrowser ) {
			Text = string.Format( Properties.Resources.rsGridPreviewTitle, oBrowser.PrintTitle );
			oSection = oBrowser.Section;
			this.oBrowser = oBrowser;
		} // proc SetBrowser

		protected override void OnLoad(EventArgs e) {
			base.OnLoad(e);
			// ColumnLayOut is filled before the viewer receives the browser and starts its preview
			// run.
			InitLayOutGrid( oBrowser );
			using (new Core.Stuff.WaitCursor()) Viewer.SetBrowser( oBrowser );
		} // proc OnLoad

		private void InitLayOutGrid( RaldaRix.Core.Ctrls.TwBrowser oBrowser ) {
			this.panColumnLayout.Padding = new System.Windows.Forms.Padding( 12, 0, 12, 0 );
			// Makes the grid exactly tall enough for the header, one row and the horizontal
			// scrollbar.
			grdColumnLayout.Height = grdColumnLayout.ColumnHeadersHeight + grdColumnLayout.RowTemplate.Height + grdColumnLayout.HorzScrollBar.Height;
			grdColumnLayout.DefaultCellStyle.SelectionBackColor = System.Drawing.SystemColors.Control;
			grdColumnLayout.ReadOnly = false;

			var oView = oBrowser.View;

			foreach (System.Windows.Forms.DataGridViewColumn c in oView.Columns) {
				// Skips the column named colDUMMY, compared without regard to case.
				if (string.Compare( c.Name, "colDUMMY", true ) != 0) {
					int iWidth = -1; bool bPrint = true;
					if (oSection != null) {
						var sKey = string.Format( "Print\\{0}@column\\width", c.Name );
						iWidth = oSection.Values.GetInt32( sKey );
					}

					// A stored width of 0 marks a column switched off for printing; it and a missing
					// entry (negative) fall back to the on-screen width, only the missing one prints.
					if (iWidth <= 0) { bPrint = iWidth < 0; iWidth = c.Width; }

					Viewer.ColumnLayOut.Add( c.Name, new GridPrintColumnPropertys() { Width = iWidth, Print = bPrint } );
				}
			} // foreach col

			// One value per layout column plus a slot for the fill column; each check value is
			// stored at its view column's Index.
			object[] oCols = new object[Viewer.ColumnLayOut.Count + 1];

			foreach (KeyValuePair<string, GridPrintColumnPropertys> c in Viewer.ColumnLayOut) {
				System.Windows.Forms.DataGridViewColumn col;
				// The column width is the print width, so dragging a column edge in this grid
				// changes what ApplyLayout stores.
				col = new System.Windows.Forms.DataGridViewCheckBoxColumn( false );
				col.Name = c.Key;
				col.HeaderText = oView.Columns[c.Key].HeaderText;
				col.MinimumWidth = oView.Columns[c.Key].MinimumWidth;
				col.HeaderCell.Style.Alignment = oView.Columns[c.Key].HeaderCell.Style.Alignment;
				col.DefaultCellStyle.Alignment = oView.Columns[c.Key].DefaultCellStyle.Alignment;
				col.ValueType = typeof( bool );
				col.Width = c.Value.Width;

				oCols.SetValue( c.Value.Print, oView.Columns[c.Key].Index );

				grdColumnLayout.Columns.Add( col );
			} // foreach r

			// Read-only column that fills the rest of the width.
			System.Windows.Forms.DataGridViewColumn colFill = new System.Windows.Forms.DataGridViewTextBoxColumn();
			colFill.ReadOnly = true;
			colFill.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			grdColumnLayout.Columns.Add( colFill );

			grdColumnLayout.Rows.Add( oCols );
		} // proc InitLayOutGrid

		/// <summary>
		/// Disables toolbar items 1 through Count-3 except labels, so item 0 and the final
		/// separator and column button stay usable. It then reloads the grid from ColumnLayOut, so
		/// edits dropped by Cancel do not reappear.
		/// </summary>
		private void StartLayout() {
			for (int i = 1; i < ToolStrip.Items.Count - 2; i++) {
				if (ToolStrip.Items[i].GetType() != typeof( System.Windows.Forms.ToolStripLabel ))
					ToolStrip.Items[i].Enabled = false;
			} // for i

			foreach (KeyValuePair<string, GridPrintColumnPropertys> c in Viewer.ColumnLayOut) {
				grdColumnLayout.Columns[c.Key].Width = c.Value.Width;
				grdColumnLayout[c.Key, 0].Value = c.Value.Print;
			} // foreach r

			panColumnLayout.Show();
		} // proc StartLayout

		private void ApplyLayout() {
			// CancelLayout runs first so that EndEdit commits a pending checkbox edit before the
			// values are read.
			CancelLayout();

			foreach (KeyValuePair<string, GridPrintColumnPropertys> c in Viewer.ColumnLayOut) {
				int w = grdColumnLayout.Columns[c.Key].Width;
				bool p = (bool)grdColumnLayout[c.Key, 0].Value;
				c.Value.Width = w; c.Value.Print = p;

				if (oSection != null) {
					var sKey = string.Format( "Print\\{0}@column\\width", c.Key );
					// Stores 0 for an unprinted column; on the next load it then falls back to the
					// on-screen width, and its last print width is lost.
					oSection.Values[sKey] = p ? w : 0;
				}
			} // foreach r

			Viewer.InvalidatePreview();
		} // proc ApplyLayout 

		private void CancelLayout() {
			grdColumnLayout.EndEdit();
			panColumnLayout.Visible = false;
			base.PrintToolbar.Refresh();
		} // proc CancelLayout

		/// <summary>
		/// The base form hosts whatever this returns; Viewer casts it back to GridViewer.
		/// </summary>
		protected override System.Windows.Forms.Control CreatePreviewControl() {
			return new GridViewer();
		} // proc CreatePreviewControl

		private void CommandExec( object sender, System.EventArgs e) {
			if (sender == cmdCancel) CancelLayout();
			else if (sender == cmdApply) ApplyLayout();
			else if (sender == tlbtnCols) {
				// The toolbar button toggles the panel.
				if (panColumnLayout.Visible) CancelLayout();
				else StartLayout();
			}
		} // CommandExec

		private GridViewer Viewer {
			get { return (GridViewer)this.PreviewControl; }
		} // propr Viewer
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose( disposing );
		} // proc Dispose

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			RaldaRix.Core.Ctrls.TwBevel mwBevel3 = new RaldaRix.Core.Ctrls.TwBevel();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
			this.panColumnLayout = new RaldaRix.Core.Ctrls.TwPanel();
			this.panel1 = new RaldaRix.Core.Ctrls.TwPanel();
			this.cmdApply = new RaldaRix.Core.Ctrls.TwButton();
			this.cmdCancel = new RaldaRix.Core.Ctrls.TwButton();
			this.grdColumnLayout = new RaldaRix.Core.Ctrls.TwGrid();
			this.panColumnLayout.SuspendLayout();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.grdColumnLayout)).BeginInit();
			this.SuspendLayout();
			// 
			// mwBevel3
			// 
			mwBevel3.BorderSide = System.Windows.Forms.Border3DSide.Bottom;
			mwBevel3.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
			mwBevel3.Dock = System.Windows.Forms.DockStyle.Bottom;
			mwBevel3.Location = new System.Drawing.Point(0, 26);
			mwBevel3.Name = "mwBevel3";
			mwBevel3.Size = new System.Drawing.Size(792, 6);
			mwBevel3.TabIndex = 2;
			// 
			// panColumnLayout
			// 
			this.panColumnLayout.AutoSize = true;
			this.panColumnLayout.Controls.Add(this.panel1);
			this.panColumnLayout.Controls.Add(this.grdColumnLayout);
			this.panColumnLayout.Dock = System.Windows.Forms.DockStyle.Top;
			this.panColumnLayout.Location = new System.Drawing.Point(0, 25);
			this.panColumnLayout.Name = "panColumnLayout";
			this.panColumnLayout.Size = new System.Drawing.Size(792, 102);
			this.panColumnLayout.TabIndex = 2;
			this.panColumnLayout.Visible = false;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(mwBevel3);
			this.panel1.Controls.Add(this.cmdApply);
			this.panel1.Controls.Add(this.cmdCancel);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 70);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(792, 32);
			this.panel1.TabIndex = 0;
			// 
			// cmdApply
			// 
			this.cmdApply.Location = new System.Drawing.Point(12, 3);
			this.cmdApply.Name = "cmdApply";
			this.cmdApply.Size = new System.Drawing.Size(81, 23);
			this.cmdApply.TabIndex = 0;
			this.cmdApply.Text = "Übernehmen";
			this.cmdApply.UseVisualStyleBackColor = true;
			this.cmdApply.Click += new System.EventHandler(this.CommandExec);
			// 
			// cmdCancel
			// 
			this.cmdCancel.Location = new System.Drawing.Point(99, 3);
			this.cmdCancel.Name = "cmdCancel";
			this.cmdCancel.Size = new System.Drawing.Size(81, 23);
			this.cmdCancel.TabIndex = 1;
			this.cmdCancel.Text = "Abbrechen";
			this.cmdCancel.UseVisualStyleBackColor = true;
			this.cmdCancel.Click += new System.EventHandler(this.CommandExec);
			// 
			// grdColumnLayout
			// 
			this.grdColumnLayout.AllowUserToAddRows = false;
			this.grdColumnLayout.AllowUserToDeleteRows = false;
			this.grdColumnLayout.AllowUserToResizeRows = false;
			this.grdColumnLayout.BackgroundColor = System.Drawing.SystemColors.Control;
			this.grdColumnLayout.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.grdColumnLayout.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
			dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
			dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
			dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
			this.grdColumnLayout.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
			this.grdColumnLayout.ColumnHeadersHeight = 18;
			this.grdColumnLayout.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
			dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Control;
			dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
			dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Control;
			dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.ControlText;
			dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
			this.grdColumnLayout.DefaultCellStyle = dataGridViewCellStyle2;
			this.grdColumnLayout.Dock = System.Windows.Forms.DockStyle.Top;
			this.grdColumnLayout.Location = new System.Drawing.Point(0, 0);
			this.grdColumnLayout.MultiSelect = false;
			this.grdColumnLayout.Name = "grdColumnLayout";
			this.grdColumnLayout.ReadOnly = true;
			this.grdColumnLayout.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
			dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Control;
			dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.WindowText;
			dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
			this.grdColumnLayout.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
			this.grdColumnLayout.RowHeadersVisible = false;
			this.grdColumnLayout.RowHeadersWidth = 8;
			this.grdColumnLayout.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
			this.grdColumnLayout.RowTemplate.Height = 20;
			this.grdColumnLayout.ScrollBars = System.Windows.Forms.ScrollBars.Horizontal;
			this.grdColumnLayout.ShowEditingIcon = false;
			this.grdColumnLayout.ShowSelectionBar = RaldaRix.Core.Ctrls.TwGridShowSelectionType.Never;
			this.grdColumnLayout.Size = new System.Drawing.Size(792, 70);
			this.grdColumnLayout.TabIndex = 1;
			// 
			// frmGridPreview
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Text = "frmGridPreview";
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.ClientSize = new System.Drawing.Size(792, 573);
			this.Controls.Add(this.panColumnLayout);
			this.Location = new System.Drawing.Point(0, 0);
			this.Controls.SetChildIndex(this.panColumnLayout, 0);
			this.panColumnLayout.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.grdColumnLayout)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		} // proc InitializeComponent

		#endregion
	} // class frmGridPreview
}
