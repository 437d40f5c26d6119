using System;
using RaldaRix.Core.Stuff;

namespace RaldaRix.Core.Print
{
	// The preview control of a PrintPreviewForm offers these services (directly or through
	// IServiceProvider.GetService); PrintToolbarController enables its buttons by what it finds.

	#region -- enum ChangePrinterSettingsReturn ---------------------------------------

	/// <summary>Result of a printer setup dialog.</summary>
	public enum ChangePrinterSettingsReturn
	{
		/// <summary>Dialog cancelled or the settings are invalid.</summary>
		Cancel = 0,
		/// <summary>Confirmed, nothing that changes the layout was changed.</summary>
		OkNotChanged = 1,
		/// <summary>Confirmed with changes, the preview has to be rebuilt.</summary>
		OkChanged = 2
	} // enum ChangePrinterSettingsReturn

	#endregion

	#region -- interface IPageNavigation ----------------------------------------------

	/// <summary>Page navigation, pages are counted from 0.</summary>
	public interface IPageNavigation
	{
		/// <summary>Current page; values out of range are clamped.</summary>
		int CurrentPage { get; set; }
		int PageCount { get; }

		event EventHandler CurrentPageChanged;
		event EventHandler PageCountChanged;
	} // interface IPageNavigation

	#endregion

	#region -- interface IZoomPreview -------------------------------------------------

	public interface IZoomPreview
	{
		/// <summary>Whole page in the window.</summary>
		void ZoomToComplete();
		/// <summary>Page width in the window.</summary>
		void ZoomToWidth();
		void ZoomToDouble();
		void ZoomToPrevious();

		/// <summary>Zoom factor, 1.0 = 100 %.</summary>
		double CurrentZoom { get; set; }
	} // interface IZoomPreview

	#endregion

	#region -- interface IPrintReport -------------------------------------------------

	public interface IPrintReport
	{
		/// <summary>Shows the printer setup.</summary>
		ChangePrinterSettingsReturn Setup();
		/// <summary>Rebuilds the preview, e.g. after the printer settings changed.</summary>
		void PreviewRefresh();
		/// <summary>Prints to the chosen printer without a dialog.</summary>
		void PrintToDevice();
	} // interface IPrintReport

	#endregion

	#region -- interface IPrintReport2 ------------------------------------------------

	/// <summary>Report with a selectable start position on the first sheet (e.g. labels).</summary>
	public interface IPrintReport2
	{
		bool HasStartPosition { get; }
		/// <summary>Asks for the start position.</summary>
		ChangePrinterSettingsReturn StartPosition();
	} // interface IPrintReport2

	#endregion

	#region -- interface IPrintReport3 ------------------------------------------------

	/// <summary>Report that handles printing with its own dialogs; used instead of IPrintReport.</summary>
	public interface IPrintReport3
	{
		void PrintDirect();
		void PrintDialog();
		void PrintSetup();
	} // interface IPrintReport3

	#endregion

	#region -- interface IExportReport ------------------------------------------------

	public interface IExportReport
	{
		/// <summary>Asks for a file and writes the report to it.</summary>
		void SaveToFile();
	} // interface IExportReport

	#endregion

	#region -- interface IMailReport --------------------------------------------------

	public interface IMailReport
	{
		/// <summary>Opens a new e-mail with the report.</summary>
		void NewEmail();
	} // interface IMailReport

	#endregion

	#region -- interface IReportNotification ------------------------------------------

	/// <summary>What the report allows, and notifications after it was printed, exported or mailed.</summary>
	public interface IReportNotification
	{
		bool PrintAble { get; }
		bool Exportable { get; }
		bool MailAble { get; }

		void Printed();
		void Exported(string sFileName);
		void Mailed();
		/// <summary>Fills recipients/subject of the mail; false keeps the defaults.</summary>
		bool FillMapiParams(MapiMessage oParms);
	} // interface IReportNotification

	#endregion

	#region -- interface IPrintSearch -------------------------------------------------

	public interface IPrintSearch
	{
		bool IsInSearch { get; }

		void SearchFirst(string sText);
		void SearchNext();
		void CancelSearch();
	} // interface IPrintSearch

	#endregion

	#region -- interface IPrintDrillDownSupport ---------------------------------------

	/// <summary>Navigation between reports that were opened by drill down.</summary>
	public interface IPrintDrillDownSupport
	{
		/// <summary>Is there a report before (lPrevious) or after the current one.</summary>
		bool HasDrillDownFile(bool lPrevious);
		void MoveToDrillDownFile(bool lPrevious);
	} // interface IPrintDrillDownSupport

	#endregion
} // namespace RaldaRix.Core.Print
