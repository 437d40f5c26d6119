namespace RaldaRix.Admin.Overview
{
	partial class InfoWindow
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
			if(disposing && (components != null))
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
			this.lnkBack = new System.Windows.Forms.LinkLabel();
			this.lblProduct = new RaldaRix.Core.Ctrls.TwLabel();
			this.lblVersion = new RaldaRix.Core.Ctrls.TwLabel();
			this.bev = new RaldaRix.Core.Ctrls.TwBevel();
			this.lstAsms = new RaldaRix.Core.Ctrls.TwListBox();
			this.bsAsms = new RaldaRix.Core.Data.TwBindingSource();
			this.lblAsmProduct = new RaldaRix.Core.Ctrls.TwLabel();
			this.lblAsmVersion = new RaldaRix.Core.Ctrls.TwLabel();
			this.lblAsmCopyright = new RaldaRix.Core.Ctrls.TwLabel();
			this.twBevel1 = new RaldaRix.Core.Ctrls.TwBevel();
			this.twLabel4 = new RaldaRix.Core.Ctrls.TwLabel();
			this.lblArchiveSize = new RaldaRix.Core.Ctrls.TwLabel();
			this.lblArchiveStat = new RaldaRix.Core.Ctrls.TwLabel();
			this.twBevel2 = new RaldaRix.Core.Ctrls.TwBevel();
			this.twBevel3 = new RaldaRix.Core.Ctrls.TwBevel();
			this.lblNet = new RaldaRix.Core.Ctrls.TwLabel();
			this.lblOS = new RaldaRix.Core.Ctrls.TwLabel();
			((System.ComponentModel.ISupportInitialize)(this.bsAsms)).BeginInit();
			this.SuspendLayout();
			// 
			// lnkBack
			// 
			this.lnkBack.AutoSize = true;
			this.lnkBack.Location = new System.Drawing.Point(246, 323);
			this.lnkBack.Name = "lnkBack";
			this.lnkBack.Size = new System.Drawing.Size(41, 13);
			this.lnkBack.TabIndex = 15;
			this.lnkBack.TabStop = true;
			this.lnkBack.Text = "Zurück";
			this.lnkBack.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.Link_Clicked);
			// 
			// lblProduct
			// 
			this.lblProduct.Location = new System.Drawing.Point(51, 13);
			this.lblProduct.Name = "lblProduct";
			this.lblProduct.Size = new System.Drawing.Size(236, 13);
			this.lblProduct.TabIndex = 0;
			this.lblProduct.Text = "twLabel2";
			// 
			// lblVersion
			// 
			this.lblVersion.Location = new System.Drawing.Point(51, 32);
			this.lblVersion.Name = "lblVersion";
			this.lblVersion.Size = new System.Drawing.Size(236, 13);
			this.lblVersion.TabIndex = 1;
			this.lblVersion.Text = "twLabel3";
			// 
			// bev
			// 
			this.bev.BorderSide = System.Windows.Forms.Border3DSide.Middle;
			this.bev.BorderStyle = System.Windows.Forms.Border3DStyle.Raised;
			this.bev.Location = new System.Drawing.Point(13, 48);
			this.bev.Name = "bev";
			this.bev.Size = new System.Drawing.Size(274, 13);
			this.bev.TabIndex = 2;
			// 
			// lstAsms
			// 
			this.lstAsms.DataSource = this.bsAsms;
			this.lstAsms.FormattingEnabled = true;
			this.lstAsms.Location = new System.Drawing.Point(16, 67);
			this.lstAsms.Name = "lstAsms";
			this.lstAsms.SelectedKeyValue = null;
			this.lstAsms.Size = new System.Drawing.Size(271, 69);
			this.lstAsms.TabIndex = 3;
			// 
			// bsAsms
			// 
			this.bsAsms.AllowNew = false;
			// no Sort: the list is an array that ShowInfo sorts itself (Mono's BindingSource throws for a sort it cannot apply)
			// 
			// lblAsmProduct
			// 
			this.lblAsmProduct.DataBindings.Add(new RaldaRix.Core.Data.TwBinding("Text", this.bsAsms, "Product", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged, null, null));
			this.lblAsmProduct.Location = new System.Drawing.Point(16, 145);
			this.lblAsmProduct.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
			this.lblAsmProduct.Name = "lblAsmProduct";
			this.lblAsmProduct.Size = new System.Drawing.Size(271, 13);
			this.lblAsmProduct.TabIndex = 4;
			// 
			// lblAsmVersion
			// 
			this.lblAsmVersion.DataBindings.Add(new RaldaRix.Core.Data.TwBinding("Text", this.bsAsms, "Version", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged, null, null));
			this.lblAsmVersion.Location = new System.Drawing.Point(17, 164);
			this.lblAsmVersion.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
			this.lblAsmVersion.Name = "lblAsmVersion";
			this.lblAsmVersion.Size = new System.Drawing.Size(270, 13);
			this.lblAsmVersion.TabIndex = 5;
			// 
			// lblAsmCopyright
			// 
			this.lblAsmCopyright.DataBindings.Add(new RaldaRix.Core.Data.TwBinding("Text", this.bsAsms, "Copyright", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged, null, null));
			this.lblAsmCopyright.Location = new System.Drawing.Point(17, 183);
			this.lblAsmCopyright.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
			this.lblAsmCopyright.Name = "lblAsmCopyright";
			this.lblAsmCopyright.Size = new System.Drawing.Size(270, 13);
			this.lblAsmCopyright.TabIndex = 6;
			// 
			// twBevel1
			// 
			this.twBevel1.BorderSide = System.Windows.Forms.Border3DSide.Middle;
			this.twBevel1.BorderStyle = System.Windows.Forms.Border3DStyle.Raised;
			this.twBevel1.Location = new System.Drawing.Point(13, 199);
			this.twBevel1.Name = "twBevel1";
			this.twBevel1.Size = new System.Drawing.Size(274, 13);
			this.twBevel1.TabIndex = 7;
			// 
			// twLabel4
			// 
			this.twLabel4.AutoSize = true;
			this.twLabel4.Location = new System.Drawing.Point(14, 215);
			this.twLabel4.Name = "twLabel4";
			this.twLabel4.Size = new System.Drawing.Size(40, 13);
			this.twLabel4.TabIndex = 8;
			this.twLabel4.Text = "&Archiv:";
			// 
			// lblArchiveSize
			// 
			this.lblArchiveSize.Location = new System.Drawing.Point(54, 215);
			this.lblArchiveSize.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
			this.lblArchiveSize.Name = "lblArchiveSize";
			this.lblArchiveSize.Size = new System.Drawing.Size(233, 13);
			this.lblArchiveSize.TabIndex = 9;
			this.lblArchiveSize.Text = "lblArchiveSize";
			// 
			// lblArchiveStat
			// 
			this.lblArchiveStat.Location = new System.Drawing.Point(54, 234);
			this.lblArchiveStat.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
			this.lblArchiveStat.Name = "lblArchiveStat";
			this.lblArchiveStat.Size = new System.Drawing.Size(234, 13);
			this.lblArchiveStat.TabIndex = 10;
			this.lblArchiveStat.Text = "lblArchiveStat";
			// 
			// twBevel2
			// 
			this.twBevel2.BorderSide = System.Windows.Forms.Border3DSide.Middle;
			this.twBevel2.BorderStyle = System.Windows.Forms.Border3DStyle.Raised;
			this.twBevel2.Location = new System.Drawing.Point(13, 250);
			this.twBevel2.Name = "twBevel2";
			this.twBevel2.Size = new System.Drawing.Size(274, 13);
			this.twBevel2.TabIndex = 11;
			// 
			// twBevel3
			// 
			this.twBevel3.BorderSide = System.Windows.Forms.Border3DSide.Middle;
			this.twBevel3.BorderStyle = System.Windows.Forms.Border3DStyle.Raised;
			this.twBevel3.Location = new System.Drawing.Point(14, 307);
			this.twBevel3.Name = "twBevel3";
			this.twBevel3.Size = new System.Drawing.Size(274, 13);
			this.twBevel3.TabIndex = 14;
			// 
			// lblNet
			// 
			this.lblNet.Location = new System.Drawing.Point(13, 291);
			this.lblNet.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
			this.lblNet.Name = "lblNet";
			this.lblNet.Size = new System.Drawing.Size(274, 13);
			this.lblNet.TabIndex = 13;
			this.lblNet.Text = "lblNet";
			// 
			// lblOS
			// 
			this.lblOS.Location = new System.Drawing.Point(14, 272);
			this.lblOS.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
			this.lblOS.Name = "lblOS";
			this.lblOS.Size = new System.Drawing.Size(273, 13);
			this.lblOS.TabIndex = 12;
			this.lblOS.Text = "lblOS";
			// 
			// InfoWindow
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(300, 347);
			this.ControlBox = false;
			this.Controls.Add(this.lblNet);
			this.Controls.Add(this.lblOS);
			this.Controls.Add(this.twBevel3);
			this.Controls.Add(this.twBevel2);
			this.Controls.Add(this.lblArchiveStat);
			this.Controls.Add(this.lblArchiveSize);
			this.Controls.Add(this.twLabel4);
			this.Controls.Add(this.twBevel1);
			this.Controls.Add(this.lblAsmCopyright);
			this.Controls.Add(this.lblAsmVersion);
			this.Controls.Add(this.lblAsmProduct);
			this.Controls.Add(this.lstAsms);
			this.Controls.Add(this.bev);
			this.Controls.Add(this.lblVersion);
			this.Controls.Add(this.lblProduct);
			this.Controls.Add(this.lnkBack);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "InfoWindow";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			((System.ComponentModel.ISupportInitialize)(this.bsAsms)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.LinkLabel lnkBack;
		private Core.Ctrls.TwLabel lblProduct;
		private Core.Ctrls.TwLabel lblVersion;
		private Core.Ctrls.TwBevel bev;
		private Core.Ctrls.TwListBox lstAsms;
		private Core.Ctrls.TwLabel lblAsmProduct;
		private Core.Ctrls.TwLabel lblAsmVersion;
		private Core.Ctrls.TwLabel lblAsmCopyright;
		private Core.Ctrls.TwBevel twBevel1;
		private Core.Ctrls.TwLabel twLabel4;
		private Core.Ctrls.TwLabel lblArchiveSize;
		private Core.Ctrls.TwLabel lblArchiveStat;
		private Core.Ctrls.TwBevel twBevel2;
		private Core.Ctrls.TwBevel twBevel3;
		private Core.Ctrls.TwLabel lblNet;
		private Core.Ctrls.TwLabel lblOS;
		private Core.Data.TwBindingSource bsAsms;
	}
}
