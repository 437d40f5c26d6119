using System;
using System.Windows.Forms;

namespace RaldaRix.Core.Ctrls
{
	#region -- class TwForm -----------------------------------------------------------

	/// <summary>Base form of the library's windows.</summary>
	public class TwForm : Form
	{
		#region -- ActivateForm -------------------------------------------------------

		/// <summary>
		/// Moves the activation from frmMain to frmActivate, also when the two forms run on
		/// different UI threads (e.g. the log window of the admin program): Windows lets a thread
		/// set the foreground window only while its input is attached to the foreground thread.
		/// </summary>
		/// <param name="frmMain">Form that has the activation now.</param>
		/// <param name="frmActivate">Form that gets the activation.</param>
		public static void ActivateForm(Form frmMain, Form frmActivate)
		{
			if (frmActivate == null)
				throw new ArgumentNullException("frmActivate");
			if (frmActivate.IsDisposed)
				return;

			// Window handles are read on the thread that owns the form.
			if (frmActivate.InvokeRequired)
			{
				frmActivate.Invoke(new Action<Form, Form>(ActivateForm), frmMain, frmActivate);
				return;
			}

			IntPtr hwndActivate = frmActivate.Handle;
			IntPtr hwndMain = GetHandle(frmMain);

			if (hwndMain != IntPtr.Zero)
			{
				IntPtr idMain = UnsafeNativeMethods.GetWindowThreadProcessId(hwndMain, IntPtr.Zero);
				IntPtr idActivate = UnsafeNativeMethods.GetWindowThreadProcessId(hwndActivate, IntPtr.Zero);
				if (idMain != idActivate)
				{
					UnsafeNativeMethods.AttachThreadInput(idMain, idActivate, 1);
					try
					{
						UnsafeNativeMethods.SetForegroundWindow(hwndActivate);
					}
					finally
					{
						UnsafeNativeMethods.AttachThreadInput(idMain, idActivate, 0);
					}
				}
			}

			if (frmActivate.WindowState == FormWindowState.Minimized)
				frmActivate.WindowState = FormWindowState.Normal;
			frmActivate.Activate();
		} // proc ActivateForm

		private static IntPtr GetHandle(Form frm)
		{
			if (frm == null || frm.IsDisposed || !frm.IsHandleCreated)
				return IntPtr.Zero;
			if (frm.InvokeRequired)
				return (IntPtr)frm.Invoke(new Func<IntPtr>(() => frm.Handle));
			return frm.Handle;
		} // func GetHandle

		#endregion
	} // class TwForm

	#endregion
} // namespace RaldaRix.Core.Ctrls
