namespace RaldaRix.Admin.Commands.Instance
{
	partial class NetworkingPanel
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
			RaldaRix.Core.Ctrls.TwLabel twLabel1;
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NetworkingPanel));
			this.chkNetworkingEnabled = new RaldaRix.Core.Ctrls.TwCheckBox();
			this.chkNetworkPort = new RaldaRix.Core.Ctrls.TwCheckBox();
			this.lblPort = new RaldaRix.Core.Ctrls.TwLabel();
			this.txtPort = new RaldaRix.Core.Ctrls.TwTextBox();
			this.chkSqlBrowser = new RaldaRix.Core.Ctrls.TwCheckBox();
			this.txtNetworkPort = new RaldaRix.Core.Ctrls.TwTextBox();
			twLabel1 = new RaldaRix.Core.Ctrls.TwLabel();
			this.SuspendLayout();
			// 
			// twLabel1
			// 
			twLabel1.Location = new System.Drawing.Point(32, 34);
			twLabel1.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
			twLabel1.Name = "twLabel1";
			twLabel1.Size = new System.Drawing.Size(448, 40);
			twLabel1.TabIndex = 4;
			twLabel1.Text = resources.GetString("twLabel1.Text");
			// 
			// chkNetworkingEnabled
			// 
			this.chkNetworkingEnabled.AutoSize = true;
			this.chkNetworkingEnabled.Location = new System.Drawing.Point(12, 12);
			this.chkNetworkingEnabled.Name = "chkNetworkingEnabled";
			this.chkNetworkingEnabled.Size = new System.Drawing.Size(288, 17);
			this.chkNetworkingEnabled.TabIndex = 0;
			this.chkNetworkingEnabled.Text = "Microsoft SQL Server über Netzwerk verfügbar machen";
			this.chkNetworkingEnabled.UseVisualStyleBackColor = true;
			this.chkNetworkingEnabled.CheckedChanged += new System.EventHandler(this.CheckBox_CheckedChanged);
			// 
			// chkNetworkPort
			// 
			this.chkNetworkPort.AutoSize = true;
			this.chkNetworkPort.Location = new System.Drawing.Point(12, 85);
			this.chkNetworkPort.Name = "chkNetworkPort";
			this.chkNetworkPort.Size = new System.Drawing.Size(135, 17);
			this.chkNetworkPort.TabIndex = 1;
			this.chkNetworkPort.Text = "Netzwerkport festlegen";
			this.chkNetworkPort.UseVisualStyleBackColor = true;
			this.chkNetworkPort.CheckedChanged += new System.EventHandler(this.CheckBox_CheckedChanged);
			// 
			// lblPort
			// 
			this.lblPort.AutoSize = true;
			this.lblPort.Location = new System.Drawing.Point(32, 109);
			this.lblPort.Name = "lblPort";
			this.lblPort.Size = new System.Drawing.Size(29, 13);
			this.lblPort.TabIndex = 2;
			this.lblPort.Text = "Port:";
			// 
			// txtPort
			// 
			this.txtPort.InputTyp = RaldaRix.Core.Ctrls.TwTextBoxInputType.INTEGER;
			this.txtPort.Location = new System.Drawing.Point(77, 106);
			this.txtPort.MaxLength = 12;
			this.txtPort.Name = "txtPort";
			this.txtPort.Size = new System.Drawing.Size(90, 20);
			this.txtPort.TabIndex = 3;
			this.txtPort.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// chkSqlBrowser
			// 
			this.chkSqlBrowser.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.chkSqlBrowser.AutoSize = true;
			this.chkSqlBrowser.Location = new System.Drawing.Point(12, 232);
			this.chkSqlBrowser.Name = "chkSqlBrowser";
			this.chkSqlBrowser.Size = new System.Drawing.Size(144, 17);
			this.chkSqlBrowser.TabIndex = 11;
			this.chkSqlBrowser.Text = "SQL Browser verwenden";
			this.chkSqlBrowser.UseVisualStyleBackColor = true;
			// 
			// txtNetworkPort
			// 
			this.txtNetworkPort.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.txtNetworkPort.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtNetworkPort.Location = new System.Drawing.Point(35, 132);
			this.txtNetworkPort.Multiline = true;
			this.txtNetworkPort.Name = "txtNetworkPort";
			this.txtNetworkPort.ReadOnly = true;
			this.txtNetworkPort.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtNetworkPort.Size = new System.Drawing.Size(433, 94);
			this.txtNetworkPort.TabIndex = 12;
			this.txtNetworkPort.TabStop = false;
			// 
			// NetworkingPanel
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.Controls.Add(this.txtNetworkPort);
			this.Controls.Add(this.chkSqlBrowser);
			this.Controls.Add(twLabel1);
			this.Controls.Add(this.txtPort);
			this.Controls.Add(this.lblPort);
			this.Controls.Add(this.chkNetworkPort);
			this.Controls.Add(this.chkNetworkingEnabled);
			this.Name = "NetworkingPanel";
			this.SubTitle = "Veränderung der Netzwerkeinstellungen der Installation";
			this.Title = "Netzwerkeinstellungen";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private Core.Ctrls.TwCheckBox chkNetworkingEnabled;
		private Core.Ctrls.TwCheckBox chkNetworkPort;
		private Core.Ctrls.TwLabel lblPort;
		private Core.Ctrls.TwTextBox txtPort;
		private Core.Ctrls.TwCheckBox chkSqlBrowser;
		private Core.Ctrls.TwTextBox txtNetworkPort;
	}
}
