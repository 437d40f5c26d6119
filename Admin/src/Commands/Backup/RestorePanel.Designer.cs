namespace RaldaRix.Admin.Commands.Backup
{
  partial class RestorePanel
  {
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
      this.rdbServSource = new System.Windows.Forms.RadioButton();
      this.rdbFileSource = new System.Windows.Forms.RadioButton();
      this.grdSource = new Core.Ctrls.TwGrid();
      this.colName = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.colCreated = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.colDescription = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.bsSource = new Core.Data.TwBindingSource();
      this.txtBackupFile = new Core.Ctrls.TwComboEdit();
      this.diaFileSource = new System.Windows.Forms.OpenFileDialog();
      this.chkWarning = new Core.Ctrls.TwCheckBox();
      this.imgWarning = new System.Windows.Forms.PictureBox();
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      ((System.ComponentModel.ISupportInitialize)(this.grdSource)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.bsSource)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.imgWarning)).BeginInit();
      this.groupBox1.SuspendLayout();
      this.SuspendLayout();
      // 
      // rdbServSource
      // 
      this.rdbServSource.AutoSize = true;
      this.rdbServSource.Location = new System.Drawing.Point(9, 19);
      this.rdbServSource.Name = "rdbServSource";
      this.rdbServSource.Size = new System.Drawing.Size(210, 17);
      this.rdbServSource.TabIndex = 5;
      this.rdbServSource.TabStop = true;
      this.rdbServSource.Text = "aus Backupverzeichnis auf dem Server";
      this.rdbServSource.UseVisualStyleBackColor = true;
      this.rdbServSource.CheckedChanged += new System.EventHandler(this.Control_Changed);
      // 
      // rdbFileSource
      // 
      this.rdbFileSource.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.rdbFileSource.AutoSize = true;
      this.rdbFileSource.Location = new System.Drawing.Point(9, 169);
      this.rdbFileSource.Name = "rdbFileSource";
      this.rdbFileSource.Size = new System.Drawing.Size(104, 17);
      this.rdbFileSource.TabIndex = 1;
      this.rdbFileSource.TabStop = true;
      this.rdbFileSource.Text = "aus lokaler Datei";
      this.rdbFileSource.UseVisualStyleBackColor = true;
      this.rdbFileSource.CheckedChanged += new System.EventHandler(this.Control_Changed);
      // 
      // grdSource
      // 
      this.grdSource.AllowUserToAddRows = false;
      this.grdSource.AllowUserToDeleteRows = false;
      this.grdSource.AllowUserToResizeRows = false;
      this.grdSource.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.grdSource.AutoGenerateColumns = false;
      this.grdSource.BackgroundColor = System.Drawing.SystemColors.Window;
      this.grdSource.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
      this.grdSource.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      this.grdSource.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colName,
            this.colCreated,
            this.colDescription});
      this.grdSource.DataSource = this.bsSource;
      this.grdSource.Location = new System.Drawing.Point(29, 42);
      this.grdSource.MultiSelect = false;
      this.grdSource.Name = "grdSource";
      this.grdSource.ReadOnly = true;
      this.grdSource.RowHeadersVisible = false;
      this.grdSource.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
      this.grdSource.ShowCellErrors = false;
      this.grdSource.ShowCellToolTips = false;
      this.grdSource.ShowEditingIcon = false;
      this.grdSource.ShowRowErrors = false;
      this.grdSource.ShowSelectionBar = Core.Ctrls.TwGridShowSelectionType.Always;
      this.grdSource.Size = new System.Drawing.Size(452, 121);
      this.grdSource.StandardTab = true;
      this.grdSource.TabIndex = 0;
      this.grdSource.Enter += new System.EventHandler(this.grdSource_Enter);
      this.grdSource.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.grdSource_CellFormatting);
      this.grdSource.GetToolTip += new System.EventHandler<Core.Ctrls.TwGrid.GetToolTipArgs>(this.grdSource_GetToolTip);
      // 
      // colName
      // 
      this.colName.DataPropertyName = "Name";
      this.colName.HeaderText = "Name";
      this.colName.Name = "colName";
      this.colName.ReadOnly = true;
      // 
      // colCreated
      // 
      this.colCreated.DataPropertyName = "Created";
      dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
      this.colCreated.DefaultCellStyle = dataGridViewCellStyle1;
      this.colCreated.HeaderText = "Erstellt";
      this.colCreated.Name = "colCreated";
      this.colCreated.ReadOnly = true;
      // 
      // colDescription
      // 
      this.colDescription.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      this.colDescription.DataPropertyName = "Description";
      this.colDescription.HeaderText = "Beschreibung";
      this.colDescription.Name = "colDescription";
      this.colDescription.ReadOnly = true;
      // 
      // bsSource
      // 
      this.bsSource.PositionChanged += new System.EventHandler(this.Control_Changed);
      // 
      // txtBackupFile
      // 
      this.txtBackupFile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.txtBackupFile.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
      this.txtBackupFile.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystem;
      this.txtBackupFile.ImagesStd = Core.Ctrls.TwComboEdit.Images.Dots;
      this.txtBackupFile.Location = new System.Drawing.Point(32, 189);
      this.txtBackupFile.Margin = new System.Windows.Forms.Padding(0);
      this.txtBackupFile.Name = "txtBackupFile";
      this.txtBackupFile.Size = new System.Drawing.Size(449, 20);
      this.txtBackupFile.TabIndex = 2;
      this.txtBackupFile.Enter += new System.EventHandler(this.txtBackupFile_Enter);
      this.txtBackupFile.CommandClick += new System.EventHandler(this.txtBackupFile_CommandClick);
      this.txtBackupFile.TextChanged += new System.EventHandler(this.Control_Changed);
      // 
      // diaFileSource
      // 
      this.diaFileSource.DefaultExt = "mbak.gz";
      this.diaFileSource.Filter = "Backup-Datei|*.mbakz;*.mbak.gz;*.mbak";
      this.diaFileSource.Title = "Backup auswählen";
      // 
      // chkWarning
      // 
      this.chkWarning.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.chkWarning.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
      this.chkWarning.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.chkWarning.Location = new System.Drawing.Point(41, 226);
      this.chkWarning.Name = "chkWarning";
      this.chkWarning.Size = new System.Drawing.Size(449, 32);
      this.chkWarning.TabIndex = 4;
      this.chkWarning.Text = "Bei der Datenwiederherstellung gehen die aktuellen Daten unwiderruflich verloren.\r\nIch bin mir dessen bewußt und möchte die Datenwiederherstellung durchführen.";
      this.chkWarning.TextAlign = System.Drawing.ContentAlignment.TopLeft;
      this.chkWarning.UseVisualStyleBackColor = true;
      this.chkWarning.CheckedChanged += new System.EventHandler(this.chkWarning_CheckedChanged);
      // 
      // imgWarning
      // 
      this.imgWarning.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.imgWarning.Location = new System.Drawing.Point(3, 226);
      this.imgWarning.Name = "imgWarning";
      this.imgWarning.Size = new System.Drawing.Size(32, 32);
      this.imgWarning.TabIndex = 6;
      this.imgWarning.TabStop = false;
      // 
      // groupBox1
      // 
      this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.groupBox1.Controls.Add(this.grdSource);
      this.groupBox1.Controls.Add(this.rdbServSource);
      this.groupBox1.Controls.Add(this.rdbFileSource);
      this.groupBox1.Controls.Add(this.txtBackupFile);
      this.groupBox1.Location = new System.Drawing.Point(3, 3);
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.Size = new System.Drawing.Size(487, 217);
      this.groupBox1.TabIndex = 7;
      this.groupBox1.TabStop = false;
      this.groupBox1.Text = "Auswahl der Quelldatei";
      // 
      // RestorePanel
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.imgWarning);
      this.Controls.Add(this.chkWarning);
      this.Controls.Add(this.groupBox1);
      this.Name = "RestorePanel";
      this.SubTitle = "Stellt einen Zustand der Installation von lanvotro wieder her.";
      this.Title = "Wiederherstellung";
      ((System.ComponentModel.ISupportInitialize)(this.grdSource)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.bsSource)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.imgWarning)).EndInit();
      this.groupBox1.ResumeLayout(false);
      this.groupBox1.PerformLayout();
      this.ResumeLayout(false);

    }

    #endregion

    private System.Windows.Forms.RadioButton rdbServSource;
    private System.Windows.Forms.RadioButton rdbFileSource;
    private Core.Ctrls.TwGrid grdSource;
    private Core.Data.TwBindingSource bsSource;
    private Core.Ctrls.TwComboEdit txtBackupFile;
    private System.Windows.Forms.OpenFileDialog diaFileSource;
    private System.Windows.Forms.PictureBox imgWarning;
    private Core.Ctrls.TwCheckBox chkWarning;
    private System.Windows.Forms.DataGridViewTextBoxColumn colName;
    private System.Windows.Forms.DataGridViewTextBoxColumn colCreated;
    private System.Windows.Forms.DataGridViewTextBoxColumn colDescription;
    private System.Windows.Forms.GroupBox groupBox1;
  }
}
