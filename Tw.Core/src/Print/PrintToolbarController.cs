/*
 * Adds a block of print-preview buttons to a host ToolStrip and sends their actions to services
 * that a preview control exposes. Setting ToolStrip or ToolbarInsertPos removes the items created
 * before and inserts new ones at the insert position. Setting PreviewControl drops the old
 * services and looks up each interface on the new control, either by direct cast or through
 * IServiceProvider, then refreshes the buttons. UpdateButtons recomputes every enabled and visible
 * state after navigation, page-number entry, navigator page events and changes to Printable. Plain
 * buttons all share CommandExec, which picks the action by comparing the sender with the stored
 * button fields, while the zoom and print split buttons have their own handlers.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;


using RaldaRix.Core.Stuff;

namespace RaldaRix.Core.Print
{
    /// <summary>Commandobearbeitung für Preview.</summary>
    public class PrintToolbarController : Component
    {
        /// <summary>
        /// The object the services are taken from. It may implement the interfaces itself or hand
        /// them out through IServiceProvider.
        /// </summary>
        private object oPreviewControl = null;
        /// <summary>
        /// CreateToolbar advances this field past each item it inserts, so after a build it holds
        /// the index just after the last created item.
        /// </summary>
        private int iInsertPos = 0;                 // Position der Toolbar, an der die Schaltfläche eingefügt werden

        /// <summary>
        /// The host toolbar. It is null until the ToolStrip property is set, and while it is null
        /// no items are created.
        /// </summary>
        private ToolStrip tlb = null;

        private ToolStripButton cmdDrilldownPrev = null;
        private ToolStripButton cmdDrilldownNext = null;

        private ToolStripButton cmdPageFirst = null;
        private ToolStripButton cmdPagePrev = null;
        private ToolStripButton cmdPageNext = null;
        private ToolStripButton cmdPageLast = null;

        private ToolStripButton cmdZoomPlus = null;
        private ToolStripButton cmdZoomMinus = null;

        private ToolStripButton cmdMail = null;
        private ToolStripButton cmdExport = null;

        private ToolStripButton cmdSearch = null;
        private ToolStripButton cmdSearchDone = null;

        private ToolStripSeparator sepDrillDown = null;
        private ToolStripSeparator sepNavigator = null;
        private ToolStripSeparator sepZoom = null;
        private ToolStripSeparator sepSearch = null;

        private ToolStripSplitButton cmdZoom = null;
        private ToolStripSplitButton cmdPrint = null;

        private ToolStripTextBox txtPageCur = null;
        private ToolStripTextBox txtZoom = null;
        private ToolStripTextBox txtSearch = null;

        private ToolStripLabel lblPageCount = null;

        private ToolStripMenuItem mnuPrint = null;
        private ToolStripMenuItem mnuPrintSetup = null;
        private ToolStripSeparator mnuSepStartPosition = null;
        private ToolStripMenuItem mnuStartPosition = null;

        /// <summary>
        /// Kept in a field so that AttachPreviewControl adds, and DetachPreviewControl removes, the
        /// same handler on both navigator events.
        /// </summary>
        private EventHandler evPageChanged;

        /// <summary>
        /// Each service field is filled by AttachPreviewControl and is null when the preview
        /// control does not offer that interface. UpdateButtons hides or disables the matching
        /// buttons from these nulls.
        /// </summary>
        private IPrintDrillDownSupport drilldown;
        private IPageNavigation navigator;
        private IZoomPreview oZooming;
        private IPrintReport printer;
        private IPrintReport2 printer2;
        private IPrintReport3 printer3;
        private IMailReport oMailer;
        private IExportReport oExport;
        private IReportNotification notifaction;
        private IPrintSearch search;

        /// <summary>
        /// When false, UpdateButtons hides print, mail and export together with the zoom separator,
        /// whatever services are present.
        /// </summary>
        private bool lPrintable = true;

        public PrintToolbarController()
            : base()
        {
            evPageChanged = new EventHandler(Navigator_PageChanged);
        } // ctor

        /// <summary>
        /// Adding the component to the container lets the container dispose it together with the
        /// other components of the form.
        /// </summary>
        public PrintToolbarController(IContainer container)
            : this()
        {
            container.Add(this);
        } // ctor

        /// <summary>
        /// Creates a button whose text doubles as its tooltip, wires its Click to the shared
        /// CommandExec dispatcher and inserts it at the given index. The caller passes iInsertPos++
        /// so that each following item lands just after the previous one.
        /// </summary>
        private ToolStripButton AddToolButton(ToolStrip tlb, int iInsertPos, string sText, Image oImg, bool lImageAndText)
        {
            ToolStripButton cmd = new ToolStripButton();
            cmd.Text = cmd.ToolTipText = sText;
            cmd.DisplayStyle = lImageAndText ? ToolStripItemDisplayStyle.ImageAndText : ToolStripItemDisplayStyle.Image;
            cmd.Image = oImg;
            cmd.Click += new EventHandler(CommandExec);
            tlb.Items.Insert(iInsertPos, cmd);
            return cmd;
        } // proc AddToolButton

        /// <summary>
        /// Builds every item in a fixed order, starting at iInsertPos: drilldown, page navigation,
        /// zoom, print, mail, export and search. Each Insert uses the position after the previous
        /// item, so the whole group stays together even when the toolbar already has items after
        /// it.
        /// </summary>
        private void CreateToolbar()
        {
            // Any items from an earlier build are removed first, so calling this again does not
            // duplicate buttons.
            ClearToolbar();

            // Nothing is created without a host toolbar or at design time, so the designer never
            // serialises these runtime items.
            if (tlb == null || DesignMode)
                return;

            // A negative position, or one past the existing items, appends the group at the end.
            // For example, with 5 existing items and iInsertPos 9, insertion starts at 5.
            if (iInsertPos < 0 || iInsertPos >= tlb.Items.Count)
                iInsertPos = tlb.Items.Count;

            // drilldown Backward
            cmdDrilldownPrev = AddToolButton(tlb, iInsertPos++, Properties.Resources.rsPrintToolbarPrevFile, Properties.Resources.imgLevelUp, false);

            // drilldown Forward
            cmdDrilldownNext = AddToolButton(tlb, iInsertPos++, Properties.Resources.rsPrintToolbarNextFile, Properties.Resources.imgLevelDown, false);
            tlb.Items.Insert(iInsertPos++, sepDrillDown = new ToolStripSeparator());

            // Page First
            cmdPageFirst = AddToolButton(tlb, iInsertPos++, Properties.Resources.rsPrintToolbarFirstTT, Properties.Resources.imgFirst, false);

            // Page Prev
            cmdPagePrev = AddToolButton(tlb, iInsertPos++, Properties.Resources.rsPrintToolbarPrevTT, Properties.Resources.imgPrev, false);

            // Page Anzeige/Check
            txtPageCur = new ToolStripTextBox();
            // Page numbers are one-based in this box while the navigator's CurrentPage is
            // zero-based; UpdatePageNumber and ValidatePageNumber convert between them.
            txtPageCur.Size = new Size(30, 22);
            // Mono lays a toolbar text box out at its text box's preferred width, which is 0.
            txtPageCur.TextBox.MinimumSize = new Size(30, 0);
            txtPageCur.Font = new Font("Tahoma", 8.25f);
            
            txtPageCur.KeyPress += new KeyPressEventHandler(txtPageCur_KeyPress);
            txtPageCur.KeyUp += new KeyEventHandler(txtPageCur_KeyUp);
            txtPageCur.LostFocus += new EventHandler(txtPageCur_LostFocus);
            tlb.Items.Insert(iInsertPos++, txtPageCur);

            // The label starts with the "from" format filled with an empty count, and
            // UpdatePageNumber later fills in the real page count.
            lblPageCount = new ToolStripLabel(String.Format(Properties.Resources.rsPrintToolbarFrom, String.Empty));
            lblPageCount.Size = new Size(40, 22);
            tlb.Items.Insert(iInsertPos++, lblPageCount);

            // Page Next
            cmdPageNext = AddToolButton(tlb, iInsertPos++, Properties.Resources.rsPrintToolbarNextTT, Properties.Resources.imgNext, false);

            // Page Last
            cmdPageLast = AddToolButton(tlb, iInsertPos++, Properties.Resources.rsPrintToolbarLastTT, Properties.Resources.imgLast, false);

            // Separator
            tlb.Items.Insert(iInsertPos++, sepNavigator = new ToolStripSeparator());

            // Zoom default
            cmdZoom = new ToolStripSplitButton("", Properties.Resources.imgZoom);
            // Clicking the main part of the split button calls ZoomClicked with this button as the
            // sender, and the tag -2 selects ZoomToComplete.
            cmdZoom.Tag = -2.0;
            cmdZoom.ToolTipText = Properties.Resources.rsPrintToolbarPageCompleteTT;
            cmdZoom.ButtonClick += new EventHandler(ZoomClicked);
            cmdZoom.DropDownOpening += new EventHandler(cmdZoom_DropDownOpening);

            // The two arrays are read pairwise by index. A factor of -3 means fit to width, -2
            // means whole page and 0 becomes a separator, so the trailing entry puts a separator
            // between the percentages and the free zoom box added below.
            String[] oZooms = {	Properties.Resources.rsPrintToolbarPageWidthTT,Properties.Resources.rsPrintToolbarPageCompleteTT,"",
                                "10%","25%","50%","75%","100%","200%","400%","800%","1000%",""};
            double[] dZoom = { -3,-2,0,
                               0.1,0.25,0.5,0.75,1.0,2.0,4.0,8.0,10,0.0};

            for (int i = 0; i < oZooms.Length; i++)
            {
                ToolStripItem menu;
                // Comparing with exactly 0 works here because the separator entries are written as
                // literal zeros.
                if (dZoom[i] == 0)
                    menu = new ToolStripSeparator();
                else
                {
                    menu = new ToolStripMenuItem(oZooms[i], null, new EventHandler(ZoomClicked));
                    menu.Tag = dZoom[i];
                }
                cmdZoom.DropDownItems.Add(menu);
            } // for i

            // The free-entry zoom box sits inside the drop-down. cmdZoom_DropDownOpening fills it
            // with the current zoom each time the drop-down opens.
            txtZoom = new ToolStripTextBox();
            txtZoom.TextBox.MinimumSize = new Size(60, 0);
            txtZoom.KeyPress += new KeyPressEventHandler(txtZoom_KeyPress);
            txtZoom.Font = new Font("Tahoma", 8.25f);
            cmdZoom.DropDownItems.Add(txtZoom);
            tlb.Items.Insert(iInsertPos++, cmdZoom);

            // Zoom
            cmdZoomPlus = AddToolButton(tlb, iInsertPos++, Properties.Resources.rsPrintToolbarDoubleZoomTT, Properties.Resources.imgZoomIn, false);
            cmdZoomMinus = AddToolButton(tlb, iInsertPos++, Properties.Resources.rsPrintToolbarPrevZoomTT, Properties.Resources.imgZoomOut, false);

            // Separator
            tlb.Items.Insert(iInsertPos++, sepZoom = new ToolStripSeparator());

            // Print
            cmdPrint = new ToolStripSplitButton(Properties.Resources.rsPrintToolbarPrint, Properties.Resources.imgPrinter16);
            // A plain click prints without a dialog: it prefers printer3 and falls back to
            // IPrintReport.PrintToDevice.
            cmdPrint.ButtonClick += new EventHandler((object sender, EventArgs e) =>
            {
                if (printer3 != null)
                    printer3.PrintDirect();
                else if (printer != null)
                    printer.PrintToDevice();
            });
            // With printer3 the dialog is left to that service. Otherwise Setup is shown first: on
            // OkChanged the preview is refreshed so it matches the new settings and then printed,
            // on OkNotChanged it prints directly, and any other result (for example a cancel)
            // returns without printing.
            cmdPrint.DropDownItems.Add(mnuPrint = new ToolStripMenuItem(Properties.Resources.rsPrintToolbarPrint + "...", null, (object sender, EventArgs e) =>
            {
                if (printer3 != null)
                    printer3.PrintDialog();
                else
                {
                    switch (printer.Setup())
                    {
                        case ChangePrinterSettingsReturn.OkChanged:
                            printer.PreviewRefresh();
                            break;
                        case ChangePrinterSettingsReturn.OkNotChanged:
                            break;
                        default:
                            return;
                    } // switch

                    printer.PrintToDevice();
                }
            }));
            // Setup only: nothing is printed, and the preview is refreshed only when the settings
            // really changed.
            cmdPrint.DropDownItems.Add(mnuPrintSetup = new ToolStripMenuItem(Properties.Resources.rsPrintToolbarPrintSetup + "...", null, (object sender, EventArgs e) =>
            {
                if (printer3 != null)
                    printer3.PrintSetup();
                else
                {
                    if (printer.Setup() == ChangePrinterSettingsReturn.OkChanged)
                        printer.PreviewRefresh();
                }
            }));


            cmdPrint.DropDownItems.Add(mnuSepStartPosition = new ToolStripSeparator());
            // This item and its separator are shown only when printer2 reports HasStartPosition
            // (see UpdateButtons). A changed start position is followed by a preview refresh
            // through IPrintReport.
            cmdPrint.DropDownItems.Add(mnuStartPosition = new ToolStripMenuItem(Properties.Resources.rsPrintToolbarPrintStartPosition + "...", null, (object sender, EventArgs e) =>
            {
                if (printer2.StartPosition() == ChangePrinterSettingsReturn.OkChanged)
                    printer.PreviewRefresh();
            }));

            tlb.Items.Insert(iInsertPos++, cmdPrint);

            // Mail
            cmdMail = AddToolButton(tlb, iInsertPos++, Properties.Resources.rsPrintToolbarMail, Properties.Resources.imgMail, true);
            // The button text and its tooltip come from different resources, so the tooltip set by
            // AddToolButton is replaced here.
            cmdMail.ToolTipText = Properties.Resources.rsPrintToolbarMailTT;

            // Save Preview
            cmdExport = AddToolButton(tlb, iInsertPos++, Properties.Resources.rsPrintToolbarExport, Properties.Resources.imgExport16, true);
            cmdExport.ToolTipText = Properties.Resources.rsPrintToolbarExport;

            // Separator
            tlb.Items.Insert(iInsertPos++, sepSearch = new ToolStripSeparator());

            // Suchfeld
            txtSearch = new ToolStripTextBox();
            txtSearch.Size = new Size(120, 22);
            txtSearch.Font = new Font("Tahoma", 8.25f);
            // Enter in the search box runs the same path as the search button and is marked
            // handled so the key goes no further.
            txtSearch.KeyPress += new KeyPressEventHandler((object sender, KeyPressEventArgs e) => {
                if (search != null && e.KeyChar == '\r')
                {
                    CommandExec(cmdSearch, EventArgs.Empty);
                    e.Handled = true;
                }
            });
            // Changing the text enables the search button only for non-empty text and cancels a
            // running search, so the next click starts a new search with SearchFirst instead of
            // continuing with SearchNext.
            txtSearch.TextChanged += new EventHandler((object sender, EventArgs e) =>
            {
                cmdSearch.Enabled = txtSearch.TextLength > 0;
                if (search.IsInSearch)
                    search.CancelSearch();
            });
            tlb.Items.Insert(iInsertPos++, txtSearch);

            // Suche
            cmdSearch = AddToolButton(tlb, iInsertPos++, Properties.Resources.rsPrintToolbarSearch, Properties.Resources.imgFind, false);
            cmdSearchDone = AddToolButton(tlb, iInsertPos++, Properties.Resources.rsPrintToolbarSearchCancel, Properties.Resources.imgFindDelete, false);

            // Sets the initial enabled and visible states from whatever services are attached at
            // this point.
            UpdateButtons();
        } // proc CreateToolbar

        /// <summary>
        /// Runs the same call on every created item field, passing each by reference; the zoom
        /// drop-down items and the print menu items are not listed separately.
        /// </summary>
        private void ClearToolbar()
        {
            Procs.FreeAndNil(ref cmdDrilldownPrev);
            Procs.FreeAndNil(ref cmdDrilldownNext);
            Procs.FreeAndNil(ref sepDrillDown);

            Procs.FreeAndNil(ref cmdPageFirst);
            Procs.FreeAndNil(ref cmdPagePrev);
            Procs.FreeAndNil(ref cmdPageNext);
            Procs.FreeAndNil(ref cmdPageLast);
            Procs.FreeAndNil(ref txtPageCur);
            Procs.FreeAndNil(ref lblPageCount);
            Procs.FreeAndNil(ref sepNavigator);

            Procs.FreeAndNil(ref cmdZoom);
            Procs.FreeAndNil(ref cmdZoomPlus);
            Procs.FreeAndNil(ref cmdZoomMinus);
            Procs.FreeAndNil(ref sepZoom);

            Procs.FreeAndNil(ref cmdPrint);

            Procs.FreeAndNil(ref sepSearch);
            Procs.FreeAndNil(ref txtSearch);
            Procs.FreeAndNil(ref cmdSearch);
            Procs.FreeAndNil(ref cmdSearchDone);
            
            Procs.FreeAndNil(ref cmdMail);
            Procs.FreeAndNil(ref cmdExport);
        } // proc ClearToolbar

        /// <summary>
        /// Returns the control itself when it implements T. Otherwise it asks the control's
        /// IServiceProvider for typeof(T), and it returns null when neither works, including when
        /// no control is set.
        /// </summary>
        private T GetPreviewService<T>()
            where T : class
        {
            T service = oPreviewControl as T;
            if (service == null)
            {
                IServiceProvider serviceProvider = oPreviewControl as IServiceProvider;
                return serviceProvider == null ? null : serviceProvider.GetService(typeof(T)) as T;
            }

            return service;
        } // func GetPreviewService

        /// <summary>
        /// The navigator is subscribed here so that page moves made inside the preview also update
        /// the page box and the buttons.
        /// </summary>
        private void AttachPreviewControl()
        {
            if (oPreviewControl == null)
                return;

            drilldown = GetPreviewService<IPrintDrillDownSupport>();
            navigator = GetPreviewService<IPageNavigation>();
            if (navigator != null)
            {
                navigator.CurrentPageChanged += evPageChanged;
                navigator.PageCountChanged += evPageChanged;
            }
            oZooming = GetPreviewService<IZoomPreview>();
            printer = GetPreviewService<IPrintReport>();
            printer2 = GetPreviewService<IPrintReport2>();
            printer3 = GetPreviewService<IPrintReport3>();
            oMailer = GetPreviewService<IMailReport>();
            oExport = GetPreviewService<IExportReport>();
            notifaction = GetPreviewService<IReportNotification>();
            search = GetPreviewService<IPrintSearch>();

            // Refresh touches the toolbar items, so it does nothing while the toolbar has not
            // been created.
            Refresh();
        } // proc AttachPreviewControl

        /// <summary>
        /// The navigator is unsubscribed before the field is cleared, so an old preview control no
        /// longer raises page events into this controller.
        /// </summary>
        private void DetachPreviewControl()
        {
            drilldown = null;
            if (navigator != null)
            {
                navigator.CurrentPageChanged -= evPageChanged;
                navigator.PageCountChanged -= evPageChanged;
                navigator = null;
            }
            oZooming = null;
            printer = null;
            printer2 = null;
            printer3 = null;
            oMailer = null;
            oExport = null;
            notifaction = null;
            search = null;

            Refresh();
        } // proc DetachPreviewControl

        #region -- UpdatePageNumber ---------------------------------------------------

        /// <summary>
        /// Shows CurrentPage + 1 and the page count. For example, CurrentPage 0 of 12 pages shows
        /// "1" with the label formatted with 12. The box is enabled only when there is more than
        /// one page, and its text is selected so a new number can be typed straight over it.
        /// </summary>
        private void UpdatePageNumber()
        {
            if (oPreviewControl != null && navigator != null && navigator.PageCount > 0)
            {

                string sCount = String.Format(Properties.Resources.rsPrintToolbarFrom, navigator.PageCount);
                // The label is written only when the formatted count differs from the text it
                // already shows.
                if (lblPageCount.Text != sCount)
                {
                    lblPageCount.Text = sCount;
                    txtSearch.Modified = false;
                }
                txtPageCur.Text = (navigator.CurrentPage + 1).ToString();
                txtPageCur.SelectAll();
                txtPageCur.Enabled = navigator.PageCount > 1;
            }
            else
            {
                // Without a navigator or without pages both the box and the label are emptied and
                // the box is disabled.
                lblPageCount.Text = txtPageCur.Text = "";
                txtPageCur.Enabled = false;
            }
        } // proc UpdatePageNumber

        #endregion

        #region -- ValidatePageNumber -------------------------------------------------

        /// <summary>
        /// Reads the page box as either an absolute one-based number or a relative step. "5" goes
        /// to zero-based page 4, and with CurrentPage 3 "+2" goes to 5 and "-2" goes to 1. Text
        /// that does not parse leaves the page unchanged, and the box is rewritten from the
        /// navigator either way.
        /// </summary>
        private void ValidatePageNumber()
        {
            if (oPreviewControl == null || navigator == null)
                return;

            string Text = txtPageCur.Text.Trim();

            if (Text.Length > 0)
            {
                int iRelative = 0;
                // A leading sign turns the rest into an offset from the current page instead of a
                // page number, so "+2" is parsed as 2 with the direction kept in iRelative.
                if (Text[0] == '+' || Text[0] == '-')
                {
                    iRelative = Text[0] == '+' ? 1 : -1;
                    Text = Text.Substring(1);
                }

                int iPageCur;
                if (int.TryParse(Text, out iPageCur))
                {
                    switch (iRelative)
                    {
                        case 1:
                            iPageCur = navigator.CurrentPage + iPageCur;
                            break;

                        case -1:
                            iPageCur = navigator.CurrentPage - iPageCur;
                            break;

                        default:
                            iPageCur--;
                            break;
                    } // switch

                    // The page is set only when it differs, so confirming the number already shown
                    // does not set CurrentPage again.
                    if (iPageCur != navigator.CurrentPage)
                        navigator.CurrentPage = iPageCur;
                }
            } // if Length

            UpdatePageNumber();
            UpdateButtons();
        } // proc ValidatePageNumber

        #endregion

        #region -- PageCur-Event-Handling ---------------------------------------------

        /// <summary>
        /// Leaving the box applies what was typed, so a number entered without Enter still takes
        /// effect.
        /// </summary>
        private void txtPageCur_LostFocus(object sender, EventArgs e)
        {
            ValidatePageNumber();
            UpdatePageNumber();
        } // proc txtPageCur_LostFocus

        private void txtPageCur_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter applies the number and is swallowed. Any other key outside digits, signs and
            // the listed control characters is blocked, so only numbers and +/- offsets can be
            // typed.
            if (e.KeyChar == '\r')
            {
                ValidatePageNumber();
                e.Handled = true;
            }
            else if ("0123456789+-\r\n\t\b".IndexOf(e.KeyChar) == -1)
                e.Handled = true;
        } // proc txtPageCur_KeyPress

        /// <summary>
        /// PageUp moves to the next page and Shift+PageUp to the last, while PageDown moves to the
        /// previous page and Shift+PageDown to the first. Each happens only while the matching
        /// button is enabled, which keeps the keys within the page range that UpdateButtons allows.
        /// </summary>
        private void txtPageCur_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.PageUp && cmdPageNext.Enabled)
            {
                CommandExec(e.Shift ? cmdPageLast : cmdPageNext, EventArgs.Empty);
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.PageDown && cmdPagePrev.Enabled)
            {
                CommandExec(e.Shift ? cmdPageFirst : cmdPagePrev, EventArgs.Empty);
                e.Handled = true;
            }
        } // proc txtPageCur_KeyUp

        #endregion

        #region -- PageCount evPageChanged --------------------------------------------

        /// <summary>
        /// Handles both CurrentPageChanged and PageCountChanged from the navigator.
        /// </summary>
        private void Navigator_PageChanged(object sender, EventArgs e)
        {
            UpdatePageNumber();
            UpdateButtons();
        } // func Navigator_PageChanged

        #endregion

        #region -- Zoom ---------------------------------------------------------------

        /// <summary>
        /// The "%" sign and any "." are removed before parsing, so "250%" gives 2.5 and "1.000%"
        /// gives 1000 percent, which is 10.0. Values outside 10 to 3000 percent, or text that does
        /// not parse, fall back to the whole-page view with a beep.
        /// </summary>
        private void ValidateZoom()
        {
            string Text = txtZoom.Text.Replace('%', ' ').Trim();
            Text = Text.Replace(".", "");

            int iPercent;
            if (int.TryParse(Text, out iPercent) && iPercent >= 10 && iPercent <= 3000)
                oZooming.CurrentZoom = (iPercent / 100.0f);
            else
            {
                oZooming.ZoomToComplete();
                System.Media.SystemSounds.Beep.Play();
            }
        } // proc ValidateZoom

        /// <summary>
        /// Enter applies the zoom and closes the drop-down in one step. Other keys are filtered
        /// like the page box, with "%" also allowed.
        /// </summary>
        private void txtZoom_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                ValidateZoom();
                cmdZoom.DropDown.Close(ToolStripDropDownCloseReason.Keyboard);
                e.Handled = true;
            }
            else if ("0123456789%+-\r\n\t\b".IndexOf(e.KeyChar) == -1)
                e.Handled = true;
        } // proc txtZoom_KeyPress

        private void cmdZoom_DropDownOpening(object sender, EventArgs e)
        {
            // The current factor is shown as a whole percentage, for example 0.75 as "75%", so the
            // value can be edited straight away.
            txtZoom.Text = String.Format("{0:N0}%", oZooming.CurrentZoom * 100.0);
        } // proc cmdZoom_DropDownOpening

        /// <summary>
        /// The factor comes from the Tag of the clicked item or of the split button. The -2.9 and
        /// -1.9 limits pick out the -3 (width) and -2 (whole page) codes, and any other tag is used
        /// directly as the zoom factor.
        /// </summary>
        private void ZoomClicked(object sender, EventArgs e)
        {
            ToolStripItem menu = sender as ToolStripItem;
            if (menu != null)
            {
                double dZoom = (double)menu.Tag;

                if (dZoom < -2.9)
                    oZooming.ZoomToWidth();
                else if (dZoom < -1.9)
                    oZooming.ZoomToComplete();
                else
                    oZooming.CurrentZoom = dZoom;
            }
        } // event ZoomClicked

        #endregion

        /// <summary>
        /// Public entry point that redraws the page display and the button states once the toolbar
        /// exists.
        /// </summary>
        public void Refresh()
        {
            if (txtPageCur == null)
                return;

            UpdatePageNumber();
            UpdateButtons();
        } // proc Refresh

        /// <summary>
        /// Works out every item's Enabled and Visible from the attached services and lPrintable. It
        /// reads the item fields without checking them, so it expects CreateToolbar to have built
        /// them.
        /// </summary>
        public void UpdateButtons()
        {
            cmdDrilldownPrev.Enabled = drilldown != null && drilldown.HasDrillDownFile(true);
            cmdDrilldownNext.Enabled = drilldown != null && drilldown.HasDrillDownFile(false);
            // The drilldown pair and its separator are shown only when a drilldown file exists in
            // at least one direction; each button is then enabled for its own direction.
            cmdDrilldownPrev.Visible = cmdDrilldownNext.Visible = sepDrillDown.Visible = drilldown != null && (drilldown.HasDrillDownFile(true) || drilldown.HasDrillDownFile(false));

            cmdPageFirst.Enabled = cmdPagePrev.Enabled = (oPreviewControl != null && navigator != null && navigator.CurrentPage > 0);
            // Next and Last are enabled while CurrentPage is below PageCount - 1. For example, on
            // page index 4 of 5 both are disabled.
            cmdPageNext.Enabled = cmdPageLast.Enabled = (oPreviewControl != null && navigator != null && navigator.CurrentPage < (navigator.PageCount - 1));
            txtPageCur.Enabled = (oPreviewControl != null && navigator != null && navigator.PageCount > 1);

            cmdZoom.Enabled = cmdZoomMinus.Enabled = cmdZoomPlus.Enabled = (oPreviewControl != null && oZooming != null && navigator != null && navigator.PageCount > 0);

            sepZoom.Visible = lPrintable;
            cmdPrint.Visible = lPrintable;
            // A missing notification service counts as allowed for print and export, but mail
            // needs the notification service to be present and to report MailAble.
            cmdPrint.Enabled = lPrintable &&
                    oPreviewControl != null &&
                    (printer != null || printer3 != null) &&
                    (notifaction == null ? true : notifaction.PrintAble);
            cmdMail.Visible = lPrintable && oMailer != null;
            cmdMail.Enabled = lPrintable && oPreviewControl != null && oMailer != null && notifaction != null && notifaction.MailAble;

            cmdExport.Visible = lPrintable && oExport != null;
            cmdExport.Enabled = lPrintable && oPreviewControl != null && oExport != null && (notifaction == null ? true : notifaction.Exportable);

            mnuSepStartPosition.Visible = mnuStartPosition.Visible = printer2 != null && printer2.HasStartPosition;

            // All search items are shown only when the preview offers IPrintSearch. Cancel is
            // enabled only while a search is running.
            sepSearch.Visible = txtSearch.Visible = cmdSearch.Visible = cmdSearchDone.Visible = (search != null);
            cmdSearch.Enabled = txtSearch.TextLength > 0;
            cmdSearchDone.Enabled = search != null && search.IsInSearch;
        } // proc UpdateButtons

        /// <summary>
        /// Shared click handler that identifies the command by the sender's reference. The keyboard
        /// handlers also call it with a button as the sender, so any new button must be added both
        /// here and to AddToolButton's wiring.
        /// </summary>
        private void CommandExec(object sender, EventArgs e)
        {
            if (sender == cmdDrilldownPrev)
                drilldown.MoveToDrillDownFile(true);
            else if (sender == cmdDrilldownNext)
                drilldown.MoveToDrillDownFile(false);
            else if (sender == cmdPageFirst)
                navigator.CurrentPage = 0;
            else if (sender == cmdPagePrev)
                navigator.CurrentPage--;
            else if (sender == cmdPageNext)
                navigator.CurrentPage++;
            else if (sender == cmdPageLast)
                navigator.CurrentPage = navigator.PageCount - 1;
            else if (sender == cmdZoomMinus)
                oZooming.ZoomToPrevious();
            else if (sender == cmdZoomPlus)
                oZooming.ZoomToDouble();


            else if (sender == cmdExport)
            {
                // save preview to a file
                oExport.SaveToFile();
            }
            else if (sender == cmdMail)    // Report als Mail versenden
            {
                oMailer.NewEmail();
            }
            else if (sender == cmdSearch)
            {
                // The search calls run inside a WaitCursor block. A running search moves to the
                // next match; otherwise a new search starts with the current box text.
                using (new WaitCursor())
                {
                    if (search.IsInSearch)
                        search.SearchNext();
                    else
                        search.SearchFirst(txtSearch.Text);
                }
            }
            else if (sender == cmdSearchDone)
            {
                using (new WaitCursor())
                    search.CancelSearch();
            }
        } // proc CommandExec

        #region -- Properties ---------------------------------------------------------

        [Browsable(true)]
        [DefaultValue(null)]
        [Category("Daten")]
        [Description("Toolbar in die, die Schaltflächen eingefügt werden.")]
        public ToolStrip ToolStrip
        {
            get { return tlb; }
            // Items are removed from the old toolbar before the field is replaced, and then
            // rebuilt on the new one; assigning null only removes them.
            set
            {
                ClearToolbar();
                tlb = value;
                CreateToolbar();
            }
        } // prop ToolStrip

        [Browsable(true)]
        [DefaultValue(null)]
        [Category("Daten")]
        [Description("Zugehöriges Preview-Control.")]
        public int ToolbarInsertPos
        {
            get { return iInsertPos; }
            // Changing the position removes and rebuilds the whole group so that it moves to the
            // new index.
            set
            {
                ClearToolbar();
                iInsertPos = value;
                CreateToolbar();
            }
        } // prop ToolbarInsertPos

        [Browsable(true)]
        [DefaultValue(null)]
        [Category("Daten")]
        [Description("Zugehöriges Preview-Control.")]
        public object PreviewControl
        {
            get { return oPreviewControl; }
            // Detaching before the assignment unsubscribes the old control's navigator while the
            // field still refers to it.
            set
            {
                DetachPreviewControl();
                oPreviewControl = value;
                AttachPreviewControl();
            }
        } // prop PreviewControl

        /// <summary>Kann der Preview gedruckt oder gemailt werden</summary>
        [Browsable(true)]
        [DefaultValue(true)]
        [Category("Daten")]
        [Description("Kann der Report gedruckt, exportiert oder gemailt werden.")]
        public bool Printable
        {
            get { return lPrintable; }
            // Only the visibility and enabled states change here; the items themselves stay on the
            // toolbar.
            set
            {
                lPrintable = value;
                UpdateButtons();
            }
        } // prop Printable

        #endregion
    } // class PrintToolbarController
} // namespace RaldaRix.Core.Print
