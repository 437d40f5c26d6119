namespace RaldaRix.Core.StdDialogs
{
	partial class frmInput
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		} // proc Dispose

		private void InitializeComponent()
		{
			this.lblText = new RaldaRix.Core.Ctrls.TwLabel();
			this.txtText = new RaldaRix.Core.Ctrls.TwTextBox();
			this.cmdOk = new RaldaRix.Core.Ctrls.TwButton();
			this.cmdCancel = new RaldaRix.Core.Ctrls.TwButton();
			this.SuspendLayout();
			// 
			// lblText
			// 
			this.lblText.Location = new System.Drawing.Point(12, 12);
			this.lblText.Name = "lblText";
			this.lblText.Size = new System.Drawing.Size(405, 13);
			this.lblText.TabIndex = 0;
			this.lblText.Text = "twLabel1";
			// 
			// txtText
			// 
			this.txtText.Location = new System.Drawing.Point(12, 28);
			this.txtText.Name = "txtText";
			this.txtText.Size = new System.Drawing.Size(405, 20);
			this.txtText.TabIndex = 1;
			this.txtText.TextChanged += new System.EventHandler(this.txtText_TextChanged);
			// 
			// cmdOk
			// 
			this.cmdOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.cmdOk.Location = new System.Drawing.Point(261, 54);
			this.cmdOk.Name = "cmdOk";
			this.cmdOk.Size = new System.Drawing.Size(75, 23);
			this.cmdOk.TabIndex = 2;
			this.cmdOk.Text = "OK";
			// 
			// cmdCancel
			// 
			this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdCancel.Location = new System.Drawing.Point(342, 54);
			this.cmdCancel.Name = "cmdCancel";
			this.cmdCancel.Size = new System.Drawing.Size(75, 23);
			this.cmdCancel.TabIndex = 3;
			this.cmdCancel.Text = "Abbrechen";
			// 
			// frmInput
			// 
			this.AcceptButton = this.cmdOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cmdCancel;
			this.ClientSize = new System.Drawing.Size(429, 87);
			this.Controls.Add(this.cmdCancel);
			this.Controls.Add(this.cmdOk);
			this.Controls.Add(this.txtText);
			this.Controls.Add(this.lblText);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmInput";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
			this.PerformLayout();
		} // proc InitializeComponent

		private RaldaRix.Core.Ctrls.TwLabel lblText;
		private RaldaRix.Core.Ctrls.TwTextBox txtText;
		private RaldaRix.Core.Ctrls.TwButton cmdOk;
		private RaldaRix.Core.Ctrls.TwButton cmdCancel;
	} // class frmInput
}
