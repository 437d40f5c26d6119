/*
 * Collects, as a wizard step, a customer number, a key and license data, or a demo choice, and
 * hands them to TwLicenseSystem. The constructor pre-fills the fields from sys, then calls the KNr
 * validation and demo handlers directly so the fields start in a consistent state. Ctrl+V with
 * clipboard text that starts with "KNR=" fills all three fields at once. Accept applies either the
 * demo license or the entered data, and Next leads to LicenseInfoPanel with the same packages and
 * system.
 */
using System;
using System.Windows.Forms;
using RaldaRix.Core;
using RaldaRix.Core.Stuff;
using RaldaRix.Packages;
using RaldaRix.Admin.UI;
using RaldaRix.License;
using RaldaRix.Core.Ctrls;
using ZENVEVO.Controls;

namespace RaldaRix.Admin
{
   class LicensePanel : WizardPanel
   {
      private TwLicenseSystem sys;
      private Package[] oNeedLicense;
      /// <summary>
      /// Guards txtKey_TextChanged against re-entry, because its own assignment to txtKey.Text
      /// raises TextChanged again.
      /// </summary>
      private bool lInTextChanged = false;
      private System.ComponentModel.IContainer components = null;
      private RaldaRix.Core.Ctrls.TwLabel lblKNr;
      private RaldaRix.Core.Ctrls.TwTextBox txtKNr;
      private RaldaRix.Core.Ctrls.TwLabel lblKey;
      private RaldaRix.Core.Ctrls.TwTextBox txtKey;
      private RaldaRix.Core.Ctrls.TwTextBox txtLiz;
      private RaldaRix.Core.Ctrls.TwCheckBox chkDemo;
      private RaldaRix.Core.Ctrls.TwBevel twBevel1;
      private RaldaRix.Core.Ctrls.TwBevel twBevel2;

      public LicensePanel() { InitializeComponent(); }
      public LicensePanel(Package[] oNeedLicense, TwLicenseSystem sys)
      {
         this.sys = sys;
         this.oNeedLicense = oNeedLicense;
         InitializeComponent();

         txtKNr.Text = sys.CurrentKNR;
         txtKey.Text = sys.CurrentKey;

         // txtLiz has not been edited yet, so a license that sys finds for the pre-filled number
         // is loaded into the text box.
         txtKNr_Validated(txtKNr, EventArgs.Empty);
         chkDemo_Click(chkDemo, EventArgs.Empty);
      } // ctor

      protected override bool ProcessDialogKey(Keys keyData)
      {
         if (keyData == (Keys.V | Keys.Control))
         {
            if (Clipboard.ContainsText())
            {
               string sData = Clipboard.GetText();
               // Other clipboard text makes the method return false, so this override does not
               // handle the key.
               if (sData.StartsWith("KNR="))
               {
                  ParameterDictionary dic = new ParameterDictionary(sData);
                  
                  // Set before txtKNr changes so that txtKNr_Validated, which skips when txtLiz is
                  // modified, cannot replace pasted data with a stored license.
                  txtLiz.Modified = true;
                  // A parameter that is missing keeps the field's current text.
                  txtKNr.Text = dic.GetParameterAsString("KNR", txtKNr.Text);
                  txtKey.Text = dic.GetParameterAsString("Key", txtKey.Text);
                  string sLiz = dic.GetParameterAsString("Data", String.Empty);
                  if (!String.IsNullOrEmpty(sLiz))
                  {
                     try
                     {
                        // The round trip rejects invalid Base64 by throwing, which the catch
                        // ignores and leaves txtLiz as it was, and otherwise wraps the data into
                        // lines.
                        txtLiz.Text = Convert.ToBase64String(Convert.FromBase64String(sLiz), Base64FormattingOptions.InsertLineBreaks);
									txtLiz.Modified = true;
                     }
                     catch (Exception) { }
                  }
                  return true;
               }
               else
                  return false;
            }
            else
               return false;
         }
         else
            return base.ProcessDialogKey(keyData);
      } // proc ProcessDialogKey

      public override bool Accept()
      {
         if (chkDemo.Checked)
         {
            sys.SetDemoLicense();
            return true;
         }
         else
         {
            string sInfo;

            // sInfo holds the failure text that is shown to the user.
            if (sys.SetLicense(txtKNr.Text, txtKey.Text, txtLiz.Text, out sInfo))
               return true;
            else
            {
               PUMessageBox.ShowMessage(this,sInfo);
               // Focus goes back to the customer number, and false reports the step as not
               // accepted.
               txtKNr.Focus();

               return false;
            }
         }
      } // proc Accept

