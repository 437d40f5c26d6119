/*
 * Single-line input dialog whose OK button follows an optional validator. The constructor sets
 * title, label with a colon appended, start text, length limit and masking. OnShown checks the
 * start text once, and each text change checks again.
 */
using System;
using System.Windows.Forms;

namespace RaldaRix.Core.StdDialogs
{
	internal partial class frmInput : Form
	{
		public event StdDias.InputValidateDelegate InputValidate;

		public frmInput()
		{
			InitializeComponent();
		} // ctor


		public frmInput(string sTitle, string sLabel, string sText, int iMaxLength, bool lUseSystemPasswordChar)
		{
			InitializeComponent();

			Text = sTitle;
			lblText.Text = sLabel + ":";
			txtText.Text = sText;

			// Zero or negative keeps the text box's default limit.
			if (iMaxLength > 0)
				txtText.MaxLength = iMaxLength;
			txtText.UseSystemPasswordChar = lUseSystemPasswordChar;
		} // ctor

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);

			txtText_TextChanged(txtText, EventArgs.Empty);
		} // proc OnShown

		public string GetInputText()
		{
			return txtText.Text;
		} // prop GetInputText

		private void txtText_TextChanged(object sender, EventArgs e)
		{
			// With no validator, OK is always enabled.
			if (InputValidate != null)
				cmdOk.Enabled = InputValidate(txtText.Text);
			else
				cmdOk.Enabled = true;
		} // event txtText_TextChanged
	} // class frmInput
}
