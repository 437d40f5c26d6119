/*
 * Extends ListBox with key-based selection through IKeyValueItem and with scrolling while a drag
 * hovers at the list's edges. During a drag, enter and over events call DragScroll, which compares
 * the item under the cursor with the last hover index. Hovering the top visible item starts a
 * timer that scrolls up; hovering the last visible one scrolls down; anything else stops it. The
 * timer ticks first after 1000 ms, then every 300 ms, moving TopIndex and the hover index
 * together. Leave and drop stop the timer and reset the hover index to -1. KeyValueItem supplies
 * the items, their display text and key lookup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using RaldaRix.Core.Stuff;

namespace RaldaRix.Core.Ctrls
{
  [ToolboxBitmap(typeof(TwListBox), "Imgs.ListBox.bmp")]
  public class TwListBox : ListBox
  {
    #region -- Event SelectedKeyValueChanged ------------------------------------------

    /// <summary>
    /// Raised after the base handler on every selected-index change, with empty event args.
    /// </summary>
    public event EventHandler SelectedKeyValueChanged;

    #endregion

    #region -- Dispose ----------------------------------------------------------------

    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);

      if (disposing)
      {
        // The scroll timer is null unless a drag scroll has started; it is released after the base
        // dispose.
        Procs.FreeAndNil(ref timerScroll);
      }
    } // proc Dispose

    #endregion

    #region -- Invalidate -------------------------------------------------------------

    /// <summary>
    /// An index outside 0..Count-1 is ignored; otherwise only that item's rectangle is repainted.
    /// </summary>
    public void Invalidate(int iIndex)
    {
      if ((iIndex >= 0 && iIndex < Items.Count))
        Invalidate(GetItemRectangle(iIndex));
    } // overr Invalidate

    #endregion

    protected override void OnSelectedIndexChanged(EventArgs e)
    {
      base.OnSelectedIndexChanged(e);

      // Löst das Event aus
      if (SelectedKeyValueChanged != null)
        SelectedKeyValueChanged(this, EventArgs.Empty);
    } // overr OnSelectedIndexChanged

    /// <summary>
    /// Item heights vary in OwnerDrawVariable mode, so no count is computed and -1 is returned.
    /// Example: a client height of 100 and an ItemHeight of 13 give 7.69, so lFull yields 8 (a
    /// partly shown item counts) and otherwise 7.
    /// </summary>
    public int GetVisibleCount(bool lFull)
    {
      if (DrawMode == DrawMode.OwnerDrawVariable)
      {
        return -1;
      }
      else
      {
				float fCount = (float)ClientSize.Height / (float)ItemHeight;

        if (lFull)
          return Convert.ToInt32(Math.Ceiling(fCount));
        else
          return Convert.ToInt32(Math.Floor(fCount));
      } // if
    } // func GetVisibleCount

    #region -- DragAndDrop ------------------------------------------------

    #region -- variablen --

    /// <summary>
    /// Created lazily by the first StartScrollTimer and kept for reuse afterwards.
    /// </summary>
    Timer timerScroll = null;
    /// <summary>
    /// -1 means no item is known to be under a drag; it is reset on drag enter, leave and drop.
    /// </summary>
    int iCurrentHoverIndex = -1;

    TwDragObject scollData;
    bool lTimerScrollDown;

    #endregion

    /// <summary>
    /// Returns -1 for a null value or when no item matches.
    /// </summary>
    public int IndexFromValue(object oValue)
    {
      return KeyValueItem.IndexFromKey(Items, oValue);
    } // func SelectedValue

    #region -- Scrolling --

    private void StartScrollTimer(TwDragObject data, bool lTimerScrollDown)
    {
      this.scollData = data;
      this.lTimerScrollDown = lTimerScrollDown;

      // Inialisiert den Timer
      if (timerScroll == null)
      {
        timerScroll = new System.Windows.Forms.Timer();
        timerScroll.Tick += new EventHandler(timerScroll_Tick);
      }

      // Disabling before enabling restarts the countdown, so the first tick comes a full 1000 ms
      // after the edge item is reached.
      timerScroll.Enabled = false;
      timerScroll.Interval = 1000;
      timerScroll.Enabled = true;
    } // proc StartScrollTimer

    /// <summary>
    /// Moving the hover index along with TopIndex keeps it equal to the item now under the still
    /// cursor, so the next DragScroll sees no change and does not restart the timer.
    /// </summary>
    private void timerScroll_Tick(object sender, EventArgs e)
    {
      if (lTimerScrollDown)
      {
        // Scrolling down stops once TopIndex + VisibleItems exceeds Count; scrolling up stops at
        // TopIndex 0.
        if (TopIndex + VisibleItems > Items.Count)
          this.timerScroll.Enabled = false;
        else
        {
          TopIndex += 1;
          iCurrentHoverIndex++;
        } // if
      }
      else
      {
        if (TopIndex == 0)
          timerScroll.Enabled = false;
        else
        {
          TopIndex -= 1;
          iCurrentHoverIndex--;
        } // if
      } // if

      // After the first, slower tick, scrolling repeats faster.
      if (timerScroll.Interval == 1000)
        timerScroll.Interval = 300;
    } // proc timerScroll_Tick

    /// <summary>
    /// Only pauses the timer; the instance stays for the next drag.
    /// </summary>
    private void ClearScrollTimer()
    {
      if (timerScroll == null)
        return;

      timerScroll.Enabled = false;
    } // proc ClearScrollTimer
    
    private void DragScroll(DragEventArgs drgevent)
    {
      // Eigene Feststellung des LBIndexFromPoint: 
      Point pt = PointToClient(new Point(drgevent.X, drgevent.Y));
      int iItemIndex = IndexFromPoint(pt);

      // Prüft ob die Liste des Timers geändert werden muss.
      if (iItemIndex != iCurrentHoverIndex)
      {
        iCurrentHoverIndex = iItemIndex;

        // Example: with TopIndex 5 and VisibleItems 8, index 5 scrolls up, index 12 or more
        // scrolls down, and 6..11 stop scrolling.
        if (iCurrentHoverIndex == TopIndex)
          StartScrollTimer(drgevent.Data.GetData(typeof(TwDragObject)) as TwDragObject, false);
        else if (iCurrentHoverIndex >= TopIndex + VisibleItems - 1)
          StartScrollTimer(drgevent.Data.GetData(typeof(TwDragObject)) as TwDragObject, true);
        else
          ClearScrollTimer();
      } // if iItemIndex
    } // proc DragScroll

    #endregion
    #region -- Override Drag&Drop Events --

    protected override void OnDragEnter(DragEventArgs drgevent)
    {
      // Resetting first makes DragScroll treat the entry position as a change.
      iCurrentHoverIndex = -1;

      DragScroll(drgevent);

      base.OnDragEnter(drgevent);
    } // proc OnDragEnter

    protected override void OnDragOver(DragEventArgs drgevent)
    {
      DragScroll(drgevent);

      base.OnDragOver(drgevent);
    } // proc OnDragOver

    protected override void OnDragLeave(EventArgs e)
    {
      base.OnDragLeave(e);

      ClearScrollTimer();

      iCurrentHoverIndex = -1;
    } // proc OnDragLeave

    protected override void OnDragDrop(DragEventArgs drgevent)
    {
      base.OnDragDrop(drgevent);

      ClearScrollTimer();

      iCurrentHoverIndex = -1;
    } // proc OnDragDrop

    #endregion
    #endregion

    #region -- Properties -------------------------------------------------------------

		#region -- Browsable(false) SelectedKeyValue --
		[Browsable(false)]
		[Bindable(true)]
		public object SelectedKeyValue
		{
			get
			{
				// Returns the Key for an IKeyValueItem, the item itself otherwise, and null when
				// nothing is selected.
				if (SelectedIndex != -1)
				{
					object oSelectedItem = Items[SelectedIndex];
					IKeyValueItem kviSelectedItem = oSelectedItem as IKeyValueItem;

					if (kviSelectedItem != null)
						return kviSelectedItem.Key;
					else
						return oSelectedItem;
				}
				else
					return null;
			}
			set
			{
				// A value that matches no item yields -1, which clears the selection.
				SelectedIndex = IndexFromValue(value);
			} // set
		} // prop SelectedValue

		#endregion

		#region -- Browsable(false) SelectedKeyString
		[Browsable(false)]
		public string SelectedShortValue
		{
			get
			{
				IKeyValueItem2 kviItem = SelectedItem as IKeyValueItem2;
				// Gives the trimmed short value, or an empty string when the item has none or is
				// not an IKeyValueItem2.
				return kviItem != null && kviItem.ShortValue != null ? kviItem.ShortValue.Trim() : "";
			}
		}
		#endregion

    [Browsable(false)]
    public int VisibleItems
    {
      // Integer division counts only fully visible items.
      get{ return ClientSize.Height / ItemHeight; }
    } // prop VisibleItems

    [Browsable(false)]
    public int DragHoverIndex
    {
      get { return iCurrentHoverIndex; }
    } // prop DragHoverIndex

    #endregion

  } // class TwListBox

	#region -- interface KeyValueItem ---------------------------------------------

	/// <summary>
	/// List item pairing a key with a display value and an optional short value; ToString picks the
	/// shown text by DisplayMember, and sorting compares Value case-insensitively.
	/// </summary>
	public class KeyValueItem : IKeyValueItem2, IKeyValueItem, IComparable<IKeyValueItem>, IComparable
	{
		public enum DisplayMember
		{
			Value = 0,
			ShortValue = 1,
			Key = 2
		} // enum DisplayMember

		#region -- variablen ----------------------------------------------------------

		object oKey;
		string sValue;
		string sShortValue;
		DisplayMember displayMember;

		#endregion

		#region -- ctor ---------------------------------------------------------------

		/// <summary>
		/// The null third argument binds to the string overload, because an enum cannot take null;
		/// Value stays sValue and the item displays Value.
		/// </summary>
		public KeyValueItem(object oKey, string sValue)
			:this(oKey,sValue,null)
		{}
		public KeyValueItem(object oKey, string sValue, DisplayMember display)
			:this(oKey,sValue,null)
		{
			displayMember = display;
		} // ctor

		/// <summary>
		/// Stores sValue as given; unlike the three-string constructor, it does not prefix the
		/// short value.
		/// </summary>
		public KeyValueItem(object oKey, string sValue, string sShortValue, DisplayMember display)
		{
			this.oKey = oKey;
			this.sShortValue = sShortValue;
			this.sValue = sValue;
			displayMember = display;
		}
		/// <summary>
		/// With a short value, Value becomes "short - value": ("A", "Apple") gives "A - Apple".
		/// </summary>
		public KeyValueItem(object oKey, string sValue, string sShortValue)
		{
			this.oKey = oKey;
			this.sShortValue = sShortValue;
			if (sShortValue == null) this.sValue = sValue;
			else this.sValue = sShortValue + " - " + sValue;
		} // ctor

		#endregion

		public override string ToString()
		{
			// ShortValue mode can return null when no short value was given.
			switch (displayMember)
			{
				case DisplayMember.Key:
					return Key.ToString();
				
				case DisplayMember.ShortValue:
					return sShortValue;
				
				default:
					return Value;
			} // switch displayMember
		} // func ToString
		
		public object Key { get { return oKey; } }
		public string Value { get { return sValue; } }
		public string ShortValue { get { return sShortValue; } }

		#region -- IComparable --------------------------------------------------------

		public int CompareTo(IKeyValueItem other)
		{
			return String.Compare(Value, other.Value, true);
		} // func CompareTo

		/// <summary>
		/// Anything that is not an IKeyValueItem sorts as less (-1).
		/// </summary>
		int IComparable.CompareTo(object obj)
		{
			IKeyValueItem _obj=obj as IKeyValueItem;
      if (_obj != null)
        return CompareTo(_obj);
      else
        return -1;
		} // func Comparable

		#endregion

		/// <summary>
		/// Returns the first index whose item equals the key, or whose IKeyValueItem.Key equals it;
		/// a null key returns -1.
		/// </summary>
		internal static int IndexFromKey(System.Collections.IList oItems, object oKey)
		{
			if (oKey != null)
			{
				for (int i = 0; i < oItems.Count; i++)
				{
					object oItem=oItems[i];
					IKeyValueItem kviItem = oItem as IKeyValueItem;

					if (oKey.Equals(oItem))
						return i;
					else if (kviItem!=null && oKey.Equals(kviItem.Key))
						return i;
				} // for i
			} // if

			return -1;
		} // func IndexFromValue
	} // class KeyValueItem

	#endregion
}
