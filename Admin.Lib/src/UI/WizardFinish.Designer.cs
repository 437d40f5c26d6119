namespace RaldaRix.Admin.UI
{
	partial class WizardFinish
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
			this.components = new System.ComponentModel.Container();
			this.twLabel1 = new RaldaRix.Core.Ctrls.TwLabel();
			this.txt = new RaldaRix.Core.Ctrls.TwTextBox();
			this.SuspendLayout();
			// 
			// twLabel1
			// 
			this.twLabel1.Location = new System.Drawing.Point(12, 12);
			this.twLabel1.Name = "twLabel1";
			this.twLabel1.Size = new System.Drawing.Size(469, 29);
			this.twLabel1.TabIndex = 0;
			this.twLabel1.Text = "Alle Aufgaben wurden ohne Fehler abgeschlossen. Klicken Sie auf Fertigstellen, um den Installationsassistenten zu beenden.";
			// 
			// txt
			// 
			this.txt.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.txt.Location = new System.Drawing.Point(12, 44);
			this.txt.Multiline = true;
			this.txt.Name = "txt";
			this.txt.ReadOnly = true;
			this.txt.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.txt.Size = new System.Drawing.Size(469, 201);
			this.txt.TabIndex = 1;
			this.txt.WordWrap = false;
			// 
			// WizardFinish
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.Controls.Add(this.txt);
			this.Controls.Add(this.twLabel1);
			this.Name = "WizardFinish";
			this.SubTitle = "Alle Aufgaben wurden ohne Fehler abgeschlossen";
			this.Title = "Vorgänge erfolgreich abgeschlossen";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private RaldaRix.Core.Ctrls.TwLabel twLabel1;
		private RaldaRix.Core.Ctrls.TwTextBox txt;
	}
}
