using System;
using System.Drawing;
using System.Windows.Forms;
using RaldaRix.Core.Ctrls;

namespace RaldaRix.Admin.Overview.Configuration
{
	#region -- class FolderDialog -----------------------------------------------------

	/// <summary>Erfasst ein Quellverzeichnis: eingeben oder über "..." auswählen.</summary>
	public class FolderDialog : Form
	{
		private TwTextBox txtFolder = new TwTextBox();

		public FolderDialog(string folder)
		{
			TwLabel lbl = new TwLabel();
			lbl.Text = "Verzeichnis, in dem nach Paketen (*.mix) gesucht wird:";
			lbl.SetBounds(12, 12, 400, 16);
			txtFolder.SetBounds(12, 32, 370, 20);
			txtFolder.Text = folder;
			Button cmdBrowse = new Button();
			cmdBrowse.Text = "...";
			cmdBrowse.SetBounds(388, 31, 24, 22);
			// The typed folder is the starting point, and the text box changes only when the
			// browser is confirmed.
			cmdBrowse.Click += (sender, e) => Browse();
			TwButton cmdOk = new TwButton();
			cmdOk.Text = "OK";
			cmdOk.SetBounds(256, 68, 75, 23);
			// With an empty trimmed path OK does nothing and shows no message. The path is not
			// checked for existence.
			cmdOk.Click += (sender, e) => { if (Folder.Length > 0) DialogResult = DialogResult.OK; };
			TwButton cmdCancel = new TwButton();
			cmdCancel.Text = "Abbrechen";
			cmdCancel.DialogResult = DialogResult.Cancel;
			cmdCancel.SetBounds(337, 68, 75, 23);

			Controls.AddRange(new Control[] { lbl, txtFolder, cmdBrowse, cmdOk, cmdCancel });
			AcceptButton = cmdOk;
			CancelButton = cmdCancel;
			ClientSize = new Size(424, 103);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Quellverzeichnis";
		} // ctor

		private void Browse()
		{
			using (FolderBrowserDialog dlg = new FolderBrowserDialog())
			{
				dlg.SelectedPath = Folder;
				if (dlg.ShowDialog(this) == DialogResult.OK)
					txtFolder.Text = dlg.SelectedPath;
			}
		} // proc Browse

		/// <summary>
		/// Trimmed on every read, so the caller never gets leading or trailing blanks.
		/// </summary>
		public string Folder { get { return txtFolder.Text.Trim(); } }
	} // class FolderDialog

	#endregion
}