      private void txtKey_TextChanged(object sender, EventArgs e)
      {
         if (lInTextChanged)
            return;
         lInTextChanged = true;
         try
         {
            // Keeps the key in groups of four separated by hyphens: index 4, 9, 14 and so on must
            // be '-', any other hyphen is removed, and the caret moves to match. Example: "ABCDE"
            // with the caret at 5 gets '-' inserted at 4, giving "ABCD-E" with the caret at 6.
            int iPos = txtKey.SelectionStart;
            string sText = txtKey.Text;
            // sText.Length is read again on each pass because insertions and removals change the
            // length.
            for (int i = 0; i < sText.Length; i++)
            {
               if ((i + 1) % 5 == 0)
               {
                  if (sText[i] != '-')
                  {
                     sText = sText.Substring(0, i) + "-" + sText.Substring(i);
                     if (iPos >= i) iPos++;
                  }
               }
               else
                  if (sText[i] == '-')
                  {
                     sText = sText.Substring(0, i) + sText.Substring(i + 1);
                     if (iPos >= i) iPos--;
                  }
            }
            txtKey.Text = sText;
            txtKey.SelectionStart = iPos;
         }
         finally
         {
            lInTextChanged = false;
         }
      } // event txtKey_TextChanged

      private void txtKey_KeyPress(object sender, KeyPressEventArgs e)
      {
         char cChar = Char.ToUpper(e.KeyChar);
         
         // Characters accepted by TwLicense.IsInAlpha are entered in upper case, backspace passes
         // through, and every other key is suppressed.
         if (TwLicense.IsInAlpha(cChar))
            e.KeyChar = cChar;
         else if (e.KeyChar != '\b')
            e.Handled = true;
      } // event txtKey_KeyPress

      private void txtKNr_Validated(object sender, EventArgs e)
      {
         string sKNr;

         // Loads a stored license only while the user has neither typed nor pasted license data.
         if (!txtLiz.Modified && sys.FindLicense(txtKNr.Text, out sKNr))
         {
            txtLiz.Text = sKNr;
            // Marks the loaded text as not user-edited, so a later change of the number can
            // replace it again.
            txtLiz.Modified = false;
         }
      } // event txtKNr_Validated

      private void chkDemo_Click(object sender, EventArgs e)
      {
         // The demo license needs no entered data, so all three inputs are disabled while the box
         // is checked.
         txtKNr.Enabled = txtKey.Enabled = txtLiz.Enabled = !chkDemo.Checked;
      } // event chkDemo_Click

      public override WizardPanel Next
      {
         get
         {
            // A new panel is built on every read, so its package check runs against the license
            // state at that moment.
            return new LicenseInfoPanel(oNeedLicense, sys);
         }
      }

      protected override void Dispose(bool disposing)
      {
         if (disposing && (components != null))
            components.Dispose();
         base.Dispose(disposing);
      } // proc Dispose

