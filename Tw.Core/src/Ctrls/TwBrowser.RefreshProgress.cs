/*
 * Shows a small rounded overlay in the bottom-right corner of a browser grid while the browser is
 * refreshing. RefreshProgress owns at most one ProgressCtl, created by Start and released by Stop.
 * The Step value is stored in the control's Tag and selects the painted text and behaviour. Only
 * the stop icon inside the overlay takes mouse input; the rest lets clicks through to the grid.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using RaldaRix.Core.Properties;
using RaldaRix.Core.Stuff;

namespace RaldaRix.Core.Ctrls
{
	#region -- class RefreshProgress --------------------------------------------------

	internal class RefreshProgress
	{
		#region -- class ProgressCtl ----------------------------------------------

		/// <summary>
		/// Tag carries the state: -1 means reading has started, Int32.MaxValue means finishing (no
		/// stop icon, hover and clicks ignored), any other value is the row count shown.
		/// </summary>
		private class ProgressCtl : Control
		{
			private TwBrowser browser;
			private Rectangle stopRect;

			private bool mouseHover;

			public ProgressCtl(TwBrowser browser)
			{
				this.browser = browser;

				SetStyle(ControlStyles.UserPaint |
					ControlStyles.SupportsTransparentBackColor |
					ControlStyles.AllPaintingInWmPaint |
					ControlStyles.OptimizedDoubleBuffer, true);
				SetStyle(ControlStyles.Selectable, false);

				Tag = -1;
				Size = new Size(130, 26);
				// With the fixed 130x26 size this gives a 16x16 icon at (104, 5), 10 pixels from
				// the right edge and vertically centred.
				stopRect = new Rectangle(Width - 26, (Height - 16) / 2, 16, 16);

				BackColor = Color.Transparent;
			} // ctor

			protected override void OnMouseClick(MouseEventArgs e)
			{
				base.OnMouseClick(e);
				// Clicks only reach this control over the stop icon (see WndProc), so a click asks
				// the browser to stop refreshing unless it is already finishing.
				if ((int)Tag != Int32.MaxValue)
					browser.RefreshStop();
			} // event OnMouseClick

			protected override void OnMouseEnter(EventArgs e)
			{
				base.OnMouseEnter(e);

				if (!mouseHover && (int)Tag != Int32.MaxValue)
				{
					mouseHover = true;
					Refresh();
				}
			} // event OnMouseEnter

			protected override void OnMouseLeave(EventArgs e)
			{
				base.OnMouseLeave(e);

				if (mouseHover && (int)Tag != Int32.MaxValue)
				{
					mouseHover = false;
					Refresh();
				}
			} // event OnMouseLeave
			
			protected override void OnPaint(PaintEventArgs e)
			{
				// bg
				Graphics graph = e.Graphics;
				// Semi-transparent vertical gradient and border, so the grid stays faintly visible
				// behind the overlay.
				using (LinearGradientBrush brush = new LinearGradientBrush(ClientRectangle, Color.FromArgb(90, 235, 238, 247), Color.FromArgb(210, 235, 238, 247), LinearGradientMode.Vertical))
				{
					ProcsG.FillRoundRectangle(graph, brush, ClientRectangle, 4);
				}
				using (Pen pen = new Pen(Color.FromArgb(60, 144, 144, 144)))
				{
					ProcsG.DrawRoundRectangle(graph, pen, ClientRectangle, 4);
				}

				if ((int)Tag != Int32.MaxValue)
				{
					if (mouseHover) // Mouse Over
						ProcsG.DrawLighterImage(graph, Resources.imgTerminate16, stopRect, 0.75f);
					else
						ProcsG.DrawLighterImage(graph, Resources.imgTerminate16, stopRect, false);
				}

				// text
				using (Font font = new Font("Arial", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0))
				{
					String sText;
					// For example, Tag 12345 paints "Lesen 12,345..." with the current culture's
					// group separator.
					switch ((int)Tag)
					{
						case -1:
							sText = "Lesen...";
							break;
						case Int32.MaxValue:
							sText = "Beenden...";
							break;
						default:
							sText = String.Format("Lesen {0:N0}...", (int)Tag);
							break;
					}

					using (StringFormat format = new StringFormat(StringFormatFlags.NoWrap))
					{
						format.LineAlignment = StringAlignment.Center;
						format.Alignment = StringAlignment.Center;

						// Text is centred in the area left of the icon, 104 pixels wide at the
						// default size.
						Rectangle rectText = new Rectangle(0, 0, stopRect.Left, Height);
						using (SolidBrush brush = new SolidBrush(Color.FromArgb(150, 128, 128, 128)))
						{
							graph.DrawString(sText, font, brush, rectText, format);
						}
					}
				}
			} // proc OnPaint

			protected override void WndProc(ref Message m)
			{
				if (m.Msg == 0x84) // WM_NCHITTEST 
				{
					// LParam packs screen coordinates; the Point(int) constructor takes x from the
					// low word and y from the high word.
					Point pt = new Point((int)(long)m.LParam);
					Rectangle rectStop = RectangleToScreen(stopRect);
					if (!rectStop.Contains(pt)) // Mouse not over stop rect
					{
						Rectangle rectScreen = RectangleToScreen(ClientRectangle);
						// Returning -1 (HTTRANSPARENT) inside the overlay passes the mouse on to
						// the grid underneath; 0 (HTNOWHERE) outside it.
						m.Result = rectScreen.Contains(pt) ? (IntPtr)(-1) : (IntPtr)0; // let the mouse pass through
						return;
					}
				}
				base.WndProc(ref m);
			} // WndProc
		} // class ProgressCtl

		#endregion

		/// <summary>
		/// The scroll-bar handler is kept so Stop can detach the same delegate it attached.
		/// </summary>
		private EventHandler evScrollVisible;
		private TwBrowser owner;
		private ProgressCtl control = null;

		public RefreshProgress(TwBrowser owner)
		{
			this.owner = owner;
		} // ctor

		/// <summary>
		/// Calling Start while an overlay already exists does nothing, so the handler is never
		/// attached twice.
		/// </summary>
		public void Start()
		{
			if (control == null)
			{
				control = new ProgressCtl(owner);
				Adjust();
				owner.View.Controls.Add(control);
				// When the horizontal scroll bar appears or disappears the display area changes,
				// so the overlay is placed again.
				owner.View.HorzScrollBar.VisibleChanged += evScrollVisible = new EventHandler((sender, e) => Adjust());
			}
		} // proc Start

		public void Stop()
		{
			if (control != null)
			{
				// The scroll bar is checked for null before detaching the handler.
				if (owner.View.HorzScrollBar != null)
					owner.View.HorzScrollBar.VisibleChanged -= evScrollVisible;

				control.Hide();
				Procs.FreeAndNil(ref control);
			}
		} // proc Stop

		public void Refresh()
		{
			if (control != null)
				control.Refresh();
		} // proc Refresh

		/// <summary>
		/// Places the overlay 6 pixels in from the right and bottom of the grid's display area;
		/// with Right 500 and Height 300 it lands at (364, 268).
		/// </summary>
		public void Adjust()
		{
			if (control != null)
				control.Location = new Point(owner.View.DisplayRectangle.Right - control.Width - 6, owner.View.DisplayRectangle.Height - control.Height - 6);
		} // proc Adjust

		/// <summary>
		/// Write-only; ignored when no overlay exists, otherwise stores the state in Tag and
		/// repaints at once.
		/// </summary>
		public int Step
		{
			set
			{
				if (control != null)
				{
					control.Tag = value;
					control.Refresh();
				}
			}
		} // prop Step
	} // class RefreshProgress

	#endregion
}
