/*
 * Shows the application's global log in its own window, which runs a modal message loop on a
 * dedicated thread that starts only when the "logwindow" command-line switch is present. ArgInit
 * registers the switch, Init starts the thread and blocks until the form is constructed, and Done
 * closes the form and waits for the thread to end. The static fields are shared between the
 * calling thread and the window thread, and the thread object serves as the lock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using RaldaRix.Core;
using RaldaRix.Core.Ctrls;
using RaldaRix.Core.Stuff;

namespace RaldaRix.Admin
{
	///////////////////////////////////////////////////////////////////////////////

	[AppStaticProcs]
	public class LogHookWindow : TwForm
	{
		#region -- Static Constructor -----------------------------------------------

		private static Thread thread;
		private static ManualResetEvent evStarted = null;
		private static LogHookWindow frmMain = null;

		#endregion

		private IContainer components;
		private TwContextMenuStrip menuRtf;
		private ToolStripMenuItem mnuRtfClear;
		private ToolStripMenuItem mnuCopy;
		private ToolStripSeparator toolStripMenuItem1;
		private TwLogViewer logView;

		#region -- Ctor/Dtor --------------------------------------------------------

		public LogHookWindow()
		{
			InitializeComponent();
		} // ctor

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		} // proc Dispose

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			logView.Log = Global.Log;
		} // proc OnShown

		#endregion

		#region -- InitializeComponent ----------------------------------------------

		private void InitializeComponent()
		{
			components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(LogHookWindow));
			toolStripMenuItem1 = new ToolStripSeparator();
			menuRtf = new TwContextMenuStrip(components);
			mnuCopy = new ToolStripMenuItem();
			mnuRtfClear = new ToolStripMenuItem();
			logView = new TwLogViewer();
			menuRtf.SuspendLayout();
			SuspendLayout();
			//
			// toolStripMenuItem1
			//
			toolStripMenuItem1.Name = "toolStripMenuItem1";
			toolStripMenuItem1.Size = new Size(118, 6);
			//
			// menuRtf
			//
			menuRtf.Items.AddRange(new ToolStripItem[] { mnuCopy, toolStripMenuItem1, mnuRtfClear });
			menuRtf.Name = "menuRtf";
			menuRtf.RendererTyp = TwToolStripType.ContextMenu;
			menuRtf.Size = new Size(122, 54);
			//
			// mnuCopy
			//
			mnuCopy.Name = "mnuCopy";
			mnuCopy.Size = new Size(121, 22);
			mnuCopy.Text = "Kopieren";
			mnuCopy.Click += new EventHandler(CommandExec);
			//
			// mnuRtfClear
			//
			mnuRtfClear.Name = "mnuRtfClear";
			mnuRtfClear.Size = new Size(121, 22);
			mnuRtfClear.Text = "Leeren";
			mnuRtfClear.Click += new EventHandler(CommandExec);
			//
			// logView
			//
			logView.ContextMenuStrip = menuRtf;
			logView.DetectUrls = false;
			logView.Dock = DockStyle.Fill;
			logView.Location = new Point(0, 0);
			logView.Name = "logView";
			logView.Size = new Size(284, 264);
			logView.TabIndex = 1;
			logView.Text = "";
			logView.WordWrap = false;
			//
			// frmLogHook
			//
			AutoScaleDimensions = new SizeF(6f, 13f);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(284, 264);
			Controls.Add(logView);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			Icon = (Icon)resources.GetObject("$this.Icon");
			Name = "frmLogHook";
			Text = "Administrator Log";
			menuRtf.ResumeLayout(false);
			ResumeLayout(false);
		} // proc InitializeComponent

		#endregion

		private void CopyText()
		{
			// With no selection, the whole text is selected and copied, then the caret returns to
			// its former position with an empty selection. Otherwise only the current selection is
			// copied.
			if (logView.SelectionLength == 0)
			{
				int iSelectionStart = logView.SelectionStart;
				logView.Select(0, logView.TextLength);
				logView.Copy();
				logView.Select(iSelectionStart, 0);
			}
			else
				logView.Copy();
		} // proc CopyText

		#region -- Event Handling ---------------------------------------------------

		private void CommandExec(object sender, EventArgs e)
		{
			if (sender == mnuRtfClear)
				logView.Clear();
			else if (sender == mnuCopy)
				CopyText();
		} // event CommandExec

		#endregion

		#region -- Static -----------------------------------------------------------

		private static void LogWindowMain()
		{
			using (frmMain = new LogHookWindow())
			{
				// Signals Init once the form exists, so frmMain is set before Init returns.
				// ShowDialog then runs this thread's message loop until the form closes.
				evStarted.Set();

				frmMain.ShowDialog();
			}

			// Cleared under the same lock that Done takes before reading frmMain.
			lock (thread)
				frmMain = null;
		} // proc LogWindowMain


		#region -- ArgParser --------------------------------------------------------

		public static void ArgInit()
		{
			ArgParser.Add("logwindow", 0, 0);
		} // proc ArgInit

		#endregion

		#region -- Init/Done --------------------------------------------------------

		public static void Init()
		{
			if (ArgParser.ExistsValue("logwindow"))
			{
				thread = new Thread(LogWindowMain);

				using (evStarted = new ManualResetEvent(false))
				{
					thread.Start();
					// Blocks the caller until the window thread has created the form.
					evStarted.WaitOne();
				}
			}
		} // proc Init

		public static void Done()
		{
			if (thread != null)
			{
				lock (thread)
				{
					if (frmMain != null)
					{
						// When Done runs on another thread, Close is sent to the window's own
						// thread through Invoke.
						if (frmMain.InvokeRequired)
							frmMain.Invoke((ThreadStart)frmMain.Close);
						else
							frmMain.Close();
					}
				}

				// Waits at most 3000 ms for the window thread to exit before the reference is
				// released.
				thread.Join(3000);

				Procs.FreeAndNil(ref thread);
			}
		} // proc Done

		public static void DeactivateLog(Form frmActivate)
		{
			if (frmMain != null)
				ActivateForm(frmMain, frmActivate);
		} // proc DeactivateLog

		#endregion

		#endregion

	}
}
