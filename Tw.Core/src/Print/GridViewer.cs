/*
 * Shows a print preview of a TwBrowser grid, drawn by a print engine the browser creates, and
 * offers page navigation, zoom, printer setup, printing and CSV export through interfaces that
 * GetService resolves to the viewer itself. SetBrowser must run first: it builds the PrintDocument
 * from the stored printer settings, wires the events and assigns Document, which starts a preview
 * run. When a preview run ends, PD_EndPrint reads the rendered sheets by reflection and divides
 * them into pages by the engine's column collections. It then arranges one page's sheets in the
 * control and fits the zoom. The zoom commands share curDocking and a history list, so fit modes
 * follow resizes and "previous" steps back to a lower zoom.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;
using System.Reflection;
using System.Runtime.InteropServices;
using RaldaRix.Core.Ctrls;
using RaldaRix.Core.Stuff;

namespace RaldaRix.Core.Print
{
	public class GridViewer : PrintPreviewControl, IServiceProvider, IPageNavigation, IZoomPreview, IReportNotification, IPrintReport, IExportReport {
		/// <summary>
		/// Indexes passed to GetDeviceCaps to get the screen's logical pixels per inch,
		/// horizontally and vertically; ScreenDPI uses them.
		/// </summary>
		private const int LOGPIXELSX = 88;
		private const int LOGPIXELSY = 90;

		/// <summary>
		/// One backing delegate serves both CurrentPageChanged and PageCountChanged, so a
		/// subscriber to either one gets every notification.
		/// </summary>
		event EventHandler evPageChanged;

		/// <summary>
		/// Zoom history, kept strictly ascending by UpdateRevertArray; ZoomToPrevious reads the
		/// entry before the last.
		/// </summary>
		private List<double> aZoomRevert = new List<double>();
		private enum ZoomDocking { None, CompletePage, PageWidth };
		
		/// <summary>
		/// Print width and on/off flag per grid column, keyed by column name; frmGridPreview fills
		/// and edits it.
		/// </summary>
		private Dictionary<string, GridPrintColumnPropertys> aColLayOut = new Dictionary<string, GridPrintColumnPropertys>();
		private TwBrowserPrintEngine oPrintEngine;
		private PrintDocument oPD;
		private PreviewPageInfo[] pageInfo;
		private TwBrowser oBrowser;
		/// <summary>
		/// iPages counts logical pages, each made of ColumnCollections sheets; iCurPage is the
		/// zero-based current page.
		/// </summary>
		private int iPages, iCurPage;
		/// <summary>
		/// None means the zoom was set explicitly, so resizes leave it alone; the other values
		/// re-fit on each resize.
		/// </summary>
		private ZoomDocking curDocking;

		public GridViewer() {

		} // ctor

		protected override void Dispose(bool disposing) {
			if (disposing) Procs.FreeAndNil(ref oPrintEngine);
			base.Dispose(disposing);
		} // proc Dispose

		#region -- Initializing Control ---------------------------------------

		/// <summary>
		/// If the resulting printer settings are invalid, no engine is created, no events are wired
		/// and Document stays unset, so iPages stays 0 and printing and exporting report as
		/// unavailable.
		/// </summary>
		public void SetBrowser( TwBrowser oBrowser ) {
			this.oBrowser = oBrowser;
			oPD = new PrintDocument();

			var bLandScape = false;
			if (oBrowser.Section != null) // lade die Einstellungen für den aktuellen Drucker
			{
				bLandScape = oBrowser.Section.Values.GetBool( "Print\\landscape" );
				var sPrinterName = oBrowser.Section.Values.GetString( "Print\\printername" );
				// An empty stored name keeps the system default printer; a stored name that no
				// longer resolves is dropped for a fresh default document, while the stored
				// orientation is still applied.
				if (sPrinterName.Length > 0) {
					oPD.PrinterSettings.PrinterName = sPrinterName;
					if (!oPD.PrinterSettings.IsValid) {
						Procs.FreeAndNil(ref oPD);
						oPD = new PrintDocument();
					}
				}
			} // if -- load settings --

			if (oPD.PrinterSettings.IsValid) {
				oPD.DocumentName = string.Format("Browser {0}", oBrowser.PrintTitle);
				oPD.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
				oPD.DefaultPageSettings.Landscape = bLandScape;

				// Scrolling in the base control changes StartPage; this forwards it as a
				// page-change notification.
				StartPageChanged += (sender, e) =>
				{
					if (evPageChanged != null) evPageChanged(this, EventArgs.Empty);
				};
				oPD.EndPrint += PD_EndPrint;
				// Re-fits the zoom on resize; ZoomToClientSize does nothing while curDocking is
				// None.
				ClientSizeChanged += (sender, e) => ZoomToClientSize();

				// create print engine
				oPrintEngine = oBrowser.CreatePrintEngine();
				oPrintEngine.ConnectToPreviewForm(this, oPD);

				// Assigning Document makes the base control generate the preview, and the end of
				// that run reaches PD_EndPrint.
				Document = oPD; // start preview print
			} // if oPrinterSettings.IsValid
		} // proc SetBrowser

		/// <summary>
		/// Only preview runs are processed; a real print from PrintToDevice returns at once.
		/// </summary>
		private void PD_EndPrint(object sender, PrintEventArgs e) {
			if (!this.oPD.PrintController.IsPreview)
				return;

			pageInfo = null;
			curDocking = ZoomDocking.None; // Abfolge wichtig um zu große Zoomfaktoren zu vermeiden
			iPages = iCurPage = StartPage = 0;

			// The rendered sheets are only reachable through the PreviewPrintController held in a
			// non-public field of the wrapping controller. If the field is not found, pageInfo
			// stays null and the page count stays 0.
			System.Type t = typeof(PrintControllerWithStatusDialog);

			// holt sich die Referenz auf den Printcontroller
			FieldInfo fi = t.GetField("underlyingController", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetField);
			if (fi != null) {  // underlyingController returns PreviewPrintController
				PreviewPrintController pcontroller = ((PreviewPrintController)fi.GetValue(this.oPD.PrintController));
				if (pcontroller != null) {
					pageInfo = pcontroller.GetPreviewPageInfo();
				}
			}
			// Each logical page is split into ColumnCollections sheets; for example, 12 sheets
			// with 3 collections give 4 pages, and a remainder is dropped by the integer division.
			if (pageInfo != null)
				iPages = pageInfo.Length / oPrintEngine.ColumnCollections;

			if (iPages > 0) {
				int iRows, iColumns; iRows = iColumns = 1;
				// In landscape a page's sheets are stacked as rows, in portrait they sit side by
				// side; 3 collections in portrait give Columns = 3, Rows = 1.
				if (oPD.DefaultPageSettings.Landscape) iRows = oPrintEngine.ColumnCollections;
				else iColumns = oPrintEngine.ColumnCollections;

				if (this.Columns != iColumns || this.Rows != iRows) {
					this.Columns = iColumns;
					this.Rows = iRows;
				} // if -- set new layout

				// Every completed preview run is shown fitted to a complete page, whatever zoom
				// was active before.
				curDocking = ZoomDocking.CompletePage;
				ZoomToClientSize();
			}

			// Page Count ist bekannt
			if (this.evPageChanged != null) evPageChanged(this, EventArgs.Empty);
		} // event EndPrint

		#endregion
		
		#region -- Table Layout -----------------------------------------------

		[Browsable(false)]
		public Dictionary<string, GridPrintColumnPropertys> ColumnLayOut { get { return aColLayOut; } }

		/// <summary>
		/// Writes the keys SetBrowser reads back, so the next preview opens on the same printer and
		/// orientation.
		/// </summary>
		private void SavePrinterSettings() {
			if (oBrowser.Section != null) {
				// Standard Druckersettings speichern
				oBrowser.Section.Values["Print\\landscape"] = Document.DefaultPageSettings.Landscape;
				oBrowser.Section.Values["Print\\printername"] = Document.PrinterSettings.PrinterName;
			} // if Application has settings
		} // proc SavePrinterSettings

		#endregion

		#region -- IPageNavigation members ------------------------------------

		/// <summary>
		/// The setter clamps to 0..iPages-1 and scrolls to the first sheet of that page: page 2
		/// with 3 columns and 1 row gives StartPage 6. It is ignored while there are no pages.
		/// </summary>
		int IPageNavigation.CurrentPage {
			get { return iCurPage; }
			set {
				if (iPages > 0) {
					if (value < 0) value = 0;
					else if (value >= iPages) value = iPages - 1;

					iCurPage = value;
					StartPage = value * Columns * Rows;
				}
			} // proc CurrentPage
		} // prop CurrentPage

		int IPageNavigation.PageCount {
			get { return iPages; }
		} // prop PageCount

		event EventHandler IPageNavigation.CurrentPageChanged {
			add { evPageChanged += value; }
			remove { evPageChanged -= value; }
		} // event CurrentPageChanged

		event EventHandler IPageNavigation.PageCountChanged {
			add { evPageChanged += value; }
			remove { evPageChanged -= value; }
		} // event PageCountChanged

		#endregion

		#region -- IReportNotification members --------------------------------

		/// <summary>
		/// Printing and exporting are offered only once a preview run has produced at least one
		/// page.
		/// </summary>
		bool IReportNotification.PrintAble {
			get { return iPages > 0; }
		} // prop PrintAble

		void IReportNotification.Printed() {
		} // event IReportNotification.Printed

		bool IReportNotification.Exportable {
			get { return iPages > 0; }
		} // prpo Exportable

		void IReportNotification.Exported( string sFileName ) // this function is not handled by the design...
		{
		} // event IReportNotification.Exported

		bool IReportNotification.MailAble {
			get { return true; }
		} // prop MailAble

		void IReportNotification.Mailed() {
		} // event IReportNotification.Mailed

		bool IReportNotification.FillMapiParams( MapiMessage oParms ) {
			return false;
		} // event IReportNotification.FillMapiParms

		#endregion

		#region -- IPrintReport members --------------------------------------

		/// <summary>
		/// Bounds, printer name and orientation are captured before the dialog and compared after
		/// OK to return OkChanged or OkNotChanged. Settings are saved only when the chosen printer
		/// is valid; an invalid choice returns Cancel just like the Cancel button.
		/// </summary>
		ChangePrinterSettingsReturn IPrintReport.Setup() {
			using (PrintDialog dlg = new PrintDialog()) {
				// Save default settings
				Rectangle pDefault = Document.DefaultPageSettings.Bounds;
				string sPrinterName = Document.PrinterSettings.PrinterName;
				bool bLandscape = Document.DefaultPageSettings.Landscape;

				// Show dialog
				dlg.AllowPrintToFile = false;
				dlg.AllowSomePages = false;
				dlg.Document = Document;

				if (dlg.ShowDialog(this) == DialogResult.OK) {
					if (Document.PrinterSettings.IsValid) {
						SavePrinterSettings();

						// compare for changes
						if (!Document.DefaultPageSettings.Bounds.Equals(pDefault)
							|| !Document.PrinterSettings.PrinterName.Equals(sPrinterName)
							|| Document.DefaultPageSettings.Landscape != bLandscape) {
							return ChangePrinterSettingsReturn.OkChanged;
						} else {
							return ChangePrinterSettingsReturn.OkNotChanged;
						} // if
					} else {
						// UserInput invalid
						return ChangePrinterSettingsReturn.Cancel;
					} // if
				} else {
					// Cancel pressed
					return ChangePrinterSettingsReturn.Cancel;
				} // if
			} // using
		} // proc IPrintReport.Setup

		void IPrintReport.PreviewRefresh() {
			InvalidatePreview();
		} // proc IPrintReport.PreviewRefresh

		/// <summary>
		/// Stores the current printer and orientation before printing, so the next SetBrowser
		/// starts from them.
		/// </summary>
		void IPrintReport.PrintToDevice() {
			SavePrinterSettings();
			// Mono's preview leaves its own print controller on the document, which would print
			// into the preview again instead of to the printer.
			Document.PrintController = new StandardPrintController();
			Document.Print();
		} // proc IPrintReport.PrintToDevice

		#endregion

		#region -- IZoomPreview members ---------------------------------------

		void IZoomPreview.ZoomToComplete() {
			// Setzt das Dokument auf der aktuellen Seite automatisch so ein, dass die gessamte Seite dargestellt wird
			curDocking = ZoomDocking.CompletePage;
			ZoomToClientSize();
		} // proc IZoomPreview.ZoomToComplete

		void IZoomPreview.ZoomToWidth() {
			curDocking = ZoomDocking.PageWidth;
			ZoomToClientSize();
		} // proc IZoomPreview.ZoomToWidth

		/// <summary>
		/// No upper bound; the doubled value enters the history like any explicit zoom.
		/// </summary>
		void IZoomPreview.ZoomToDouble() {
			curDocking = ZoomDocking.None;
			double fZoom = Zoom * 2.0;
			Zoom = fZoom;
			UpdateRevertArray( fZoom );
		} // proc IZoomPreview.ZoomToDouble

		void IZoomPreview.ZoomToPrevious() {
			curDocking = ZoomDocking.None;
			// With at least two history entries this takes the next lower one; for example, [0.5,
			// 1.0, 2.0] yields 1.0 and the history becomes [0.5, 1.0]. Otherwise it halves the
			// zoom with a floor of 0.10.
			double fZoom = Math.Max( (Zoom * 0.5), 0.10f );
			if (aZoomRevert.Count > 1)
				fZoom = aZoomRevert[aZoomRevert.Count - 2];
			Zoom = fZoom;
			UpdateRevertArray( fZoom );
		} // proc IZoomPreview.ZoomToPrevious

		double IZoomPreview.CurrentZoom {
			get { return Zoom; }
			// Clamps to a minimum of 0.10 and leaves any fit mode.
			set {
				curDocking = ZoomDocking.None;
				value = Math.Max( value, 0.10 );
				Zoom = value;
				UpdateRevertArray( value );
			} // set
		} // prop IZoomPreview.CurrentZoom

		#endregion

		#region -- IExportReport members --------------------------------------

		/// <summary>
		/// Delegates to the browser view's CSV export; it does not check the page count.
		/// </summary>
		void IExportReport.SaveToFile() {
			oBrowser.View.ExportToCSV();
		} // proc SaveToFile

		#endregion

		/// <summary>
		/// Returns the viewer for any type it is or implements, for example IZoomPreview or
		/// IPageNavigation; all other requests go to the base.
		/// </summary>
		protected override object GetService(Type service) // interface members
		{
			if (service.IsAssignableFrom(GetType()))
				return this;
			return base.GetService(service);
		} // proc GetService

		object IServiceProvider.GetService(Type serviceType) {
			return this.GetService(serviceType);
		} // proc GetService

		/// <summary>
		/// Writes the base control's non-public scroll position so that a re-fit starts at the
		/// top-left; it does nothing if the field is not found.
		/// </summary>
		private void ScrollToTopLeft() {
			System.Type t = typeof(PrintPreviewControl);
			FieldInfo fi = t.GetField("position", BindingFlags.SetField | BindingFlags.NonPublic | BindingFlags.Instance);
			if (fi != null)
				fi.SetValue(this, new Point(0, 0));
		} // proc ScrollToTopLeft

		/// <summary>
		/// Converts the control size to hundredths of an inch, the unit of PhysicalSize, and sizes
		/// against the first visible sheet. Example: 800 x 600 px at 96 dpi gives 833 x 625; an 827
		/// x 1169 sheet in one column then gets (833-20)/827 ≈ 0.98 horizontally and (625-20)/1169
		/// ≈ 0.52 vertically, so CompletePage takes 0.52. Fitted zooms are not added to the
		/// history.
		/// </summary>
		private void ZoomToClientSize() {
			if (pageInfo != null && pageInfo.Length > StartPage && curDocking != ZoomDocking.None) {
				Point dpi = ScreenDPI(); // Ermittelt das Screen DPI
				Size pInfo = pageInfo[StartPage].PhysicalSize;

				Size ph = new Size((int)(this.Size.Width * 100.0 / dpi.X), (int)(this.Size.Height * 100.0 / dpi.Y));

				ScrollToTopLeft();

				if (curDocking == ZoomDocking.PageWidth) {
					int iWidth = pageInfo[StartPage].PhysicalSize.Width;
					int iClent = (int)(this.Size.Width * 100.0 / dpi.X);

					this.Zoom = ((double)(iClent - 20)) / ((double)iWidth);
				} else { // ZoomDocking.CompletePage
					// Leaves a 10-unit gap around and between sheets: Columns + 1 gaps across and
					// Rows + 1 gaps down.
					double sx = (double)(ph.Width - (10 * (Columns + 1))) / (double)(Columns * pInfo.Width);
					double sy = (double)(ph.Height - (10 * (Rows + 1))) / (double)(Rows * pInfo.Height);
					this.Zoom = Math.Min(sx, sy);
				} // if
			} // if
		} // proc ZoomToClientSize

		/// <summary>
		/// Removes the first entry that is at least fZoom and every entry after it, then appends
		/// fZoom, keeping the list ascending. For example, [0.5, 1.0, 2.0] plus 0.75 gives [0.5,
		/// 0.75].
		/// </summary>
		private void UpdateRevertArray( double fZoom ) {
			int iCurrent = aZoomRevert.FindIndex( current => current >= fZoom );
			if (iCurrent >= 0) {
				int iAnz = aZoomRevert.Count - iCurrent;
				for (int i = 0; i < iAnz; i++)
					aZoomRevert.RemoveAt( iCurrent );
			} // if
			aZoomRevert.Add( fZoom );
		} // proc UpdateRevertArray

		private Point ScreenDPI() {
			// Reading Handle creates the window if needed; the HDC is released before the Graphics
			// is disposed, as the Graphics cannot be used while it is held.
			using (Graphics g = Graphics.FromHwnd(this.Handle)) {
				IntPtr hdc = g.GetHdc();
				Point pt = new Point( GetDeviceCaps( hdc, LOGPIXELSX ), GetDeviceCaps( hdc, LOGPIXELSY ) );
				g.ReleaseHdc( hdc );
				return pt;
			}
		} // func ScreenDPI
		
		[DllImport("gdi32.dll")]
		private static extern int GetDeviceCaps(IntPtr hDC, int nIndex);
	} // Class GridViewer

	/// <summary>
	/// Per-column print settings. Width starts as the stored value or the on-screen column width;
	/// Print marks whether the column is printed.
	/// </summary>
	public class GridPrintColumnPropertys
	{
		public int Width { get; set; }
		public bool Print { get; set; }
	} // Class GridPrintColumnPropertys
} // Namespace RaldaRix.Core.Print
