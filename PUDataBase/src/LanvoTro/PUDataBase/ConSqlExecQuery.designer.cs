namespace LanvoTro.PUDataBase
{
	partial class ConSqlExecQuery
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components=null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components!=null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Vom Komponenten-Designer generierter Code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components=new System.ComponentModel.Container();
			this.grdData=new System.Windows.Forms.DataGridView();
			this.menuGrid=new System.Windows.Forms.ContextMenuStrip(this.components);
			this.mnuCopyCell=new System.Windows.Forms.ToolStripMenuItem();
			this.menuCopyHeaders=new System.Windows.Forms.ToolStripMenuItem();
			this.grdCols=new System.Windows.Forms.DataGridView();
			this.diaExport=new System.Windows.Forms.SaveFileDialog();
			((System.ComponentModel.ISupportInitialize)(this.grdData)).BeginInit();
			this.menuGrid.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.grdCols)).BeginInit();
			this.SuspendLayout();
			//
			// grdData
			//
			this.grdData.AllowUserToAddRows=false;
			this.grdData.AllowUserToDeleteRows=false;
			this.grdData.BackgroundColor=System.Drawing.SystemColors.Window;
			this.grdData.ColumnHeadersHeight=20;
			this.grdData.ColumnHeadersHeightSizeMode=System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
			this.grdData.ContextMenuStrip=this.menuGrid;
			this.grdData.EditMode=System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
			this.grdData.Location=new System.Drawing.Point(101,37);
			this.grdData.Name="grdData";
			this.grdData.ReadOnly=true;
			this.grdData.RowHeadersWidth=31;
			this.grdData.RowHeadersWidthSizeMode=System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
			this.grdData.RowTemplate.Height=20;
			this.grdData.ShowEditingIcon=false;
			this.grdData.Size=new System.Drawing.Size(240,150);
			this.grdData.StandardTab=true;
			this.grdData.TabIndex=0;
			this.grdData.TabStop=false;
			this.grdData.CellFormatting+=new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.grdData_CellFormatting);
			this.grdData.CellMouseDown+=new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.Grid_CellMouseDown);
			this.grdData.CellPainting+=new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.Grid_CellPainting);
			this.grdData.CurrentCellChanged+=new System.EventHandler(this.Grid_CurrentCellChanged);
			this.grdData.Enter+=new System.EventHandler(this.Grid_Enter);
			this.grdData.KeyDown+=new System.Windows.Forms.KeyEventHandler(this.grdData_KeyDown);
			this.grdData.KeyPress+=new System.Windows.Forms.KeyPressEventHandler(this.grdData_KeyPress);
			this.grdData.PreviewKeyDown+=new System.Windows.Forms.PreviewKeyDownEventHandler(this.grdData_PreviewKeyDown);
			//
			// menuGrid
			//
			this.menuGrid.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuCopyCell,
            this.menuCopyHeaders});
			this.menuGrid.Name="menuGrid";
			this.menuGrid.Size=new System.Drawing.Size(100,48);
			this.menuGrid.Opening+=new System.ComponentModel.CancelEventHandler(this.menuGrid_Opening);
			//
			// mnuCopyCell
			//
			this.mnuCopyCell.Name="mnuCopyCell";
			this.mnuCopyCell.Size=new System.Drawing.Size(99,22);
			this.mnuCopyCell.Text="&Zelle";
			this.mnuCopyCell.Click+=new System.EventHandler(this.mnuCopyCell_Click);
			//
			// menuCopyHeaders
			//
			this.menuCopyHeaders.Name="menuCopyHeaders";
			this.menuCopyHeaders.Size=new System.Drawing.Size(99,22);
			this.menuCopyHeaders.Text="&Titel";
			this.menuCopyHeaders.Click+=new System.EventHandler(this.menuCopyHeaders_Click);
			//
			// grdCols
			//
			this.grdCols.AllowUserToAddRows=false;
			this.grdCols.AllowUserToDeleteRows=false;
			this.grdCols.BackgroundColor=System.Drawing.SystemColors.Window;
			this.grdCols.ColumnHeadersHeight=20;
			this.grdCols.ColumnHeadersHeightSizeMode=System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
			this.grdCols.ContextMenuStrip=this.menuGrid;
			this.grdCols.EditMode=System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
			this.grdCols.Location=new System.Drawing.Point(275,226);
			this.grdCols.Name="grdCols";
			this.grdCols.ReadOnly=true;
			this.grdCols.RowHeadersWidth=31;
			this.grdCols.RowHeadersWidthSizeMode=System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
			this.grdCols.RowTemplate.Height=20;
			this.grdCols.ShowEditingIcon=false;
			this.grdCols.Size=new System.Drawing.Size(240,150);
			this.grdCols.StandardTab=true;
			this.grdCols.TabIndex=1;
			this.grdCols.TabStop=false;
			this.grdCols.CellFormatting+=new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.grdData_CellFormatting);
			this.grdCols.CellMouseDown+=new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.Grid_CellMouseDown);
			this.grdCols.CellPainting+=new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.Grid_CellPainting);
			this.grdCols.CurrentCellChanged+=new System.EventHandler(this.Grid_CurrentCellChanged);
			this.grdCols.Enter+=new System.EventHandler(this.Grid_Enter);
			//
			// diaExport
			//
			this.diaExport.Filter="Comma Separated Values der Daten (*.csv)|*.csv|Comma Separated Values des Schem" +
    "as (*.csv)|*.csv|Xml-Datei der Daten (*.xml)|*.xml|Xml-Datei des Schemas (*.xml)" +
    "|*.xml|Schema der Daten (*.xml)|*.xml";
			this.diaExport.Title="Export";
			//
			// ConSqlExecQuery
			//
			this.AutoScaleDimensions=new System.Drawing.SizeF(6F,13F);
			this.AutoScaleMode=System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.grdData);
			this.Controls.Add(this.grdCols);
			this.Name="ConSqlExecQuery";
			this.Size=new System.Drawing.Size(571,410);
			((System.ComponentModel.ISupportInitialize)(this.grdData)).EndInit();
			this.menuGrid.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.grdCols)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.DataGridView grdData;
		private System.Windows.Forms.DataGridView grdCols;
		private System.Windows.Forms.SaveFileDialog diaExport;
		private System.Windows.Forms.ContextMenuStrip menuGrid;
		private System.Windows.Forms.ToolStripMenuItem mnuCopyCell;
		private System.Windows.Forms.ToolStripMenuItem menuCopyHeaders;
	}
}
