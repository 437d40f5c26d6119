namespace RaldaRix.Admin.UI
{
	partial class WizardError
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		}

		#region Vom Komponenten-Designer generierter Code

		private void InitializeComponent()
		{
			this.shortInfoLabel = new System.Windows.Forms.Label();
			this.detailButton = new System.Windows.Forms.Button();
			this.copyButton = new System.Windows.Forms.Button();
			this.fulltextBox = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// shortInfoLabel
			// 
			this.shortInfoLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.shortInfoLabel.Location = new System.Drawing.Point(56, 12);
			this.shortInfoLabel.Margin = new System.Windows.Forms.Padding(3, 0, 3, 6);
			this.shortInfoLabel.Name = "shortInfoLabel";
			this.shortInfoLabel.Size = new System.Drawing.Size(425, 204);
			this.shortInfoLabel.TabIndex = 0;
			this.shortInfoLabel.Text = "label";
			// 
			// detailButton
			// 
			this.detailButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.detailButton.Location = new System.Drawing.Point(275, 225);
			this.detailButton.Name = "detailButton";
			this.detailButton.Size = new System.Drawing.Size(100, 23);
			this.detailButton.TabIndex = 2;
			this.detailButton.Text = "&Detail";
			this.detailButton.Click += new System.EventHandler(this.cmdDetail_Click);
			// 
			// copyButton
			// 
			this.copyButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.copyButton.Location = new System.Drawing.Point(381, 225);
			this.copyButton.Name = "copyButton";
			this.copyButton.Size = new System.Drawing.Size(100, 23);
			this.copyButton.TabIndex = 3;
			this.copyButton.Text = "&Kopieren";
			this.copyButton.Click += new System.EventHandler(this.cmdCopy_Click);
			// 
			// fulltextBox
			// 
			this.fulltextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.fulltextBox.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.fulltextBox.Location = new System.Drawing.Point(20, 77);
			this.fulltextBox.Multiline = true;
			this.fulltextBox.Name = "fulltextBox";
			this.fulltextBox.ReadOnly = true;
			this.fulltextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.fulltextBox.Size = new System.Drawing.Size(461, 142);
			this.fulltextBox.TabIndex = 1;
			// 
			// WizardError
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.Controls.Add(this.fulltextBox);
			this.Controls.Add(this.copyButton);
			this.Controls.Add(this.detailButton);
			this.Controls.Add(this.shortInfoLabel);
			this.Name = "WizardError";
			this.Title = "Vorgänge abgebrochen";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.Label shortInfoLabel;
		private System.Windows.Forms.Button detailButton;
		private System.Windows.Forms.Button copyButton;
		private System.Windows.Forms.TextBox fulltextBox;
	}
}
