namespace RaldaRix.Admin.Commands
{
	partial class TestWizard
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
			this.chkCancel = new RaldaRix.Core.Ctrls.TwCheckBox();
			this.chkNext = new RaldaRix.Core.Ctrls.TwCheckBox();
			this.chkPrev = new RaldaRix.Core.Ctrls.TwCheckBox();
			this.SuspendLayout();
			// 
			// chkCancel
			// 
			this.chkCancel.AutoSize = true;
			this.chkCancel.Checked = true;
			this.chkCancel.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkCancel.Location = new System.Drawing.Point( 89, 102 );
			this.chkCancel.Name = "chkCancel";
			this.chkCancel.Size = new System.Drawing.Size( 66, 17 );
			this.chkCancel.TabIndex = 2;
			this.chkCancel.Text = "Abbruch";
			this.chkCancel.UseVisualStyleBackColor = true;
			this.chkCancel.Click += this.Command_Click;
			// 
			// chkNext
			// 
			this.chkNext.AutoSize = true;
			this.chkNext.Checked = true;
			this.chkNext.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkNext.Location = new System.Drawing.Point( 58, 65 );
			this.chkNext.Name = "chkNext";
			this.chkNext.Size = new System.Drawing.Size( 57, 17 );
			this.chkNext.TabIndex = 1;
			this.chkNext.Text = "Weiter";
			this.chkNext.UseVisualStyleBackColor = true;
			this.chkNext.Click += this.Command_Click;
			// 
			// chkPrev
			// 
			this.chkPrev.AutoSize = true;
			this.chkPrev.Checked = true;
			this.chkPrev.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkPrev.Location = new System.Drawing.Point( 37, 28 );
			this.chkPrev.Name = "chkPrev";
			this.chkPrev.Size = new System.Drawing.Size( 60, 17 );
			this.chkPrev.TabIndex = 0;
			this.chkPrev.Text = "Zurück";
			this.chkPrev.UseVisualStyleBackColor = true;
			this.chkPrev.Click += this.Command_Click;
			// 
			// TestWizard
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.Controls.Add( this.chkCancel );
			this.Controls.Add( this.chkNext );
			this.Controls.Add( this.chkPrev );
			this.Name = "TestWizard";
			this.Title = "Test";
			this.ResumeLayout( false );
			this.PerformLayout();

		}

		#endregion
		private RaldaRix.Core.Ctrls.TwCheckBox chkPrev;
		private RaldaRix.Core.Ctrls.TwCheckBox chkNext;
		private RaldaRix.Core.Ctrls.TwCheckBox chkCancel;
	}
}
