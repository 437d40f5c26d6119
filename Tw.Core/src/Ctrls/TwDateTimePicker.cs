using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace RaldaRix.Core.Ctrls
{
	#region -- class TwDateTimePicker -------------------------------------------------

	/// <summary>
	/// DateTimePicker that shows no date while its check box is cleared: then it switches to the
	/// CustomFormat (set it to blanks), and back to Format when the box is checked.
	/// </summary>
	public class TwDateTimePicker : DateTimePicker
	{
		private DateTimePickerFormat iFormat = DateTimePickerFormat.Long;

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			RefreshFormat();
		} // proc OnHandleCreated

		protected override void OnValueChanged(EventArgs eventargs)
		{
			// Toggling the check box raises ValueChanged too.
			RefreshFormat();
			base.OnValueChanged(eventargs);
		} // proc OnValueChanged

		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Mono toggles the check box here without raising ValueChanged.
			base.OnMouseDown(e);
			RefreshFormat();
		} // proc OnMouseDown

		protected override void OnKeyUp(KeyEventArgs e)
		{
			// The space bar toggles the check box.
			base.OnKeyUp(e);
			RefreshFormat();
		} // proc OnKeyUp

		private void RefreshFormat()
		{
			DateTimePickerFormat iShow = ShowCheckBox && !Checked ? DateTimePickerFormat.Custom : iFormat;
			if (base.Format != iShow)
				base.Format = iShow;
		} // proc RefreshFormat

		/// <summary>Date chosen (check box ticked); setting it switches the display too.</summary>
		[DefaultValue(true), Bindable(true)]
		public new bool Checked
		{
			get { return base.Checked; }
			set
			{
				base.Checked = value;
				RefreshFormat();
			}
		} // prop Checked

		/// <summary>Format while a date is shown.</summary>
		[RefreshProperties(RefreshProperties.Repaint), DefaultValue(DateTimePickerFormat.Long)]
		public new DateTimePickerFormat Format
		{
			get { return iFormat; }
			set
			{
				iFormat = value;
				RefreshFormat();
			}
		} // prop Format
	} // class TwDateTimePicker

	#endregion
} // namespace RaldaRix.Core.Ctrls
