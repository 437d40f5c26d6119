namespace LanvoTro.PUDataBase
{
	partial class CommandHistoryDialog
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

		#region Vom Windows Form-Designer generierter Code

		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			this.commandListBox = new System.Windows.Forms.ListBox();
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// commandListBox
			//
			this.commandListBox.Anchor=((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
			this.commandListBox.DrawMode=System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.commandListBox.Font=new System.Drawing.Font("Courier New",8.25F,System.Drawing.FontStyle.Regular,System.Drawing.GraphicsUnit.Point,((byte)(0)));
			this.commandListBox.FormattingEnabled=true;
			this.commandListBox.IntegralHeight=false;
			this.commandListBox.ItemHeight=70;
			this.commandListBox.Location=new System.Drawing.Point(15,10);
			this.commandListBox.Name="commandListBox";
			this.commandListBox.Size=new System.Drawing.Size(825,314);
			this.commandListBox.TabIndex=0;
			this.commandListBox.DrawItem+=new System.Windows.Forms.DrawItemEventHandler(this.commandListBox_DrawItem);
			this.commandListBox.SelectedIndexChanged+=new System.EventHandler(this.commandListBox_SelectedIndexChanged);
			this.commandListBox.DoubleClick+=new System.EventHandler(this.commandListBox_DoubleClick);
			// 
			// cancelButton
			//
			this.cancelButton.Anchor=((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cancelButton.DialogResult=System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location=new System.Drawing.Point(846,271);
			this.cancelButton.Name="cancelButton";
			this.cancelButton.Size=new System.Drawing.Size(75,23);
			this.cancelButton.TabIndex=2;
			this.cancelButton.Text="&Abbrechen";
			this.cancelButton.UseVisualStyleBackColor=true;
			// 
			// okButton
			//
			this.okButton.Anchor=((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.okButton.DialogResult=System.Windows.Forms.DialogResult.OK;
			this.okButton.Location=new System.Drawing.Point(846,300);
			this.okButton.Name="okButton";
			this.okButton.Size=new System.Drawing.Size(75,23);
			this.okButton.TabIndex=1;
			this.okButton.Text="&Ok";
			this.okButton.UseVisualStyleBackColor=true;
			// 
			// CommandHistoryDialog
			//
			this.ClientSize=new System.Drawing.Size(936,334);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.commandListBox);
			this.MaximizeBox=false;
			this.MinimizeBox=false;
			this.MinimumSize=new System.Drawing.Size(537,284);
			this.Name="CommandHistoryDialog";
			this.Padding=new System.Windows.Forms.Padding(12,12,12,37);
			this.ShowInTaskbar=false;
			this.StartPosition=System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text="Befehlsverlauf";
			this.FormClosed+=new System.Windows.Forms.FormClosedEventHandler(this.CommandHistoryDialog_FormClosed);
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.ListBox commandListBox;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button okButton;
	}
}
