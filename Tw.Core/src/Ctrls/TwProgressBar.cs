/*
 * ProgressBar whose State is sent to the native control as PBM_SETSTATE, only on Vista or later.
 * The state is applied when the handle is created and on each change while a handle exists.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.ComponentModel;

using RaldaRix.Core.Stuff;

namespace RaldaRix.Core.Ctrls
{
	public class TwProgressBar : ProgressBar
	{
		#region -- NativeMethods ----------------------------------------------------

		#region -- PBM_SETSTATE ----

		private const int PBM_SETSTATE = NativeWindowMethods.WM_USER+16;

		private void RefreshState()
		{
			// Nur bei Vista.
			if (Procs.IsVistaorHigher)
			{
				UnsafeNativeMethods.SendMessage(new HandleRef(this, Handle), PBM_SETSTATE, new IntPtr((Int32)iState), IntPtr.Zero);
			} // if
		} // proc RefreshState

		/// <summary>
		/// Applies the stored state to each new native window, so a value set before the handle
		/// existed still takes effect.
		/// </summary>
		protected override void CreateHandle()
		{
			base.CreateHandle();
			RefreshState();
		} // proc CreateHandle

		#endregion

		#endregion

		#region -- Properties -------------------------------------------------------------

		[Browsable(true)]
		[Category("Layout")]
		[Description("Vista: Setzt den Status der Progress-Leiste")]
		[DefaultValue(typeof(TwProgressBarState), "Normal")]
		public TwProgressBarState State
		{
			get
			{
				return iState;
			}
			set
			{
				if (iState != value)
				{
					iState = value;
					// Without a handle the value is only stored and applied later by CreateHandle.
					if (IsHandleCreated)
						RefreshState();
				} // if
			} // set
		} // prop State

		#endregion

		TwProgressBarState iState = TwProgressBarState.Normal;
	} // class TwProgressBar
}
