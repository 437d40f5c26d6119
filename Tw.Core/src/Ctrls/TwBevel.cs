using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RaldaRix.Core.Ctrls
{
	#region -- class TwBevel ----------------------------------------------------------

	/// <summary>
	/// 3-D line as separator or group header. BorderSide Middle draws a horizontal line through
	/// the vertical centre, with Text in front of it as header; the other sides draw the line(s)
	/// along the named edges of the control.
	/// </summary>
	public class TwBevel : Control
	{
		private Border3DSide iBorderSide = Border3DSide.Middle;
		private Border3DStyle iBorderStyle = Border3DStyle.Etched;

		public TwBevel()
		{
			SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer |
				ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.Selectable, false);
			TabStop = false;
		} // ctor

		#region -- Paint --------------------------------------------------------------

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			Graphics g = e.Graphics;
			Rectangle rc = ClientRectangle;
			if (rc.Width <= 0 || rc.Height <= 0)
				return;

			string sText = Text;
			int iLineLeft = rc.Left;
			if (!String.IsNullOrEmpty(sText))
			{
				// Header text on the left, vertically centred; the line starts behind it.
				TextFormatFlags flags = TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.NoPadding | TextFormatFlags.EndEllipsis;
				Size sz = TextRenderer.MeasureText(g, sText, Font, rc.Size, flags);
				Rectangle rcText = new Rectangle(rc.Left, rc.Top, Math.Min(sz.Width, rc.Width), rc.Height);
				TextRenderer.DrawText(g, sText, Font, rcText, Enabled ? ForeColor : SystemColors.GrayText, flags);
				iLineLeft = rcText.Right + 4;
			}
			if (iLineLeft >= rc.Right)
				return;

			if ((iBorderSide & Border3DSide.Middle) != 0)
			{
				// A rectangle two pixels high: the top and bottom edge give the 3-D line.
				Rectangle rcLine = new Rectangle(iLineLeft, rc.Top + (rc.Height - 2) / 2, rc.Right - iLineLeft, 2);
				ControlPaint.DrawBorder3D(g, rcLine, iBorderStyle, Border3DSide.Top | Border3DSide.Bottom);
			}

			Border3DSide iEdges = iBorderSide & (Border3DSide.Left | Border3DSide.Top | Border3DSide.Right | Border3DSide.Bottom);
			if (iEdges != 0)
				ControlPaint.DrawBorder3D(g, Rectangle.FromLTRB(iLineLeft, rc.Top, rc.Right, rc.Bottom), iBorderStyle, iEdges);
		} // proc OnPaint

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			Invalidate();
		} // proc OnTextChanged

		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			Invalidate();
		} // proc OnFontChanged

		protected override void OnEnabledChanged(EventArgs e)
		{
			base.OnEnabledChanged(e);
			Invalidate();
		} // proc OnEnabledChanged

		#endregion

		#region -- Properties ---------------------------------------------------------

		protected override Size DefaultSize { get { return new Size(100, 13); } }

		[Description("Seiten, an denen die Linie gezeichnet wird. Middle zeichnet eine waagerechte Linie durch die Mitte."),
		Browsable(true), Category("Appearance"), DefaultValue(Border3DSide.Middle)]
		public Border3DSide BorderSide
		{
			get { return iBorderSide; }
			set
			{
				if (iBorderSide != value)
				{
					iBorderSide = value;
					Invalidate();
				}
			}
		} // prop BorderSide

		[Description("3-D-Stil der Linie."),
		Browsable(true), Category("Appearance"), DefaultValue(Border3DStyle.Etched)]
		public Border3DStyle BorderStyle
		{
			get { return iBorderStyle; }
			set
			{
				if (iBorderStyle != value)
				{
					iBorderStyle = value;
					Invalidate();
				}
			}
		} // prop BorderStyle

		/// <summary>Header in front of the line (only drawn, the bevel takes no focus).</summary>
		[Browsable(true), EditorBrowsable(EditorBrowsableState.Always), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public override string Text
		{
			get { return base.Text; }
			set { base.Text = value; }
		} // prop Text

		#endregion
	} // class TwBevel

	#endregion
} // namespace RaldaRix.Core.Ctrls