      private void InitializeComponent()
      {
         this.components = new System.ComponentModel.Container();
         this.twBevel1 = new RaldaRix.Core.Ctrls.TwBevel();
         this.twBevel2 = new RaldaRix.Core.Ctrls.TwBevel();
         this.lblKNr = new RaldaRix.Core.Ctrls.TwLabel();
         this.txtKNr = new RaldaRix.Core.Ctrls.TwTextBox();
         this.lblKey = new RaldaRix.Core.Ctrls.TwLabel();
         this.txtKey = new RaldaRix.Core.Ctrls.TwTextBox();
         this.txtLiz = new RaldaRix.Core.Ctrls.TwTextBox();
         this.chkDemo = new RaldaRix.Core.Ctrls.TwCheckBox();
         this.SuspendLayout();
         // 
         // twBevel1
         // 
         this.twBevel1.BackColor = System.Drawing.Color.Transparent;
         this.twBevel1.BorderSide = System.Windows.Forms.Border3DSide.Middle;
         this.twBevel1.BorderStyle = System.Windows.Forms.Border3DStyle.Raised;
         this.twBevel1.Location = new System.Drawing.Point(12, 106);
         this.twBevel1.Name = "twBevel1";
         this.twBevel1.Size = new System.Drawing.Size(466, 13);
         this.twBevel1.TabIndex = 14;
         this.twBevel1.TabStop = false;
         this.twBevel1.Text = "Lizenzdaten";
         // 
         // twBevel2
         // 
         this.twBevel2.BackColor = System.Drawing.Color.Transparent;
         this.twBevel2.BorderSide = System.Windows.Forms.Border3DSide.Middle;
         this.twBevel2.BorderStyle = System.Windows.Forms.Border3DStyle.Raised;
         this.twBevel2.Location = new System.Drawing.Point(12, 35);
         this.twBevel2.Name = "twBevel2";
         this.twBevel2.Size = new System.Drawing.Size(466, 13);
         this.twBevel2.TabIndex = 17;
         this.twBevel2.TabStop = false;
         this.twBevel2.Text = "Lizenzinformationen";
         // 
         // lblKNr
         // 
         this.lblKNr.AutoSize = true;
         this.lblKNr.Location = new System.Drawing.Point(12, 57);
         this.lblKNr.Name = "lblKNr";
         this.lblKNr.Size = new System.Drawing.Size(84, 13);
         this.lblKNr.TabIndex = 0;
         this.lblKNr.Text = "&Kundennummer:";
         // 
         // txtKNr
         // 
         this.txtKNr.Location = new System.Drawing.Point(100, 54);
         this.txtKNr.MaxLength = 5;
         this.txtKNr.Name = "txtKNr";
         this.txtKNr.Size = new System.Drawing.Size(51, 20);
         this.txtKNr.TabIndex = 1;
         this.txtKNr.Validated += new System.EventHandler(this.txtKNr_Validated);
         // 
         // lblKey
         // 
         this.lblKey.AutoSize = true;
         this.lblKey.Location = new System.Drawing.Point(13, 83);
         this.lblKey.Name = "lblKey";
         this.lblKey.Size = new System.Drawing.Size(55, 13);
         this.lblKey.TabIndex = 4;
         this.lblKey.Text = "&Schlüssel:";
         // 
         // txtKey
         // 
         this.txtKey.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
         this.txtKey.Location = new System.Drawing.Point(100, 80);
         this.txtKey.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
         this.txtKey.MaxLength = 24;
         this.txtKey.Name = "txtKey";
         this.txtKey.Size = new System.Drawing.Size(307, 20);
         this.txtKey.TabIndex = 5;
         this.txtKey.TextChanged += new System.EventHandler(this.txtKey_TextChanged);
         this.txtKey.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtKey_KeyPress);
         // 
         // txtLiz
         // 
         this.txtLiz.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
         this.txtLiz.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.txtLiz.Location = new System.Drawing.Point(15, 125);
         this.txtLiz.Multiline = true;
         this.txtLiz.Name = "txtLiz";
         this.txtLiz.ScrollBars = System.Windows.Forms.ScrollBars.Both;
         this.txtLiz.Size = new System.Drawing.Size(466, 121);
         this.txtLiz.TabIndex = 15;
         this.txtLiz.WordWrap = false;
         // 
         // chkDemo
         // 
         this.chkDemo.AutoSize = true;
         this.chkDemo.Location = new System.Drawing.Point(12, 12);
         this.chkDemo.Name = "chkDemo";
         this.chkDemo.Size = new System.Drawing.Size(176, 17);
         this.chkDemo.TabIndex = 16;
         this.chkDemo.Text = "Demo-Lizenz (60 Tage Laufzeit)";
         this.chkDemo.UseVisualStyleBackColor = true;
         this.chkDemo.Click += new System.EventHandler(this.chkDemo_Click);
         // 
         // LicensePanel
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.Controls.Add(this.twBevel2);
         this.Controls.Add(this.chkDemo);
         this.Controls.Add(this.txtLiz);
         this.Controls.Add(this.twBevel1);
         this.Controls.Add(this.txtKey);
         this.Controls.Add(this.lblKey);
         this.Controls.Add(this.txtKNr);
         this.Controls.Add(this.lblKNr);
         this.Name = "LicensePanel";
         this.SubTitle = "Es wird die Lizenz ihres Produktes geprüft.";
         this.Title = "Lizenzabfrage";
         this.ResumeLayout(false);
         this.PerformLayout();
      } // proc InitializeComponent
   }
}
