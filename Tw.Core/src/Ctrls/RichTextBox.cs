/*
 * Extends three WinForms controls. TwRichTextBox draws a character range onto a printer page
 * through the EM_FORMATRANGE message. TwLogViewer, a read-only TwRichTextBox, subscribes to a
 * LogFile's ClearText and WriteText events. It queues them under a lock from any thread and
 * flushes them on the UI thread as colored text, either through Invoke (at most about every 350
 * ms) or from Application.Idle. TwToolStrip and TwContextMenuStrip map a TwToolStripType to a
 * renderer. TwContextMenuStrip also builds standard edit items marked with sentinel tags, enables
 * them on Opening from the state of the source ComboBox or TextBoxBase, and carries them out in
 * CommandExec.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Runtime.InteropServices;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.Drawing;

namespace RaldaRix.Core.Ctrls
{
	#region -- class TwRichTextBox ----------------------------------------------------

	public class TwRichTextBox : RichTextBox
	{
		/// <summary>
		/// Twips are 1/1440 inch, so hundredths of an inch times 14.4 gives twips; for example, 100
		/// (one inch) becomes 1440.
		/// </summary>
		private const double anInch = 14.4;     // Conversion factor that maps hundredths of an inch to twips

		/// <summary>
		/// Formats the characters from iOffset up to iOffset + iLength into the page's margin
		/// rectangle and returns what EM_FORMATRANGE returns: the index after the last character
		/// that fit. A caller can pass that value as the next offset to continue on the next page.
		/// </summary>
		public int Print(int iOffset, int iLength, PrintPageEventArgs e)
		{
			NativeMethods.FORMATRANGE formatRange = new NativeMethods.FORMATRANGE();
			NativeMethods.RECT lpRect;
			NativeMethods.RECT lpPage;
			IntPtr hdc;
			IntPtr fmtrng;
			int iRes;

			// PrintPageEventArgs bounds are in hundredths of an inch, while FORMATRANGE rectangles
			// must be in twips.
			lpRect.top = (int)(e.MarginBounds.Top * anInch);
			lpRect.bottom = (int)(e.MarginBounds.Bottom * anInch);
			lpRect.left = (int)(e.MarginBounds.Left * anInch);
			lpRect.right = (int)(e.MarginBounds.Right * anInch);

			lpPage.top = (int)(e.PageBounds.Top * anInch);
			lpPage.bottom = (int)(e.PageBounds.Bottom * anInch);
			lpPage.left = (int)(e.PageBounds.Left * anInch);
			lpPage.right = (int)(e.PageBounds.Right * anInch);
			// GetHdc locks the Graphics object until ReleaseHdc, which is why the release sits in
			// the outer finally.
			hdc = e.Graphics.GetHdc();

			try
			{
				// The range runs up to but not including cpMax; offset 100 with length 50 gives
				// 100..150.
				formatRange.chrg.cpMax = iOffset + iLength;
				formatRange.chrg.cpMin = iOffset;
				formatRange.hdc = hdc;
				// The same printer DC is used both to render and to measure, so line breaks match
				// the printed output.
				formatRange.hdcTarget = hdc;
				formatRange.rc = lpRect;
				formatRange.rcPage = lpPage;

				// SendMessage takes a raw pointer, so the struct is copied into unmanaged memory,
				// which the inner finally frees even if SendMessage throws.
				fmtrng = Marshal.AllocCoTaskMem(Marshal.SizeOf(formatRange));
				try
				{
					Marshal.StructureToPtr(formatRange, fmtrng, false);
					// A wParam of 1 asks the control to actually render, not just measure.
					iRes = UnsafeNativeMethods.SendMessage(
						new HandleRef(this, Handle),
						NativeMethods.EM_FORMATRANGE,
						new IntPtr(1),
						fmtrng
					).ToInt32();
				}
				finally
				{
					Marshal.FreeCoTaskMem(fmtrng);
				}
			}
			finally
			{
				e.Graphics.ReleaseHdc(hdc);
			}

			return iRes;
		} // proc Print
	} // class TwRichTextBox

	#endregion

	#region -- class TwLogViewer ------------------------------------------------------

	public class TwLogViewer : TwRichTextBox
	{
		/// <summary>
		/// Indexed by the numeric value of TextWriteArgs.Color; DispatchEvents maps index 0 and any
		/// out-of-range value to SystemColors.WindowText.
		/// </summary>
		private static readonly Color[] ciColors = new Color[] { SystemColors.WindowText, Color.Red, Color.DarkBlue, Color.Green, Color.DeepSkyBlue, Color.DarkOrange, Color.DarkViolet, Color.Gray };

		private EventHandler evClearText = null;
		private EventHandler<RaldaRix.Core.Stuff.LogFile.TextWriteArgs> evWriteText = null;
		private EventHandler evIdle = null;

		private RaldaRix.Core.Stuff.LogFile log = null;
		/// <summary>
		/// Shared between the threads that write to the log and the UI thread; a null entry marks a
		/// clear request.
		/// </summary>
		private List<RaldaRix.Core.Stuff.LogFile.TextWriteArgs> oEvents = new List<RaldaRix.Core.Stuff.LogFile.TextWriteArgs>();
		/// <summary>
		/// Environment.TickCount at the end of the last flush, used to throttle flushes.
		/// </summary>
		private int iLastEventDispatch = 0;

		public TwLogViewer()
		{
			// Goes through base because the ReadOnly declared below only has a getter.
			base.ReadOnly = true;
			BackColor = SystemColors.Window;
			DetectUrls = false;
			Font = new Font("Courier New", 9, FontStyle.Regular);
			WordWrap = false;
			
			// These handlers may run on any thread, so they only enqueue under the lock and then
			// attempt a throttled flush.
			evClearText = delegate(object sender, EventArgs e)
			{
				lock (oEvents)
					oEvents.Add(null);
				ForceDispatchEvents();
			};

			evWriteText = delegate(object sender, RaldaRix.Core.Stuff.LogFile.TextWriteArgs e)
			{
				lock (oEvents)
					oEvents.Add(e);
				ForceDispatchEvents();
			};

			// The Idle flush picks up events that the 350 ms throttle held back.
			evIdle = delegate(object sender, EventArgs e)
			{
				// Mono raises Application.Idle on every thread with a message loop, Windows only on the subscriber's
				if (!InvokeRequired)
					DispatchEvents();
			};
		} // ctor

		/// <summary>
		/// Unsubscribing keeps the log's event delegates from holding on to this disposed control.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && log != null)
			{
				Application.Idle -= evIdle;
				log.ClearText -= evClearText;
				log.WriteText -= evWriteText;
			}

			base.Dispose(disposing);
		} // proc Dispose

		private void ForceDispatchEvents()
		{
			// Without a handle, Invoke cannot marshal. Within 350 ms of the last flush (e.g. last
			// 10000, now 10200) nothing is done, and the queue waits for the Idle handler.
			if (!IsHandleCreated || Math.Abs(iLastEventDispatch - Environment.TickCount) < 350)
				return;

			// Invoke blocks the writing thread until the UI thread has finished the flush.
			if (InvokeRequired)
				Invoke(new Action(DispatchEvents));
			else
				DispatchEvents();
		} // proc ForceDispatchEvents

		private void DispatchEvents()
		{
			bool lClear = false;
			RaldaRix.Core.Stuff.LogFile.TextWriteArgs[] aEvents = null;

			// Takes a snapshot under the lock, so the slower control updates run outside it.
			lock (oEvents)
			{
				if (oEvents.Count > 0)
				{
					int iStart = 0;
					// Searches backward for the newest clear marker; events before it would be
					// erased anyway. For example, [a, null, b, c] gives iStart 2, lClear true and
					// aEvents [b, c].
					for (int i = oEvents.Count - 1; i >= 0; i--)
					{
						if (oEvents[i] == null)
						{
							iStart = i + 1;
							lClear = true;
							break;
						}
					}

					int iLength = oEvents.Count - iStart;
					if (iLength > 0)
					{
						aEvents = new RaldaRix.Core.Stuff.LogFile.TextWriteArgs[iLength];
						oEvents.CopyTo(iStart, aEvents, 0, aEvents.Length);
					}

					// Emptied even when the queue held only clear markers.
					oEvents.Clear();
				}
			}

			if (lClear)
				Clear();

			if (aEvents != null)
			{
				// If the caret or selection ends at the end of the text, the view follows new
				// output; otherwise the user's selection is restored afterwards.
				bool lScrollToCaret = (SelectionStart + SelectionLength == TextLength);
				int iSelStart = SelectionStart;
				int iSelLength = SelectionLength;

				// Text ausgeben
				int iLastColor = -1;
				StringBuilder sbText = new StringBuilder();
				for (int i = 0; i < aEvents.Length; i++)
				{
					RaldaRix.Core.Stuff.LogFile.TextWriteArgs e = aEvents[i];
					// Consecutive entries with the same color are batched into one AppendText; the
					// batch is flushed when the color changes, so each run gets its own
					// SelectionColor.
					if (iLastColor != (int)e.Color)
					{
						if (sbText.Length > 0)
						{
							AppendText(sbText.ToString());
							sbText.Length = 0;
						}
						iLastColor = (int)e.Color;
						SelectionColor = (iLastColor > 0 && iLastColor < ciColors.Length ? ciColors[iLastColor] : SystemColors.WindowText);
					}
					sbText.Append(e.Text);
				}

				if (sbText.Length > 0)
					AppendText(sbText.ToString());

				if (lScrollToCaret)
				{
					Select(TextLength, 0);
					ScrollToCaret();
				}
				else
					Select(iSelStart, iSelLength);
			}

			// Stamped after every dispatch, including Idle ones, so it also delays the next forced
			// flush.
			iLastEventDispatch = Environment.TickCount;
		} // proc DispatchEvents

		/// <summary>
		/// Application.Idle is subscribed only on the null-to-log transition and removed only on
		/// log-to-null. Swapping one log for another therefore never subscribes twice.
		/// </summary>
		private void SetLog(RaldaRix.Core.Stuff.LogFile logNew)
		{
			if (log == null && logNew != null)
			{
				Application.Idle += evIdle;
			}
			else if (log != null && logNew == null)
			{
				Application.Idle -= evIdle;
			}

			if (log != null)
			{
				log.ClearText -= evClearText;
				log.WriteText -= evWriteText;
			}

			log = logNew;

			if (log != null)
			{
				log.ClearText += evClearText;
				log.WriteText += evWriteText;
			}

			// Drops events queued from the previous log together with the displayed text.
			lock (oEvents)
			{
				oEvents.Clear();
				Clear();
			}
		} // proc SetLog

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
		public override Color BackColor { get { return base.BackColor; } set { base.BackColor = value; } }
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
		public override Font Font { get { return base.Font; } set { base.Font = value; } }
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
		public new bool ReadOnly { get { return true; } }
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
		public RaldaRix.Core.Stuff.LogFile Log { get { return log; } set { SetLog(value); } }
	} // class TwLogViewer

	#endregion

	#region -- class TwToolStrip ------------------------------------------------------

	public class TwToolStrip : ToolStrip
	{
		public TwToolStrip()
		{
		} // ctor

		/// <summary>
		/// The getter maps the current renderer back to a type. When GetDefault returns null, the
		/// setter leaves RenderMode and Renderer unchanged.
		/// </summary>
		[Description("Legt den Render Typ fest"), Browsable(true), DefaultValue(TwToolStripType.None)]
		public TwToolStripType RendererTyp
		{
			get
			{
				return TwToolStripRenderer.GetType(Renderer);
			}
			set
			{
				ToolStripRenderer r = TwToolStripRenderer.GetDefault(value);
				if (r != null)
				{
					RenderMode = ToolStripRenderMode.Professional;
					Renderer = r;
				}
			}
		} // prop RendererTyp

		[Obsolete("ToolStripRenderer.Normal verwenden.")]
		public static ToolStripRenderer TwRenderer
		{
			get { return TwToolStripRenderer.Normal; }
		} // prop TwRenderer

	} // class TwToolStrip

	#endregion

	#region -- class TwContextMenuStrip -----------------------------------------------

	public class TwContextMenuStrip : ContextMenuStrip
	{
		#region -- Tags ---------------------------------------------------------------

		/// <summary>
		/// Items are matched by reference to these unique objects, not by text, so the checks work
		/// at any position or nesting.
		/// </summary>
		private static readonly object tagUndo = new object();
		private static readonly object tagCut = new object();
		private static readonly object tagCopy = new object();
		private static readonly object tagPaste = new object();
		private static readonly object tagRemove = new object();
		private static readonly object tagDelete = new object();
		private static readonly object tagSelectAll = new object();

		#endregion

		#region -- Global Standard Menu -----------------------------------------------

		private static TwContextMenuStrip menuStd = null;

		/// <summary>
		/// Created and filled on first access; every later access returns the same instance.
		/// </summary>
		public static TwContextMenuStrip MenuStrip
		{
			get
			{
				if (menuStd == null)
				{
					menuStd = new TwContextMenuStrip();
					InsertStdEditMenuItems(menuStd, 0);
					menuStd.RenderMode = ToolStripRenderMode.ManagerRenderMode;
					menuStd.Renderer = TwToolStripRenderer.Normal;
				}
				return menuStd;
			}
		} // prop MenuStrip

		#endregion

		#region -- ctor/dtor ----------------------------------------------------------

		public TwContextMenuStrip()
		{
		}
		public TwContextMenuStrip(System.ComponentModel.IContainer container)
			: base(container)
		{
		}

		#endregion

		[Description("Legt den Render Typ fest"), Browsable(true), DefaultValue(TwToolStripType.None)]
		public TwToolStripType RendererTyp
		{
			get
			{
				return TwToolStripRenderer.GetType(Renderer);
			}
			set
			{
				ToolStripRenderer r = TwToolStripRenderer.GetDefault(value);
				if (r != null)
				{
					// Unlike TwToolStrip, which switches to Professional, the menu uses
					// ManagerRenderMode.
					RenderMode = ToolStripRenderMode.ManagerRenderMode;
					Renderer = r;
				}
			}
		} // prop RendererTyp

		public void InsertStdEditMenuItems(int iPos)
		{
			InsertStdEditMenuItems(this, iPos);
		} // proc InsertStdEditMenuItems

		#region -- InsertStdEditMenuItems -------------------------------------------

		/// <summary>
		/// Inserts eight entries (six commands and two separators) starting at iPos. The
		/// post-increment keeps them in the listed order. It also hooks Opening so their enabled
		/// state is recomputed each time the menu opens.
		/// </summary>
		public static void InsertStdEditMenuItems(ContextMenuStrip menu, int iPos)
		{
			ToolStripMenuItem item;

			item = new ToolStripMenuItem("Rückgängig", StdRes.imgEditUndo16, CommandExec);
			item.ShortcutKeyDisplayString = "Strg+Z";
			item.Tag = tagUndo;
			menu.Items.Insert(iPos++, item);

			menu.Items.Insert(iPos++, new ToolStripSeparator());

			item = new ToolStripMenuItem("Ausschneiden", StdRes.imgEditCut16, CommandExec);
			item.ShortcutKeyDisplayString = "Strg+X";
			item.Tag = tagCut;
			menu.Items.Insert(iPos++, item);

			item = new ToolStripMenuItem("Kopieren", StdRes.imgEditCopy16, CommandExec);
			item.ShortcutKeyDisplayString = "Strg+C";
			item.Tag = tagCopy;
			menu.Items.Insert(iPos++, item);

			item = new ToolStripMenuItem("Einfügen", StdRes.imgEditPaste16, CommandExec);
			item.ShortcutKeyDisplayString = "Strg+V";
			item.Tag = tagPaste;
			menu.Items.Insert(iPos++, item);

			item = new ToolStripMenuItem("Löschen", StdRes.imgEditDelete16, CommandExec);
			item.ShortcutKeyDisplayString = "Entf";
			item.Tag = tagDelete;
			menu.Items.Insert(iPos++, item);

			menu.Items.Insert(iPos++, new ToolStripSeparator());

			item = new ToolStripMenuItem("Alles markieren", null, CommandExec);
			item.Tag = tagSelectAll;
			menu.Items.Insert(iPos++, item);

			menu.Opening += new System.ComponentModel.CancelEventHandler(menu_Opening);
		} // proc InsertStdEditMenuItems

		/// <summary>
		/// Depth-first search through nested DropDownItems that returns the first match. In the
		/// condition, i is reassigned to the recursive result when its own tag does not match.
		/// </summary>
		private static ToolStripMenuItem FindMenuItem(ToolStripItemCollection items, object tag)
		{
			ToolStripMenuItem i;
			foreach (ToolStripItem item in items)
			{
				i = item as ToolStripMenuItem;
				if (i != null)
				{
					if (i.Tag == tag || (i = FindMenuItem(i.DropDownItems, tag)) != null)
						return i;
				}
			}
			return null;
		} // proc FindMenuItem

		private static void SetMenuItemEnabled(ToolStripItemCollection items, object tag, bool lEnabled)
		{
			ToolStripMenuItem item = FindMenuItem(items, tag);
			if (item != null)
				item.Enabled = lEnabled;
		} // proc SetMenuItemEnabled

		/// <summary>
		/// Recomputes which items are enabled. For example, a read-only TextBox holding "abc" with
		/// no selection enables only Select All.
		/// </summary>
		private static void menu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			ContextMenuStrip menu = sender as ContextMenuStrip;
			if (menu == null)
				return;

			int iTextLength;
			int iSelectionLength = 0;
			bool lEditEnabled;
			bool lUndoAction = false;

			// Focuses the source control so that the commands, including the simulated Delete key,
			// act on it.
			if (!menu.SourceControl.Focused)
				menu.SourceControl.Focus();

			ComboBox cmb;
			TextBoxBase tb;

			// ComboBox is checked first and never offers Undo. For any other control type, the
			// method returns and leaves the previous enabled states.
			if ((cmb = menu.SourceControl as ComboBox) != null)
			{
				iTextLength = cmb.Text.Length;
				iSelectionLength = cmb.SelectionLength;
				lEditEnabled = (cmb.Enabled && cmb.DropDownStyle != ComboBoxStyle.DropDownList);
			}
			else if ((tb = menu.SourceControl as TextBoxBase) != null)
			{
				iTextLength = tb.TextLength;
				iSelectionLength = tb.SelectionLength;
				lEditEnabled = (tb.Enabled && !tb.ReadOnly);
				lUndoAction = tb.CanUndo;
			}
			else return;
			

			SetMenuItemEnabled(menu.Items, tagUndo, lEditEnabled && lUndoAction);
			SetMenuItemEnabled(menu.Items, tagCut, (lEditEnabled && iSelectionLength > 0));
			SetMenuItemEnabled(menu.Items, tagCopy, (iSelectionLength > 0));
			SetMenuItemEnabled(menu.Items, tagPaste, (lEditEnabled && Clipboard.ContainsText(TextDataFormat.Text)));
			SetMenuItemEnabled(menu.Items, tagDelete, (lEditEnabled && iSelectionLength > 0));
			SetMenuItemEnabled(menu.Items, tagSelectAll, (iTextLength > 0 && iSelectionLength != iTextLength));
		} // event menu_Opening

		private static void CommandExec(object sender, EventArgs e)
		{
			ToolStripMenuItem item = sender as ToolStripMenuItem;
			if (item == null)
				return;

			ContextMenuStrip menu = item.Owner as ContextMenuStrip;
			if (menu == null)
				return;

			ComboBox cmb;
			TextBoxBase tb;

			if ((cmb = menu.SourceControl as ComboBox) != null)
			{
				if (item.Tag == tagCut)
				{
					Clipboard.SetText(cmb.SelectedText);
					cmb.SelectedText = string.Empty;
				}
				else if (item.Tag == tagCopy)
				{
					Clipboard.SetText(cmb.SelectedText);
				}
				else if (item.Tag == tagPaste)
				{
					// Rebuilds the text by hand. For example, Text "hello" with selection start 1
					// and length 3, and clipboard "XY", gives "ho" then "hXYo", with the caret
					// placed at 3.
					int iSelBreak = cmb.SelectionStart;
					string sLeft = cmb.Text.Remove(iSelBreak, cmb.SelectionLength);
					string sReplace = Clipboard.GetText();
					cmb.Text = sLeft.Insert(iSelBreak, sReplace);
					cmb.SelectionStart = iSelBreak + sReplace.Length;
				}
				else if (item.Tag == tagDelete)
				{
					cmb.SelectedText = string.Empty;
				}
				else if (item.Tag == tagSelectAll)
				{
					cmb.SelectAll();
				}
			}
			else if ((tb = menu.SourceControl as TextBoxBase) != null)
			{
				if (item.Tag == tagUndo)
				{
					// ClearUndo empties the undo buffer afterwards, so CanUndo is false at the
					// next opening and Undo shows as disabled.
					tb.Undo();
					tb.ClearUndo();
				}
				else if (item.Tag == tagCut)
				{
					tb.Cut();
				}
				else if (item.Tag == tagCopy)
				{
					tb.Copy();
				}
				else if (item.Tag == tagPaste)
				{
					tb.Paste();
				}
				else if (item.Tag == tagDelete)
				{
					// Sends the key to the focused control, which relies on menu_Opening having
					// focused the source control.
					SendKeys.Send("{DELETE}");
				}
				else if (item.Tag == tagSelectAll)
				{
					tb.SelectAll();
				}
			}
		} // event CommandExec

		#endregion
	} // class TwContextMenuStrip

	#endregion
}
