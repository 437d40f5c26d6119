using System;
using System.Drawing;
using System.Windows.Forms;

namespace RaldaRix.Admin.Client
{
	#region -- class BlockedFileDialog ------------------------------------------------

	/// <summary>
	/// Zeigt während einer Aktualisierung eine gesperrte Datei; der Benutzer kann die Prüfung
	/// wiederholen lassen oder die Aktualisierung abbrechen (ReturnValue).
	/// </summary>
	public class BlockedFileDialog : Form
	{
		private readonly Label lblText = new Label();
		private readonly Label lblWait = new Label();

		public BlockedFileDialog()
		{
			Text = Properties.Resources.windowTitle;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = MaximizeBox = ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(420, 150);

			lblText.SetBounds(12, 12, 396, 70);
			lblWait.SetBounds(12, 86, 396, 20);
			Button cmdRetry = new Button { Text = Properties.Resources.Retry, Bounds = new Rectangle(220, 114, 90, 26) };
			cmdRetry.Click += (sender, e) => ReturnValue = FileBlockedReturn.Retry;
			Button cmdCancel = new Button { Text = "Abbrechen", Bounds = new Rectangle(318, 114, 90, 26) };
			cmdCancel.Click += (sender, e) => ReturnValue = FileBlockedReturn.Cancel;
			Controls.AddRange(new Control[] { lblText, lblWait, cmdRetry, cmdCancel });
		} // ctor

		/// <summary>Neue gesperrte Datei; die Entscheidung steht wieder aus.</summary>
		public void SetData(string sFileName, string sErrText)
		{
			lblText.Text = String.Format(Properties.Resources.rsBlockedFile, sFileName) + Environment.NewLine + sErrText;
			ReturnValue = FileBlockedReturn.None;
		} // proc SetData

		public void SetWaitTime(int iWait)
		{
			lblWait.Text = String.Format("Wartezeit: {0} s", iWait);
		} // proc SetWaitTime

		public FileBlockedReturn ReturnValue { get; private set; }
	} // class BlockedFileDialog

	#endregion
}
