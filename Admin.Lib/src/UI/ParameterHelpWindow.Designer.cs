namespace RaldaRix.Admin.UI
{
  partial class ParameterHelpWindow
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
      this.cmdClose = new RaldaRix.Core.Ctrls.TwButton();
      this.txt = new RaldaRix.Core.Ctrls.TwTextBox();
      this.SuspendLayout();
      // 
      // cmdClose
      // 
      this.cmdClose.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.cmdClose.Location = new System.Drawing.Point(521, 465);
      this.cmdClose.Name = "cmdClose";
      this.cmdClose.Size = new System.Drawing.Size(100, 23);
      this.cmdClose.TabIndex = 0;
      this.cmdClose.Text = "Schließen";
      // 
      // txt
      // 
      this.txt.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.txt.Location = new System.Drawing.Point(12, 12);
      this.txt.Multiline = true;
      this.txt.Name = "txt";
      this.txt.ReadOnly = true;
      this.txt.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
      this.txt.Size = new System.Drawing.Size(609, 447);
      this.txt.TabIndex = 1;
      // 
      // ParameterHelpWindow
      // 
      this.AcceptButton = this.cmdClose;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.cmdClose;
      this.ClientSize = new System.Drawing.Size(633, 500);
      this.Controls.Add(this.txt);
      this.Controls.Add(this.cmdClose);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "ParameterHelpWindow";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "lanvotro - Kurzhilfe";
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion

    private RaldaRix.Core.Ctrls.TwButton cmdClose;
    private RaldaRix.Core.Ctrls.TwTextBox txt;
  }
}
