namespace RaldaRix.Admin.Commands.Cron
{
	partial class CronJobPanel
	{
		/// <summary> 
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Verwendete Ressourcen bereinigen.
		/// </summary>
		/// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Vom Komponenten-Designer generierter Code

		/// <summary> 
		/// Erforderliche Methode für die Designerunterstützung. 
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.lblName = new RaldaRix.Core.Ctrls.TwLabel();
			this.lblDescription = new RaldaRix.Core.Ctrls.TwLabel();
			this.txtName = new RaldaRix.Core.Ctrls.TwTextBox();
			this.txtDescription = new RaldaRix.Core.Ctrls.TwTextBox();
			this.chkActive = new RaldaRix.Core.Ctrls.TwCheckBox();
			this.lblTime = new RaldaRix.Core.Ctrls.TwLabel();
			this.txtTime = new RaldaRix.Core.Ctrls.TwTextBox();
			this.SuspendLayout();
			// 
			// lblName
			// 
			this.lblName.AutoSize = true;
			this.lblName.Location = new System.Drawing.Point(12, 12);
			this.lblName.Name = "lblName";
			this.lblName.Size = new System.Drawing.Size(38, 13);
			this.lblName.TabIndex = 0;
			this.lblName.Text = "Name:";
			// 
			// lblDescription
			// 
			this.lblDescription.AutoSize = true;
			this.lblDescription.Location = new System.Drawing.Point(12, 31);
			this.lblDescription.Name = "lblDescription";
			this.lblDescription.Size = new System.Drawing.Size(75, 13);
			this.lblDescription.TabIndex = 2;
			this.lblDescription.Text = "Beschreibung:";
			// 
			// txtName
			// 
			this.txtName.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtName.Location = new System.Drawing.Point(93, 12);
			this.txtName.Name = "txtName";
			this.txtName.ReadOnly = true;
			this.txtName.Size = new System.Drawing.Size(388, 13);
			this.txtName.TabIndex = 1;
			this.txtName.TabStop = false;
			// 
			// txtDescription
			// 
			this.txtDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.txtDescription.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtDescription.Location = new System.Drawing.Point(93, 31);
			this.txtDescription.Multiline = true;
			this.txtDescription.Name = "txtDescription";
			this.txtDescription.ReadOnly = true;
			this.txtDescription.Size = new System.Drawing.Size(388, 42);
			this.txtDescription.TabIndex = 3;
			this.txtDescription.TabStop = false;
			this.txtDescription.Text = "a\r\nb\r\nv";
			// 
			// chkActive
			// 
			this.chkActive.AutoSize = true;
			this.chkActive.Location = new System.Drawing.Point(93, 98);
			this.chkActive.Name = "chkActive";
			this.chkActive.Size = new System.Drawing.Size(76, 17);
			this.chkActive.TabIndex = 5;
			this.chkActive.Text = "&Aktivieren:";
			this.chkActive.UseVisualStyleBackColor = true;
			// 
			// lblTime
			// 
			this.lblTime.AutoSize = true;
			this.lblTime.Location = new System.Drawing.Point(12, 124);
			this.lblTime.Name = "lblTime";
			this.lblTime.Size = new System.Drawing.Size(48, 13);
			this.lblTime.TabIndex = 6;
			this.lblTime.Text = "Startzeit:";
			// 
			// txtTime
			// 
			this.txtTime.Location = new System.Drawing.Point(93, 121);
			this.txtTime.Name = "txtTime";
			this.txtTime.Size = new System.Drawing.Size(100, 20);
			this.txtTime.TabIndex = 7;
			// 
			// CronJobPanel
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.txtTime);
			this.Controls.Add(this.lblTime);
			this.Controls.Add(this.chkActive);
			this.Controls.Add(this.txtDescription);
			this.Controls.Add(this.txtName);
			this.Controls.Add(this.lblDescription);
			this.Controls.Add(this.lblName);
			this.Name = "CronJobPanel";
			this.SubTitle = "Einstellung eines periodischen Dienstes";
			this.Title = "Admin Cron Einstellungen";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private Core.Ctrls.TwLabel lblName;
		private Core.Ctrls.TwLabel lblDescription;
		private Core.Ctrls.TwTextBox txtName;
		private Core.Ctrls.TwTextBox txtDescription;
		private Core.Ctrls.TwCheckBox chkActive;
		private Core.Ctrls.TwLabel lblTime;
		private Core.Ctrls.TwTextBox txtTime;
	}
}
