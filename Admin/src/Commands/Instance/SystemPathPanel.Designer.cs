namespace RaldaRix.Admin.Commands.Instance
{
  partial class SystemPathPanel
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

    #region Component Designer generated code

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      RaldaRix.Core.Ctrls.TwLabel lblBackupPath;
      RaldaRix.Core.Ctrls.TwLabel lblLogPath;
      RaldaRix.Core.Ctrls.TwLabel lblDataPath;
      RaldaRix.Core.Ctrls.TwLabel twLabel1;
      RaldaRix.Core.Ctrls.TwLabel twLabel2;
      RaldaRix.Core.Ctrls.TwLabel twLabel3;
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SystemPathPanel));
      this.txtBackupPath = new RaldaRix.Core.Ctrls.TwComboEdit();
      this.txtLogPath = new RaldaRix.Core.Ctrls.TwComboEdit();
      this.txtDataPath = new RaldaRix.Core.Ctrls.TwComboEdit();
      this.dirOpen = new System.Windows.Forms.FolderBrowserDialog();
      lblBackupPath = new RaldaRix.Core.Ctrls.TwLabel();
      lblLogPath = new RaldaRix.Core.Ctrls.TwLabel();
      lblDataPath = new RaldaRix.Core.Ctrls.TwLabel();
      twLabel1 = new RaldaRix.Core.Ctrls.TwLabel();
      twLabel2 = new RaldaRix.Core.Ctrls.TwLabel();
      twLabel3 = new RaldaRix.Core.Ctrls.TwLabel();
      this.SuspendLayout();
      // 
      // lblBackupPath
      // 
      lblBackupPath.AutoSize = true;
      lblBackupPath.Location = new System.Drawing.Point(12, 149);
      lblBackupPath.Name = "lblBackupPath";
      lblBackupPath.Size = new System.Drawing.Size(104, 13);
      lblBackupPath.TabIndex = 5;
      lblBackupPath.Text = "&Backup-Verzeichnis:";
      // 
      // lblLogPath
      // 
      lblLogPath.AutoSize = true;
      lblLogPath.Location = new System.Drawing.Point(12, 87);
      lblLogPath.Name = "lblLogPath";
      lblLogPath.Size = new System.Drawing.Size(85, 13);
      lblLogPath.TabIndex = 3;
      lblLogPath.Text = "&Log-Verzeichnis:";
      // 
      // lblDataPath
      // 
      lblDataPath.AutoSize = true;
      lblDataPath.Location = new System.Drawing.Point(12, 15);
      lblDataPath.Name = "lblDataPath";
      lblDataPath.Size = new System.Drawing.Size(116, 13);
      lblDataPath.TabIndex = 1;
      lblDataPath.Text = "&Datenbankverzeichnis:";
      // 
      // twLabel1
      // 
      twLabel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
      twLabel1.Location = new System.Drawing.Point(24, 38);
      twLabel1.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
      twLabel1.Name = "twLabel1";
      twLabel1.Size = new System.Drawing.Size(457, 40);
      twLabel1.TabIndex = 7;
      twLabel1.Text = "In diesem Verzeichnis werden die Datenbankdateien der Produkte und Ihre Zusatzdaten abgelegt. Es sollte eine Festplatte mit ausreichend Speicherplatz und schnellen Zugriff gewählt werden.";
      // 
      // twLabel2
      // 
      twLabel2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
      twLabel2.Location = new System.Drawing.Point(24, 110);
      twLabel2.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
      twLabel2.Name = "twLabel2";
      twLabel2.Size = new System.Drawing.Size(457, 30);
      twLabel2.TabIndex = 8;
      twLabel2.Text = "In diesem Verzeichnis werden die Logdateien für die Produktdatenbanken angelegt. Es kann gleich dem Datenbankverzeichnis sein.";
      // 
      // twLabel3
      // 
      twLabel3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
      twLabel3.Location = new System.Drawing.Point(24, 172);
      twLabel3.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
      twLabel3.Name = "twLabel3";
      twLabel3.Size = new System.Drawing.Size(457, 81);
      twLabel3.TabIndex = 9;
      twLabel3.Text = resources.GetString("twLabel3.Text");
      // 
      // txtBackupPath
      // 
      this.txtBackupPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
      this.txtBackupPath.ImagesStd = default(RaldaRix.Core.Ctrls.TwComboEdit.Images);
      this.txtBackupPath.Location = new System.Drawing.Point(133, 146);
      this.txtBackupPath.Margin = new System.Windows.Forms.Padding(0);
      this.txtBackupPath.Name = "txtBackupPath";
      this.txtBackupPath.Size = new System.Drawing.Size(348, 20);
      this.txtBackupPath.TabIndex = 6;
      this.txtBackupPath.Tag = "Verzeichnis in dem Backups angelegt und verwaltet werden.";
      this.txtBackupPath.CommandClick += new System.EventHandler(this.Dir_CommandClick);
      // 
      // txtLogPath
      // 
      this.txtLogPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
      this.txtLogPath.ImagesStd = default(RaldaRix.Core.Ctrls.TwComboEdit.Images);
      this.txtLogPath.Location = new System.Drawing.Point(133, 84);
      this.txtLogPath.Margin = new System.Windows.Forms.Padding(0);
      this.txtLogPath.Name = "txtLogPath";
      this.txtLogPath.Size = new System.Drawing.Size(348, 20);
      this.txtLogPath.TabIndex = 4;
      this.txtLogPath.Tag = "Verzeichnis in dem die Log-Dateien der Datenbanken abgelegt werden.";
      this.txtLogPath.CommandClick += new System.EventHandler(this.Dir_CommandClick);
      // 
      // txtDataPath
      // 
      this.txtDataPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
      this.txtDataPath.ImagesStd = default(RaldaRix.Core.Ctrls.TwComboEdit.Images);
      this.txtDataPath.Location = new System.Drawing.Point(133, 12);
      this.txtDataPath.Margin = new System.Windows.Forms.Padding(0);
      this.txtDataPath.Name = "txtDataPath";
      this.txtDataPath.Size = new System.Drawing.Size(348, 20);
      this.txtDataPath.TabIndex = 2;
      this.txtDataPath.Tag = "Verzeichnis in dem die Datenbankdateien abgelegt werden.";
      this.txtDataPath.CommandClick += new System.EventHandler(this.Dir_CommandClick);
      // 
      // dirOpen
      // 
      this.dirOpen.RootFolder = System.Environment.SpecialFolder.MyComputer;
      // 
      // SystemPathPanel
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(twLabel3);
      this.Controls.Add(twLabel2);
      this.Controls.Add(twLabel1);
      this.Controls.Add(this.txtBackupPath);
      this.Controls.Add(lblBackupPath);
      this.Controls.Add(this.txtLogPath);
      this.Controls.Add(lblLogPath);
      this.Controls.Add(this.txtDataPath);
      this.Controls.Add(lblDataPath);
      this.Name = "SystemPathPanel";
      this.SubTitle = "Legen Sie die Pfade für die Datenbanken fest.";
      this.Title = "Systemdatenbanken einrichten";
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion

    private RaldaRix.Core.Ctrls.TwComboEdit txtBackupPath;
    private RaldaRix.Core.Ctrls.TwComboEdit txtLogPath;
    private RaldaRix.Core.Ctrls.TwComboEdit txtDataPath;
    private System.Windows.Forms.FolderBrowserDialog dirOpen;
  }
}
