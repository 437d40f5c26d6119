/*
 * Builds the page the wizard shows after a run stops on an exception, with title, subtitle, short
 * text, an optional detail box and an icon chosen by exception type. The constructor sends each
 * exception to one setter, and each setter decides which of the detail box, Detail button and Copy
 * button are visible. OnPaintBackground draws the chosen icon, and the two buttons reveal the
 * detail box or copy its text.
 */
using System;
using RaldaRix.Core;
using RaldaRix.Core.Stuff;
using System.Windows.Forms;
using RaldaRix.Admin.Properties;
using System.Drawing;
using RaldaRix.Admin.Exceptions;

namespace RaldaRix.Admin.UI
{
	partial class WizardError : WizardPanel
    {
        #region -- Ctor -----------------------------------------------------------------
        /// <summary>
        /// Set by whichever setter the constructor calls; drawn only when not null.
        /// </summary>
        Image imgMessageIcon;

        /// <summary>
        /// The cases are checked in order against the runtime type, so a subclass of a listed
        /// exception gets that type's page, and any other exception falls to SetOtherException.
        /// </summary>
        public WizardError(Exception e)
        {
            InitializeComponent();

            switch (e)
            {
                case System.Threading.ThreadAbortException abort:
                    SetThreadAbortException();
                    return;
                case WizardException wiz:
                    SetWizardException(wiz);
                    return;
                case WizardCancelException wizcancel:
                    SetCancelException(wizcancel);
                    return;
                case WizardFinishException wizardFinish:
                    SetFinishException(wizardFinish);
                    return;
                default:
                    SetOtherException(e);
                    return;
            }
        }

        /// <summary>
        /// A finish exception is shown as information with only its message and no details.
        /// </summary>
        private void SetFinishException(WizardFinishException wizardFinishException)
        {
            Title = "Vorgang wurde abgeschlossen";
            SubTitle = string.Empty;
            shortInfoLabel.Text = wizardFinishException.Message;
            fulltextBox.Visible = false;
            detailButton.Visible = false;
            copyButton.Visible = false;
            imgMessageIcon = Resources.imgInformation;
        }

        /// <summary>
        /// An aborted thread is reported as a warning that the configuration may now be faulty,
        /// with no details.
        /// </summary>
        private void SetThreadAbortException()
        {
            Title = "Vorgang wurde vom Nutzer abgebrochen.";
            fulltextBox.Text = "";
            fulltextBox.Visible = false;
            detailButton.Visible = false;
            copyButton.Visible = false;
            shortInfoLabel.Text = "Vorgang wurde vom Nutzer abgebrochen, dies kann zu einer fehlerhaften Konfiguration führen.";
            SubTitle = "";
            imgMessageIcon = Resources.imgWarning;
        }

        /// <summary>
        /// Splits the message at each newline: lines before the first empty line form the short
        /// text, lines after it go to the detail box, and empty lines are dropped. For lines A, B,
        /// an empty line and C, the label shows A and B and the box shows C.
        /// </summary>
        private void SetWizardException(Exception e)
        {
            Title = "Vorgang konnte nicht abgeschlossen werden";
            SubTitle = "Es ist ein Fehler während der Abarbeitung aufgetreten.";

            // Aus der Fehlermeldung die eigentliche Information und einen ausklappbaren Zusatzteil (sollte technische Details enthalten)
            string[] sDetails = e.Message.Split(new string[] { System.Environment.NewLine }, System.StringSplitOptions.None);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            System.Text.StringBuilder sbDetail = new System.Text.StringBuilder();

            bool isFirstLine = true;

            foreach (string stemp in sDetails)
            {
                if (stemp.Length == 0)
                    isFirstLine = false;
                else if (isFirstLine)
                    sb.AppendLine(stemp);
                else
                    sbDetail.AppendLine(stemp);
            }

            shortInfoLabel.Text = sb.ToString();

            if (sbDetail.Length > 0)
            {
                fulltextBox.Text = sbDetail.ToString();
                fulltextBox.SelectionStart = 0;
                fulltextBox.Visible = true;
                copyButton.Visible = true;
            }
            else
            {
                copyButton.Visible = false;
                fulltextBox.Visible = false;
            }

            detailButton.Visible = false;
            copyButton.Visible = false;
            imgMessageIcon = Resources.imgError;
        }

        /// <summary>
        /// A cancel is shown as information with its message only, saying full processing is no
        /// longer needed.
        /// </summary>
        private void SetCancelException(Exception e)
        {
            Title = "Vorgang konnte nicht abgeschlossen werden";
            SubTitle = "Vollständige Abarbeitung ist nicht mehr nötig.";
            shortInfoLabel.Text = e.Message;
            fulltextBox.Visible = false;
            detailButton.Visible = false;
            copyButton.Visible = false;
            imgMessageIcon = Resources.imgInformation;
        }

        /// <summary>
        /// The full text comes from ExceptionStuff.GetMessageString. In expert mode it is shown at
        /// once; otherwise the Detail button reveals it. Copy is offered in both cases.
        /// </summary>
        private void SetOtherException(Exception e)
        {
            Title = "Vorgang konnte nicht abgeschlossen werden";
            SubTitle = "Es ist ein unerwarteter Fehler während der Abarbeitung aufgetreten.";
            shortInfoLabel.Text = e.Message;

            fulltextBox.Text = ExceptionStuff.GetMessageString(e);
            fulltextBox.SelectionStart = 0;
            fulltextBox.Visible = Global.IsExpertMode;
            detailButton.Visible = !Global.IsExpertMode;
            copyButton.Visible = true;
            imgMessageIcon = Resources.imgError;
        }
        #endregion -- Ctor --------------------------------------------------------------

        /// <summary>
        /// Draws the icon at 12,12 in 32 by 32 after the normal background, to the left of the
        /// label, which starts at x 56.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);

            if (imgMessageIcon != null)
                e.Graphics.DrawImage(imgMessageIcon, 12, 12, 32, 32);
        }

        /// <summary>
        /// Shows the detail box and disables the button, since it has nothing more to do.
        /// </summary>
        private void cmdDetail_Click(object sender, EventArgs e)
        {
            fulltextBox.Visible = true;
            detailButton.Enabled = false;
        }

        /// <summary>
        /// Copies the detail text to the clipboard even when the box is hidden.
        /// </summary>
        private void cmdCopy_Click(object sender, EventArgs e)
        {
            Clipboard.SetText(fulltextBox.Text);
        }
    }
}
