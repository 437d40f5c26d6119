namespace ZENVEVO.Controls
{
  using System;
  using System.ComponentModel;
  using System.Reflection;
  using System.Runtime.InteropServices;
  using System.Windows.Forms;

  /// <summary>
  /// States of the groups of a list view (the LVGS_ values of the Windows list view)
  /// </summary>
  [Flags]
  public enum ListViewGroupState
  {
    Normal = 0,
    Collapsed = 1,
    /// <summary>The group header has a button to collapse and expand the group (Windows Vista and later).</summary>
    Collapsible = 8
  }

  /// <summary>
  /// ListView with a column that fills the free width and with collapsible groups
  /// </summary>
  public class ListViewExtended : ListView
  {
    private const int LVM_SETGROUPINFO = 0x1000 + 147;
    private const int LVGF_STATE = 0x4;

    [StructLayout(LayoutKind.Sequential)]
    private struct LVGROUP
    {
      public int cbSize;
      public int mask;
      public IntPtr pszHeader;
      public int cchHeader;
      public IntPtr pszFooter;
      public int cchFooter;
      public int iGroupId;
      public int stateMask;
      public int state;
      public int uAlign;
      public IntPtr pszSubtitle;
      public int cchSubtitle;
      public IntPtr pszTask;
      public int cchTask;
      public IntPtr pszDescriptionTop;
      public int cchDescriptionTop;
      public IntPtr pszDescriptionBottom;
      public int cchDescriptionBottom;
      public int iTitleImage;
      public int iExtendedImage;
      public int iFirstItem;
      public int cItems;
      public IntPtr pszSubsetTitle;
      public int cchSubsetTitle;
    }

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref LVGROUP lParam);

    /// <summary>
    /// The id under which Windows Forms inserts a group into the native list view
    /// (ListViewGroup.ID is internal). Null where the list view has no native groups (Mono draws
    /// its list view itself).
    /// </summary>
    private static readonly PropertyInfo groupIdProperty = typeof(ListViewGroup).GetProperty("ID", BindingFlags.Instance | BindingFlags.NonPublic);

    private ListViewGroupState groupState = ListViewGroupState.Normal;

    public ListViewExtended()
    {
      FullSizeColumnIndex = -1;
    }

    /// <summary>
    /// Index of the column that ResizeFreeSpaceFillingColumns widens to fill the free width; -1 for none.
    /// </summary>
    [DefaultValue(-1)]
    public int FullSizeColumnIndex { get; set; }

    /// <summary>
    /// Public, so that the designer code of a form can switch on double buffering.
    /// </summary>
    [DefaultValue(false)]
    public new bool DoubleBuffered
    {
      get { return base.DoubleBuffered; }
      set { base.DoubleBuffered = value; }
    }

    /// <summary>
    /// Gives the column FullSizeColumnIndex the client width that the other columns leave free.
    /// </summary>
    public void ResizeFreeSpaceFillingColumns()
    {
      if (FullSizeColumnIndex < 0 || FullSizeColumnIndex >= Columns.Count)
        return;

      int width = ClientSize.Width;
      foreach (ColumnHeader col in Columns)
      {
        if (col.Index != FullSizeColumnIndex)
          width -= col.Width;
      }
      Columns[FullSizeColumnIndex].Width = Math.Max(width, 0);
    }

    /// <summary>
    /// Sets the state of all groups; it is set again when the handle is created anew.
    /// </summary>
    public void SetGroupState(ListViewGroupState state)
    {
      groupState = state;
      if (IsHandleCreated)
        ApplyGroupState();
    }

    protected override void OnHandleCreated(EventArgs e)
    {
      // The base inserts the groups into the new native list view.
      base.OnHandleCreated(e);
      if (groupState != ListViewGroupState.Normal)
        ApplyGroupState();
    }

    private void ApplyGroupState()
    {
      if (groupIdProperty == null)
        return;

      foreach (ListViewGroup group in Groups)
      {
        LVGROUP lvg = new LVGROUP();
        lvg.cbSize = Marshal.SizeOf(typeof(LVGROUP));
        lvg.mask = LVGF_STATE;
        lvg.iGroupId = (int)groupIdProperty.GetValue(group, null);
        // Both bits are set or cleared, so a new state replaces the old one.
        lvg.stateMask = (int)(ListViewGroupState.Collapsed | ListViewGroupState.Collapsible);
        lvg.state = (int)groupState;
        SendMessage(Handle, LVM_SETGROUPINFO, (IntPtr)lvg.iGroupId, ref lvg);
      }
    }
  }
}
