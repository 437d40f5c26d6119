/*
 * A button that can show the shield marker by sending BCM_SETSHIELD to its window handle, and that
 * can be made non-focusable. The shield state is kept in lShield and sent again from CreateHandle,
 * so every new handle gets the stored state.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using RaldaRix.Core.Stuff;

namespace RaldaRix.Core.Ctrls
{
	#region -- class TwButton ---------------------------------------------------------

	[ToolboxBitmap(typeof(TwButton), "Imgs.Button.bmp"),Designer(typeof(Design.TwButtonDesigner))]
	public class TwButton : Button
	{
		private const int BCM_SETSHIELD = 0x0000160C;
		private bool lShield = false;

		private void RefreshShield()
		{
			// When Procs.IsVistaorHigher is false, the flag is only stored and nothing is sent.
			if (Procs.IsVistaorHigher)
				UnsafeNativeMethods.SendMessage(new HandleRef(this, Handle), TwButton.BCM_SETSHIELD, IntPtr.Zero, new IntPtr(lShield ? 1 : 0));
		} // proc RefreshShield

		protected override void CreateHandle()
		{
			base.CreateHandle();
			RefreshShield();
		} // proc CreateHandle

		#region -- Properties ------------------------------------------------------------

		/// <summary>
		/// The setter always turns TabStop off, even when value is true.
		/// </summary>
		[Description("Kann das Element den Focus erhalten!"), DefaultValue(true), Browsable(true), Category("Layout")]
		public bool Selectable { get { return GetStyle(ControlStyles.Selectable); } set { TabStop = false; SetStyle(ControlStyles.Selectable, value); UpdateStyles(); } } // prop Selectable

		[Browsable(true), DefaultValue(false), Description("Vista: Setzt das Shield-Flag."), Category("Layout")]
		public bool Shield
		{
			get { return lShield; }
			set
			{
				if (lShield != value)
				{
					lShield = value;
					// Turning the shield on forces FlatStyle.System; turning it off leaves
					// FlatStyle unchanged.
					if (value)
						FlatStyle = FlatStyle.System;
					// Without a handle, CreateHandle applies the state later.
					if (IsHandleCreated)
						RefreshShield();
				}
			}
		} // prop Shield

		#endregion
	} // class TwButton

	#endregion
} // namespace RaldaRix.Core.Ctrls
