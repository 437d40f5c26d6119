/*
 * Panel with its own border style enum. Values below Fixed3DXP are cast to the WinForms border
 * style and drawn by the base control. Values from Fixed3DXP up turn the base border off and are
 * drawn in OnPaint inside the client area, using visual-style colours when available and 3D
 * borders otherwise.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace RaldaRix.Core.Ctrls
{
	[ToolboxBitmap(typeof(TwPanel), "Imgs.Panel.bmp")]
	public class TwPanel : Panel
	{
		#region -- Painting ---------------------------------------------------------------

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);
			// Relies on enum order: every style at or above Fixed3DXP is painted by hand.
			if (fBorderStyle >= TwPanelBorderStyle.Fixed3DXP)
			{
				Rectangle rc = this.ClientRectangle;

				if (Application.RenderWithVisualStyles)
				{
					// DrawRectangle covers width + 1 pixels, so shrinking by one keeps the right
					// and bottom lines inside the client area.
					rc.Height -= 1;
					rc.Width -= 1;
					if (fBorderStyle == TwPanelBorderStyle.Soft)
						e.Graphics.DrawRectangle(SystemPens.ControlDark, rc);
					else
					{
						// Farbe zufällig gewälht, eine spezielle Farbe liegt nicht bei VS.
						using (Pen pen = new Pen(VisualStyleInformation.TextControlBorder, 1.0f))
							e.Graphics.DrawRectangle(pen, rc);
					} // if

					// Modify to fit in.
					if (fBorderStyle == TwPanelBorderStyle.Fixed3DXP)
					{
						// Draws a second line one pixel inside in window colour, giving the XP
						// style its inner edge.
						rc.Inflate(-1, -1);
						e.Graphics.DrawRectangle(SystemPens.Window, rc);
					} // if
				}
				else
				{
					if (fBorderStyle == TwPanelBorderStyle.Soft)
						ControlPaint.DrawBorder3D(e.Graphics, rc, Border3DStyle.SunkenOuter, Border3DSide.Left | Border3DSide.Top | Border3DSide.Right | Border3DSide.Bottom);
					else if (fBorderStyle == TwPanelBorderStyle.BrowserLike)
						ControlPaint.DrawBorder3D(e.Graphics, rc, Border3DStyle.Flat, Border3DSide.Left | Border3DSide.Top | Border3DSide.Right | Border3DSide.Bottom);
					else
						ControlPaint.DrawBorder3D(e.Graphics, rc, Border3DStyle.Sunken, Border3DSide.Left | Border3DSide.Top | Border3DSide.Right | Border3DSide.Bottom);
				} // if ..
			} // if
		} // proc OnPaint

		#endregion

		#region -- Properties -------------------------------------------------------------

		[DefaultValue(TwPanelBorderStyle.None)]
		[BrowsableAttribute(true)]
		[Description("Überladung der Bordereigenschaft vom Control, Achtung die Soft-Border wird auf dem Client-Bereich gezeichnet.")]
		public new TwPanelBorderStyle BorderStyle
		{
			get { return fBorderStyle; }
			set
			{
				if (value != fBorderStyle)
				{
					fBorderStyle = value;
					// The custom styles need the base border off; lower values are cast assuming
					// they match WinForms BorderStyle numbers.
					if (fBorderStyle >= TwPanelBorderStyle.Fixed3DXP)
						base.BorderStyle = System.Windows.Forms.BorderStyle.None;
					else
						base.BorderStyle = (System.Windows.Forms.BorderStyle)fBorderStyle;
				} // if
			} // set
		} // prop BorderStyle

		#endregion

		private TwPanelBorderStyle	fBorderStyle = TwPanelBorderStyle.None;
	} // class TwPanel
}
