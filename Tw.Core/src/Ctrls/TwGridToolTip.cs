using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace RaldaRix.Core.Ctrls
{
	/// <summary>
	/// Tooltip, that is painted static on the DataGridView.
	/// </summary>
	public class TwGridToolTip : IDisposable
	{
		private TwGrid	oOwner;
		private Rectangle	rcArea;

		private ToolTip	tt = null;

		/// <summary>
		/// Constructur with coordinates.
		/// </summary>
		/// <param name="oOwner">DataGridView that owns the tootip.</param>
		/// <param name="rcArea">Area of the tootip in client coordinates of the DataGridView.</param>
		public TwGridToolTip(TwGrid oOwner, Rectangle rcArea)
		{
			this.oOwner = oOwner;
			this.rcArea = rcArea;
		}

		#region -- IDisposable Member -----------------------------------------------

		public void Dispose()
		{
			Dispose(true);
		} // proc Dispose

		/// <summary>
		/// Only a managed ToolTip is held, so nothing is released when disposing is false.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				Stuff.Procs.FreeAndNil(ref tt);
			}
		} // proc Dispose

		#endregion
		
		#region -- IsCursorInToolTip ------------------------------------------------

		/// <summary>
		/// Check if the point is over this tootip.
		/// </summary>
		/// <param name="ptCursor"></param>
		/// <returns></returns>
		public bool IsCursorInToolTip(Point ptCursor)
		{
			return (rcArea.Contains(ptCursor));
		} // func IsCursorInToolTip

		#endregion

		#region -- Show -------------------------------------------------------------

		/// <summary>
		/// Each call creates a new ToolTip in tt and releases the previous one; the ToolTip
		/// held when Dispose runs is released there.
		/// </summary>
		public void Show(Point ptLocation)
		{
			Point pt = ptLocation;

			Stuff.Procs.FreeAndNil(ref tt);
			tt = new ToolTip();
			// A derived class can move pt or change the tooltip settings, and returning false
			// stops the tooltip from showing.
			if (PrepareToolTip(tt, ref pt))
				tt.Show(Text, oOwner, pt);
		} // proc Show

		/// <summary>
		/// Moves the point 16 pixels right and 16 down, e.g. (100, 40) becomes (116, 56).
		/// </summary>
		protected void CorrectToolTipPosition(ref Point pt)
		{
			pt.Offset(16, 16);
		} // proc CorrectToolTipPosition

		/// <summary>
		/// Set the display options for the tooltip.
		/// </summary>
		/// <param name="tt">Tooltop to set the display options.</param>
		/// <param name="ptPosition">Sets the position for the tooltip. </param>
		/// <returns><c>false</c> refuses the calculation for this.</returns>
		protected virtual bool PrepareToolTip(ToolTip tt, ref Point ptPosition)
		{
			return true;
		} // proc PrepareToolTip

		#endregion

		/// <summary>
		/// Referenz to the DataGridView.
		/// </summary>
		public TwGrid Owner { get { return oOwner; } }
		/// <summary>
		/// Area of the tooltip in matrix coordinates.
		/// </summary>
		public Rectangle Area { get { return rcArea; } }
		/// <summary>
		/// Tooltipptext
		/// </summary>
		public virtual string Text { get { return ToString(); } }
	} // class TwGridToolTip
}
