/*
 * A WinForms user control that shows a read-only, full-row-select grid over rows loaded into a
 * DataTable by a reader from a TwBrowserDataFactory, or over a caller-supplied DataView in virtual
 * mode. RefreshData stops any running load, asks the factory for a reader and binds the grid; on
 * the first refresh it also builds the columns. Rows then arrive in batches through
 * RefreshAddRows, which also selects a remembered key, and OnRefreshDataEnd raises
 * AfterRefreshData and ends the load. A filter row under the column headers hosts per-column
 * filter controls that AdjustFilterControls keeps positioned; its visibility is encoded purely in
 * the header height and can be bound to a settings section. Per-cell and per-row looks come from
 * "STYLE" and "ROWSTYLE" text columns, and static helpers build, merge and cut DataView row-filter
 * expressions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

using RaldaRix.Core.Data;
using RaldaRix.Core.Print;
using RaldaRix.Core.Stuff;

namespace RaldaRix.Core.Ctrls
{
  #region -- delegate TwBrowserChooseRecordDelegate ---------------------------------

  /// <summary>
  /// Raised by DoChooseRecord with the grid row and column index of the chosen cell, after a
  /// double-click or, when enabled, the Enter key.
  /// </summary>
  public delegate void TwBrowserChooseRecordDelegate(object sender, int rowIndex, int colIndex);

  #endregion

  #region -- TwBrowser --------------------------------------------------------------

  /// <summary>Browser Control</summary>
  public class TwBrowser : UserControl
  {
    #region -- class ColumnsCreateArgs ------------------------------------------------

    /// <summary>
    /// Handed to VirtualColumnsCreate handlers in SetVirtualData; whatever they put into Columns
    /// replaces the grid's columns, and an empty list leaves the existing columns untouched.
    /// </summary>
    public class ColumnsCreateArgs : EventArgs
    {
      private TwBrowser oOwner;
      private List<DataGridViewColumn> oColumns = new List<DataGridViewColumn>();

      internal ColumnsCreateArgs(TwBrowser oOwner)
      {
        this.oOwner = oOwner;
      } // ctor

      /// <summary>
      /// Goes through the owner's OnCreateStandardDescriptionColumn, so the column gets the "col" +
      /// upper-case name and, when filtering is enabled, a filter header cell.
      /// </summary>
      public DataGridViewColumn CreateColumn(string sDataPropertyName)
      {
        return oOwner.OnCreateStandardDescriptionColumn(sDataPropertyName);
      } // func CreateColumn

      public List<DataGridViewColumn> Columns { get { return oColumns; } }

      /// <summary>
      /// True when the grid still holds columns from an earlier binding, which lets a handler skip
      /// rebuilding them.
      /// </summary>
      public bool HasAlreadyColumns { get { return oOwner.View.Columns.Count > 0; } }
    } // class ColumnsCreateArgs

    #endregion

    #region -- class AfterReadHeaderArgs ----------------------------------------------

    /// <summary>
    /// Raised once per first refresh, after the grid columns are created from the reader and before
    /// AfterReadColumns, carrying that reader.
    /// </summary>
    public class AfterReadHeaderArgs : EventArgs
    {
      private TwBrowserData data;

      internal AfterReadHeaderArgs(TwBrowserData data)
      {
        this.data = data;
      } // ctor

      public TwBrowserData Data { get { return data; } }
    } // class AfterReadHeaderArgs

    #endregion

    #region -- class TwBrowserFilterButton ------------------------------------------

    /// <summary>
    /// The square toggle at the top-left of the grid that shows or hides the filter row; it reads
    /// FilterVisible and Padding by casting Parent to TwBrowser, so it only works while hosted
    /// directly in a TwBrowser. Idle it paints like a column header, on hover or press like a
    /// highlighted menu item.
    /// </summary>
    private class TwBrowserFilterButton : Button
    {
      /// <summary>
      /// Hover and press are tracked separately; the darker pressed look is drawn only while both
      /// are true, i.e. the pointer is still over the pressed button.
      /// </summary>
      private bool lIsHover = false;
      private bool lIsPressed = false;
      /// <summary>
      /// Created lazily on the first paint with visual styles, and reused afterwards.
      /// </summary>
      private VisualStyleRenderer renderer;
      private ToolTip oTT;

      public TwBrowserFilterButton()
      {
        // Initial size only; ScaleControl resizes the button to the header height plus one.
        this.Bounds = new Rectangle(0, 0, 19, 19);
        this.TabIndex = 0;
        // Not a tab stop, so keyboard focus moves between the grid and the filter controls without
        // landing here.
        this.TabStop = false;

        oTT = new ToolTip();
        oTT.ShowAlways = true;
      } // ctor

      protected override void Dispose(bool disposing)
      {
        if (disposing)
        {
          oTT.Dispose();
        }
        base.Dispose(disposing);
      } // proc Dispose

      protected override void OnMouseHover(EventArgs e)
      {
        // The tooltip text is chosen on every hover from the current state, and RemoveAll drops
        // the previous text first, so the tip always names the action a click would take now.
        string sTip = ((TwBrowser)Parent).FilterVisible ? global::RaldaRix.Core.Properties.Resources.rsBrowserFilterHide : global::RaldaRix.Core.Properties.Resources.rsBrowserFilterShow;
        oTT.RemoveAll();
        oTT.SetToolTip(this, sTip);

        base.OnMouseHover(e);
      } // proc OnMouseHover

      protected override void OnMouseEnter(EventArgs e)
      {
        lIsHover = true;
        Invalidate();
        base.OnMouseEnter(e);
      } // proc OnMouseEnter

      protected override void OnMouseLeave(EventArgs e)
      {
        lIsHover = false;
        Invalidate();
        base.OnMouseLeave(e);
      } // proc OnMouseLeave

      protected override void OnMouseDown(MouseEventArgs e)
      {
        if (e.Button == MouseButtons.Left)
        {
          lIsPressed = true;
          Invalidate();
        }
        base.OnMouseDown(e);
      } // proc OnMouseDown

      /// <summary>
      /// Mouse capture changes when the held button is released, so this clears the pressed look
      /// whether the release happens inside or outside the button.
      /// </summary>
      protected override void OnMouseCaptureChanged(EventArgs e)
      {
        lIsPressed = false;
        Invalidate();
        base.OnMouseCaptureChanged(e);
      } // proc OnMouseCaptureChanged

      protected override void OnMouseMove(MouseEventArgs e)
      {
        // Hover is only re-evaluated while it or a press is active, so dragging out of a pressed
        // button turns the highlight off and dragging back in restores it.
        if (lIsPressed || lIsHover)
        {
          bool lNewHover = ClientRectangle.Contains(e.X, e.Y);
          if (lIsHover != lNewHover)
          {
            lIsHover = lNewHover;
            Invalidate();
          }
        }
        base.OnMouseMove(e);
      } // proc OnMouseMove
   
      protected override void OnPaint(PaintEventArgs e)
      {
        Rectangle r = ClientRectangle;

        if (lIsHover || lIsPressed)
        {
          // Width and height are reduced by one because DrawRectangle includes the far edge
          // pixels.
          DrawSelection(e.Graphics, 0, 0, r.Width - 1, r.Height - 1, lIsPressed && lIsHover);
        }
        else
        {
          // Left and top border segments, drawn only when the browser has a left padding, so the
          // button continues the control's one-pixel frame around the header corner.
          Point[] corners = {
              	new Point(0, r.Height- 1),
              	new Point(0, 0),
              	new Point(r.Width - 1, 0)};

          if (Application.RenderWithVisualStyles)
          {
            if (renderer == null)
            {
              renderer = new VisualStyleRenderer(VisualStyleElement.Header.Item.Normal);
            }

            Rectangle rr;
            // With a border the header background starts one pixel in, below and right of the
            // drawn frame lines; without it the background fills from the origin.
            if (((TwBrowser)Parent).Padding.Left > 0)
            {
              using (Pen p = new Pen(VisualStyleInformation.TextControlBorder))
              {
                e.Graphics.DrawLines(p, corners);
              }
              // The rectangle is 8 pixels wider than the button, so the header item's own right
              // edge lies outside the client area and is clipped off; the separator is drawn by
              // hand below instead.
              rr = new Rectangle(1, 1, r.Width + 8, r.Height - 1);
            }
            else rr = new Rectangle(0, 0, r.Width + 8, r.Height);

            renderer.DrawBackground(e.Graphics, rr);
            
            // Bottom line in the browser caption colour, matching the line under the column
            // headers.
            using (Pen p = new Pen(TwColors.BrowserCaption))
            {
              e.Graphics.DrawLine(p,
                rr.Left, r.Height - 1,
                r.Width - 1, r.Height - 1
              );
            }
            
            // Short vertical separator at the right edge, inset 4 pixels from the header top and 6
            // from the bottom, like the dividers between header cells.
            e.Graphics.DrawLine(
              SystemPens.ActiveBorder,
              r.Width - 1, 4 + rr.Top,
              r.Width - 1, r.Height - 6
              );
          }
          else
          {
            // Without visual styles the button is drawn as a classic raised header: dark lines at
            // bottom and right, light lines at top and right edge.
            e.Graphics.FillRectangle(SystemBrushes.Control, r);
            
            // start shifts the inner lines one pixel when the frame lines occupy row and column 0.
            int start = 0;
            if (((TwBrowser)Parent).Padding.Left > 0)
            {
              e.Graphics.DrawLines(SystemPens.ControlDark, corners);
              start = 1;
            }

            e.Graphics.DrawLine(
              SystemPens.ControlDark,
              start, r.Height - 1,
              r.Width - 1, r.Height - 1
            );

            e.Graphics.DrawLine(
              SystemPens.ControlDark,
              r.Width - 2, start,
              r.Width - 2, r.Height - 2
            );

            e.Graphics.DrawLine(
              SystemPens.ControlLightLight,
              start, start,
              r.Width - 3, start
            );
            
            e.Graphics.DrawLine(
              SystemPens.ControlLightLight,
              r.Width - 1, start,
              r.Width - 1, r.Height - 2
            );
          }
        }

        // The icon shows what a click will do: a remove icon while the filter row is shown, an add
        // icon while it is hidden.
        System.Drawing.Image img = (((TwBrowser)Parent).FilterVisible) ?
            global::RaldaRix.Core.Properties.Resources.imgFilterRemove :
            global::RaldaRix.Core.Properties.Resources.imgFilterAdd;

        // Centres the fixed 13 by 9 image; for a 19 by 19 button it lands at (3, 5).
        e.Graphics.DrawImage(img, (Width - 13) / 2, (Height - 9) / 2, 13, 9);
      } // proc OnPaint

      /// <summary>
      /// Draws a one-pixel outline and a vertical gradient inside it, from a slightly lighter tone
      /// down to the base colour; pressed, both outline and fill use colours darkened by
      /// TwColors.DarkenColor.
      /// </summary>
      private void DrawSelection(Graphics g, int x, int y, int width, int height, bool lIsPressed)
      {
        Color colorOutline = lIsPressed ? TwColors.DarkenColor(TwColors.MenuItemSelectedBorder, 36) : TwColors.MenuItemSelectedBorder;
        using (Pen pen = new Pen(colorOutline))
          g.DrawRectangle(pen, x, y, width, height);

        Color colorTop = lIsPressed ? TwColors.DarkenColor(TwColors.MenuItemSelected, 36) : TwColors.MenuItemSelected;
      
        // The fill starts one pixel inside the outline so the gradient does not paint over it.
        Rectangle r = new Rectangle(x + 1, y + 1, width - 1, height - 1);
        using (LinearGradientBrush brush = new LinearGradientBrush(r, TwColors.LighterColor(colorTop, 1), colorTop, LinearGradientMode.Vertical))
          g.FillRectangle(brush, r);
      } // proc DrawSelection
    } // class TwBrowserFilterButton

    #endregion

    #region -- delegate SetSingleStyleDelegate ----------------------------------------

    /// <summary>
    /// Maps style keys found in STYLE and ROWSTYLE columns to their setters; filled by the static
    /// constructor with a case-insensitive comparer, so "backcolor" matches "BackColor".
    /// </summary>
    private static readonly Dictionary<string, SetSingleStyleDelegate> oStyleSetter;

    /// <summary>
    /// Each setter receives the key, the raw value text, the inherited style to start from and the
    /// style to change.
    /// </summary>
    private delegate void SetSingleStyleDelegate(string sName, string sValue, DataGridViewCellStyle oInherited, DataGridViewCellStyle oCellStyle);

    #endregion

    #region -- Events -----------------------------------------------------------------

    public event TwBrowserChooseRecordDelegate ChooseRecord;

    /// <summary>Called, if the value of the FilterVisible-Property changes.</summary>
    public event EventHandler FilterVisibleChanged;

    /// <summary>
    /// Raised only from SetVirtualData, when a DataView is assigned directly.
    /// </summary>
    public event EventHandler<ColumnsCreateArgs> VirtualColumnsCreate;
    /// <summary>
    /// On a first refresh the column events come in this order: BeforeReadColumns, column creation,
    /// AfterReadHeader, AfterReadColumns; BeforeRefreshData follows on every refresh.
    /// </summary>
    public event EventHandler BeforeReadColumns;
    public event EventHandler AfterReadColumns;

    public event EventHandler BeforeRefreshData;
    /// <summary>
    /// DataAdded fires once per batch passed to RefreshAddRows, AfterRefreshData once when the
    /// reader reports the end.
    /// </summary>
    public event EventHandler DataAdded;
    public event EventHandler AfterRefreshData;

    public event EventHandler<AfterReadHeaderArgs> AfterReadHeader;

    #endregion

    #region -- Local Members ----------------------------------------------------------

    private TwGrid grdData;
    /// <summary>
    /// Hidden fill column that is made visible to absorb spare width whenever no other visible
    /// column has AutoSizeMode Fill.
    /// </summary>
    private DataGridViewColumn colDummy;
    /// <summary>
    /// Table filled by RefreshData and RefreshAddRows; set to null when a virtual DataView is
    /// assigned.
    /// </summary>
    private DataTable dtData;
    /// <summary>
    /// A non-null value means virtual mode: the grid shows this view and RefreshData throws.
    /// </summary>
    private DataView dvData;
    private TwContextMenuStrip menuBrowser;
    private ToolStripMenuItem mnuClearFilter;
    private ToolStripItem mnuSepClearFilter;
    private ToolStripMenuItem mnuPrint;
    private ToolStripMenuItem mnuExport;
    private ToolStripSeparator mnuSepColumns;
    private ToolStripMenuItem mnuColumns;
    private TwBrowserFilterButton cmdFilter;
    /// <summary>
    /// Progress display for a running load; started in RefreshData, stepped per batch and stopped
    /// in RefreshStop.
    /// </summary>
    private RefreshProgress progress;
    /// <summary>
    /// Last factor passed to ScaleControl, exposed through ScaleFactor and used to scale the first
    /// column's minimum width.
    /// </summary>
    private SizeF factor;
    /// <summary>
    /// Reader of the running load; IsRefreshFinished tests it for null, and RefreshAddRows ignores
    /// batches from any other reader.
    /// </summary>
    private TwBrowserData oDataReader;
    private TwBrowserDataFactory oDataFactory;
    /// <summary>
    /// Optional "ROWSTYLE" column whose text is applied to whole rows as they are added.
    /// </summary>
    private DataColumn oRowStyleCol;
    /// <summary>
    /// Explicitly set section id; null while the id equals the factory default, so the default
    /// keeps following the factory.
    /// </summary>
    private string sSectionId;
    /// <summary>
    /// Settings section, connected lazily; it holds FilterVisible and the per-column values.
    /// </summary>
    private AppDataSectionInstance oSection;
    /// <summary>
    /// Set by Enter in KeyDown and consumed in KeyUp, so only an Enter whose press happened in the
    /// grid chooses a record; losing focus clears it, so an Enter pressed elsewhere and released
    /// here does nothing.
    /// </summary>
    private bool lExecEnterUp;
    /// <summary>
    /// Primary key to select once its row arrives during a load; its length must equal the primary
    /// key's column count.
    /// </summary>
    private object[] aRefreshSelectCells;

    private string sPrintTitle = "";
    private string sDescription = "";
    /// <summary>
    /// Kept here and pushed to the grid in OnCreateControl and the property setter, but never in
    /// the designer.
    /// </summary>
    private TwGridShowSelectionType sbTypeGrd = TwGridShowSelectionType.Allways;

    /// <summary>
    /// Plain header height; FilterVisible is read by comparing the grid's header height with
    /// iFilterHeaderHeight, so these two values must stay different.
    /// </summary>
    private int iHeaderHeight = 18;
    /// <summary>
    /// Header height with the filter row included; the filter row itself is the difference, 34 - 18
    /// = 16 unscaled.
    /// </summary>
    private int iFilterHeaderHeight = 34;
    /// <summary>
    /// Unscaled row height; ScaleControl scales it into the row template without changing this
    /// field.
    /// </summary>
    private int iDataRowHeight = 20;

    /// <summary>
    /// Whether Enter raises ChooseRecord.
    /// </summary>
    private bool   lChooseWidthEnter       = true;
    #endregion

    #region -- Ctor/Dtor --------------------------------------------------------------

    /// <summary>Create an Browser Control</summary>
    public TwBrowser()
    {
      // Starts at 1 by 1 so the control has a valid factor before any ScaleControl call.
      factor = new SizeF(1, 1);
      InitializeControl();

      // Columns never come from the data source; they are created from the reader or by
      // VirtualColumnsCreate handlers.
      grdData.AutoGenerateColumns = false;
      grdData.DataSource = null;
    } // ctor

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // A running load is stopped before the base dispose, so its reader is released while the
        // control still exists.
        RefreshStop();
        Procs.FreeAndNil(ref menuBrowser);
      }
      base.Dispose(disposing);
    } // proc Dispose

    protected virtual TwGrid CreateGridControl()
    {
      return new TwGrid();
    } // func CreateGridControl

    protected virtual TwContextMenuStrip CreateContextMenuStrip()
    {
      return new TwContextMenuStrip();
    } // func CreateContextMenuStrip

    /// <summary>
    /// The engine is built over the current grid with the stored print title field.
    /// </summary>
    protected internal virtual TwBrowserPrintEngine CreatePrintEngine()
    {
      return new TwBrowserPrintEngine(grdData, sPrintTitle);
    } // func CreatePrintEngine

    /// <summary>
    /// Runs from the constructor, so an override runs before a derived constructor's body. It
    /// creates the grid and menu through the virtual factories, then wires the grid, button and
    /// menu while layout is suspended.
    /// </summary>
    protected virtual void InitializeControl()
    {
      grdData = CreateGridControl();
      menuBrowser = CreateContextMenuStrip();

      grdData.SuspendLayout();
      menuBrowser.SuspendLayout();
      SuspendLayout();

      ContextMenuStrip = menuBrowser;
      InitializeContextMenu();

      #region -- cmdFilter --
      cmdFilter = new TwBrowserFilterButton();
      // The click toggles the filter row, then moves focus on to the next control, wrapping, so
      // the button does not keep focus after a click.
      cmdFilter.BringToFront();
      cmdFilter.Click += delegate(Object sender, EventArgs e)
      {
        FilterVisible = !FilterVisible;
        SelectNextControl(cmdFilter, true, false, true, true);
        cmdFilter.Invalidate();
      };
      #endregion

      #region -- grdData --
      // The grid is read-only, single-row and full-row select; users can resize columns but not
      // rows, and cannot add, delete or reorder.
      grdData.AllowUserToAddRows = false;
      grdData.AllowUserToDeleteRows = false;
      grdData.AllowUserToResizeRows = false;
      grdData.AllowUserToOrderColumns = false;
      grdData.BackgroundColor = SystemColors.Window;
      grdData.BorderStyle = BorderStyle.None;
      grdData.CellBorderStyle = DataGridViewCellBorderStyle.SingleHorizontal;
      // Header text may wrap; the header height is fixed, so wrapped text has to fit in the
      // current header height.
      grdData.ColumnHeadersDefaultCellStyle = new DataGridViewCellStyle
      {
        Alignment = DataGridViewContentAlignment.MiddleLeft,
        BackColor = SystemColors.Control,
        ForeColor = SystemColors.WindowText,
        SelectionBackColor = SystemColors.Highlight,
        SelectionForeColor = SystemColors.HighlightText,
        WrapMode = DataGridViewTriState.True
      };
      grdData.ColumnHeadersHeight = iHeaderHeight;
      // Users cannot drag the header height, which keeps it exactly at one of the two values
      // FilterVisible compares against.
      grdData.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
      // Selection colours equal the normal colours, so the grid's own selection paints selected
      // rows like the others.
      grdData.DefaultCellStyle = new DataGridViewCellStyle
      {
        Alignment = DataGridViewContentAlignment.MiddleLeft,
        BackColor = SystemColors.Window,
        Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0))),
        ForeColor = SystemColors.ControlText,
        SelectionBackColor = SystemColors.Window,
        SelectionForeColor = SystemColors.ControlText,
        WrapMode = DataGridViewTriState.False
      };
      grdData.Dock = DockStyle.Fill;
      grdData.EditMode = DataGridViewEditMode.EditProgrammatically;
      grdData.EnableHeadersVisualStyles = false;
      grdData.GridColor = SystemColors.Control;
      grdData.MultiSelect = false;
      grdData.Name = "grdData";
      grdData.ReadOnly = true;
      grdData.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
      grdData.RowHeadersVisible = false;
      grdData.RowTemplate.Height = iDataRowHeight;
      grdData.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
      grdData.ShowEditingIcon = false;
      grdData.ShowCellToolTips = false;
      // Tab leaves the grid for the next control instead of moving between cells.
      grdData.StandardTab = true;
      grdData.TabIndex = 0;
      // Scrolling, resizing, scroll-bar visibility and column changes all reposition the filter
      // controls and the progress display.
      grdData.Scroll += new ScrollEventHandler(grdData_Scroll);
      grdData.SizeChanged += new EventHandler(grdData_AdjustChildControls);
      grdData.VertScrollBar.VisibleChanged += new EventHandler(grdData_AdjustChildControls);
      grdData.LocationChanged += new EventHandler(grdData_LocationChanged);
      // CellFormatting and RowsAdded apply format strings and the STYLE/ROWSTYLE columns.
      grdData.CellFormatting += new DataGridViewCellFormattingEventHandler(grdData_CellFormatting);
      grdData.RowsAdded += new DataGridViewRowsAddedEventHandler(grdData_RowsAdded);
      grdData.ColumnAdded += new DataGridViewColumnEventHandler(grdData_ColumnChanged);
      grdData.ColumnWidthChanged += new DataGridViewColumnEventHandler(grdData_ColumnWidthChanged);
      grdData.CellDoubleClick += new DataGridViewCellEventHandler(grdData_CellDoubleClick);
      grdData.KeyUp += new KeyEventHandler(grdData_KeyUp);
      grdData.KeyDown += new KeyEventHandler(grdData_KeyDown);
      #endregion

      AutoScaleMode = AutoScaleMode.None;
      // The button is added before the fill-docked grid, so it gets the lower child index, which
      // WinForms draws on top, and stays visible over the grid's top-left corner.
      Controls.Add(cmdFilter);
      Controls.Add(grdData);

      // The progress display is given this control.
      progress = new RefreshProgress(this);

      DoubleBuffered = true;

      ResumeLayout(false);
      menuBrowser.ResumeLayout(false);
      grdData.ResumeLayout(false);
    } // proc InitializeControl

    protected virtual void InitializeContextMenu()
    {
      #region [# Create Context Menu #]
      // Clear filter, print, CSV export and the column dialog, each behind its own separator
      // group.
      menuBrowser.Items.AddRange(new ToolStripItem[] {
        mnuClearFilter = new ToolStripMenuItem(global::RaldaRix.Core.Properties.Resources.rsBrowserClearFilter, StdRes.imgFilterDelete16, delegate(Object sender,EventArgs e) { ClearFilter(); }),
        mnuSepClearFilter = new ToolStripSeparator(),
        mnuPrint = new ToolStripMenuItem(global::RaldaRix.Core.Properties.Resources.rsBrowserPrint, global::RaldaRix.Core.Properties.Resources.imgPrinter16, delegate(Object sender,EventArgs e) { PrintBrowser(); }),
        mnuExport = new ToolStripMenuItem(global::RaldaRix.Core.Properties.Resources.rsBrowserExport, global::RaldaRix.Core.Properties.Resources.imgExport16, delegate(Object sender,EventArgs e) { grdData.ExportToCSV(); }),
        mnuSepColumns = new ToolStripSeparator(),
        mnuColumns = new ToolStripMenuItem(global::RaldaRix.Core.Properties.Resources.rsBrowserColumns, null, delegate(Object sender,EventArgs e) { EditColumnVisibility(); })
      });
      #endregion

      menuBrowser.RenderMode = ToolStripRenderMode.ManagerRenderMode;
      menuBrowser.Renderer = TwToolStripRenderer.Normal;

      menuBrowser.Opening += new System.ComponentModel.CancelEventHandler(
        delegate(Object sender, System.ComponentModel.CancelEventArgs e)
        {
          // The menu is rebuilt on each opening: print and export are enabled only when there are
          // rows and no load is running, visibility follows the Can* properties and
          // FilteringEnabled, and opening is cancelled when no item would be shown at all.
          bool lIsRefreshFinished = IsRefreshFinished;
          bool lFilteringEnabled = FilteringEnabled;

          mnuPrint.Enabled = 
            mnuExport.Enabled = 
            (grdData.RowCount > 0) && lIsRefreshFinished;

          // - prepare -
          mnuPrint.Visible = CanPrintData;
          mnuExport.Visible = CanExportData;

          mnuSepColumns.Visible = mnuColumns.Visible = CanEditColumnVisibility;
          mnuSepClearFilter.Visible = mnuClearFilter.Visible = lFilteringEnabled;

          // Clearing only makes sense while the filter row is shown.
          mnuClearFilter.Enabled = FilterVisible;

          e.Cancel = (!CanPrintData && !CanExportData && !CanEditColumnVisibility &&
            !lFilteringEnabled);
        }
      ); // menuBrowser.Opening
    } // proc InitializeContextMenu

    protected override void OnCreateControl()
    {
      base.OnCreateControl();

      if (!DesignMode)
      {
        // Applied here rather than in the constructor so a value set by the designer-generated
        // code before creation takes effect, and never in design mode.
        grdData.ShowSelectionBar = sbTypeGrd;
      }
    } // proc OnCreateControl

    #endregion

    #region -- Layout -----------------------------------------------------------------

    protected override Padding DefaultPadding
    {
      // A one-pixel padding on every side, which OnPaint uses as room for the frame.
      get { return new Padding(1); }
    } // prop DefaultPadding

    /// <summary>
    /// Records the factor, and for a vertical factor other than 1 recomputes the header heights
    /// from their base values 18 and 34 through ProcsG.ScaleY, so repeated calls do not compound,
    /// and switches both grid fonts to the system default font.
    /// </summary>
    protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
    {
      this.factor = factor;

      if (factor.Height != 1.0)
      {
        iHeaderHeight = ProcsG.ScaleY(factor, 18);
        grdData.ColumnHeadersHeight = iHeaderHeight;

        iFilterHeaderHeight = ProcsG.ScaleY(factor, 34);

        grdData.RowTemplate.Height = ProcsG.ScaleY(factor, iDataRowHeight);

        grdData.ColumnHeadersDefaultCellStyle.Font =
          grdData.DefaultCellStyle.Font = SystemFonts.DefaultFont;
      }

      base.ScaleControl(factor, specified);

      // After the base scaling the padding is rebuilt: keep a one-pixel frame if there was one,
      // and reserve a scaled band of 19 on top when a description is set.
      int pleft = Padding.Left > 0 ? 1 : 0;
      if (String.IsNullOrEmpty(sDescription))
      {
        Padding = new Padding(pleft);
      }
      else
      {
        Padding = new Padding(pleft, ProcsG.ScaleY(factor, 19), pleft, pleft);
      }
      // The button is one pixel wider than the header height and, with a frame, one pixel taller,
      // so it covers the header corner and the frame line.
      cmdFilter.Size = new Size(iHeaderHeight + 1, iHeaderHeight + pleft);
    } // proc ScaleControl

    protected override void OnLostFocus(EventArgs e)
    {
      base.OnLostFocus(e);
      lExecEnterUp = false;
    } // proc OnLostFocus
    #endregion

    #region -- Key-Handling -----------------------------------------------------------

    /// <summary>
    /// True when the column's header cell is a filter header cell that has a control attached.
    /// </summary>
    private bool IsFilterControl(int iIndex)
    {
      TwBrowserColumnFilterHeaderCell cell = grdData.Columns[iIndex].HeaderCell as TwBrowserColumnFilterHeaderCell;
      return cell != null && cell.FilterControl != null;
    } // func IsFilterControl

    private bool IsFilterControlFocused(int iIndex)
    {
      TwBrowserColumnFilterHeaderCell cell = grdData.Columns[iIndex].HeaderCell as TwBrowserColumnFilterHeaderCell;
      return cell != null && cell.FilterControl != null && cell.FilterControl.Focused;
    } // func IsFilterControlFocused 

    /// <summary>
    /// Handles Ctrl+F and Ctrl+Delete only while filtering is enabled; other keys go to the base.
    /// </summary>
    protected override bool ProcessDialogKey(Keys keyData)
    {
      if (!FilteringEnabled)
        return base.ProcessDialogKey(keyData);

      // These are valid keyboard shortcuts:
      //   CTRL + F         - Focus next filter control
      //   CTRL + Delete    - Clear filtering

      if (keyData == (Keys.F | Keys.Control))
      {
        // Ctrl+F always shows the filter row first, even when there is no column to focus.
        FilterVisible = true;
        if (grdData.Columns.Count == 0)
          return true;

        // find focused control
        int focusIndex = 0;
        // Finds the column whose filter control has focus; with none focused the index ends at
        // Count and is clamped to the last column, so the search below wraps to column 0. With 3
        // columns and nothing focused: 3, clamped to 2, next tried is 0.
        for (; focusIndex < grdData.Columns.Count; focusIndex++)
        {
          if(IsFilterControlFocused(focusIndex))
            break;
        }

        if (focusIndex >= grdData.Columns.Count)
          focusIndex = grdData.Columns.Count - 1;

        // search next filter control
        int iStart = focusIndex;
        // Steps forward from the focused column, wrapping at the end, until a column with an
        // unfocused filter control is found or the search is back at the start.
        int iPtr = iStart;
        do
        {
          if(++iPtr >= grdData.Columns.Count)
            iPtr = 0;

          if(IsFilterControl(iPtr) && !IsFilterControlFocused(iPtr))
            break;
        } while (iPtr != iStart);

        // focus control
        if(iPtr >=0 && IsFilterControl(iPtr))
          ((TwBrowserColumnFilterHeaderCell)grdData.Columns[iPtr].HeaderCell).FilterControl.Focus();

        // The key is consumed even when no control could be focused.
        return true;
      }
      else if (keyData == (Keys.Delete | Keys.Control))
      {
        // clear filtering
        ClearFilter();
        return true;
      }
      else return base.ProcessDialogKey(keyData);
    } // proc ProcessDialogKey

    #endregion

    #region -- Drawing ----------------------------------------------------------------

    /// <summary>
    /// Draws the frame as one polyline from the top-left below the description band round to the
    /// left edge, and the description text in the band above.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);

      // The first and last points differ by one pixel in y, so the polyline closes on the left
      // edge without drawing the start pixel twice.
      Point[] corner = new Point[] {
              	new Point(  0,               Padding.Top - 1),
              	new Point(  Width - 1,       Padding.Top - 1),
              	new Point(  Width - 1,       Height- 1),
              	new Point(  0,               Height- 1),
              	new Point(  0,               Padding.Top)};

      Graphics g = e.Graphics;
      if (Padding.Left > 0)
      {
        if (Application.RenderWithVisualStyles)
        {
          using (Pen p = new Pen(VisualStyleInformation.TextControlBorder, 1))
            g.DrawLines(p, corner);
        } // if visual styles
        else
        {
          g.DrawLines(SystemPens.ControlDark, corner);
        } // else visual styles
      }
      // The description band is Padding.Top pixels high, set by UpdateDesc or ScaleControl
      // whenever a description exists.
      if (!String.IsNullOrEmpty(sDescription))
      {
        // Padding = 19
        Rectangle rect = new Rectangle(2, 0, Width - 1, Padding.Top - 1);
        using (StringFormat format = new StringFormat(StringFormat.GenericDefault))
        {
          format.Alignment = StringAlignment.Near;
          format.LineAlignment = StringAlignment.Center;
          using (Font font = new Font("Tahoma", 8.25F, FontStyle.Bold, GraphicsUnit.Point))
          {
            g.DrawString(sDescription,
              font,
              SystemBrushes.ControlText,
              rect,
              format
            );
          }
        }
      }
    } // proc OnPaint

    #endregion

    #region -- Data - Bindings --------------------------------------------------------

    /// <summary>
    /// Replaces any binding of the property, then binds it two-way to the named section value,
    /// writing back on every property change; without a section or value name the property is left
    /// unbound.
    /// </summary>
    protected void AddBinding(string sProperty, string sValueName)
    {
      Binding b = DataBindings[sProperty];
      if (b != null)
      {
        DataBindings.Remove(b);
      }
      if (oSection != null && !String.IsNullOrEmpty(sValueName))
      {
        // A value that the section does not hold yet leaves the control's own value as it is.
        DataBindings.Add(sProperty, oSection, sValueName, true, DataSourceUpdateMode.OnPropertyChanged).Format +=
          (sender, e) => { if (e.Value == null) e.Value = TypeDescriptor.GetProperties(this)[sProperty].GetValue(this); };
      }
    } // proc AddBinding

    /// <summary>
    /// Connects to the section if needed, then binds FilterVisible to it. ConnectWithSection itself
    /// calls back here after connecting, so the binding is made twice; AddBinding drops the earlier
    /// one each time, leaving a single binding.
    /// </summary>
    protected virtual void RefreshDataBindings()
    {
      if (oSection == null)
      {
        ConnectWithSection();
      }

			AddBinding("FilterVisible", "FilterVisible");
    } // proc RefreshDataBindings

    private void ConnectWithSection()
    {
      // Connects only after AppEnv initialisation and when an id is known; otherwise the section
      // stays null and nothing is bound.
      if (AppEnv.IsInitCalled && !String.IsNullOrEmpty(SectionId))
      {
        // Browser settings live in the section named by the id plus "@Browser"; an id "Orders"
        // gives "Orders@Browser".
        oSection = AppEnv.Data.Sections[SectionId + "@Browser"];
        RefreshDataBindings();
      }
      else oSection = null;
    } // proc ConnectWithSection

    /// <summary>
    /// The factory's default id, or null without a factory.
    /// </summary>
    private String GetDefaultSectionId()
    {
      if (oDataFactory == null)
      {
        return null;
      }
      else return oDataFactory.DefaultSectionId;
    } // func GetDefaultSectionId

    /// <summary>
    /// The designer writes SectionId only when it differs from the factory default.
    /// </summary>
    private bool ShouldSerializeSectionId()
    {
      return (sSectionId != null);
    } // func ShouldSerializeSectionId

    [Browsable(false)]
    public AppDataSectionInstance Section
    {
      get
      {
        // Connects on first access, so the section is available even before a refresh.
        if (oSection == null)
          ConnectWithSection();
        return oSection;
      }
    } // prop Section

    [Browsable(true), Category("Daten"),
    Description("Id der Browser-Sektion für die diesen Browser.")]
    public string SectionId
    {
      get
      {
        if (!String.IsNullOrEmpty(sSectionId))
          return sSectionId;
        else
          return GetDefaultSectionId();
      }
      set
      {
        // Assigning the default clears the stored id, so the browser keeps following the factory's
        // default.
        if (value == GetDefaultSectionId())
          sSectionId = null;
        else
          sSectionId = value;
        RefreshDataBindings();
      }
    } // prop SectionId

    #endregion

    #region -- Workings ---------------------------------------------------------------

    #region -- String Format ----------------------------------------------------------

    /// <summary>
    /// Turns a cell format into a composite format for String.Format by replacing named
    /// placeholders with the row's trimmed values. "{Name}" takes the value, "{Name,align}" or
    /// "{Name:fmt}" applies alignment or format to it, "{0...}" is kept for the cell value, and an
    /// unknown name becomes "&gt;&gt;Name&lt;&lt;". With ID = " 42 ", "{ID} / {0}" gives "42 /
    /// {0}".
    /// </summary>
    private string FormatRow(string sFormat, DataRowView row)
    {
      int i = 0;
      char c;
      int fieldStart = -1;
      int fmtStart = -1;

      // sample: asdasd{XXX:000}sdfasdf
      StringBuilder sb = new StringBuilder();
      int state = 0;
      for (; i < sFormat.Length; i++)
      {
        c = sFormat[i];
        if (state == 0) // Out-State
        {
          if (c == '{')
          {
            // fieldStart marks the name start; fmtStart stays equal to it until the first ',' or
            // ':' moves it to that separator.
            fieldStart = fmtStart = i + 1;
            state = 1;
          }
          else
            sb.Append(c);
        }
        else if (state == 1) // Field-State
        {
          // "{{" emits a single '{' and returns to plain text.
          if (c == '{')
          { // Append {
            sb.Append(c);
            state = 0;
          }
          else if (c == '}')
          {
            // Inside a field "}}" is skipped as a whole and the field continues; text after an
            // unclosed '{' is dropped.
            if (i + 1 < sFormat.Length && sFormat[i + 1] == '}')
            {
              i++;
            }
            else
            { // Ende
              string sBindingFormat = sFormat.Substring(fieldStart, i - fieldStart);
              string sBindingName;

              if (fieldStart == fmtStart)
              {
                sBindingName = sBindingFormat;
                sBindingFormat = "{0}";
              }
              else
              {
                // With "{NAME,-10}" the name is "NAME" and the binding format becomes "{0,-10}".
                sBindingName = sBindingFormat.Substring(0, fmtStart - fieldStart);
                sBindingFormat = "{0" + sBindingFormat.Substring(sBindingName.Length) + "}";
              }

              if (sBindingName == "0")
              {
                sb.Append(sBindingFormat);
              }
              else if (row.Row.Table.Columns.IndexOf(sBindingName) != -1)
              {
                // The row value is converted to a trimmed string before formatting, so alignment
                // applies to text.
                sb.AppendFormat(sBindingFormat, Convert.ToString(row[sBindingName]).Trim());
              }
              else
              {
                sb.Append(">>").Append(sBindingName).Append("<<");
              }

              state = 0;
            }
          }
          else if (fieldStart == fmtStart)
          {
            if (c == ',' || c == ':')
              fmtStart = i;
          }
        }
      } // for

      return sb.ToString();
    } // func FormatRow

    #endregion

    /// <summary>
    /// Skips header cells. A cell format containing '{' is expanded per row by FormatRow, then the
    /// cell value is put into it; a null or DBNull value shows the style's NullValue instead.
    /// Afterwards an optional style column named after the data property plus "STYLE" restyles the
    /// cell.
    /// </summary>
    private void grdData_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
    {
      if (e.RowIndex == -1) return;

      DataGridViewColumn col = grdData.Columns[e.ColumnIndex];

      // Format-String
      string s = e.CellStyle.Format;
      if (!String.IsNullOrEmpty(s) && s.IndexOf('{') != -1)
      {
        DataRowView rowView = grdData.GetDataRowView(e.RowIndex);
        s = FormatRow(s, rowView);

        if (e.Value == null || e.Value == DBNull.Value)
          e.Value = e.CellStyle.NullValue;
        else
          e.Value = String.Format(s, e.Value);
        e.FormattingApplied = true;
      }

      // Row-Style
      if (col.DataPropertyName != null)
      {
        // The lookup returns null when the table has no such column; data property "PRICE" looks
        // for "PRICESTYLE".
        DataColumn dc = DataView.Table.Columns[col.DataPropertyName + "STYLE"];
        if (dc != null)
        {
          DataGridViewRow r = grdData.Rows[e.RowIndex];
          SetStyleDefinition(((DataRowView)r.DataBoundItem).Row[dc].ToString(), r.Cells[e.ColumnIndex].InheritedStyle, e.CellStyle);
        }
      }
    } // proc grdData_CellFormatting

    private void grdData_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
    {
      // Row styles go into the row's own default style, so every cell in the row starts from them
      // and per-cell STYLE columns can still override.
      if (oRowStyleCol != null)
      {
        int rowStart = e.RowIndex;
        int rowCount = e.RowCount;

        // RowsAdded reports a start index and count; each new row's ROWSTYLE text is applied in
        // turn.
        while (rowCount-- > 0)
        {
          DataGridViewRow r = grdData.Rows[rowStart++];
          SetStyleDefinition(((DataRowView)r.DataBoundItem).Row[oRowStyleCol].ToString(), r.InheritedStyle, r.DefaultCellStyle);
        }
      }
    } // proc grdData_RowsAdded

    private void grdData_KeyUp(object sender, KeyEventArgs e)
    {
      // F5 reloads and reselects the current record's first key value; it is ignored in virtual
      // mode, where RefreshData would throw.
      if (e.KeyCode == Keys.F5 && !IsVirtualMode)
      {
        RefreshData(CurrentID);
      }
      else if (e.KeyCode == Keys.Return && lExecEnterUp && grdData.CurrentRow != null && grdData.CurrentCell != null)
      {
        // The flag is cleared before choosing, so one Enter press chooses once.
        lExecEnterUp = false;
        if (lChooseWidthEnter)
        {
          DoChooseRecord(grdData.CurrentCell.RowIndex, grdData.CurrentCell.ColumnIndex);
        }
      }
    } // proc grdData_KeyUp

    private void grdData_Scroll(object sender, ScrollEventArgs e)
    {
      // Only horizontal scrolling moves column positions and therefore the filter controls.
      if (FilterVisible && e.ScrollOrientation == ScrollOrientation.HorizontalScroll)
        AdjustFilterControls();

      progress.Refresh();
    } // proc grdData_Scroll

    private void grdData_ColumnChanged(object sender, EventArgs e)
    {
      if (FilterVisible)
        AdjustFilterControls();
    } // event grdData_ColumnChanged

    private void grdData_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
    {
      // Width changes also reposition the filter controls, then store the new width through the
      // column's SaveValues.
      grdData_ColumnChanged(sender, e);

      TwBrowserDescriptionColumn col = e.Column as TwBrowserDescriptionColumn;
      if (col != null)
      {
        col.SaveValues();
      }
    } // event grdData_ColumnWidthChanged

    private void grdData_AdjustChildControls(object sender, EventArgs e)
    {
      if (FilterVisible)
        AdjustFilterControls();

      progress.Adjust();
    } // proc grdData_AdjustChildControls

    private void grdData_LocationChanged(object sender, EventArgs e)
    {
      // Keeps the button's top at the grid top minus the frame width, so it overlays the frame
      // line.
      cmdFilter.Top = grdData.Location.Y - Padding.Left;
    } // grdData_LocationChanged

    private void grdData_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
    {
      // Header clicks (row -1) and the row-header column (index -1) are ignored.
      if (e.RowIndex != -1 && e.ColumnIndex >= 0 && grdData.CurrentRow != null)
      {
        DoChooseRecord(e.RowIndex, e.ColumnIndex);
      }
    } // proc grdData_CellDoubleClick

    private void grdData_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.KeyCode == Keys.Return)
      {
        // Marking Enter handled keeps the grid from moving to the next row, so KeyUp still sees
        // the row the user chose.
        e.Handled = true;
        lExecEnterUp = true;
      }
    } // proc grdData_KeyDown
    #endregion

    #region -- RefreshData ------------------------------------------------------------

    public void RefreshData()
    {
      RefreshData((object[])null);
    } // proc RefreshData

    public void RefreshData(object oSelectCell)
    {
      // A single key value is wrapped as a one-part key; null means select nothing.
      RefreshData(oSelectCell == null ? null : new object[] { oSelectCell });
    } // proc RefreshData

    /// <summary>
    /// Throws in virtual mode. Stops any running load, returns silently when there is no
    /// initialised factory, starts the progress display and remembers the key to select. A table
    /// without columns marks a first refresh: the reader supplies data, view and key columns and
    /// the column events fire. Rows are not read here; they arrive later through RefreshAddRows.
    /// </summary>
    public void RefreshData(object[] aSelectCells)
    {
      if (dvData != null)
        throw new InvalidOperationException("In VirtualMode is no refresh allowed");

      using (WaitCursor wait = new WaitCursor())
      {
        RefreshStop();
        if (oDataFactory == null || !oDataFactory.IsInitialized)
        {
          return;
        }

        RefreshDataBindings();

        progress.Start();

        aRefreshSelectCells = aSelectCells;

        if (dtData == null)
          dtData = new TwDataTable("Data");
        dtData.BeginLoadData();
        SuspendLayout();
        try
        {
          bool lFirstRefresh = dtData.Columns.Count == 0;
          // Old rows go before the reader is created, so a batch from the new reader never mixes
          // with stale rows.
          dtData.Rows.Clear();

          oDataReader = oDataFactory.Create(this);
          oDataReader.BeginRefresh(lFirstRefresh);

          if (lFirstRefresh)
          {
            DataColumn[] dataCols;
            DataGridViewColumn[] viewCols;
            DataColumn[] cidCols;
            oDataReader.GetColumns(out dataCols, out viewCols, out cidCols);

            dtData.Columns.Clear();
            dtData.Columns.AddRange(dataCols);
            dtData.PrimaryKey = cidCols;

            OnBeforeReadColumns();
            CreateBrowserColumns(viewCols);
            OnAfterReadHeader(oDataReader);
            OnAfterReadColumns();
          }

          // The key check runs after the table is cleared and columns are set, so a wrong key
          // length still leaves an empty, prepared table.
          if (dtData.PrimaryKey != null && aRefreshSelectCells != null &&
               dtData.PrimaryKey.Length != aRefreshSelectCells.Length)
            throw new ArgumentException("The length of the select-key is different to the primary-key", "SelectCells");

          // Binds the grid to the table's default view; the grid row indexes then match the view's
          // indexes, which SelectRowIntern relies on.
          grdData.DataSource = DataView;

          OnBeforeRefreshData();
        }
        finally
        {
          // Layout and load mode are restored even when reading the columns or the key check
          // throws.
          ResumeLayout();
          dtData.EndLoadData();
        }
      }
    } // proc RefreshData

    protected virtual void OnAfterReadHeader(TwBrowserData dataReader)
    {
      if (AfterReadHeader != null)
        AfterReadHeader(this, new AfterReadHeaderArgs(dataReader));
    } // proc OnAfterReadHeader

    /// <summary>
    /// Stops a running load and empties the table, keeping its columns for the next refresh.
    /// </summary>
    public virtual void ClearData()
    {
      RefreshStop();
      if (dtData != null && dtData.Rows.Count > 0)
        dtData.Rows.Clear();
    } // proc ClearData

    protected virtual void OnBeforeReadColumns()
    {
      if (BeforeReadColumns != null)
        BeforeReadColumns(this, EventArgs.Empty);
    } // proc OnBeforeReadColumns

    protected virtual void OnAfterReadColumns()
    {
      if (AfterReadColumns != null)
        AfterReadColumns(this, EventArgs.Empty);
    } // proc OnAfterReadColumns

    protected virtual void OnBeforeRefreshData()
    {
      if (BeforeRefreshData != null)
        BeforeRefreshData(this, EventArgs.Empty);
    } // proc OnBeforeRefreshData

    /// <summary>
    /// Appends a batch of iLines rows from the current reader and ignores calls from a stale one.
    /// New rows sit at indexes iRowCount to iRowCount + iLines - 1, e.g. 100 to 119 for a batch of
    /// 20 after 100 rows, and each is tested against the pending key and selected on a match once
    /// load mode has ended.
    /// </summary>
    internal void RefreshAddRows(TwBrowserData sender, object[][] oValues, int iLines)
    {
      int iRowCount = 0; // damit der Selektieren auf die korrekte Zeile zeigt
      if (sender != oDataReader) return;

      dtData.BeginLoadData();
      try
      {
        iRowCount = dtData.Rows.Count;
        for (int i = 0; i < iLines; i++)
        {
          dtData.Rows.Add(oValues[i]);
        } // for
      } // try
      finally
      {
        dtData.EndLoadData();
        for (int i = 0; i < iLines; i++)
        {
          if (PrimaryKeyMatch(dtData.Rows[i + iRowCount], aRefreshSelectCells))
          {
            SelectRowByRow(dtData.Rows[i + iRowCount]);
          } // if so. key
        } // for
      } // finally

      OnDataAdded();
    } // proc RefreshAddRows

    #region -- RefreshStop --

    public void RefreshStop()
    {
      RefreshStop(true);
    } // proc RefreshStop

    /// <param name="lCanceling">True wird das Refresh-Event abgebrochen.</param>
    private void RefreshStop(bool lCanceling)
    {
      OnRefreshStop(lCanceling);
      if (oDataReader == null) return;

      // The progress step is pushed to its maximum before stopping.
      progress.Step = Int32.MaxValue;
      using (new WaitCursor())
      {
        // The reader is handed to Procs.FreeAndNil under a wait cursor.
        Procs.FreeAndNil(ref oDataReader);
      }
      progress.Stop();
    } // proc RefreshStop

    protected virtual void OnRefreshStop(bool lCanceling)
    {
    } // proc OnRefreshStop

    /// <summary>
    /// A new factory leaves virtual mode, stops any load, removes all grid columns and clears the
    /// table's rows.
    /// </summary>
    private void RefreshFactory()
    {
      dvData = null;
      RefreshStop();
      grdData.Columns.Clear();
      if (dtData != null)
        dtData.Clear();
    } // proc RefreshFactory

    protected internal virtual void OnDataAdded()
    {
      if (DataAdded != null)
        DataAdded(this, EventArgs.Empty);
      // The progress step is the total row count so far, and DoEvents lets queued window messages
      // run between batches so the UI stays responsive during a load.
      progress.Step = dtData.Rows.Count;
      Application.DoEvents();
    } // proc OnDataAdded

    protected internal virtual void OnRefreshDataEnd()
    {
      if (AfterRefreshData != null)
        AfterRefreshData(this, EventArgs.Empty);

      // The end of a load stops with lCanceling false, after AfterRefreshData has run.
      RefreshStop(false);
    } // proc OnRefreshDataEnd

    [Browsable(false)]
    public bool IsRefreshFinished { get { return oDataReader == null; } }

    #endregion

    #endregion

    #region -- Select Row -------------------------------------------------------------

    /// <summary>
    /// Compares each part of the key with the row's primary-key columns by Equals; with no pending
    /// key or no primary key nothing matches. Equals on boxed values is type-sensitive, so an Int32
    /// key does not match an Int64 column.
    /// </summary>
    private bool PrimaryKeyMatch(DataRow row, object[] aLocateKey)
    {
      if (aLocateKey != null && dtData.PrimaryKey != null)
      {
        if (aLocateKey.Length == 1)
        {
          return aLocateKey[0].Equals(
            row[dtData.PrimaryKey[0]]
           );
        } // if len == 1
        else
        {
          for (int i = 0; i < aLocateKey.Length; i++)
          {
            if (!aLocateKey[i].Equals(row[dtData.PrimaryKey[i]]))
              return false;
          } // for i
          return true;
        } // if len > 1
      } // if cid != null
      return false;
    } // func PrimaryKeyMatch
    #endregion

    #region -- Select Row -------------------------------------------------------------

    /// <summary>Find the key an trys to select the row. If it is not found, the
    /// selection is dropped at an refresh.</summary>
    /// <param name="key">Primary key to select</param>
    /// <returns>Was the entry found</returns>
    public bool SelectRow(object key)
    {
      // Looks the key up through DataRowCollection.Find, which needs a primary key on the table.
      if (key == null || DataView == null)
        return false;

      DataRow r = DataView.Table.Rows.Find(key);
      // A found and selected row cancels any pending selection from an earlier call.
      if (r != null && SelectRowByRow(r)) // SelectRow(key is object)
      {
        aRefreshSelectCells = null;
        return true;
      }
      else
      {
        // During a load a missing row may still arrive, so the key is kept for RefreshAddRows;
        // after the load it is dropped.
        if (!IsRefreshFinished)
          aRefreshSelectCells = new object[] { key };
        return false;
      }
    } // func SelectRow

    /// <summary>Find the key an trys to select the row. If it is not found, the
    /// selection is dropped at an refresh.</summary>
    /// <param name="keys">Primary key to select</param>
    /// <returns>Was the entry found</returns>
    public bool SelectRow(object[] keys)
    {
      if (keys == null) return false;
      // The array form matches a multi-column primary key in column order.
      if (SelectRowByRow(DataView.Table.Rows.Find(keys)))
        return true;
      else
      {
        if (!IsRefreshFinished)
          aRefreshSelectCells = keys;
        return false;
      }
    } // func SelectRow

    /// <summary>Find the row and trys to select the row. If it is not found, the
    /// selection is dropped at an refresh.</summary>
    /// <param name="row"></param>
    /// <returns></returns>
    public bool SelectRowByRow(DataRow row)
    {
      if (row == null) return false;
      DataView dataView = DataView;
      if (dataView != null)
      {
        for (int i = 0; i < dataView.Count; i++)
        {
          if (dataView[i].Row == row)
          {
            return SelectRowIntern(i);
          }
        }
      }
      return false;
    } // func SelectRowByRow

    /// <summary>
    /// Same as SelectRowByRow, but compares view entries instead of underlying rows.
    /// </summary>
    public bool SelectRowByRowView(DataRowView row)
    {
      if (row == null) return false;
      DataView dataView = DataView;
      if (dataView != null)
      {
        for (int i = 0; i < dataView.Count; i++)
        {
          if (dataView[i] == row)
          {
            return SelectRowIntern(i);
          }
        }
      }
      return false;
    } // func SelectRowByRow

    /// <summary>
    /// The view index doubles as the grid row index because the grid is bound to this same view;
    /// the current cell goes to column 0 of that row.
    /// </summary>
    private bool SelectRowIntern(int iRowIndex)
    {
      DataView d = DataView;
      if (d == null || iRowIndex < 0 || iRowIndex >= DataView.Count)
        return false;

      grdData.CurrentCell = grdData[0, iRowIndex];
      grdData.Rows[iRowIndex].Selected = true;
      return true;
    } // proc SelectRowIntern
    #endregion

    #region -- CurrentID --------------------------------------------------------------

    /// <summary>
    /// Reads every primary-key value of the current row, in key order; null when there is no
    /// current row.
    /// </summary>
    public object[] GetCurrentID()
    {
      if (grdData.CurrentRow != null && dtData.PrimaryKey.Length > 0)
      {
        object[] oRet = new object[dtData.PrimaryKey.Length];
        for (int i = 0; i < dtData.PrimaryKey.Length; i++)
        {
          oRet[i] = ((DataRowView)grdData.CurrentRow.DataBoundItem).Row[dtData.PrimaryKey[i]];
        } // for i
        return oRet;
      }
      else
        return null;
    } // func GetCurrentID

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public object CurrentID
    {
      get
      {
        // Only the first primary-key column is returned; works in virtual mode too because it
        // reads the key from the view's table.
        if (dtData == null && dvData == null) return null;
        DataTable tab = DataView.Table;
        if (grdData.CurrentRow != null && tab.PrimaryKey.Length > 0)
          return ((DataRowView)grdData.CurrentRow.DataBoundItem).Row[tab.PrimaryKey[0]];
        else
          return null;
      }
      set
      {
        // Setting selects by that key, with the same pending behaviour as SelectRow during a load.
        SelectRow(value);
      }
    } // prop CurrentID

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public DataRowView CurrentRow
    {
      get { return grdData.GetCurrentDataRowView(); }
      set
      {
        // Null is ignored, so the current selection stays.
        if (value != null)
          SelectRowByRowView(value);
      }
    } // prop CurrentRow
    #endregion

    #region -- Filter -----------------------------------------------------------------

    /// <summary>
    /// Walks the columns left to right, accumulating their widths, and places each filter header
    /// cell's control at its column's x minus the horizontal scroll offset. With widths 100 and 80
    /// scrolled by 30, the controls start at -30 and 70. The first displayed column also covers the
    /// row-header width when row headers are shown.
    /// </summary>
    internal void AdjustFilterControls()
    {
      int xStart = 0;
      foreach (DataGridViewColumn col in grdData.Columns)
      {
        TwBrowserColumnFilterHeaderCell c = col.HeaderCell as TwBrowserColumnFilterHeaderCell;
        if (c != null)
        {
          int left = xStart - grdData.HorizontalScrollingOffset;
          int width = col.Width;

          if (grdData.RowHeadersVisible &&
            col.Index == grdData.FirstDisplayedScrollingColumnIndex)
          {
            width += grdData.RowHeadersWidth;
          }

          c.AdjustFilterControl(left, width);
          if (col.Visible)
            xStart += width;
        }
        else
        {
          xStart += col.Width;
        }
      } // foreach
    } // proc AdjustFilterControls

    public void SetNewFilter(string sFilterExpression)
    {
      // Without a view or with filtering disabled the call does nothing.
      if (DataView == null || !FilteringEnabled) return;

      ClearFilter();
      FilterVisible = true;
      // The new expression is ANDed onto whatever RowFilter remains after clearing, then each
      // filter header cell parses the result so its control shows the matching value.
      DataView.RowFilter = TwBrowser.CombineFilter(DataView.RowFilter, sFilterExpression);
      foreach (DataGridViewColumn col in grdData.Columns)
      {
        TwBrowserColumnFilterHeaderCell cell = col.HeaderCell as TwBrowserColumnFilterHeaderCell;
        if (cell != null)
        {
          cell.ParseFilterExpression();
        }
      }
    } // proc SetNewFilter

    /// <summary>
    /// Each filter header cell clears its own part; the browser itself does not touch RowFilter.
    /// </summary>
    public void ClearFilter()
    {
      foreach (DataGridViewColumn col in grdData.Columns)
      {
        TwBrowserColumnFilterHeaderCell cell = col.HeaderCell as TwBrowserColumnFilterHeaderCell;
        if (cell != null)
        {
          cell.ClearFilter();
        }
      }
    } // prop ClearFilter

    /// <summary>
    /// Returns no control here, so filter header cells get no control unless a derived browser
    /// overrides this.
    /// </summary>
    protected internal virtual ITwBrowserFilterControl AttachFilterControl(TwBrowserColumnFilterHeaderCell col)
    {
      return null;
    } // func AttachFilterControl
    #endregion

    #region -- Columns ----------------------------------------------------------------

    #region --

    protected virtual DataGridViewColumn CreateDescriptionColumn(string sDataPropertyName)
    {
      return new TwBrowserDescriptionColumn();
    } // func CreateDescriptionColumn

    /// <summary>
    /// Names the column "col" plus the upper-cased data property, e.g. "Name" gives "colNAME"; the
    /// dummy column never gets a filter header cell.
    /// </summary>
    protected internal virtual DataGridViewColumn OnCreateStandardDescriptionColumn(string sDataPropertyName)
    {
      DataGridViewColumn col = CreateDescriptionColumn(sDataPropertyName);
      col.DataPropertyName = sDataPropertyName;
      col.Name = String.Format("col{0}", col.DataPropertyName.ToUpper());
      if (FilteringEnabled && col.Name != "colDUMMY")
      {
        col.DefaultHeaderCellType = typeof(TwBrowserColumnFilterHeaderCell);
        // Mono creates the header cell with the column, so the type set above would not reach it.
        col.HeaderCell = new TwBrowserColumnFilterHeaderCell();
      }
      return col;
    } // func OnCreateStandardDescriptionColumn

    /// <summary>
    /// Minimum width is the header text width plus 8, or plus 14 when the column can sort, leaving
    /// room for the sort glyph; the first column gains a scaled 19 more while filtering is enabled
    /// because the filter button covers its corner.
    /// </summary>
    protected internal virtual void OnBeforeAddDescriptionColumn(DataGridViewColumn col,
      bool lFirstColumn)
    {
      if (col.SortMode == DataGridViewColumnSortMode.NotSortable)
      {
        col.MinimumWidth = 8 + TextRenderer.MeasureText(col.HeaderText,
          View.DefaultCellStyle.Font).Width;
      } // if not sortable
      else
      {
        col.MinimumWidth = 14 + TextRenderer.MeasureText(col.HeaderText,
          View.DefaultCellStyle.Font).Width;
      } // if sortable

      if (lFirstColumn && FilteringEnabled)
        col.MinimumWidth += ProcsG.ScaleY(ScaleFactor, 19);
    } // proc OnBeforeAddDescriptionColumn
    #endregion

    #region -- Prepare Columns --------------------------------------------------------

    private bool HasAutoSizeModeFillColumn()
    {
      for (int i = 0; i < grdData.Columns.Count; i++)
      {
        if (grdData.Columns[i].AutoSizeMode == DataGridViewAutoSizeColumnMode.Fill)
          return true;
      } // for i
      return false;
    } // func HasAutoSizeModeFillColumn

    /// <summary>
    /// Shows the dummy fill column only when no other visible column fills, so the last visible
    /// column does not leave a gap of empty background.
    /// </summary>
    private void CheckForVisibleAutoSizeColumn()
    {
      if (colDummy == null)
        return;

      bool lHasVisible = false;
      foreach (DataGridViewColumn col in grdData.Columns)
      {
        if (col != colDummy && col.Visible && col.AutoSizeMode == DataGridViewAutoSizeColumnMode.Fill)
        {
          lHasVisible = true;
          break;
        }
      }

      colDummy.Visible = !lHasVisible;
    } // proc CheckForVisibleAutoSizeColumn

    private void CreateBrowserColumns(DataGridViewColumn[] colsView)
    {
      grdData.Columns.Clear();
      oRowStyleCol = DataView.Table.Columns["ROWSTYLE"];

      // Add the Columns
      bool lFirst = true;
      foreach (DataGridViewColumn c in colsView)
      {
        TwBrowserDescriptionColumn dc = c as TwBrowserDescriptionColumn;

        if (oSection != null && dc != null && grdData.AllowUserToResizeColumns)
        {
          dc.SetSection(oSection.Sections[c.DataPropertyName + "@Column"]);
        }

        OnBeforeAddDescriptionColumn(c, lFirst);

        if (lFirst) lFirst = false;
      } // foreach
      grdData.Columns.AddRange(colsView);

      #region -- Add dummy column and set fill --

      // The grid was just cleared, so colDUMMY already exists only when the supplied columns
      // include one; then it is only made a fill column.
      if (!grdData.Columns.Contains("colDUMMY"))
      {
        DataGridViewColumn col;

        // Without any fill column the last column fills, but only when its alignment is left or
        // unset, so right-aligned numbers are not stretched away from their header.
        if (!HasAutoSizeModeFillColumn())
        {
          col = grdData.ColumnCount == 0 ? null : grdData.Columns[grdData.ColumnCount - 1];
          if (col != null)
          {
            if (col.DefaultCellStyle.Alignment == DataGridViewContentAlignment.MiddleLeft ||
              col.DefaultCellStyle.Alignment == DataGridViewContentAlignment.NotSet)
            {
              col.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            }
          }
        }
        colDummy = new DataGridViewTextBoxColumn();
        colDummy.DataPropertyName = "DUMMY";
        colDummy.Name = "colDUMMY";
        colDummy.HeaderText = "";
        colDummy.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
        colDummy.Visible = false;
        grdData.Columns.Add(colDummy);
        CheckForVisibleAutoSizeColumn();
      }
      else
      {
        colDummy = grdData.Columns["colDUMMY"];
        colDummy.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
      }
      // Places the grid after the filter controls in tab order.
      grdData.TabIndex = grdData.ColumnCount + 1;
      #endregion
    } // proc CreateBrowserColumns

    internal void SaveColumnValues()
    {
      foreach (DataGridViewColumn col in grdData.Columns)
      {
        TwBrowserDescriptionColumn ncol = col as TwBrowserDescriptionColumn;
        if (ncol != null)
        {
          ncol.SaveValues();
        }
      }
    }

    /// <summary>
    /// Resets every description column, then rechecks whether the dummy fill column is needed,
    /// since reset columns may have changed visibility.
    /// </summary>
    public void ResetColumnValues()
    {
      foreach (DataGridViewColumn col in grdData.Columns)
      {
        TwBrowserDescriptionColumn ncol = col as TwBrowserDescriptionColumn;
        if (ncol != null)
        {
          ncol.ResetValues();
        }
      }

      CheckForVisibleAutoSizeColumn();
    } // proc ResetColumnValues
    #endregion

    #region -- Column-Visibility-Dialog -----------------------------------------------

    protected virtual void EditColumnVisibility()
    {
      using (BrowserColumnsForm form = new BrowserColumnsForm())
      {
        // OK repositions the filter controls for the changed visibility; No resets all columns to
        // their defaults.
        form.Init(this, colDummy);
        DialogResult dr = form.ShowDialog(this);
        if (dr == DialogResult.OK)
        {
          if (FilterVisible)
            AdjustFilterControls();
        }
        else if (dr == DialogResult.No)
        {
          ResetColumnValues();
        }
      }
    } // proc EditColumnVisibility

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public virtual bool CanEditColumnVisibility
    {
      // Column visibility is stored in the section, so the dialog needs one, and it needs visible
      // headers.
      get { return oSection != null && View.ColumnHeadersVisible; }
    } // prop CanEditColumnVisibility
    #endregion
    #endregion
    #region -- Data -------------------------------------------------------------------

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public virtual bool CanExportData { get { return true; } }  // prop CanExportData

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public virtual bool CanPrintData { get { return true; } } // prop CanPrintData

    /// <summary>
    /// Switches to virtual mode: stops any load, unbinds, drops the table and takes the view.
    /// Columns are rebuilt only when a VirtualColumnsCreate handler supplies some; otherwise the
    /// existing grid columns stay. Assigning null leaves both the table and the view empty.
    /// </summary>
    private void SetVirtualData(DataView dvVirtualData)
    {
      RefreshStop();
      grdData.DataSource = null;
      dtData = null;
      dvData = dvVirtualData;
      if (VirtualColumnsCreate != null)
      {
        ColumnsCreateArgs arg = new ColumnsCreateArgs(this);
        VirtualColumnsCreate(this, arg);
        if (arg.Columns.Count > 0)
          CreateBrowserColumns(arg.Columns.ToArray());
      }
      grdData.AutoGenerateColumns = false;
      grdData.DataSource = dvData;
    } // proc SetVirtualData

    [Browsable(false)]
    public bool IsVirtualMode { get { return dvData != null; } }
    #endregion

    #region -- Print ------------------------------------------------------------------

    public void PrintBrowser()
    {
      using (frmGridPreview frmPrv = new frmGridPreview())
      {
        frmPrv.SetBrowser(this);
        frmPrv.ShowDialog(this);
      }
    } // proc PrintBrowser
    #endregion

    #region -- Browser Properties -----------------------------------------------------

    /// <summary>
    /// Same padding rule as ScaleControl, with an unscaled 19-pixel band for the description.
    /// </summary>
    private void UpdateDesc()
    {
      int left = Padding.Left > 0 ? 1 : 0;
      if (String.IsNullOrEmpty(sDescription))
      {
        Padding = new Padding(left);
      }
      else
      {
        Padding = new Padding(left, 19, left, left);
      }
    } // proc UpdateDesc

    [Browsable(true), Category("Daten"),
    DefaultValue(""), Description("Gibt dem Browser eine Überschrift")]
    public string Description
    {
      get { return sDescription; }
      // Setting the description also resizes the top padding band.
      set { sDescription = value; UpdateDesc(); }
    } // prop Description

    #region -- DoChooseRecord ---------------------------------------------------------

    /// <summary>Löst ein ChooseRecord aus, falls dieses Feld angezeigt wird.</summary>
    /// <param name="rowIndex">Zeile</param>
    /// <param name="colIndex">Spalte</param>
    public void DoChooseRecord(int rowIndex, int colIndex)
    {
      // The event is raised only for a row that is currently displayed, partially shown rows
      // included; with row 10 first and 15 rows displayed, rows 10 to 24 qualify.
      if (ChooseRecord != null)
      {
        int scrollPos = View.FirstDisplayedScrollingRowIndex;
        if (rowIndex >= scrollPos && rowIndex < (scrollPos + View.DisplayedRowCount(true)))
        {
          ChooseRecord(this, rowIndex, colIndex);
        }
      }
    } // proc DoChooseRecord
    #endregion

    #region -- ShowSelectionBar -------------------------------------------------------

    [Description("Gibt an, wie der SelectionBar auf dem Grid angezeigt werden soll."),
    Browsable(true), DefaultValue(TwGridShowSelectionType.Allways)]
    public TwGridShowSelectionType ShowSelectionBar
    {
      get { return sbTypeGrd; }
      set
      {
        sbTypeGrd = value;
        if (!DesignMode)
          grdData.ShowSelectionBar = sbTypeGrd;
      }
    } // proc ShowSelectionBar
    #endregion

    [Description("Soll der Filter angezeigt werden."), Browsable(true),
    DefaultValue(true)]
    public bool FilterVisible
    {
      get
      {
        // The filter row has no flag of its own: it is shown exactly when the header height equals
        // the filter header height.
        return grdData.ColumnHeadersHeight == iFilterHeaderHeight;
      }
      set
      {
        // Setting the same value returns early, so the event fires only on a real change.
        if (FilterVisible == value) return;

        grdData.ColumnHeadersHeight = value ? iFilterHeaderHeight : iHeaderHeight;
        AdjustFilterControls();
        cmdFilter.Invalidate();

        // Hiding the row also clears all column filters, so no hidden filter stays active.
        if (!value) ClearFilter();

        if (FilterVisibleChanged != null)
          FilterVisibleChanged(this, EventArgs.Empty);
      }
    } // prop FilterVisible

    [Browsable(false)]
    public int HeaderHeight
    {
      get { return iHeaderHeight; }
    } // prop HeaderHeight

    [Browsable(false)]
    public int FilterHeight
    {
      // Height of the filter row alone, 16 before scaling.
      get { return iFilterHeaderHeight - iHeaderHeight; }
    } // prop FilterHeight

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public int DataRowHeight
    {
      get
      {
        return iDataRowHeight;
      }
      set
      {
        iDataRowHeight = value;
        // Stored unscaled and written straight to the row template.
        grdData.RowTemplate.Height = iDataRowHeight;
      }
    } // prop DataRowHeight

    [Description("Kann der Grid gefiltertert werden?"), Browsable(true),
    DefaultValue(true)]
    public bool FilteringEnabled
    {
      get
      {
        // The enabled state is stored in the filter button itself.
        return cmdFilter.Enabled;
      }
      set
      {
        cmdFilter.Visible = value;
        cmdFilter.Enabled = value;

        int i = grdData.FirstDisplayedScrollingColumnIndex;
        // Repaints the header cell of the first displayed column, which the button overlays.
        grdData.InvalidateCell(i, -1);

        // Disabling also hides the filter row, which clears the filters.
        if (!value)
          FilterVisible = false;
      }
    } // prop FilteringEnabled

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public DataTable Data { get { return dtData; } }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public DataView DataView
    {
      get
      {
        // The virtual view wins; otherwise the table's default view, or null before any refresh.
        if (dvData != null)
          return dvData;
        else if (dtData != null)
          return dtData.DefaultView;
        else
          return null;
      }
      set { SetVirtualData(value); }
    } // prop DataView

    [Browsable(false)]
    public TwGrid View { get { return grdData; } }

    [Browsable(false)]
    public Button FilterButton { get { return cmdFilter; } }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public TwBrowserDataFactory DataFactory
    {
      get { return oDataFactory; }
      set
      {
        oDataFactory = value;
        // Every new factory resets the grid and stops any load; data appears again only after
        // RefreshData.
        RefreshFactory();
      }
    } // prop DataFactory

    /// <summary>Scale-Faktor, mit dem das Control skaliert wird.</summary>
    [Browsable(false)]
    public SizeF ScaleFactor { get { return factor; } }

    [Description("Löst die Entertaste das ChooseRecordEvent aus?"), Browsable(true), DefaultValue(true)]
    public bool ChooseWidthEnter
    {
      get { return lChooseWidthEnter; }
      set { lChooseWidthEnter = value; }
    } // prop ChooseWidthEnter
    #endregion

    #region -- Print Properties -------------------------------------------------------

    private bool ShouldSerializePrintTitle()
    {
      return !String.IsNullOrEmpty(sPrintTitle);
    } // func ShouldSerializePrintTitle

    [Browsable(true), Category("Daten"),
    Description("Titelzeile, wenn der Browser gedruckt wird" + "\n" + "Mussfeld wenn der Browser druckbar ist")]
    public string PrintTitle
    {
      // An empty print title falls back to the description.
      get
      {
        if (!String.IsNullOrEmpty(sPrintTitle))
          return sPrintTitle;
        else
          return Description;
      }
      set { sPrintTitle = value; }
    } // prop PrintTitle
    #endregion

    #region -- Style-Setter -----------------------------------------------------------

    static TwBrowser()
    {
      // Keys are matched case-insensitively.
      oStyleSetter = new Dictionary<string, SetSingleStyleDelegate>(Strs.IgnoreCaseEqualityComparer);
      oStyleSetter.Add("BackColor", new SetSingleStyleDelegate(SetStyleBackColor));
      oStyleSetter.Add("ForeColor", new SetSingleStyleDelegate(SetStyleForeColor));
      oStyleSetter.Add("FontStyle", new SetSingleStyleDelegate(SetStyleFontStyle));
    } // sctor

    /// <summary>
    /// Parses "Key=Value" pairs separated by ';', e.g. "BackColor=Red;FontStyle=b,-i". Pairs
    /// without '=' or with an empty key are skipped, unknown keys are ignored, and nothing is
    /// trimmed, so " BackColor=Red" does not match.
    /// </summary>
    private void SetStyleDefinition(string sNewStyle, DataGridViewCellStyle oInherited, DataGridViewCellStyle oCellStyle)
    {
      int pos;
      string sValueKey;
      string sValueValue;

      foreach (string singleValue in sNewStyle.Split(';'))
      {
        pos = singleValue.IndexOf('=');
        if (pos > 0)
        {
          sValueKey = singleValue.Substring(0, pos);
          sValueValue = singleValue.Substring(pos + 1);
          if (oStyleSetter.ContainsKey(sValueKey))
          {
            oStyleSetter[sValueKey](sValueKey, sValueValue, oInherited, oCellStyle);
          }
        }
      } // foreach
    } // proc SetStyleDefinition

    private static Color ConvertToColor(string sValue)
    {
      // Uses the Color type converter, so named colours and the converter's numeric forms are
      // accepted.
      TypeConverter c = TypeDescriptor.GetConverter(typeof(Color));
      return (Color)c.ConvertFromString(sValue);
    } // func ConvertToColor

    private static void SetStyleBackColor(string sName, string sValue, DataGridViewCellStyle oInherited, DataGridViewCellStyle oCellStyle)
    {
      oCellStyle.BackColor = ConvertToColor(sValue);
    } // proc SetStyleBackColor

    private static void SetStyleForeColor(string sName, string sValue, DataGridViewCellStyle oInherited, DataGridViewCellStyle oCellStyle)
    {
      oCellStyle.ForeColor = ConvertToColor(sValue);
    } // proc SetStyleForeColor

    /// <summary>
    /// Only the first letter counts: "bold" and "b" both give Bold; "r", "t", anything else and an
    /// empty value give Regular.
    /// </summary>
    private static FontStyle GetFontStyleFromString(string sValue)
    {
      if (sValue.Length > 0)
      {
        switch (Char.ToLower(sValue[0]))
        {
          case 'b': return FontStyle.Bold;
          case 'i': return FontStyle.Italic;
          case 's': return FontStyle.Strikeout;
          case 'u': return FontStyle.Underline;
          case 'r':
          case 't':
          default: return FontStyle.Regular;
        }
      }
      else return FontStyle.Regular;
    } // func GetFontStyleFromString

    private static void SetStyleFontStyle(string sName, string sValue, DataGridViewCellStyle oInherited, DataGridViewCellStyle oCellStyle)
    {
      // Starts from the inherited font's style; parts starting with '-' remove a style, others add
      // it. Inherited Bold with "i,-b" gives Italic; Regular is zero, so it changes nothing.
      FontStyle style = oInherited.Font.Style;
      foreach (string singleStyle in sValue.Split(','))
      {
        if (singleStyle.Length > 0)
        {
          if (singleStyle[0] == '-')
            style &= ~GetFontStyleFromString(singleStyle.Substring(1));
          else
            style |= GetFontStyleFromString(singleStyle);
        }
      }

      oCellStyle.Font = new Font(oInherited.Font, style);
    } // proc SetStyleFontStyle
    #endregion
    #region -- Filter-Helper ----------------------------------------------------------

    /// <summary>
    /// Joins two expressions with " and " without adding parentheses; an empty side returns the
    /// other unchanged.
    /// </summary>
    public static string CombineFilter(string sFilter1, string sFilter2)
    {
      if (String.IsNullOrEmpty(sFilter1))
        return sFilter2;
      if (String.IsNullOrEmpty(sFilter2))
        return sFilter1;
      return sFilter1 + " and " + sFilter2;
    } // func CombineFilter

    /// <summary>
    /// Removes a part and the joining word next to it. In "(A = 1) and (B = 2)" removing "(B = 2)"
    /// also eats " and " before it, giving "(A = 1)"; removing "(A = 1)", which starts at 0, eats "
    /// and " after it, giving "(B = 2)".
    /// </summary>
    public static string RemoveFilter(string sFilter, string sFilterRemove)
    {
      int iBound, iCount;
      if (GetFilterPosition(sFilter, sFilterRemove, out iBound, out iCount))
      {
        if (iBound > 0)
        {
          // Walks back over spaces, the preceding word and spaces again.
          while (iBound > 0 && sFilter[iBound - 1] == ' ') { iCount++; iBound--; }
          while (iBound > 0 && sFilter[iBound - 1] != ' ') { iCount++; iBound--; }
          while (iBound > 0 && sFilter[iBound - 1] == ' ') { iCount++; iBound--; }
        }
        else
        {
          // At the start there is no preceding word, so the following spaces, word and spaces are
          // taken instead.
          int i = iBound + iCount;
          while (i < sFilter.Length && sFilter[i] == ' ') i++;
          while (i < sFilter.Length && sFilter[i] != ' ') i++;
          while (i < sFilter.Length && sFilter[i] == ' ') i++;

          iCount = i - iBound;
        }

        sFilter = sFilter.Remove(iBound, iCount).Trim();
      }
      return sFilter;
    } // func RemoveFilter

    /// <summary>
    /// Finds the part and measures it up to its matching closing parenthesis: depth starts at 1 as
    /// if the part opens with '('. For "(B = 2)" at index 12 in "(A = 1) and (B = 2)" the length is
    /// 7; a part without parentheses runs to the end of the filter.
    /// </summary>
    public static bool GetFilterPosition(string sFilter, string sFilterPart, out int iStartIndex, out int iLength)
    {
      iStartIndex = -1;
      iLength = 0;
      if (sFilter == String.Empty || sFilterPart == String.Empty)
        return false;

      iStartIndex = sFilter.IndexOf(sFilterPart);
      if (iStartIndex >= 0)
      {
        int i = iStartIndex + 1;
        for (int iDepth = 1; i < sFilter.Length && iDepth > 0; i++)
        {
          if (sFilter[i] == '(') iDepth++;
          else if (sFilter[i] == ')') iDepth--;
        } // for i

        iLength = i - iStartIndex;
        return true;
      }

      return false;
    } // proc GetFilterPosition

    /// <summary>
    /// Prepares text for a LIKE pattern: '*' or '%' at the first or last position becomes the
    /// wildcard '%', elsewhere it is bracketed as a literal; '[' and ']' are bracketed and single
    /// quotes are dropped. "a*b" becomes "a[*]b", "*abc" becomes "%abc", "O'Neil" becomes "ONeil".
    /// </summary>
    public static string EscapeForFilter(string sText)
    {
      StringBuilder sb = new StringBuilder();
      for (int i = 0; i < sText.Length; i++)
      {
        if (sText[i] == '*' || sText[i] == '%')
        {
          if (i == 0 || i == (sText.Length - 1))
            sb.Append('%'); //Platzhalter bleiben vorne und hinten erhalten
          else
            sb.Append('[').Append(sText[i]).Append(']');
        }
        else if ("[]".IndexOf(sText[i])>=0)
        {
          sb.Append('[').Append(sText[i]).Append(']');
        }
        else if ("'".IndexOf(sText[i]) < 0)
        {
          sb.Append(sText[i]);
        }
      } // for i
      return sb.ToString();
    } // func EscapeForFilter

    public static string CreateExtendedTextFilter(string sColumnName, string sFilterText)
    {
      StringBuilder sb = new StringBuilder();
      CreateExtendedTextFilter(sb, sColumnName, sFilterText);
      return sb.ToString();
    } // func CreateExtendedTextFilter

    /// <summary>
    /// Splits the search text into words and appends one LIKE condition per word, all joined with "
    /// and " onto any existing text. A leading '-' negates a word, '+' is allowed, double quotes
    /// keep spaces inside a word and a doubled quote inside them is a literal quote. "foo -bar \"a
    /// b\"" on NAME gives NAME like '%foo%' and not NAME like '%bar%' and NAME like '%a b%'.
    /// </summary>
    public static void CreateExtendedTextFilter(StringBuilder sbFilter, string sColumnName, string sFilterText)
    {
      sFilterText = sFilterText == null ? null : sFilterText.Trim();
      if (!String.IsNullOrEmpty(sFilterText))
      {
        char c;
        int i = 0;
        int state = 0;

        bool lNeg = false;
        StringBuilder sb = new StringBuilder();

        while (i < sFilterText.Length)
        {
          c = sFilterText[i];
          switch (state)
          {
            case 0: // Start, Normale Textchars
              if (c == ' ')
              {
                lNeg = false;
              }
              else if (c == '+')
                state = 1;
              else if (c == '-')
              {
                lNeg = true;
                state = 1;
              }
              else if (c == '\"')
                state = 3;
              else
              {
                sb.Append(c); 
                state = 2;
              }
              break;
            case 1: // Start: Nach +|-
              // A lone '+' or '-' followed by a space is kept as a literal character of the next
              // word.
              if (c == ' ')
              {
                sb.Append(lNeg ? '-' : '+');
                state = 0;
              }
              else if (c == '"')
                state = 3;
              else
              {
                state = 2;
                sb.Append(c);
              }
              break;
            case 2: // Normaler Char (Ende bei Leerzeichen)
              if (c == ' ')
              {
                AppendExtendedFilter(sbFilter, sColumnName, lNeg, sb);
                lNeg = false;
                state = 0;
              }
              else
                sb.Append(c);
              break;
            case 3: // Quoted, Start
              if (c == '"')
                state = 4;
              else
                sb.Append(c);
              break;
            case 4: // Ein Quoted Char
              // A closing quote must be followed by a space or the end to finish the word; another
              // quote adds one literal quote, any other character keeps both.
              if (c == ' ')         // Ende
              {
                AppendExtendedFilter(sbFilter, sColumnName, lNeg, sb);
                lNeg = false;
                state = 0;
              }
              else if (c == '"')    // zweites Quoted - einfaches einfügen
              {
                sb.Append('"');
                state = 3;
              }
              else                  // einzelnes ", wird mit dem Zeichen eingefügt
              {
                sb.Append('"');
                sb.Append(c);
                state = 3;
              }

              break;
            default:
              throw new ArgumentException("state");
          }
          i++;
        }
        // The last word is written after the loop, since it has no trailing space to end it.
        AppendExtendedFilter(sbFilter, sColumnName, lNeg, sb);
      }
    } // func CreateExtendedTextFilter

    /// <summary>
    /// Empty words add nothing; otherwise it writes "[not ]Column like '%word%'" with the word
    /// escaped, then empties the word buffer for the next one.
    /// </summary>
    private static void AppendExtendedFilter(StringBuilder sbFilter, string sColumnName, bool lNeg, StringBuilder sb)
    {
      if (sb.Length == 0)
        return;

      if (sbFilter.Length > 0)
        sbFilter.Append(" and ");

      if (lNeg)
        sbFilter.Append("not ");

      sbFilter.Append(sColumnName);
      sbFilter.AppendFormat(" like '%{0}%'", EscapeForFilter(sb.ToString()));
      sb.Length = 0;
    } // proc AppendExtendedFilter
    #endregion
  } // class TwBrowser
  #endregion
} // namespace RaldaRix.Core.Ctrls
