/*
 * Provides a grid column whose cells are button cells that track hover and pressed state
 * themselves. The state is kept as flags, and each cell is redrawn only when a flag actually
 * changes. Space or a left press inside the button content sets the pressed flag. Releasing Space
 * clears it and raises a cell click. Releasing the mouse, or leaving the cell, only clears it.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace RaldaRix.Core.Ctrls
{
	/// <summary>
	/// Buttonspalte für das Datagridview.
	/// </summary>
	public class TwDataGridViewButtonColumn : DataGridViewColumn
	{
		public TwDataGridViewButtonColumn()
		{
			// Cells the grid creates for this column are cloned from this template, so every cell
			// gets the custom button behaviour.
			this.CellTemplate = new TwDataGridViewButtonCell();
		} // ctor
	} // class TwDataGridViewButtonColumn


	/// <summary>
	/// Datagridview Buttonzelle
	/// </summary>
	public class TwDataGridViewButtonCell : DataGridViewButtonCell
	{
		#region -- ButtonState ------------------------------------------------------

		/// <summary>
		/// Hover and Down are independent bits, so a cell can be hovered and pressed at once (value
		/// 3).
		/// </summary>
		[Flags]
		private enum ButtonState
		{
			None = 0x0,
			Hover = 0x1,
			Down = 0x02
		} // enum ButtonState

		/// <summary>
		/// Sets or clears one bit and invalidates the cell only if the combined value changed.
		/// Example: the state is Hover (1) and Down is set, giving 3 and a repaint; setting Down
		/// again leaves 3, so there is no repaint on repeated events.
		/// </summary>
		private void SetButtonState(ButtonState iValue, bool lSet)
		{
			ButtonState iNewState = iButtonState;

			if (lSet)
				iNewState |= iValue;
			else
				iNewState &= ~iValue;

			if (iNewState != iButtonState)
			{
				iButtonState = iNewState;
				DataGridView.InvalidateCell(ColumnIndex, RowIndex);
			} // if iButtonState
		} // proc SetButtonState

		#endregion

		#region -- OnLeave ----------------------------------------------------------

		protected override void OnLeave(int rowIndex, bool throughMouseClick)
		{
			base.OnLeave (rowIndex, throughMouseClick);

			// delete pressed state
			SetButtonState(ButtonState.Down, false);
		} // proc OnLeave
			
		#endregion

		#region -- OnKeyDown...OnKeyUp ----------------------------------------------

		protected override void OnKeyDown(KeyEventArgs e, int rowIndex)
		{
			// Space is marked handled and kept from the base handler; only the Down flag is set on
			// key down.
			if (e.KeyCode == Keys.Space)
			{
				e.Handled = true;
				SetButtonState(ButtonState.Down, true);
			}
			else
				base.OnKeyDown(e, rowIndex);
		} // proc OnKeyDown

		protected override void OnKeyUp(KeyEventArgs e, int rowIndex)
		{
			if (e.KeyCode == Keys.Space)
			{
				e.Handled = true;
				SetButtonState(ButtonState.Down, false);
				// The click is raised with the row index passed in, after the pressed look has
				// been cleared.
				RaiseCellClick(new DataGridViewCellEventArgs(ColumnIndex, rowIndex));
			}
			else
				base.OnKeyUp(e, rowIndex);
		} // proc OnKeyUp

		#endregion

		#region -- OnMouseXXX -------------------------------------------------------

		/// <summary>
		/// pt and GetContentBounds are both relative to the cell.
		/// </summary>
		private bool PointInButton(int rowIndex, Point pt)
		{
			// Both values are cell-relative, so e.Location can be compared without any
			// translation.
			return GetContentBounds(rowIndex).Contains(pt);
		} // func PointInButton

		/// <summary>
		/// Only a left press inside the content bounds counts, and the base handler is not called
		/// here.
		/// </summary>
		protected override void OnMouseDown(DataGridViewCellMouseEventArgs e)
		{
			// check for legal mouse down
			if (e.Button == MouseButtons.Left && PointInButton(e.RowIndex, e.Location))
				SetButtonState(ButtonState.Down, true);
		} // proc OnMouseDown

		protected override void OnMouseMove(DataGridViewCellMouseEventArgs e)
		{
			// check for hover state
			if (PointInButton(e.RowIndex, e.Location))
				SetButtonState(ButtonState.Hover, true);
			else
				SetButtonState(ButtonState.Hover, false);
		} // proc OnMouseMove

		/// <summary>
		/// Clears Down wherever the button is released; no click is raised from the mouse path in
		/// this class.
		/// </summary>
		protected override void OnMouseUp(DataGridViewCellMouseEventArgs e)
		{
			SetButtonState(ButtonState.Down, false);
		} // proc OnMouseUp

		protected override void OnMouseLeave(int rowIndex)
		{
			SetButtonState(ButtonState.Hover, false);
			base.OnMouseLeave(rowIndex);
		} // proc OnMouseLeave		

		#endregion

		#region -- Status -----------------------------------------------------------

		/// <summary>
		/// IsDown and IsHover read single bits of the flags; IsFocused always reports false.
		/// </summary>
		public bool IsDown { get { return (iButtonState & ButtonState.Down) != ButtonState.None; } }
		public bool IsHover { get { return (iButtonState & ButtonState.Hover) != ButtonState.None; } }
		public bool IsFocused { get { return false; } }

		#endregion

		private ButtonState iButtonState = ButtonState.None;
	} // class TwDataGridViewButtonCell
}
