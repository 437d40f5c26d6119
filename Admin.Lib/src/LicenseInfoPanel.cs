/*
 * Shows each package passed in, as a wizard step, with whether the license system approves it, and
 * blocks the Next button when any listed package is not approved. The constructor fills the list
 * view once from sys.CheckProdukt in Check mode and records the outcome in lCanNext, which
 * IsBtnEnabled then reports to the wizard. Packages whose ProductID equals
 * TwLicenseSystem.guidMWDental are skipped, so they are neither listed nor able to block Next.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RaldaRix.Core;
using RaldaRix.Core.Stuff;
using RaldaRix.Admin.UI;
using RaldaRix.Packages;
using RaldaRix.License;
using RaldaRix.Core.Ctrls;

namespace RaldaRix.Admin
{
   class LicenseInfoPanel : WizardPanel
   {
      private TwLicenseSystem sys;
      private Package[] oNeedLicense;
      private System.ComponentModel.IContainer components = null;
      private RaldaRix.Core.Ctrls.TwListView lvw;
      private System.Windows.Forms.ColumnHeader colPackage;
      private System.Windows.Forms.ColumnHeader colInfo;
      private System.Windows.Forms.ImageList imglst;
      private RaldaRix.Core.Ctrls.TwLabel lblLicense;
      private RaldaRix.Core.Ctrls.TwBevel bev1;
      /// <summary>
      /// Starts true and can only turn false, inside the constructor's package loop.
      /// </summary>
      private bool lCanNext = true;

      /// <summary>
      /// This constructor leaves sys and oNeedLicense null and the list empty, so Next stays
      /// enabled.
      /// </summary>
      public LicenseInfoPanel() { InitializeComponent(); }
      public LicenseInfoPanel(Package[] oNeedLicense, TwLicenseSystem sys)
      {
         this.sys = sys;
         this.oNeedLicense = oNeedLicense;
         InitializeComponent();

			// Columns sinngemäß anpassen
			colInfo.Width = lvw.ClientSize.Width - colPackage.Width - SystemInformation.VerticalScrollBarWidth;

         // Titel darstellen
			lblLicense.Text = (String.IsNullOrEmpty(sys.CurrentName) ? "60-Tage-Lizenz..." : sys.CurrentName);

         // Pakete auflisten
         foreach (Package cur in oNeedLicense)
         {
            if (cur.ProductID != TwLicenseSystem.guidMWDental)
            {
               ListViewItem lvi = new ListViewItem(cur.Product);
               if (sys.CheckProdukt(cur, LicenseCheckMode.Check) == LicenseState.Approved)
               {
                  // Image indexes match the keys set in InitializeComponent: 0 marks an approved
                  // package, 1 an unapproved one.
                  lvi.ImageIndex = 0;
                  lvi.SubItems.Add("Lizenziert.");
               }
               else
               {
                  lvi.ImageIndex = 1;
                  lvi.SubItems.Add("Nicht in Lizenz enthalten.");
                  // One unapproved package disables Next for the whole step; an empty array leaves
                  // the flag true.
                  lCanNext = false;
               }
               lvw.Items.Add(lvi);
            }
         }
      } // ctor

      public override bool IsBtnEnabled(WizardButton iBtn)
      {
         // Only Next depends on the license check; every other button keeps the base panel's
         // answer.
         if (iBtn == WizardButton.Next)
            return lCanNext;
         else
            return base.IsBtnEnabled(iBtn);
      } // func IsBtnEnabled

      protected override void Dispose(bool disposing)
      {
         if (disposing && (components != null))
            components.Dispose();
         base.Dispose(disposing);
      } // proc Dispose

      private void InitializeComponent()
      {
         this.components = new System.ComponentModel.Container();
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LicenseInfoPanel));
         this.bev1 = new RaldaRix.Core.Ctrls.TwBevel();
         this.lvw = new RaldaRix.Core.Ctrls.TwListView();
         this.colPackage = new System.Windows.Forms.ColumnHeader();
         this.colInfo = new System.Windows.Forms.ColumnHeader();
         this.imglst = new System.Windows.Forms.ImageList(this.components);
         this.lblLicense = new RaldaRix.Core.Ctrls.TwLabel();
         this.SuspendLayout();
         // 
         // bev1
         // 
         this.bev1.BackColor = System.Drawing.Color.Transparent;
         this.bev1.BorderSide = System.Windows.Forms.Border3DSide.Middle;
         this.bev1.BorderStyle = System.Windows.Forms.Border3DStyle.Raised;
         this.bev1.Dock = System.Windows.Forms.DockStyle.Top;
         this.bev1.Location = new System.Drawing.Point(12, 12);
         this.bev1.Name = "bev1";
         this.bev1.Size = new System.Drawing.Size(469, 13);
         this.bev1.TabIndex = 2;
         this.bev1.TabStop = false;
         // 
         // lvw
         // 
         this.lvw.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
         this.lvw.BackColor = System.Drawing.SystemColors.Control;
         this.lvw.BorderStyle = System.Windows.Forms.BorderStyle.None;
         this.lvw.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colPackage,
            this.colInfo});
         this.lvw.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
         this.lvw.Location = new System.Drawing.Point(12, 38);
         this.lvw.Name = "lvw";
         this.lvw.Size = new System.Drawing.Size(469, 211);
         this.lvw.SmallImageList = this.imglst;
         this.lvw.TabIndex = 0;
         this.lvw.UseCompatibleStateImageBehavior = false;
         this.lvw.View = System.Windows.Forms.View.Details;
         // 
         // colPackage
         // 
         this.colPackage.Text = "Paket";
         this.colPackage.Width = 220;
         // 
         // colInfo
         // 
         this.colInfo.Text = "Info";
         // 
         // imglst
         // 
         this.imglst.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imglst.ImageStream")));
         this.imglst.TransparentColor = System.Drawing.Color.Transparent;
         this.imglst.Images.SetKeyName(0, "check2.png");
         this.imglst.Images.SetKeyName(1, "error.png");
         // 
         // lblLicense
         // 
         this.lblLicense.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
         this.lblLicense.Location = new System.Drawing.Point(12, 12);
         this.lblLicense.Name = "lblLicense";
         this.lblLicense.Size = new System.Drawing.Size(469, 13);
         this.lblLicense.TabIndex = 1;
         this.lblLicense.Text = "twLabel1";
         // 
         // LicenseInfoPanel
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.Controls.Add(this.lvw);
         this.Controls.Add(this.bev1);
         this.Controls.Add(this.lblLicense);
         this.Name = "LicenseInfoPanel";
         this.Padding = new System.Windows.Forms.Padding(12);
         this.SubTitle = "Überprüft die Lizenzinformationen";
         this.Title = "Lizenzprüfung";
         this.ResumeLayout(false);
      } // proc InitializeComponent
   } // class LicenseInfoPanel
}
