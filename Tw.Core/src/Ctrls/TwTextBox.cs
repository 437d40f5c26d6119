/*
 * Extends the standard text box with per-type input filtering, native balloon tips and cue banners
 * sent as edit-control messages, and a read-only background that follows the parent. OnKeyPress
 * rejects characters not allowed for InputTyp and shows or hides a balloon tip through
 * CheckKeyLockedOrInvalid. OnTextChanged then tidies decimal separators and minus signs, with a
 * flag that stops the resulting Text changes from recursing. Cue banner settings are sent only
 * while a handle exists and are sent again in CreateHandle.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using RaldaRix.Core.Attributes;
using RaldaRix.Core.Data;
using RaldaRix.Core.Stuff;

namespace RaldaRix.Core.Ctrls
{
	#region -- class TwTextBox --------------------------------------------------------

	[ToolboxBitmap(typeof(TwTextBox), "Imgs.TextBox.bmp")]
	public class TwTextBox : TextBox
	{
		#region -- struct EDITBALLOONTIP ------------------------------------------------

		/// <summary>
		/// Marshalled layout passed by pointer with EM_SHOWWBALLOONTIP; cbStruct must hold the
		/// structure's own size.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
		private struct EDITBALLOONTIP
		{
			public uint cbStruct;
			[MarshalAs(UnmanagedType.LPWStr)]
			public String pszTitle;
			[MarshalAs(UnmanagedType.LPWStr)]
			public String pszText;
			public TwTextBoxBalloonTipIcon ttiIcon;
		} // struct EDITBALLOONTIP

		#endregion

		private const int EM_SHOWWBALLOONTIP = 0x1503;
		private const int EM_HIDEWBALLOONTIP = 0x1504;

		private const int EM_SETCUEBANNER = 0x1501;

		private string sCueBanner = String.Empty;
		private bool lCueBannerDrawFocused = false;

		private TwTextBoxInputType oTyp = TwTextBoxInputType.Text;

		internal bool lInTextChanged = false;

		public TwTextBox()
		{
			// Mono's TextBox keeps its own menu in front of the ContextMenuStrip
			ContextMenu = null;
			ContextMenuStrip = TwContextMenuStrip.MenuStrip;
		} // ctor

		/// <summary>
		/// The cue banner setters only send to an existing handle, so the text is applied again
		/// each time a handle is created.
		/// </summary>
		protected override void CreateHandle()
		{
			base.CreateHandle();
			RefreshCueBanner();
		} // proc CreateHandle

		/// <summary>
		/// Ctrl+A selects all text; returning false leaves the key to normal processing.
		/// </summary>
		protected override bool ProcessDialogKey(Keys keyData)
		{
			if (keyData == (Keys.Control | Keys.A))
			{
				SelectAll();
				return false;
			}
			else
				return base.ProcessDialogKey(keyData);
		} // proc ProcessDialogKey

		protected override void OnReadOnlyChanged(EventArgs e)
		{
			base.OnReadOnlyChanged(e);
			if (Parent != null)
			{
				if (ReadOnly)
				{
					UpdateReadOnlyBackColor();
				}
				else
				{
					BackColor = SystemColors.Window;
				}
				// Repaints the parent area under the box so the background change shows at once.
				Parent.Invalidate(Bounds, true);
			}
		} // proc OnReadOnlyChanged

		protected override void OnParentChanged(EventArgs e)
		{
			base.OnParentChanged(e);
			UpdateReadOnlyBackColor();
		} // proc OnParentChanged

		protected override void OnParentBackColorChanged(EventArgs e)
		{
			base.OnParentBackColorChanged(e);
			UpdateReadOnlyBackColor();
		} // proc OnParentBackColorChanged

		/// <summary>
		/// Read-only boxes take the parent's colour, or the system control colour when the parent's
		/// colour is not fully opaque.
		/// </summary>
		private void UpdateReadOnlyBackColor()
		{
			if (Parent == null || !ReadOnly)
				return;

			if (Parent.BackColor.A < 255)
				BackColor = SystemColors.Control;
			else
				BackColor = Parent.BackColor;
		} // proc UpdateReadOnlyBackColor

		/// <summary>
		/// Queues the tip on the control's message loop through BeginInvoke rather than showing it
		/// immediately.
		/// </summary>
		public void ShowToolTipSoon(String sText)
		{
			BeginInvoke(new Action<String>(ShowToolTip), sText);
		} // proc ShowToolTipSoon

		public void ShowToolTipSoon(String sText, String sTitle, TwTextBoxBalloonTipIcon iIcon)
		{
			BeginInvoke(new Action<String, String, TwTextBoxBalloonTipIcon>(ShowToolTip), sText, sTitle, iIcon);
		} // proc ShowToolTipSoon

		public void ShowToolTip(String sText)
		{
			ShowToolTip(sText, null, TwTextBoxBalloonTipIcon.None);
		} // proc ShowToolTip

		public void ShowToolTip(String sText, String sTitle, TwTextBoxBalloonTipIcon iIcon)
		{
			if (!IsHandleCreated)
				return;

			if (!Procs.IsWinXPorHigher)
				return;

			// Without a handle or on systems older than XP the call returns quietly; only after
			// those checks does empty text throw.
			if (String.IsNullOrEmpty(sText))
				throw new ArgumentNullException("Text");

			// Balloon Tip füllen
			EDITBALLOONTIP ebTip = new EDITBALLOONTIP();
			ebTip.cbStruct = (uint)Marshal.SizeOf(typeof(EDITBALLOONTIP));
			ebTip.pszText = sText;
			ebTip.pszTitle = sTitle;
			ebTip.ttiIcon = iIcon;

			// marshalling
			IntPtr pTip = Marshal.AllocHGlobal((int)ebTip.cbStruct);
			// The block is freshly allocated, so there is no old content to free; DestroyStructure
			// later releases the unmanaged string copies before the block itself is freed.
			Marshal.StructureToPtr(ebTip, pTip, false);
			try
			{
				UnsafeNativeMethods.SendMessage(new HandleRef(this, Handle), EM_SHOWWBALLOONTIP, IntPtr.Zero, pTip);
			}
			finally
			{
				Marshal.DestroyStructure(pTip, typeof(EDITBALLOONTIP));
				Marshal.FreeHGlobal(pTip);
			}
		} // proc ShowToolTip

		public void HideToolTip()
		{
			if (IsHandleCreated && Procs.IsWinXPorHigher)
				UnsafeNativeMethods.SendMessage(new HandleRef(this, Handle), EM_HIDEWBALLOONTIP, IntPtr.Zero, IntPtr.Zero);
		} // proc HideToolTip

		private void RefreshCueBanner()
		{
			// wParam 1 keeps the cue text visible while the box has focus; a null banner is sent
			// as an empty string.
			if (Procs.IsWinXPorHigher)
				UnsafeNativeMethods.SendMessage(new HandleRef(this, Handle), EM_SETCUEBANNER, lCueBannerDrawFocused ? new IntPtr(1) : IntPtr.Zero, String.IsNullOrEmpty(sCueBanner) ? String.Empty : sCueBanner);
		} // pros RefreshCueBanner

		[Category("Layout"), Description("WinXP: Cue Text auch wenn Focusiert zeichnen."), DefaultValue(false), Browsable(true)]
		public bool CueBannerDrawFocused { get { return lCueBannerDrawFocused; } set { if (lCueBannerDrawFocused != value) { lCueBannerDrawFocused = value; if (IsHandleCreated) RefreshCueBanner(); } } }

		[Bindable(true), Category("Layout"), Description("WinXP: Cue Text"), DefaultValue(""), Browsable(true)]
		public string CueBanner { get { return sCueBanner; } set { if (sCueBanner != value) { sCueBanner = value; if (IsHandleCreated)	RefreshCueBanner(); } } }

		#region -- Values lower/higher check ------------------------------------------

		/// <summary>
		/// Runs only when the text holds more than one decimal separator, and keeps just one: the
		/// separator just typed (left of the caret) or the last one, whichever comes first. Removed
		/// separators left of the caret move the caret back. With '.' and "1.23" plus a '.' typed
		/// at the end, "1.23." becomes "123." with the caret at 4.
		/// </summary>
		private void CheckFloatValue()
		{
			String sText = Text;
			Boolean lFound = false;
			Int32 i, iLastDecimalPoint = -1;

			if (sText.IndexOf(Procs.NumberDecimalSep) != (iLastDecimalPoint = sText.LastIndexOf(Procs.NumberDecimalSep)))
			{
				StringBuilder sb = new StringBuilder();
				Int32 iRemove = 0;
				for (i = 0; i < sText.Length; i++)
				{
					Char c = sText[i];
					if (c == Procs.NumberDecimalSep)
					{
						if (!lFound && (iLastDecimalPoint == i || i == SelectionStart - 1))
						{
							sb.Append(c);
							lFound = true;
						}
						else if (i < SelectionStart)
							iRemove++;
					}
					else
						sb.Append(c);
				}

				Int32 iNewCursor = SelectionStart - iRemove;
				Text = sb.ToString();
				SelectionStart = iNewCursor;
			}
		} // proc CheckFloatValue

		/// <summary>
		/// Moves any minus signs to the front: an odd number of them leaves one leading '-', an
		/// even number removes the sign. With "5-3" and the caret at 2 the result is "-53" with the
		/// caret still at 2; "--5" with the caret at 2 becomes "5" with the caret at 0.
		/// </summary>
		private void CheckMinus()
		{
			String sText = Text;
			Boolean lFound = false;
			Int32 i;

			if (sText.IndexOf('-') == -1)
				return;

			if (sText.IndexOf('-') > 0 || sText.IndexOf('-') != sText.LastIndexOf('-'))
			{
				StringBuilder sb = new StringBuilder();
				Int32 iRemove = 0;
				for (i = 0; i < sText.Length; i++)
				{
					Char c = sText[i];
					if (c == '-')
					{
						if (i < SelectionStart)
							iRemove++;
						lFound = !lFound;
					}

					else
						sb.Append(c);
				}

				// The prepended sign sits before the caret, so one removed minus is counted back.
				if (lFound)
				{
					iRemove--;
					sb.Insert(0, '-');
				}

				Int32 iNewCursor = SelectionStart - iRemove;
				Text = sb.ToString();
				SelectionStart = iNewCursor;
			}
		} // proc CheckMinus

		#endregion

		/// <summary>
		/// Only a rejected printable character shows a tip: a Caps Lock warning if it is on,
		/// otherwise a numbers-only hint; any accepted key hides the tip.
		/// </summary>
		private void CheckKeyLockedOrInvalid(KeyPressEventArgs e)
		{
			if (e.Handled && !Char.IsControl(e.KeyChar))
			{
				if (IsKeyLocked(Keys.Capital))
					ShowToolTip("Die Feststelltaste ist aktiviert!", "Achtung", TwTextBoxBalloonTipIcon.Warning);
				else
					ShowToolTip("In diesem Feld sind nur Zahlen erlaubt!", "Hinweis", TwTextBoxBalloonTipIcon.Info);
			}
			else
			{
				HideToolTip();
			}
		} // proc CheckKeyLockedOrInvalid

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			if (!ReadOnly)
			{
				switch (InputTyp)
				{
					case TwTextBoxInputType.Integer:
					case TwTextBoxInputType.Digits:
						// Setting Handled drops the character; backspace and tab always pass.
						// Minus signs are accepted anywhere and put right later by CheckMinus.
						e.Handled = "0123456789\b\t".IndexOf(e.KeyChar) == -1;
						CheckKeyLockedOrInvalid(e);
						break;
					case TwTextBoxInputType.IntegerNeg:
						e.Handled = "-0123456789\b\t".IndexOf(e.KeyChar) == -1;
						CheckKeyLockedOrInvalid(e);
						break;
					case TwTextBoxInputType.Float:
						e.Handled = ("0123456789\b\t" + Procs.NumberDecimalSep + Procs.NumberGroupSep).IndexOf(e.KeyChar) == -1;
						CheckKeyLockedOrInvalid(e);
						break;
					case TwTextBoxInputType.FloatNeg:
						e.Handled = ("-0123456789\b\t" + Procs.NumberDecimalSep + Procs.NumberGroupSep).IndexOf(e.KeyChar) == -1;
						CheckKeyLockedOrInvalid(e);
						break;
					default:
						// Single-line text boxes swallow Enter.
						if (!Multiline)
							e.Handled = e.KeyChar == '\r';
						break;
				}
			}

			base.OnKeyPress(e);
		} // proc OnKeyPress

		protected override void OnTextChanged(EventArgs e)
		{
			// CheckFloatValue and CheckMinus assign Text, which raises this event again; the flag
			// makes those inner calls return early, so subscribers see one event per outer change.
			if (lInTextChanged)
				return;

			lInTextChanged = true;
			try
			{
				if (InputTyp == TwTextBoxInputType.Float || InputTyp == TwTextBoxInputType.FloatNeg)
					CheckFloatValue();
				if (InputTyp == TwTextBoxInputType.FloatNeg || InputTyp == TwTextBoxInputType.IntegerNeg)
					CheckMinus();
				base.OnTextChanged(e);
			}
			finally
			{
				lInTextChanged = false;
			}
		} // proc OnTextChanged

		[TwCategory("View"), TwDescription("dscTextBoxInputTyp"), DefaultValue(TwTextBoxInputType.Text), Browsable(true)]
		public TwTextBoxInputType InputTyp
		{
			get { return oTyp; }
			set
			{
				oTyp = value;
				// Only Float and Integer cap MaxLength at 12; the negative variants and Digits
				// keep their limit.
				if (oTyp == TwTextBoxInputType.Float || oTyp == TwTextBoxInputType.Integer)
					MaxLength = Math.Min(MaxLength, 12);
			}
		} // prop Typ

		/// <summary>
		/// Overridden only to carry the binding attribute; get and set pass straight through.
		/// </summary>
		[TwBindable(typeof(TwTextBoxBinding))]
		public override string Text
		{
			get {	return base.Text; }
			set { base.Text = value; }
		} // prop Text

		[Browsable(false)]
		public int TextAsInt
		{
			get
			{
				int iRet;
				// Uses the current culture with NumberStyles.Number; empty or unparsable text
				// gives 0.
				if (Int32.TryParse(Text, System.Globalization.NumberStyles.Number, null, out iRet))
					return iRet;
				else
					return 0;
			}
		} // prop TextAsInt

		[Browsable(false)]
		public double TextAsDouble
		{
			get
			{
				double oRet;
				// Current-culture parse; failure, including empty text, gives 0.
				if (Double.TryParse(Text, out oRet))
					return oRet;
				else
					return 0;
			}
		} // prop TextAsDouble

		/// <summary>
		/// Found by name by the designer's ShouldSerialize convention for BackColor. A read-only
		/// box with a parent is serialized only when its colour differs from the one
		/// UpdateReadOnlyBackColor would set.
		/// </summary>
		private bool ShouldSerializeBackColor()
		{
			if (ReadOnly && Parent != null)
			{
				if (Parent.BackColor.A < 255)
					return BackColor != SystemColors.Control;
				else
					return BackColor != Parent.BackColor;
			}
			else
			{
				// .. strange, we do not have access to TextBoxBase!
				System.Reflection.MethodInfo mi = typeof(TextBoxBase).GetMethod("ShouldSerializeBackColor", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
				// Otherwise defers by reflection to TextBoxBase's non-public
				// ShouldSerializeBackColor.
				return (bool)mi.Invoke(this, null);
			}
		} // func ShouldSerializeBackColor
		
		/// <summary>
		/// Plain pass-through override of the base colour, paired with ShouldSerializeBackColor
		/// above.
		/// </summary>
		public override Color BackColor
		{
			get
			{
				return base.BackColor;
			}
			set
			{
				base.BackColor = value;
			}
		} // prop BackColor
	} // class TwTextBox

	#endregion
}
