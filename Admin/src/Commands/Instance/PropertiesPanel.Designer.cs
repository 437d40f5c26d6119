namespace RaldaRix.Admin.Commands.Instance
{
	partial class PropertiesPanel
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

		#region Windows Form Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.lblDisplayName = new RaldaRix.Core.Ctrls.TwLabel();
			this.txtDisplayName = new RaldaRix.Core.Ctrls.TwTextBox();
			this.txtConnectionPath = new RaldaRix.Core.Ctrls.TwTextBox();
			this.lblConnectionPath = new RaldaRix.Core.Ctrls.TwLabel();
			this.txtDataPath = new RaldaRix.Core.Ctrls.TwTextBox();
			this.lblDataPath = new RaldaRix.Core.Ctrls.TwLabel();
			this.txtBackupPath = new RaldaRix.Core.Ctrls.TwTextBox();
			this.lblBackupPath = new RaldaRix.Core.Ctrls.TwLabel();
			this.txtLogPath = new RaldaRix.Core.Ctrls.TwTextBox();
			this.lblLogPath = new RaldaRix.Core.Ctrls.TwLabel();
			this.SuspendLayout();
			// 
			// lblDisplayName
			// 
			this.lblDisplayName.AutoSize = true;
			this.lblDisplayName.Location = new System.Drawing.Point(12, 15);
			this.lblDisplayName.Name = "lblDisplayName";
			this.lblDisplayName.Size = new System.Drawing.Size(72, 13);
			this.lblDisplayName.TabIndex = 0;
			this.lblDisplayName.Text = "Be&zeichnung:";
			// 
			// txtDisplayName
			// 
			this.txtDisplayName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.txtDisplayName.Location = new System.Drawing.Point(110, 12);
			this.txtDisplayName.MaxLength = 30;
			this.txtDisplayName.Name = "txtDisplayName";
			this.txtDisplayName.Size = new System.Drawing.Size(186, 20);
			this.txtDisplayName.TabIndex = 1;
			// 
			// txtConnectionPath
			// 
			this.txtConnectionPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.txtConnectionPath.Location = new System.Drawing.Point(110, 38);
			this.txtConnectionPath.Name = "txtConnectionPath";
			this.txtConnectionPath.Size = new System.Drawing.Size(367, 20);
			this.txtConnectionPath.TabIndex = 3;
			// 
			// lblConnectionPath
			// 
			this.lblConnectionPath.AutoSize = true;
			this.lblConnectionPath.Location = new System.Drawing.Point(12, 41);
			this.lblConnectionPath.Name = "lblConnectionPath";
			this.lblConnectionPath.Size = new System.Drawing.Size(90, 13);
			this.lblConnectionPath.TabIndex = 2;
			this.lblConnectionPath.Text = "&Verbindungspfad:";
			// 
			// txtDataPath
			// 
			this.txtDataPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.txtDataPath.Location = new System.Drawing.Point(110, 64);
			this.txtDataPath.Name = "txtDataPath";
			this.txtDataPath.ReadOnly = true;
			this.txtDataPath.Size = new System.Drawing.Size(367, 20);
			this.txtDataPath.TabIndex = 6;
			// 
			// lblDataPath
			// 
			this.lblDataPath.AutoSize = true;
			this.lblDataPath.Location = new System.Drawing.Point(12, 67);
			this.lblDataPath.Name = "lblDataPath";
			this.lblDataPath.Size = new System.Drawing.Size(75, 13);
			this.lblDataPath.TabIndex = 5;
			this.lblDataPath.Text = "&Datenbanken:";
			// 
			// txtBackupPath
			// 
			this.txtBackupPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.txtBackupPath.Location = new System.Drawing.Point(110, 116);
			this.txtBackupPath.Name = "txtBackupPath";
			this.txtBackupPath.Size = new System.Drawing.Size(367, 20);
			this.txtBackupPath.TabIndex = 10;
			// 
			// lblBackupPath
			// 
			this.lblBackupPath.AutoSize = true;
			this.lblBackupPath.Location = new System.Drawing.Point(12, 119);
			this.lblBackupPath.Name = "lblBackupPath";
			this.lblBackupPath.Size = new System.Drawing.Size(68, 13);
			this.lblBackupPath.TabIndex = 9;
			this.lblBackupPath.Text = "&Backuppfad:";
			// 
			// txtLogPath
			// 
			this.txtLogPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.txtLogPath.Location = new System.Drawing.Point(110, 90);
			this.txtLogPath.Name = "txtLogPath";
			this.txtLogPath.ReadOnly = true;
			this.txtLogPath.Size = new System.Drawing.Size(367, 20);
			this.txtLogPath.TabIndex = 8;
			// 
			// lblLogPath
			// 
			this.lblLogPath.AutoSize = true;
			this.lblLogPath.Location = new System.Drawing.Point(12, 93);
			this.lblLogPath.Name = "lblLogPath";
			this.lblLogPath.Size = new System.Drawing.Size(85, 13);
			this.lblLogPath.TabIndex = 7;
			this.lblLogPath.Text = "&Transaktionslog:";
			// 
			// PropertiesPanel
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.txtBackupPath);
			this.Controls.Add(this.lblBackupPath);
			this.Controls.Add(this.txtLogPath);
			this.Controls.Add(this.lblLogPath);
			this.Controls.Add(this.txtDataPath);
			this.Controls.Add(this.lblDataPath);
			this.Controls.Add(this.txtConnectionPath);
			this.Controls.Add(this.lblConnectionPath);
			this.Controls.Add(this.txtDisplayName);
			this.Controls.Add(this.lblDisplayName);
			this.Name = "PropertiesPanel";
			this.SubTitle = "Anpassung von Eigenschaften der Installation";
			this.Title = "Instanzeigenschaften";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private Core.Ctrls.TwLabel lblDisplayName;
		private Core.Ctrls.TwTextBox txtDisplayName;
		private Core.Ctrls.TwTextBox txtConnectionPath;
		private Core.Ctrls.TwLabel lblConnectionPath;
		private Core.Ctrls.TwTextBox txtDataPath;
		private Core.Ctrls.TwLabel lblDataPath;
		private Core.Ctrls.TwTextBox txtBackupPath;
		private Core.Ctrls.TwLabel lblBackupPath;
		private Core.Ctrls.TwTextBox txtLogPath;
		private Core.Ctrls.TwLabel lblLogPath;
	}
}
