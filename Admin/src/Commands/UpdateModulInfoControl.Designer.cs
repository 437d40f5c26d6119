namespace RaldaRix.Admin.Commands
{
	partial class UpdateModulInfoControl
	{
		/// <summary> 
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Verwendete Ressourcen bereinigen.
		/// </summary>
		/// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Vom Komponenten-Designer generierter Code

		/// <summary> 
		/// Erforderliche Methode für die Designerunterstützung. 
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.versionLabel = new RaldaRix.Core.Ctrls.TwLabel();
			this.companyLabel = new RaldaRix.Core.Ctrls.TwLabel();
			this.zusatzList = new RaldaRix.Core.Ctrls.TwListBox();
			this.descriptionBox = new RaldaRix.Core.Ctrls.TwTextBox();
			this.SuspendLayout();
			// 
			// versionLabel
			// 
			this.versionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.versionLabel.Location = new System.Drawing.Point( 38, 19 );
			this.versionLabel.Margin = new System.Windows.Forms.Padding( 3, 0, 3, 3 );
			this.versionLabel.Name = "versionLabel";
			this.versionLabel.Size = new System.Drawing.Size( 248, 13 );
			this.versionLabel.TabIndex = 6;
			this.versionLabel.Text = "Version (Release)";
			// 
			// companyLabel
			// 
			this.companyLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.companyLabel.Location = new System.Drawing.Point( 38, 0 );
			this.companyLabel.Margin = new System.Windows.Forms.Padding( 3, 0, 3, 3 );
			this.companyLabel.Name = "companyLabel";
			this.companyLabel.Size = new System.Drawing.Size( 248, 13 );
			this.companyLabel.TabIndex = 5;
			this.companyLabel.Text = "Firma";
			// 
			// zusatzList
			// 
			this.zusatzList.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.zusatzList.DrawItem += this.lstPkgZusa_DrawItem;
			this.zusatzList.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.zusatzList.FormattingEnabled = true;
			this.zusatzList.IntegralHeight = false;
			this.zusatzList.ItemHeight = 18;
			this.zusatzList.Location = new System.Drawing.Point( 292, 0 );
			this.zusatzList.Name = "zusatzList";
			this.zusatzList.SelectedKeyValue = null;
			this.zusatzList.Size = new System.Drawing.Size( 142, 97 );
			this.zusatzList.TabIndex = 8;
			this.zusatzList.DoubleClick += this.lstPkgZusa_DoubleClick;
			// 
			// descriptionBox
			// 
			this.descriptionBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.descriptionBox.Location = new System.Drawing.Point( 0, 38 );
			this.descriptionBox.Multiline = true;
			this.descriptionBox.Name = "descriptionBox";
			this.descriptionBox.ReadOnly = true;
			this.descriptionBox.Size = new System.Drawing.Size( 285, 59 );
			this.descriptionBox.TabIndex = 7;
			this.descriptionBox.TabStop = false;
			// 
			// ModulInfoControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add( this.versionLabel );
			this.Controls.Add( this.companyLabel );
			this.Controls.Add( this.zusatzList );
			this.Controls.Add( this.descriptionBox );
			this.Name = "ModulInfoControl";
			this.Size = new System.Drawing.Size( 434, 100 );
			this.ResumeLayout( false );
			this.PerformLayout();

		}

		#endregion
		private RaldaRix.Core.Ctrls.TwLabel versionLabel;
		private RaldaRix.Core.Ctrls.TwLabel companyLabel;
		private RaldaRix.Core.Ctrls.TwListBox zusatzList;
		private RaldaRix.Core.Ctrls.TwTextBox descriptionBox;
	}
}
