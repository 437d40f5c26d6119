using System;
using System.Drawing;
using System.Windows.Forms;

namespace RaldaRix.Core.Ctrls
{
	#region -- interface ITwBrowserFilterControl --------------------------------------

	/// <summary>
	/// Filter input of a TwBrowserColumnFilterHeaderCell. The header cell places it in its filter
	/// panel and rebuilds the row filter of the browser when FilterChanged is raised.
	/// </summary>
	public interface ITwBrowserFilterControl
	{
		/// <summary>Raised when the filter text changed, so the header cell updates the row filter.</summary>
		event EventHandler FilterChanged;
		event EventHandler GotFocus;
		event EventHandler LostFocus;

		/// <summary>Fits the control to the column's value type after the data source changed.</summary>
		void Rebind();
		bool Focus();

		/// <summary>Filter in the browser's own syntax (e.g. "&gt;=10&amp;&lt;=20").</summary>
		string FilterExpression { get; set; }
		/// <summary>Header cell that owns the control.</summary>
		TwBrowserColumnFilterHeaderCell Header { get; set; }

		Control Parent { get; set; }
		Rectangle Bounds { set; }
		bool Visible { get; set; }
		bool Focused { get; }
		Font Font { get; }
		Color BackColor { get; set; }
	} // interface ITwBrowserFilterControl

	#endregion
} // namespace RaldaRix.Core.Ctrls
