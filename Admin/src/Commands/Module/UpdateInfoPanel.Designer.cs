namespace RaldaRix.Admin.Commands.Module
{
	partial class UpdateInfoPanel
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
          System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
          System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
          this.grd = new System.Windows.Forms.DataGridView();
          this.colSource = new System.Windows.Forms.DataGridViewImageColumn();
          this.colName = new System.Windows.Forms.DataGridViewTextBoxColumn();
          this.colVersionLocal = new System.Windows.Forms.DataGridViewTextBoxColumn();
          this.colSourceImage = new System.Windows.Forms.DataGridViewImageColumn();
          this.colVersionRemote = new System.Windows.Forms.DataGridViewTextBoxColumn();
          this.bs = new RaldaRix.Core.Data.TwBindingSource();
          this.modinfo = new RaldaRix.Admin.Commands.UpdateModulInfoControl();
          ((System.ComponentModel.ISupportInitialize)(this.grd)).BeginInit();
          ((System.ComponentModel.ISupportInitialize)(this.bs)).BeginInit();
          this.SuspendLayout();
          // 
          // grd
          // 
          this.grd.AllowUserToAddRows = false;
          this.grd.AllowUserToDeleteRows = false;
          this.grd.AllowUserToResizeColumns = false;
          this.grd.AllowUserToResizeRows = false;
          this.grd.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
          this.grd.AutoGenerateColumns = false;
          this.grd.BackgroundColor = System.Drawing.SystemColors.Window;
          this.grd.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
          this.grd.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
          this.grd.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colSource,
            this.colName,
            this.colVersionLocal,
            this.colSourceImage,
            this.colVersionRemote});
          this.grd.DataSource = this.bs;
          this.grd.Location = new System.Drawing.Point(12, 12);
          this.grd.Margin = new System.Windows.Forms.Padding(3, 3, 3, 9);
          this.grd.MultiSelect = false;
          this.grd.Name = "grd";
          this.grd.ReadOnly = true;
          this.grd.RowHeadersVisible = false;
          this.grd.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
          this.grd.ShowCellErrors = false;
          this.grd.ShowEditingIcon = false;
          this.grd.ShowRowErrors = false;
          this.grd.Size = new System.Drawing.Size(475, 161);
          this.grd.TabIndex = 0;
          this.grd.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.grd_CellPainting);
          // 
          // colSource
          // 
          this.colSource.DataPropertyName = "Icon";
          this.colSource.HeaderText = "";
          this.colSource.Name = "colSource";
          this.colSource.ReadOnly = true;
          this.colSource.Resizable = System.Windows.Forms.DataGridViewTriState.False;
          this.colSource.Width = 22;
          // 
          // colName
          // 
          this.colName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
          this.colName.DataPropertyName = "Name";
          this.colName.HeaderText = "Name";
          this.colName.Name = "colName";
          this.colName.ReadOnly = true;
          this.colName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
          // 
          // colVersionLocal
          // 
          this.colVersionLocal.DataPropertyName = "VersionLocal";
          dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
          this.colVersionLocal.DefaultCellStyle = dataGridViewCellStyle1;
          this.colVersionLocal.HeaderText = "Installiert";
          this.colVersionLocal.Name = "colVersionLocal";
          this.colVersionLocal.ReadOnly = true;
          this.colVersionLocal.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
          // 
          // colSourceImage
          // 
          this.colSourceImage.HeaderText = "";
          this.colSourceImage.Name = "colSourceImage";
          this.colSourceImage.ReadOnly = true;
          this.colSourceImage.Width = 22;
          // 
          // colVersionRemote
          // 
          this.colVersionRemote.DataPropertyName = "VersionRemote";
          dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
          this.colVersionRemote.DefaultCellStyle = dataGridViewCellStyle2;
          this.colVersionRemote.HeaderText = "Neu";
          this.colVersionRemote.Name = "colVersionRemote";
          this.colVersionRemote.ReadOnly = true;
          this.colVersionRemote.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
          // 
          // bs: no Sort, the List<ModulItem> cannot sort (Mono's BindingSource throws for it)
          // 
          this.bs.CurrentChanged += new System.EventHandler(this.bs_CurrentChanged);
          // 
          // modinfo
          // 
          this.modinfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
          this.modinfo.Location = new System.Drawing.Point(12, 185);
          this.modinfo.Margin = new System.Windows.Forms.Padding(4);
          this.modinfo.Name = "modinfo";
          this.modinfo.Selected = null;
          this.modinfo.SelectedAlternative = null;
          this.modinfo.SelectedIcon = null;
          this.modinfo.Size = new System.Drawing.Size(475, 72);
          this.modinfo.TabIndex = 1;
          // 
          // UpdateInfoPanel
          // 
          this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
          this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
          this.Controls.Add(this.modinfo);
          this.Controls.Add(this.grd);
          this.Margin = new System.Windows.Forms.Padding(4);
          this.Name = "UpdateInfoPanel";
          this.Size = new System.Drawing.Size(499, 269);
          this.SubTitle = "Aktualisiert die aufgelisteten Produkte einer Installation";
          this.Title = "Aktualisierung";
          ((System.ComponentModel.ISupportInitialize)(this.grd)).EndInit();
          ((System.ComponentModel.ISupportInitialize)(this.bs)).EndInit();
          this.ResumeLayout(false);

		}

		#endregion

        private System.Windows.Forms.DataGridView grd;
		private RaldaRix.Core.Data.TwBindingSource bs;
		private RaldaRix.Admin.Commands.UpdateModulInfoControl modinfo;
        private System.Windows.Forms.DataGridViewImageColumn colSource;
        private System.Windows.Forms.DataGridViewTextBoxColumn colName;
        private System.Windows.Forms.DataGridViewTextBoxColumn colVersionLocal;
        private System.Windows.Forms.DataGridViewImageColumn colSourceImage;
        private System.Windows.Forms.DataGridViewTextBoxColumn colVersionRemote;
	} // class UpdateInfoPanel
}
