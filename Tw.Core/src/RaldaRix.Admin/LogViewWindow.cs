using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using RaldaRix.Core.Ctrls;

namespace RaldaRix.Admin
{
	#region -- class LogViewWindow ----------------------------------------------------

	/// <summary>
	/// Zeigt eine Logdatei schreibgeschützt an, ans Ende gerollt. Die Datei bleibt dabei für
	/// das Programm, das sie schreibt, offen.
	/// </summary>
	public class LogViewWindow : TwForm
	{
		private LogViewWindow(string fileName, string title)
		{
			TwLogViewer logView = new TwLogViewer();
			logView.Dock = DockStyle.Fill;
			using (StreamReader sr = new StreamReader(new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
				logView.Text = sr.ReadToEnd();
			logView.Select(logView.TextLength, 0);
			logView.ScrollToCaret();

			Controls.Add(logView);
			ClientSize = new Size(720, 480);
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;
			KeyPreview = true;
			Text = String.Format("{0} - {1}", title, fileName);
		} // ctor

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
				Close();
			else
				base.OnKeyDown(e);
		} // proc OnKeyDown

		/// <summary>Zeigt die Logdatei modal über dem Fenster owner.</summary>
		public static void ShowLog(IWin32Window owner, string fileName, string title)
		{
			using (LogViewWindow frm = new LogViewWindow(fileName, title))
				frm.ShowDialog(owner);
		} // proc ShowLog
	} // class LogViewWindow

	#endregion
}
