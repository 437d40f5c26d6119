/*
 * Hosts a filter control in a panel placed in the row under a TwBrowser column header, and keeps
 * that control in step with the browser's DataView.RowFilter. When the user types in the default
 * text box, OnTextChanged first cleans up the text for number and date columns and then raises
 * FilterChanged. The header cell responds by rebuilding its own "( expression)" part of RowFilter
 * from the control's FilterExpression. In the other direction, a DataSourceChanged on the grid
 * calls Rebind to choose text, number or date handling, then reads this column's part of RowFilter
 * back into the control's text. Layout and painting put the panel below the header and realign it
 * when the header is painted at a new position.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Drawing;
using System.Globalization;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using RaldaRix.Core.Properties;
using RaldaRix.Core.Stuff;

namespace RaldaRix.Core.Ctrls
{
	#region -- class TwBrowserColumnFilterHeaderCell ----------------------------------

	/// <summary>
	/// When the filter row is shown, the cell draws only the upper HeaderHeight part of the header.
	/// A TwGridColumnFilterPanel parented to the browser covers the rest and holds the filter
	/// control.
	/// </summary>
	public class TwBrowserColumnFilterHeaderCell : DataGridViewColumnHeaderCell
	{
		#region -- enum FilterType -------------------------------------------------------

		#region -- enum FilterType --
		/// <summary>
		/// Rebind picks the value from the column's ValueType. Text uses a LIKE prefix match,
		/// Number and DateTime use the operator parser, and Unknown hides the control.
		/// </summary>
		private enum FilterType
		{
			Unknown,
			Text,
			Number,
			DateTime
		} // enum FilterType
		#endregion

		#endregion

		#region -- class TwGridColumnFilterPanel -------------------------------------

		#region -- class TwGridColumnFilterPanel --
		private class TwGridColumnFilterPanel : Panel
		{
			/// <summary>
			/// Starts double-buffered, zero-sized and hidden; AdjustFilterControl gives it bounds
			/// and shows it once the column has room in the filter row.
			/// </summary>
			public TwGridColumnFilterPanel()
			{
				this.DoubleBuffered = true;
				this.Size = new Size();
				this.Visible = false;
			}
		} // class TwGridColumnFilterPanel
		#endregion

		#endregion
		#region -- class TwGridColumnFilterTextBox ----------------------------------

		#region -- class TwGridColumnFilterTextBox --
		/// <summary>
		/// Default filter control when the browser supplies none. Its Text holds a short syntax of
		/// operators and operands, such as "&gt;=10&amp;&lt;20", and FilterExpression converts that
		/// to a DataView row filter expression and back.
		/// </summary>
		private class TwGridColumnFilterTextBox : TwTextBox, ITwBrowserFilterControl
		{
			#region -- struct ParseError ------------------------------------------------

			#region -- struct ParseError --
			/// <summary>
			/// Records only the first parse failure: Set is ignored once a message is stored, so
			/// later operands cannot overwrite the position and text of the earliest error.
			/// </summary>
			private struct ParseError
			{
				private int iPosition;
				private string sText;

				public void Clear()
				{
					iPosition = -1;
					sText = string.Empty;
				} // proc Clear

				public void Set(int iPosition, string sText)
				{
					if (IsEmpty)
					{
						this.iPosition = iPosition;
						this.sText = sText;
					}
				} // proc Set

				public int Position { get { return iPosition; } }
				public string Text { get { return sText; } }
				/// <summary>
				/// A default-constructed value has a null text and so already counts as empty;
				/// Clear also sets the position to -1.
				/// </summary>
				public bool IsEmpty { get { return string.IsNullOrEmpty(sText) || iPosition == -1; } }
			} // struct ParseError
			#endregion

			#endregion
			#region -- enum ParseOperator -----------------------------------------------

			#region -- enum ParseOperator --
			/// <summary>
			/// The comparison operators are the numbers 1 to 6 packed into the low three bits, not
			/// independent flags. OperatorMask (value 7) extracts the comparison, and LogicMask
			/// extracts the And or Or bit that joined this operand to the previous one. For example
			/// And | GreaterOrEqual is 0x12, and 0x12 &amp; OperatorMask gives GreaterOrEqual.
			/// </summary>
			[Flags]
			private enum ParseOperator
			{
				None = 0x0000,

				Greater = 0x0001,
				GreaterOrEqual = 0x0002,
				Lower = 0x0003,
				LowerOrEqual = 0x0004,
				Unequal = 0x0005,
				Equal = 0x0006,
				OperatorMask = Greater | GreaterOrEqual | Lower | LowerOrEqual | Unequal | Equal,

				Or = 0x0008,
				And = 0x0010,
				LogicMask = Or | And
			} // enum ParseOperator
			#endregion

			#endregion
			#region -- enum ReparseOperant ----------------------------------------------

			#region -- enum ReparseOperant --
			/// <summary>
			/// Both reparsers handle only Normal and throw NotSupportedException for Expression.
			/// </summary>
			private enum ReparseOperant
			{
				Normal,
				Expression
			} // enum ReparseOperant
			#endregion

			#endregion
			#region - delegates -----------------------------------------------------------

			#region -- delegate ParseOperantDelegate --
			/// <summary>
			/// Operand parser called by ParseFormat. It starts at i and must leave i on the first
			/// character it did not consume; it counts dropped characters in iRemovedChars and
			/// records failures in err. lCheck selects between returning cleaned display text and
			/// returning a filter expression.
			/// </summary>
			private delegate string ParseOperantDelegate(bool lCheck, ref int i, string sValue, ref int iRemovedChars, ParseOperator iCurrentOperator, ref ParseError err);
			#endregion

			#region -- delegate ReparseFilterOperantDelegate --
			/// <summary>
			/// Converts the value between iStart and iEnd of a row filter back into text for the
			/// text box.
			/// </summary>
			private delegate string ReparseFilterOperantDelegate(string sFilter, int iStart, int iEnd, ReparseOperant iOperant);
			#endregion

			#endregion

			#region -- Event FilterChanged ------------------------------------------------

			#region -- Event FilterChanged --
			/// <summary>
			/// Raised only from OnTextChanged, with null event args, after any reformatting of the
			/// text.
			/// </summary>
			private EventHandler onFilterChanged = null;

			public event EventHandler FilterChanged
			{
				[MethodImpl(MethodImplOptions.Synchronized)]
				add
				{
					onFilterChanged += value;
				}
				[MethodImpl(MethodImplOptions.Synchronized)]
				remove
				{
					onFilterChanged -= value;
				}
			} // event FilterChanged
			#endregion

			#endregion

			#region -- Konstruktor/Destruktor ---------------------------------------------

			#region -- Konstruktor/Destruktor --
			public TwGridColumnFilterTextBox()
			{
				BorderStyle = BorderStyle.None;
			} // ctor
			#endregion

			#endregion

			#region -- OnKey... -----------------------------------------------------------

			#region -- FocusField ---------------------------------------------------------

			#region -- OnKeyDown --
			/// <summary>
			/// Pressing Down moves the user from the filter box into the grid, making this column's
			/// cell in the first visible row current and selected.
			/// </summary>
			protected override void OnKeyDown(KeyEventArgs e)
			{
				base.OnKeyDown (e);

				// The DataView count check keeps the row lookup from running on an empty grid.
				if (e.KeyCode == Keys.Down && Header.Browser.DataView.Count > 0)
				{
					TwGrid grid = Header.Browser.View;
					int iRowDisplayStart = grid.FirstDisplayedScrollingRowIndex;
					int iColumn = Header.ColumnIndex;

					grid.CurrentCell = grid.Rows[iRowDisplayStart].Cells[iColumn];
					grid.CurrentCell.Selected = true;
					grid.Focus ();
				}
			} // proc OnKeyDown
			#endregion

			#endregion

			#region -- OnTextChanged ------------------------------------------------------

			#region -- OnTextChanged --
			/// <summary>
			/// The guard flag stops recursion, because CheckFormat assigns Text again and that
			/// re-enters this method. SetFilterText also sets the flag, so text restored from a row
			/// filter raises no FilterChanged. Text columns skip reformatting but still raise the
			/// event.
			/// </summary>
			protected override void OnTextChanged(EventArgs e)
			{
				base.OnTextChanged (e);

				if (!lInOnTextChanged)
				{
					try
					{
						lInOnTextChanged = true;
						switch (iFilterType)
						{
							case FilterType.DateTime:
								CheckFormat(new ParseOperantDelegate(ParseDate));
								break;
							case FilterType.Number:
								CheckFormat(new ParseOperantDelegate(ParseNumber));
								break;
						}

						if (onFilterChanged != null) 
							onFilterChanged(this, null);
					}
					finally
					{
						lInOnTextChanged = false;
					}
				}
			} // proc OnTextChanged
			#endregion

			#endregion

			#region -- Rebind -------------------------------------------------------------

			#region -- Rebind --
			/// <summary>
			/// Must run before the text is filled from an existing row filter, since
			/// FilterExpression dispatches on the filter type set here. Date and number columns get
			/// a fresh context menu of preset filters. A text column keeps its current menu, and an
			/// unsupported type hides the box.
			/// </summary>
			public void Rebind()
			{
				if (Header.Column.ValueType == typeof(string))
					iFilterType = FilterType.Text;
				else if (Header.Column.ValueType == typeof(DateTime))
				{
					iFilterType = FilterType.DateTime;
					ChangeContextMenuDateTime();
				}
				else if (Array.IndexOf(caNumTypes, Header.Column.ValueType) >= 0)
				{
					iFilterType = FilterType.Number;
					ChangeContextMenuNumber();
				}
				else
				{
					iFilterType = FilterType.Unknown;
					Visible = false;
				}
			} // proc Rebind
			#endregion

			#endregion

			#endregion

			#region -- ContextMenuStrip ---------------------------------------------------

			#region -- CreateFilterContextMenuItem --
			/// <summary>
			/// The filter text is stored in Tag so the click handler can copy it into Text and the
			/// Opening handler can compare it with the current text.
			/// </summary>
			private ToolStripItem CreateFilterContextMenuItem(string sText, string sFilter)
			{
				return new ToolStripMenuItem(sText, null, new EventHandler(StdFilterItem_Click)) { Tag = sFilter };
			} // CreateFilterContextMenuItem
			#endregion

			#region -- ChangeContextMenu... -----------------------------------------------

			#region -- StdFilterItem_Click --
			/// <summary>
			/// Setting Text goes through OnTextChanged, so a preset is reformatted and applied
			/// exactly like typed input.
			/// </summary>
			private void StdFilterItem_Click(object sender, System.EventArgs e)
			{
				ToolStripMenuItem item = sender as ToolStripMenuItem;
				if (item == null) return;
				Text = (string)item.Tag;
			} // evect StdFilterItem_Click
			#endregion

			#region -- StdFilterItem_Opening --
			/// <summary>
			/// Checks each preset whose Tag equals the current text, ignoring case; the no-filter
			/// item has an empty Tag and is checked when the box is empty. Separators and the
			/// extended item, whose Tag is not a string, are skipped.
			/// </summary>
			private void StdFilterItem_Opening(object sender, System.ComponentModel.CancelEventArgs e)
			{
				ContextMenuStrip menu = sender as ContextMenuStrip;
				if (menu == null) return;

				string sFilter = Text;
				foreach (ToolStripItem item in menu.Items)
				{
					ToolStripMenuItem filterItem = item as ToolStripMenuItem;
					if (filterItem != null && filterItem.Tag is string)
						filterItem.Checked = string.Compare((string)filterItem.Tag, sFilter, true) == 0;
				}
			} // event StdFilterItem_Opening
			#endregion

			#region -- StdFilterExtended_Click --
			/// <summary>
			/// The dialog starts from the current text and column caption; any result other than OK
			/// leaves the text unchanged.
			/// </summary>
			private void StdFilterExtended_Click(object sender, System.EventArgs e)
			{
				using (BrowserExtendedFilterForm filter = new BrowserExtendedFilterForm())
				{
					filter.Init(iFilterType == FilterType.DateTime, Text, Header.Column.HeaderText);

					if (filter.ShowDialog(this) == DialogResult.OK)
						Text = filter.GetFilterExpression(Header.DataPropertyName);
				}
			} // event StdFilterExtended_Click
			#endregion

			#region -- DateTime ---------------------------------------------------------

			#region -- CreateFilterDateTime --
			/// <summary>
			/// Uses the current culture's short date pattern, which ParseDate later reads back with
			/// the same culture.
			/// </summary>
			private string CreateFilterDateTime(DateTime dt)
			{
				return dt.ToShortDateString();
			} // func CreateFilterDateTime
			#endregion

			#region -- CreateFilterBetween --
			/// <summary>
			/// The "&amp;&lt;=" upper bound includes the whole last day, because ParseDate turns
			/// "&lt;=" into "&lt; day after".
			/// </summary>
			private string CreateFilterBetween(DateTime dtFrom, DateTime dtTo)
			{
				return ">=" + CreateFilterDateTime(dtFrom) + "&<=" + CreateFilterDateTime(dtTo);
			} // func CreateFilterBetween
			#endregion

			#region -- ChangeContextMenuDateTime --
			/// <summary>
			/// Builds the date presets relative to today at the time Rebind runs; they are not
			/// recomputed while this menu stays attached.
			/// </summary>
			private void ChangeContextMenuDateTime()
			{
				DateTime dtNow = DateTime.Today;

				// determine week
				DateTime dtWeek;
				CultureInfo ci = CultureInfo.CurrentCulture;
				dtWeek = dtNow;
				// Steps back at most six days to the culture's first day of the week; for example,
				// with Monday first, a Thursday gives the Monday three days earlier.
				while (dtWeek.DayOfWeek != ci.DateTimeFormat.FirstDayOfWeek)
					dtWeek = dtWeek.AddDays(-1);

				// determine quarter
				int iMonth = dtNow.Month;
				int iYear = dtNow.Year;
				// Start of the next quarter. For example, month 5 gives ((5+2)/3)*3+1 = 7, so July
				// 1. Months 10 to 12 roll over to January of the next year.
				DateTime dtQuarterNext = iMonth >= 10 ? new DateTime(iYear + 1, 1, 1) : new DateTime(iYear, ((iMonth + 2) / 3) * 3 + 1, 1);
				// Start of the current quarter: month 5 gives ((5-1)/3)*3+1 = 4, so April 1.
				DateTime dtQuarter = new DateTime(iYear, ((iMonth - 1) / 3) * 3 + 1, 1);
				// Start of the previous quarter: month 5 gives ((5-4)/3)*3+1 = 1, so January 1;
				// months 1 to 3 fall back to October 1 of the previous year.
				DateTime dtQuarterPrev = iMonth <= 3 ? new DateTime(iYear - 1, 10, 1) : new DateTime(iYear, ((iMonth - 4) / 3) * 3 + 1, 1);

				TwContextMenuStrip menu = new TwContextMenuStrip();
				menu.RenderMode = ToolStripRenderMode.ManagerRenderMode;
				menu.Renderer = TwToolStripRenderer.Normal;

				// The empty and not-empty presets are a bare operator with no operand. ParseDate
				// turns "=" into an isnull test that matches missing dates, and "<>" into one that
				// excludes them.
				menu.Items.AddRange(new ToolStripItem[] {
					CreateFilterContextMenuItem(Resources.rsBrowserStdFilterNo, string.Empty),
					new ToolStripSeparator(),
					CreateFilterContextMenuItem(Resources.rsBrowserStdFilterDTTomorrow, CreateFilterDateTime(DateTime.Today.AddDays(1))),
					CreateFilterContextMenuItem(Resources.rsBrowserStdFilterDTToday, CreateFilterDateTime(DateTime.Today)),
					CreateFilterContextMenuItem(Resources.rsBrowserStdFilterDTYesterday, CreateFilterDateTime(DateTime.Today.AddDays(-1))),
					new ToolStripSeparator(),
					CreateFilterContextMenuItem(Resources.rsBrowserStdFilterDTNextWeek, CreateFilterBetween(dtWeek.AddDays(7), dtWeek.AddDays(13))),
					CreateFilterContextMenuItem(Resources.rsBrowserStdFilterDTThisWeek, CreateFilterBetween(dtWeek, dtWeek.AddDays(6))),
					CreateFilterContextMenuItem(Resources.rsBrowserStdFilterDTPrevWeek, CreateFilterBetween(dtWeek.AddDays(-7), dtWeek.AddDays(-1))),
					new ToolStripSeparator(),
					CreateFilterContextMenuItem(Resources.rsBrowserStdFilterDTNextMonth, CreateFilterBetween(new DateTime(dtNow.Year, dtNow.Month, 1).AddMonths(1), new DateTime(dtNow.Year, dtNow.Month, 1).AddMonths(2).AddDays(-1))),
					CreateFilterContextMenuItem(Resources.rsBrowserStdFilterDTThisMonth, CreateFilterBetween(new DateTime(dtNow.Year, dtNow.Month, 1), new DateTime(dtNow.Year, dtNow.Month, 1).AddMonths(1).AddDays(-1))),
					CreateFilterContextMenuItem(Resources.rsBrowserStdFilterDTPrevMonth, CreateFilterBetween(new DateTime(dtNow.Year, dtNow.Month, 1).AddMonths(-1), new DateTime(dtNow.Year, dtNow.Month, 1).AddDays(-1))),
					new ToolStripSeparator(),
					CreateFilterContextMenuItem(Resources.rsBrowserStdFilterDTNextQuarter, CreateFilterBetween(dtQuarterNext, dtQuarterNext.AddMonths(3).AddDays(-1))),
					CreateFilterContextMenuItem(Resources.rsBrowserStdFilterDTThisQuarter, CreateFilterBetween(dtQuarter, dtQuarter.AddMonths(3).AddDays(-1))),
					CreateFilterContextMenuItem(Resources.rsBrowserStdFilterDTPrevQuarter, CreateFilterBetween(dtQuarterPrev, dtQuarterPrev.AddMonths(3).AddDays(-1))),
					new ToolStripSeparator(),
					CreateFilterContextMenuItem(Resources.rsBrowserStdFilterDTNextYear, CreateFilterBetween(new DateTime(dtNow.Year + 1, 1, 1), new DateTime(dtNow.Year + 1, 12, 31))),
					CreateFilterContextMenuItem(Resources.rsBrowserStdFilterDTThisYear, CreateFilterBetween(new DateTime(dtNow.Year, 1, 1), new DateTime(dtNow.Year, 12, 31))),
					CreateFilterContextMenuItem(Resources.rsBrowserStdFilterDTPrevYear, CreateFilterBetween(new DateTime(dtNow.Year - 1, 1, 1), new DateTime(dtNow.Year - 1, 12, 31))),
					new ToolStripSeparator(),
					CreateFilterContextMenuItem(Resources.rsBrowserStdFilterDTEmpty, "="),
					CreateFilterContextMenuItem(Resources.rsBrowserStdFilterDTNotEmpty, "<>"),
					new ToolStripSeparator(),
					new ToolStripMenuItem(Resources.rsBrowserStdFilterExtended, null, new EventHandler(StdFilterExtended_Click))
				});
				menu.Opening += new CancelEventHandler(StdFilterItem_Opening);

				this.ContextMenuStrip = menu;
			} // proc ChangeContextMenuDateTime
			#endregion

			#endregion

			#region -- Number -----------------------------------------------------------

			#region -- ChangeContextMenuNumber --
			/// <summary>
			/// Same layout as the date menu, with fixed thresholds; ParseNumber turns the "=" and
			/// "&lt;&gt;" presets into isnull tests.
			/// </summary>
			private void ChangeContextMenuNumber()
			{
				TwContextMenuStrip menu = new TwContextMenuStrip();
				menu.RenderMode = ToolStripRenderMode.ManagerRenderMode;
				menu.Renderer = TwToolStripRenderer.Normal;

				menu.Items.AddRange(new ToolStripItem[] {
					CreateFilterContextMenuItem(Resources.rsBrowserStdFilterNo, string.Empty),
					new ToolStripSeparator(),
					CreateFilterContextMenuItem(Resources.rsBrowserStdFilterNumLower10, "<10"),
					CreateFilterContextMenuItem(Resources.rsBrowserStdFilterNumLower100, "<100"),
					CreateFilterContextMenuItem(Resources.rsBrowserStdFilterNumLower1000, "<1000"),
					new ToolStripSeparator(),
					CreateFilterContextMenuItem(Resources.rsBrowserStdFilterNumGreater10, ">10"),
					CreateFilterContextMenuItem(Resources.rsBrowserStdFilterNumGreater100, ">100"),
					CreateFilterContextMenuItem(Resources.rsBrowserStdFilterNumGreater1000, ">1000"),
					new ToolStripSeparator(),
					CreateFilterContextMenuItem(Resources.rsBrowserStdFilterNumEmpty, "="),
					CreateFilterContextMenuItem(Resources.rsBrowserStdFilterNumNotEmpty, "<>"),
					new ToolStripSeparator(),
					new ToolStripMenuItem(Resources.rsBrowserStdFilterExtended, null, new EventHandler(StdFilterExtended_Click))
				});
				menu.Opening += new CancelEventHandler(StdFilterItem_Opening);

				this.ContextMenuStrip = menu;
			} // proc ChangeContextMenuNumber
			#endregion

			#endregion

			#endregion

			#endregion

			#region -- Filter Renderer ----------------------------------------------------

			#region -- ParseRemoveChar --
			/// <summary>
			/// Only characters left of the caret shift it, so CheckFormat can move SelectionStart
			/// back by the count. For "1a2" with the caret at 3, dropping 'a' at index 1 counts
			/// one, and the caret ends at 2 in "12".
			/// </summary>
			private void ParseRemoveChar(int i, ref int iRemovedChars)
			{
				if (i < SelectionStart)
					iRemovedChars++;
			} // ParseRemoveChar
			#endregion

			#region -- AppendOperants --
			/// <summary>
			/// Parses one operand starting at i and adds it to sb. In check mode the logic sign,
			/// operator and operand are written even when the operand is empty, so a half-typed
			/// "&lt;" stays in the box. In filter mode empty operands are dropped and the rest are
			/// joined with AND or OR, with OR used when no logic bit is set. iOp is reset
			/// afterwards so the caller knows the operand was consumed.
			/// </summary>
			private void AppendOperants(bool lCheck, string sValue, ParseOperantDelegate procParseOperant, ref int iRemovedChars, ref ParseError err, ref ParseOperator iOp, ref int i, StringBuilder sb)
			{
				// Only the comparison part is passed on; the operand parser never sees the logic
				// bits.
				string sOperant = procParseOperant(lCheck, ref i, sValue, ref iRemovedChars, iOp & ParseOperator.OperatorMask, ref err);
				if (lCheck)
				{
					if ((iOp & ParseOperator.And) != 0)
						sb.Append('&');
					else if ((iOp & ParseOperator.Or) != 0)
						sb.Append('|');

					switch (iOp & ParseOperator.OperatorMask)
					{
						case ParseOperator.Equal:
							sb.Append('=');
							break;
						case ParseOperator.Unequal:
							sb.Append("<>");
							break;
						case ParseOperator.Greater:
							sb.Append('>');
							break;
						case ParseOperator.GreaterOrEqual:
							sb.Append(">=");
							break;
						case ParseOperator.Lower:
							sb.Append('<');
							break;
						case ParseOperator.LowerOrEqual:
							sb.Append("<=");
							break;
					}

					sb.Append(sOperant);
				}
				else if (!string.IsNullOrEmpty(sOperant))
				{
					if (sb.Length > 0)
					{
						if ((iOp & ParseOperator.And) != 0)
							sb.Append(" AND ");
						else
							sb.Append(" OR ");
					}

					sb.Append(sOperant);
				}

				iOp = ParseOperator.None;
			} // proc AppendOperants
			#endregion

			#region -- ParseFormat --
			/// <summary>
			/// State machine over the text: state 0 reads an optional operator, 10 and 11 complete
			/// two-character operators after '&lt;' or '&gt;', 1 parses the operand, and 2 expects
			/// '&amp;' or '|' before the next operand. In state 0, any other character starts an
			/// operand with no operator. Spaces outside operands are skipped and counted for the
			/// caret. For "&gt;=10&amp;&lt;20" the states run 0, 11, 1, 2, 0, 10, 1, 2.
			/// </summary>
			private string ParseFormat(bool lCheck, string sValue, ParseOperantDelegate procParseOperant, ref int iRemovedChars, ref ParseError err)
			{
				ParseOperator iCurrentOperator = ParseOperator.None;
				int state = 0;
				int i = 0;
				StringBuilder sb = new StringBuilder();
				while (i < sValue.Length)
				{
					char c = sValue[i];
					switch (state)
					{
						case 0:
							if (c == '<')
							{
								iCurrentOperator = (iCurrentOperator & ~ParseOperator.OperatorMask) | ParseOperator.Lower;
								state = 10;
								i++;
							}
							else if (c == '>')
							{
								iCurrentOperator = (iCurrentOperator & ~ParseOperator.OperatorMask) | ParseOperator.Greater;
								state = 11;
								i++;
							}
							else if (c == '=')
							{
								iCurrentOperator = (iCurrentOperator & ~ParseOperator.OperatorMask) | ParseOperator.Equal;
								state = 1;
								i++;
							}
							else if (c == ' ')
								ParseRemoveChar(i++, ref iRemovedChars);
							else
								state = 1;
							break;
						case 1:
							AppendOperants(lCheck, sValue, procParseOperant, ref iRemovedChars, ref err, ref iCurrentOperator, ref i, sb);
							state = 2;
							break;
						case 2:
							if (c == '&')
							{
								state = 0;
								i++;
								iCurrentOperator = iCurrentOperator & ~ParseOperator.LogicMask | ParseOperator.And;
							}
							else if (c == '|')
							{
								state = 0;
								i++;
								iCurrentOperator = iCurrentOperator & ~ParseOperator.LogicMask | ParseOperator.Or;
							}
							else if (c == ' ')
								ParseRemoveChar(i++, ref iRemovedChars);
							else
							{
								// Any other character after an operand clears the pending logic
								// bit and re-enters state 0. For "10<20" on Amount, check mode
								// keeps "10<20", and filter mode gives "Amount = 10 OR Amount <
								// 20".
								iCurrentOperator = iCurrentOperator & ~ParseOperator.LogicMask;
								state = 0;
							}
							break;
						case 10:
							if (c == '=')
							{
								iCurrentOperator = (iCurrentOperator & ~ParseOperator.OperatorMask) | ParseOperator.LowerOrEqual;
								i++;
								state = 1;
							}
							else if (c == '>')
							{
								iCurrentOperator = (iCurrentOperator & ~ParseOperator.OperatorMask) | ParseOperator.Unequal;
								i++;
								state = 1;
							}
							else
								state = 1;
							break;
						case 11:
							if (c == '=')
							{
								iCurrentOperator = (iCurrentOperator & ~ParseOperator.OperatorMask) | ParseOperator.GreaterOrEqual;
								i++;
								state = 1;
							}
							else
								state = 1;
							break;
					}
				}
				// append rest operant
				if (iCurrentOperator != ParseOperator.None)
					AppendOperants(lCheck, sValue, procParseOperant, ref iRemovedChars, ref err, ref iCurrentOperator, ref i, sb);

				// Ok
				return sb.ToString();
			} // func ParseFormat
			#endregion

			#region -- CheckFormat --
			/// <summary>
			/// Rewrites the box with the cleaned text and keeps the caret at the same logical
			/// place. Must run inside the OnTextChanged guard, since assigning Text re-enters
			/// OnTextChanged.
			/// </summary>
			private void CheckFormat(ParseOperantDelegate procParseOperant)
			{
				int iRemovedChars = 0;
				ParseError err = new ParseError();
				err.Clear();

				// update Format
				string sNew = ParseFormat(true, Text, procParseOperant, ref iRemovedChars, ref err);

				// correct cursor
				int iNewCursor = SelectionStart - iRemovedChars;

				// update text
				Text = sNew;
				SelectionStart = iNewCursor;
			} // proc CheckFormat
			#endregion

			#region -- GetFilter --
			/// <summary>
			/// Errors do not stop the filter: failed operands contribute nothing, and the remaining
			/// ones are still returned while a balloon tip shows the first error. A clean parse
			/// hides any earlier tip.
			/// </summary>
			private string GetFilter(ParseOperantDelegate procParseOperant)
			{
				int iRemovedChars = 0;
				ParseError err = new ParseError();
				err.Clear();

				// filter erzeugen
				string sFilter = ParseFormat(false, Text, procParseOperant, ref iRemovedChars, ref err);

				if (err.IsEmpty)
				{
					HideToolTip();
					return sFilter;
				}
				else
				{
					ShowToolTip(err.Text, Resources.rsBrowserInvalidFilter, TwTextBoxBalloonTipIcon.Info);
					return sFilter;
				}
			} // func GetFilter
			#endregion

			#region -- ReparseFilter --
			/// <summary>
			/// Turns a row filter made of "column op value" terms joined by AND or OR back into box
			/// syntax; for example, "Amount &gt;= 10 AND Amount &lt; 20" gives
			/// "&gt;=10&amp;&lt;20". Every term must name this column, values between '#' are taken
			/// as dates, and a lone "=" is dropped because a bare operand means equal. Reaching the
			/// end of the text in START or END sets the state to -1, which ends the loop and counts
			/// as complete; any other state left after the loop throws.
			/// </summary>
			private void ReparseFilter(string sFilter, ReparseFilterOperantDelegate procReparseOperant)
			{
				const int START = 0;
				const int COLUMNID = 1;
				const int FIRSTEXPRESSION = 10;
				const int SECONDEXPRESSION = 11;
				const int FIRSTVALUE = 20;
				const int FIRSTSTRING = 21;
				const int FIRSTDATE = 22;
				const int END = 30;
				const int ENDAN = 31;
				const int ENDAND = 32;
				const int ENDOR = 33;
				const int ERROR = -1;

				int state = START;
				int iColumnName = -1;
				int iStartValue = -1;
				int i = 0;

				StringBuilder sb = new StringBuilder();
				// The loop runs one step past the last character and reads '\0' there, so states
				// waiting for a terminator see the end of the text.
				while (i <= sFilter.Length && state > ERROR)
				{
					char c = i < sFilter.Length ? sFilter[i] : '\0';

					switch (state)
					{
						case START:
							if (c == ' ')
								i++;
							else if (char.IsLetterOrDigit(c))
							{
								iColumnName = i;
								state = COLUMNID;
							}
							else if (c == '\0')
								state = ERROR;
							else
								throw new ArgumentException(string.Format("Ungültiges Zeichen bei {0}", i));
							break;

						case COLUMNID:
							if (char.IsLetterOrDigit(c))
								i++; // walk until end identifier
							else
							{
								string sColumnName = sFilter.Substring(iColumnName, i - iColumnName);
								if (string.Compare(sColumnName, Header.DataPropertyName, true) == 0)
									state = FIRSTEXPRESSION;
								else
									throw new ArgumentException(string.Format("Ungültiger Operant '{0}'.", sColumnName));
							}
							break;

						case FIRSTEXPRESSION:
							switch (c)
							{
								case ' ':
									i++;
									break;
								case '<':
								case '>':
									i++;
									sb.Append(c);
									state = SECONDEXPRESSION;
									break;
								case '=':
									i++;
									state = FIRSTVALUE;
									break;
								default:
									throw new ArgumentException(string.Format("Operator fehlt bei {0}", i));
							}
							break;

						case SECONDEXPRESSION:
							if (c == '=' || c == '>')
							{
								i++;
								sb.Append(c);
							}
							state = FIRSTVALUE;
							break;

						case FIRSTVALUE:
							if (c == ' ')
								i++;
							else if (c == '#')
							{
								i++;
								iStartValue = i;
								state = FIRSTDATE;
							}
							else
							{
								iStartValue = i;
								state = FIRSTSTRING;
							}
							break;

						case FIRSTSTRING:
							if (c == ' ' || c == '\0')
							{
								// Unquoted values end at the next space or at the end of the text.
								sb.Append(procReparseOperant(sFilter, iStartValue, i, ReparseOperant.Normal));
								state = END;
							}
							else
								i++;
							break;

						case FIRSTDATE:
							if (c == '#')
							{
								sb.Append(procReparseOperant(sFilter, iStartValue, i, ReparseOperant.Normal));
								i++;
								state = END;
							}
							else
								i++;
							break;

						case END:
							if (c == ' ')
							{
								i++;
							}
							else if (c == '\0')
							{
								state = ERROR;
							}
							else if (c == 'A' || c == 'a')
							{
								i++;
								state = ENDAN;
							}
							else if (c == 'O' || c == 'o')
							{
								i++;
								state = ENDOR;
							}
							else
								throw new ArgumentException("Logischen Operator erwartet.");
							break;
						case ENDAN:
							if (c == 'N' || c == 'n')
							{
								i++;
								state = ENDAND;
							}
							else
								throw new ArgumentException("Logischen Operator erwartet.");
							break;
						case ENDAND:
							if (c == 'D' || c == 'd')
							{
								sb.Append('&');
								i++;
								state = START;
							}
							else
								throw new ArgumentException("Logischen Operator erwartet.");
							break;
						case ENDOR:
							if (c == 'R' || c == 'r')
							{
								sb.Append('|');
								i++;
								state = START;
							}
							else
								throw new ArgumentException("Logischen Operator erwartet.");
							break;

						default:
							throw new InvalidOperationException("State");
					}
				}

				if (state > ERROR)
					throw new ArgumentException("Ungültiger Abschluss.");
				else
					SetFilterText(sb);
			} // proc ReparseFilter

			/// <summary>
			/// Shows any parse or value error in a message box naming sType. The box text is
			/// unchanged, since SetFilterText runs only after a complete parse.
			/// </summary>
			private void ReparseFilter(string sType, string sFilter, ReparseFilterOperantDelegate procReparseOperant)
			{
				try
				{
					ReparseFilter(sFilter, procReparseOperant);
				}
				catch (Exception e)
				{
					MessageBox.Show(string.Format(Resources.rsBrowserFilterError, sType, e.Message), Resources.rsError);
				}
			} // proc ReparseFilter

			/// <summary>
			/// Sets the text with the guard flag raised, so OnTextChanged neither reformats it nor
			/// raises FilterChanged; this keeps text restored from the row filter from writing the
			/// row filter again.
			/// </summary>
			private void SetFilterText(StringBuilder sb)
			{
				lInOnTextChanged = true;
				try
				{
					Text = sb.ToString();
				}
				finally
				{
					lInOnTextChanged = false;
				}
			} // proc SetFilterText
			#endregion

			#endregion

			#region -- Text ---------------------------------------------------------------

			#region -- StringExpression --
			private string StringExpression
			{
				get
				{
					// Always a prefix match: box text "Ab" on column Name gives "Name like 'Ab%'",
					// with the text escaped by TwBrowser.EscapeForFilter.
					return string.Format("{0} like '{1}%'", Header.DataPropertyName, TwBrowser.EscapeForFilter(Text));
				} // get
				set
				{
					// Accepts only "column like '...'" for this column and rebuilds the box text.
					// '%' becomes '*', a bracketed character such as "[%]" is copied literally,
					// the closing quote ends the scan, and one trailing '*' is dropped because the
					// getter adds '%' again. For example, "Name like 'A[%]b%'" gives "A%b".
					// Anything else clears the box.
					int i = value.IndexOf('\'');
					string sField = Header.DataPropertyName;
					if (i > 0 && value.StartsWith(sField, StringComparison.CurrentCultureIgnoreCase) && string.Compare(value.Substring(sField.Length, i - sField.Length).Trim(), "like", true) == 0)
					{
						StringBuilder sb = new StringBuilder();
						int iStr = 0;
						// States 0 and 1 copy characters, 2 copies the character after '[', and 3
						// skips the ']' that follows it.
						for (++i; i < value.Length; i++)
						{
							if (iStr == 0)
							{
								if (value[i] == '%')
								{
									sb.Append('*');
									iStr = 1;
								}
								else if (value[i] == '[')
									iStr = 2;
								else if (value[i] == '\'')
									break;
								else
								{
									sb.Append(value[i]);
									iStr = 1;
								}
							}
							else if (iStr == 1)
							{
								if (value[i] == '[')
									iStr = 2;
								else if (value[i] == '%')
									sb.Append('*');
								else if (value[i] == '\'')
									break;
								else
									sb.Append(value[i]);
							}
							else if (iStr == 2)
							{
								sb.Append(value[i]);
								iStr = 3;
							}
							else if (iStr == 3)
								iStr = 1;
							else
								throw new InvalidOperationException();
						}

						if (sb.Length > 0 && sb[sb.Length - 1] == '*')
							sb.Remove(sb.Length - 1, 1);

						SetFilterText(sb);
					}
					else
						Text = "";
				} // set
			} // StringExpression
			#endregion

			#region -- NumExpression --
			/// <summary>
			/// Check mode keeps an optional leading minus, digits, group separators and one decimal
			/// separator, stops at the next operator or logic character, and drops everything else.
			/// Filter mode takes the text up to the next such character, removes group separators
			/// and writes a comparison with invariant formatting; for example, "&gt;10" on Amount
			/// gives "Amount &gt; 10".
			/// </summary>
			private string ParseNumber(bool lCheck, ref int i, string sValue, ref int iRemovedChars, ParseOperator iCurrentOperator, ref ParseError err)
			{
				StringBuilder sbNum = new StringBuilder(sValue.Length);
				if (lCheck)
				{
					if (i < sValue.Length)
					{
						char cFirst = sValue[i];
						if (cFirst == '-')
						{
							i++;
							sbNum.Append(cFirst);
						}
					}

					char c;
					int iEnd = sValue.IndexOfAny(new char[] { '|', '&', '<', '=', '>' }, i); // end of number
					if (iEnd == -1)
						iEnd = sValue.Length;

					bool lHasDecimalPoint = false;
					// The decimal separator kept is the last one in the operand or the one just
					// typed left of the caret. With '.' as separator, typing '.' after "1" in
					// "12.34" gives "1.2.34" with the caret at 2; the new point at index 1 is kept
					// and the old one at 3 is removed, leaving "1.234".
					int iLastDecimalPoint = iEnd > 0 ? sValue.LastIndexOf(Procs.NumberDecimalSep, iEnd - 1) : -1;

					while (i < sValue.Length)
					{
						c = sValue[i];
						if (c == Procs.NumberDecimalSep)
						{
							if (lHasDecimalPoint || !(iLastDecimalPoint == i || i == SelectionStart - 1))
								ParseRemoveChar(i, ref iRemovedChars);
							else
							{
								sbNum.Append(c);
								lHasDecimalPoint = true;
							}
						}
						else if ("0123456789".IndexOf(c) >= 0)
							sbNum.Append(c);
						else if (c == Procs.NumberGroupSep)
							sbNum.Append(c);
						else if ("<=>&|".IndexOf(c) >= 0)
							return sbNum.ToString();
						else
							ParseRemoveChar(i, ref iRemovedChars);
						i++;
					}
					return sbNum.ToString();
				}
				else
				{
					string sNumber;

					int iEnd = sValue.IndexOfAny(new char[] { '|', '&', '<', '=', '>' }, i);
					if (iEnd == -1)
					{
						sNumber = sValue.Substring(i);
						i = sValue.Length;
					}
					else
					{
						sNumber = sValue.Substring(i, iEnd - i);
						i = iEnd;
					}

					sNumber = sNumber.Replace(new string(Procs.NumberGroupSep, 1), "");
					// empty = all
					if (sNumber == string.Empty)
					{
						if (iCurrentOperator == ParseOperator.Equal)
							return string.Format("isnull({0}, {1}) = {1}", Header.DataPropertyName, int.MinValue);
						else
							return string.Format("isnull({0}, {1}) <> {1}", Header.DataPropertyName, int.MinValue);
					}
					decimal iNum;
					if (decimal.TryParse(sNumber, NumberStyles.Number, CultureInfo.CurrentCulture.DateTimeFormat, out iNum))
					{
						string sFormat;

						// No operator counts as equal, so a bare "10" gives "Amount = 10".
						if (iCurrentOperator == ParseOperator.Equal || iCurrentOperator == ParseOperator.None)
							sFormat = "{0} = {1}";
						else if (iCurrentOperator == ParseOperator.Unequal)
							sFormat = "{0} <> {1}";
						else if (iCurrentOperator == ParseOperator.Lower)
							sFormat = "{0} < {1}";
						else if (iCurrentOperator == ParseOperator.LowerOrEqual)
							sFormat = "{0} <= {1}";
						else if (iCurrentOperator == ParseOperator.Greater)
							sFormat = "{0} > {1}";
						else if (iCurrentOperator == ParseOperator.GreaterOrEqual)
							sFormat = "{0} >= {1}";
						else
							return string.Empty;

						return string.Format(CultureInfo.InvariantCulture, sFormat, Header.DataPropertyName, iNum);
					}

					// The error position is the end of the failed operand, since i has already
					// moved past it.
					err.Set(i, Resources.rsBrowserInvalidNumFilter);
					return string.Empty;
				}
			} // func ParseNumber

			/// <summary>
			/// Row filters hold numbers in invariant form, so '.' is replaced with the local
			/// decimal separator for display.
			/// </summary>
			private string ReparseNumber(string sFilter, int iStart, int iEnd, ReparseOperant iOperant)
			{
				if (iOperant == ReparseOperant.Normal)
					return sFilter.Substring(iStart, iEnd - iStart).Replace('.', Procs.NumberDecimalSep);
				else
					throw new NotSupportedException();
			} // proc ReparseNumber

			private string NumExpression
			{
				get
				{
					return GetFilter(new ParseOperantDelegate(ParseNumber));
				} // get
				set
				{
					ReparseFilter("Number", value, new ReparseFilterOperantDelegate(ReparseNumber));
				} // set
			} // NumExpression
			#endregion

			#region -- DateExpression --
			/// <summary>
			/// Check mode keeps only digits and the culture's date separator and stops at operator
			/// or logic characters. Filter mode parses the operand with the current culture and
			/// compares whole days.
			/// </summary>
			private string ParseDate(bool lCheck, ref int i, string sValue, ref int iRemovedChars, ParseOperator iCurrentOperator, ref ParseError err)
			{
				StringBuilder sbDate = new StringBuilder(sValue.Length);
				if (lCheck)
				{
					string sOperant = "0123456789" + CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator;

					while (i < sValue.Length)
					{
						char c = sValue[i];
						if (sOperant.IndexOf(c) >= 0)
							sbDate.Append(c);
						else if ("<=>&|".IndexOf(c) >= 0)
							return sbDate.ToString();
						else
							ParseRemoveChar(i, ref iRemovedChars);
						i++;
					}
					return sbDate.ToString();
				}
				else
				{
					// get operand
					string sDateString;

					int iEnd = sValue.IndexOfAny(new char[] { '|', '&', '<', '=', '>' }, i);
					if (iEnd == -1)
					{
						sDateString = sValue.Substring(i);
						i = sValue.Length;
					}
					else
					{
						sDateString = sValue.Substring(i, iEnd - i);
						i = iEnd;
					}

					// empty is null
					if (sDateString == "0" || sDateString == string.Empty)
					{
						if (iCurrentOperator == ParseOperator.Equal)
							return string.Format("isnull({0}, #01/01/01#) = #01/01/01#", Header.DataPropertyName);
						else
							return string.Format("isnull({0}, #01/01/01#) <> #01/01/01#", Header.DataPropertyName);
					}
					DateTime dt;
					// Each date covers its whole day: "=" becomes the range from midnight to the
					// next midnight, "<=" becomes "< next day" and ">" becomes ">= next day", so
					// times in the data never split a day. Dates are written between '#' with
					// invariant formatting.
					if (DateTime.TryParse(sDateString, out dt))
					{
						if (iCurrentOperator == ParseOperator.Equal || iCurrentOperator == ParseOperator.None)
							return string.Format(CultureInfo.InvariantCulture.DateTimeFormat, "({0} >= #{1}# AND {0} < #{2}#)", Header.DataPropertyName, dt, dt.AddDays(1));
						else if (iCurrentOperator == ParseOperator.Unequal)
							return string.Format(CultureInfo.InvariantCulture.DateTimeFormat, "({0} < #{1}# OR {0} >= #{2}#)", Header.DataPropertyName, dt, dt.AddDays(1));
						else if (iCurrentOperator == ParseOperator.Lower)
							return string.Format(CultureInfo.InvariantCulture.DateTimeFormat, "{0} < #{1}#", Header.DataPropertyName, dt);
						else if (iCurrentOperator == ParseOperator.LowerOrEqual)
							return string.Format(CultureInfo.InvariantCulture.DateTimeFormat, "{0} < #{1}#", Header.DataPropertyName, dt.AddDays(1));
						else if (iCurrentOperator == ParseOperator.Greater)
							return string.Format(CultureInfo.InvariantCulture.DateTimeFormat, "{0} >= #{1}#", Header.DataPropertyName, dt.AddDays(1));
						else if (iCurrentOperator == ParseOperator.GreaterOrEqual)
							return string.Format(CultureInfo.InvariantCulture.DateTimeFormat, "{0} >= #{1}#", Header.DataPropertyName, dt);
						else
							return string.Empty;
					}

					err.Set(i, Resources.rsBrowserInvalidDateFilter);
					return string.Empty;
				}
			} // func ParseDate

			/// <summary>
			/// Dates in a row filter are read with the invariant culture and shown in the current
			/// culture's short date pattern, the form ParseDate accepts.
			/// </summary>
			private string ReparseDate(string sFilter, int iStart, int iEnd, ReparseOperant iOperant)
			{
				if (iOperant == ReparseOperant.Normal)
				{
					DateTime dt;
					string sDate = sFilter.Substring(iStart, iEnd - iStart).Trim();
					if (DateTime.TryParse(sDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
						return dt.ToString("d");
					else
						throw new FormatException(string.Format("Datum nicht erkannt bei {0} '{1}'", iStart, sDate));
				}
				else
					throw new NotSupportedException();
			} // proc ReparseDate

			private string DateExpression
			{
				get
				{
					return GetFilter(new ParseOperantDelegate(ParseDate));
				} // get
				set
				{
					ReparseFilter("Date", value, new ReparseFilterOperantDelegate(ReparseDate));
				} // set
			} // DateExpression
			#endregion

			#region -- FilterExpression ---------------------------------------------------

			#region -- FilterExpression --
			public string FilterExpression
			{
				get
				{
					// Empty text means no filter and hides any error tip; an Unknown type also
					// falls through to an empty expression.
					if (Header == null || Header.Column == null || Text == string.Empty)
					{
						HideToolTip();
						return String.Empty;
					}

					switch (iFilterType)
					{
						case FilterType.Text:
							return StringExpression;
						case FilterType.Number:
							return NumExpression;
						case FilterType.DateTime:
							return DateExpression;
					}

					return string.Empty;
				} // get
				set
				{
					// An empty value clears the text through OnTextChanged, so if the text
					// changes, FilterChanged fires and the owner removes this column's part of the
					// row filter. Other values are reparsed into the text without raising the
					// event.
					if (value == string.Empty)
						Text = "";
					else
					{
						switch (iFilterType)
						{
							case FilterType.Text:
								StringExpression = value;
								break;
							case FilterType.Number:
								NumExpression = value;
								break;
							case FilterType.DateTime:
								DateExpression = value;
								break;
						}
					}
				} // set
			} // FilterExpression
			#endregion

			#endregion

			#endregion

			#region -- Properties ---------------------------------------------------------

			#region -- Header --
			public TwBrowserColumnFilterHeaderCell Header
			{
				get { return oOwner; }
				set { oOwner = value; }
			} // prop Header
			#endregion

			#region -- ITwBrowserFilterControl --
			/// <summary>
			/// These members forward to the control's own Control members; explicit implementation
			/// keeps them separate from the inherited ones.
			/// </summary>
			event EventHandler ITwBrowserFilterControl.GotFocus
			{
				add { GotFocus += value; }
				remove { GotFocus -= value; }
			} // event GotFocus

			event EventHandler ITwBrowserFilterControl.LostFocus
			{
				add { LostFocus += value; }
				remove { LostFocus -= value; }
			} // event LostFocus

			bool ITwBrowserFilterControl.Focus()
			{
				return Focus();
			} // func Focus

			Rectangle ITwBrowserFilterControl.Bounds
			{
				set { Bounds = value; }
			} // set Bounds

			Control ITwBrowserFilterControl.Parent
			{
				get { return Parent; }
				set { Parent = value; }
			} // set Parent

			bool ITwBrowserFilterControl.Visible
			{
				get { return Visible; }
				set { Visible = value; }
			} // set Visible
			#endregion

			#endregion

			/// <summary>
			/// Column value types that Rebind treats as numbers.
			/// </summary>
			private static readonly Type[] caNumTypes =
				new Type[] { typeof(byte), typeof(short), typeof(int), typeof(long),
				typeof(sbyte), typeof(ushort), typeof(uint), typeof(ulong),
				typeof(float), typeof(double), typeof(decimal) };
			private TwBrowserColumnFilterHeaderCell oOwner;
			private FilterType iFilterType;
			/// <summary>
			/// Set while the control changes its own text, telling OnTextChanged to skip
			/// reformatting and FilterChanged.
			/// </summary>
			private bool lInOnTextChanged = false;
		} // class TwGridColumnFilterTextBox
		#endregion

		#endregion

		#region -- Konstruktor/Destruktor -------------------------------------------

		#region -- Konstruktor/Destruktor --
		/// <summary>
		/// Only the panel is created here; the filter control is attached in OnDataGridViewChanged
		/// once the cell joins a grid.
		/// </summary>
		public TwBrowserColumnFilterHeaderCell()
			: base()
		{
			oFilterPanel = new TwGridColumnFilterPanel();
			oFilterPanel.Paint += new PaintEventHandler(oFilterPanel_Paint);
		} // ctor
		#endregion

		#endregion

		#region -- Headerpaint ------------------------------------------------------

		#region -- AdjustFilterControl --
		/// <summary>
		/// Places the filter panel under the header at the given horizontal range and sizes the
		/// control inside it. For example, iLeft -30 and iWidth 100 (a column scrolled partly out
		/// on the left) give left 0 and width 70; the width is then cut at the right edge of the
		/// grid's display rectangle. Bounds are reapplied only when left or width changed.
		/// </summary>
		public void AdjustFilterControl(int iLeft, int iWidth)
		{
			if (!Browser.FilterVisible)
			{
				oFilterPanel.Visible = false;
				oFilterPanel.Width = 0;
				return;
			}

			if (iLeft < 0)
			{
				iWidth += iLeft;
				iLeft = 0;
			}

			if (iLeft + iWidth > DataGridView.DisplayRectangle.Right)
				iWidth = DataGridView.DisplayRectangle.Right - iLeft;

			if (iWidth <= 0 || !Visible)
			{
				oFilterPanel.Visible = false;
				oFilterPanel.Width = 0;
			}
			else
			{
				// The panel's parent is the browser, not the grid, so its top is the grid's offset
				// inside the browser plus the header height.
				int iTop = DataGridView.Location.Y;
				Rectangle rect = new Rectangle(iLeft + Browser.Padding.Left, iTop + Browser.HeaderHeight, iWidth, Browser.FilterHeight);

				if (rect.Left != oFilterPanel.Left || rect.Width != oFilterPanel.Width)
				{
					oFilterPanel.Bounds = rect;

					// The control is inset 3 pixels in the first visible column and 4 in the
					// others, which keeps it clear of the line at x=0 that oFilterPanel_Paint
					// draws for those columns. It is centered by font height: a 20-pixel filter
					// row and a 13-pixel font give a top of 3.
					rect.X = ColumnIndex == DataGridView.FirstDisplayedScrollingColumnIndex ? 3 : 4;
					rect.Y = (rect.Height - oFilterCtrl.Font.Height) / 2;
					rect.Width -= rect.X;
					rect.Height = oFilterCtrl.Font.Height;

					// A strip narrower than 5 pixels shows only the panel.
					if (rect.Width < 5)
						oFilterCtrl.Visible = false;
					else
					{
						oFilterCtrl.Bounds = rect;
						if (!oFilterCtrl.Visible)
							oFilterCtrl.Visible = true;
					}

					// A newly shown panel paints itself; one already visible is invalidated so its
					// lines follow the new size.
					if (!oFilterPanel.Visible)
					{
						oFilterPanel.Visible = true;
					}
					else
					{
						oFilterPanel.Invalidate();
					}
				}
			}
		} // proc AdjustFilterControl
		#endregion

		#region -- OnDataGridViewChanged --
		/// <summary>
		/// Runs when the cell joins, leaves or moves between grids. DataGridView already points at
		/// the new grid here, so the previous one is kept in oDataSourceGrid to remove the old
		/// DataSourceChanged handler.
		/// </summary>
		protected override void OnDataGridViewChanged()
		{
			base.OnDataGridViewChanged();

			if (oDataSourceGrid != null)
			{
				oDataSourceGrid.DataSourceChanged -= new EventHandler(DataGridView_DataSourceChanged);
				oDataSourceGrid = null;
			}

			if (Browser == null)
				oFilterPanel.Parent = null;
			else
			{
				// The browser may supply its own control; otherwise the default text box is used.
				// The control stays hidden until AdjustFilterControl gives it room.
				oFilterCtrl = Browser.AttachFilterControl(this);
				if (oFilterCtrl == null)
					oFilterCtrl = new TwGridColumnFilterTextBox();
				oFilterCtrl.Header = this;
				oFilterCtrl.Parent = oFilterPanel;
				oFilterCtrl.Visible = false;
				oFilterCtrl.FilterChanged += new EventHandler(oFilterCtrl_FilterChanged);
				oFilterCtrl.GotFocus += new EventHandler((sender, e) => UpdateBackgroundColor(true));
				oFilterCtrl.LostFocus += new EventHandler((sender, e) => UpdateBackgroundColor(false));

				oFilterPanel.Parent = Browser;
				oFilterPanel.BringToFront();
				// Puts the panel after all columns in tab order.
				oFilterPanel.TabIndex = DataGridView.ColumnCount;

				UpdateBackgroundColor(false);
				// A data source change rebinds the control to the column's value type and reloads
				// its text from the row filter.
				DataGridView.DataSourceChanged += new EventHandler(DataGridView_DataSourceChanged);
				oDataSourceGrid = DataGridView;
			}
		} // proc OnDataGridViewChanged
		#endregion

		#region -- UpdateBackgroundColor --
		/// <summary>
		/// Panel and control share one color so the filter cell looks like a single field: the
		/// window color while focused, otherwise TwColors.GetAlphaBlendedColor of white and the
		/// control color.
		/// </summary>
		private void UpdateBackgroundColor(bool lIsFocused)
		{
			oFilterCtrl.BackColor = oFilterPanel.BackColor =
				lIsFocused ?
					SystemColors.Window :
					TwColors.GetAlphaBlendedColor(Color.White, SystemColors.Control, 30);
		} // proc UpdateBackgroundColor
		#endregion

		#region -- Paint --
		/// <summary>Zeichnet den Header.</summary>
		/// <param name="g">Grafisches Interface.</param>
		/// <param name="clipBounds">InvalidationsRect</param>
		/// <param name="cellBounds">Bereich in dem gezeichnet werden darf.</param>
		/// <param name="rowIndex">Zu zeichnende Zeile</param>
		/// <param name="dataGridViewElementState">Welche Elemente sollen gezeichnet werden.</param>
		/// <param name="paintParts">Zu zeichnende Elemente.</param>
		protected override void Paint(System.Drawing.Graphics g, System.Drawing.Rectangle clipBounds, System.Drawing.Rectangle cellBounds, int rowIndex, DataGridViewElementStates dataGridViewElementState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
		{
			// The renderer is created once and reused; without visual styles it stays null and
			// TwGridHeaderPaint.BackGround receives null. At the end, a cell painted to the right
			// of its panel's current left edge makes the browser realign all filter controls.
			if (Application.RenderWithVisualStyles && renderer == null)
			{
				renderer = new VisualStyleRenderer(VisualStyleElement.Header.Item.Normal);
			}

			Rectangle rect = cellBounds;
			// With the filter row shown, header drawing stops at HeaderHeight so the panel area
			// below is not painted over.
			if (Browser.FilterVisible)
				rect.Height = Browser.HeaderHeight;

			if ((paintParts & DataGridViewPaintParts.Background) == DataGridViewPaintParts.Background)
				TwGridHeaderPaint.BackGround(g, renderer, rect);

			if ((paintParts & DataGridViewPaintParts.Border) == DataGridViewPaintParts.Border)
				TwGridHeaderPaint.Borders(g, rect, DataGridView, ColumnIndex);

			if (ColumnIndex != -1 && (paintParts & DataGridViewPaintParts.ContentForeground) == DataGridViewPaintParts.ContentForeground)
			{
				// In the first column, when the filter button is visible, the caption moves by the
				// button width, less the row header width when row headers are shown.
				if (ColumnIndex == 0 && Browser.FilterButton.Visible)
				{
					int iDelta = Browser.FilterButton.Width;
					if (Browser.View.RowHeadersVisible)
						iDelta -= Browser.View.RowHeadersWidth;
					rect.X += iDelta;
					rect.Width -= iDelta;
				}
				TwGridHeaderPaint.Foreground(g, rect, DataGridView, ColumnIndex);
			}

			// Positioniere den Filtercontrol
			if (Browser.FilterVisible && oFilterPanel.Visible && cellBounds.Left > oFilterPanel.Left)
				Browser.AdjustFilterControls();
		} // proc Paint
		#endregion

		#endregion

		#region -- Interface --------------------------------------------------------

		#region -- ParseFilterExpression --
		/// <summary>
		/// Reads this column's part of the browser's row filter into the control. When
		/// TwBrowser.GetFilterPosition reports a match for "( " plus the column name, the substring
		/// drops two characters at the start and one at the end, matching the form
		/// UpdateFilterString writes: "( Amount &gt; 10)" yields "Amount &gt; 10".
		/// </summary>
		internal void ParseFilterExpression()
		{
			int iStart;
			int iLength;
			string sFilter;

			sFilter = FilterString;
			if (TwBrowser.GetFilterPosition(sFilter, "( " + DataPropertyName, out iStart, out iLength))
				oFilterCtrl.FilterExpression = sFilter.Substring(iStart + 2, iLength - 3);
		} // proc ParseFilterExpression
		#endregion

		#region -- UpdateFilterString --
		/// <summary>
		/// Replaces this column's part of the row filter. Parts starting with "( column", "(
		/// (column" or "( isnull(column" are passed to TwBrowser.RemoveFilter; these match the
		/// plain, date-range and null-test forms the text box produces. The current expression is
		/// then appended as "( expression)", with " and " when other parts remain. For example, "(
		/// Name like 'A%')" plus "&gt;10" on Amount gives "( Name like 'A%') and ( Amount &gt;
		/// 10)".
		/// </summary>
		private void UpdateFilterString()
		{
			string sFilter = FilterString.Trim();

			string sNewFilter = TwBrowser.RemoveFilter(
				TwBrowser.RemoveFilter(
				TwBrowser.RemoveFilter(sFilter, "( " + DataPropertyName), "( (" + DataPropertyName), "( isnull(" + DataPropertyName);
			// add new filter
			string sCurrentFilter = oFilterCtrl.FilterExpression.Trim();
			if (sCurrentFilter != string.Empty)
			{
				if (sNewFilter == string.Empty)
					sNewFilter = "( " + sCurrentFilter + ")";
				else
					sNewFilter += " and ( " + sCurrentFilter + ")";
			}

			FilterString = sNewFilter;
		} // proc UpdateFilterString
		#endregion

		#region -- ClearFilter --
		public void ClearFilter()
		{
			// Clearing goes through the FilterExpression setter, so FilterChanged removes this
			// column's part of the row filter.
			oFilterCtrl.FilterExpression = "";
		} // proc ClearFilter
		#endregion

		#endregion

		#region -- Properties -------------------------------------------------------

		#region -- Browser --
		/// <summary>Liefert den zugehörigen Browser.</summary>
		public TwBrowser Browser
		{
			get
			{
				// Null while the cell has no grid; otherwise the grid's parent cast to TwBrowser.
				return this.DataGridView != null ? (TwBrowser)this.DataGridView.Parent : null;
			} // get
		} // prop Browser
		#endregion

		#region -- DataPropertyName --
		public string DataPropertyName
		{
			get
			{
				if (Column != null)
					return Column.DataPropertyName;
				else
					return string.Empty;
			} // get
		} // prop DataPropertyName
		#endregion

		#region -- Column --
		public DataGridViewColumn Column
		{
			get
			{
				// ColumnIndex -1 is the grid's top-left header cell, which has no column.
				if (DataGridView == null || ColumnIndex == -1)
					return null;
				else
					return DataGridView.Columns[ColumnIndex];
			} // get
		} // prop Column
		#endregion

		#region -- FilterString --
		public string FilterString
		{
			get
			{
				if (Browser == null || Browser.DataView == null)
					return string.Empty;
				else
					return Browser.DataView.RowFilter;
			} // get
			// Any exception from assigning RowFilter, such as for an expression DataView rejects,
			// is swallowed and signaled with a short beep.
			set
			{
				if (Browser != null)
				{
					try
					{
						Browser.DataView.RowFilter = value;
					}
					catch (Exception)
					{
						Console.Beep(200, 200);
					}
				}
			} // set
		} // prop FilterString
		#endregion

		#region -- FilterControl --
		public ITwBrowserFilterControl FilterControl
		{
			get { return oFilterCtrl; }
		} // prop FilterControl
		#endregion

		#endregion

		#region -- Events -----------------------------------------------------------

		#region -- DataGridView_DataSourceChanged --
		private void DataGridView_DataSourceChanged(object sender, EventArgs e)
		{
			// Order matters: Rebind sets the filter type before the text is reloaded, since the
			// reparser is chosen by that type.
			oFilterCtrl.Rebind();
			ParseFilterExpression();
		} // event DataGridView_DataSourceChanged
		#endregion

		#region -- oFilterCtrl_FilterChanged --
		private void oFilterCtrl_FilterChanged(object sender, EventArgs e)
		{
			UpdateFilterString();
		} // event oFilterCtrl_FilterChanged
		#endregion

		#region -- oFilterPanel_Paint --
		/// <summary>
		/// Draws a left separator for every column except the first visible one, and a bottom line
		/// across the whole panel, in the browser caption color.
		/// </summary>
		private void oFilterPanel_Paint(object sender, PaintEventArgs e)
		{
			using (var pen = new Pen(TwColors.BrowserCaption))
			{
				if (ColumnIndex != DataGridView.FirstDisplayedScrollingColumnIndex)
					e.Graphics.DrawLine(pen, 0, 0, 0, oFilterPanel.Height - 2);
				e.Graphics.DrawLine(pen, 0, oFilterPanel.Height - 1, oFilterPanel.Width, oFilterPanel.Height - 1);
			}
		} // proc oFilterPanel_Paint
		#endregion

		#endregion

		/// <summary>
		/// Created on the first Paint when visual styles are on.
		/// </summary>
		private VisualStyleRenderer renderer;
		private TwGridColumnFilterPanel oFilterPanel;
		/// <summary>
		/// Either the browser's own control or the default text box; set in OnDataGridViewChanged
		/// and used by all filter handlers.
		/// </summary>
		private ITwBrowserFilterControl oFilterCtrl;
		/// <summary>
		/// Grid whose DataSourceChanged this cell subscribed to, so the handler can be removed when
		/// the cell changes grids.
		/// </summary>
		private DataGridView oDataSourceGrid;
	} // class TwBrowserColumnFilterHeaderCell

	#endregion
} // namespace RaldaRix.Core.Ctrls
