/*
 * A dialog for building a filter of one or two conditions on one column, holding either numbers or
 * dates. Init splits an existing expression such as ">=5&<=10" into two operator combo boxes, two
 * value controls and the And/Or radio buttons. After the dialog closes, GetFilterExpression joins
 * the controls back into the same text form. Init sets lForDate, which decides whether the text
 * boxes or the date pickers are shown, filled and read, so call Init before reading the result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

namespace RaldaRix.Core.Ctrls
{
	#region -- class BrowserExtendedFilterForm ----------------------------------------

	internal class BrowserExtendedFilterForm : Form
	{
		/// <summary>
		/// Set only by Init; SetControls and GetFilterExpression use it to choose between the date
		/// pickers and the text boxes.
		/// </summary>
		private bool lForDate;

		#region Initialisation --------------------------------------------------

		public BrowserExtendedFilterForm()
		{
			InitializeComponent();

			// Operatoren initialisieren
			KeyValueItem[] oOpers = new KeyValueItem[] {
              new KeyValueItem("=", "Gleich"),
              new KeyValueItem("<>", "Ungleich"),
              new KeyValueItem("<=", "Kleiner gleich"),
              new KeyValueItem("<", "Kleiner"),
              new KeyValueItem(">=", "Größer gleich"),
              new KeyValueItem(">", "Größer")
      };

			// SetControls uses the first key that is a prefix, so this order matters: "<=" and
			// "<>" come before "<", and ">=" before ">". Otherwise "<=5" would match "<" and leave
			// "=5" as the value.
			cbbOp1.Items.AddRange(oOpers);
			cbbOp2.Items.AddRange(oOpers);

			// Datumsauswahl an die Position der Textfelder setzen
			dtpValue1.Location = txtValue1.Location;
			// Each picker sits exactly over its text box, and Init shows only one control of each
			// pair.
			dtpValue2.Location = txtValue2.Location;
			rdbAnd.Checked = true;
		} // ctor

		public void Init(bool lForDate, string sText, string sColumn)
		{
			this.lForDate = lForDate;

			// Welches Controlpaar wird benötigt
			dtpValue1.Visible = dtpValue2.Visible = lForDate;
			txtValue1.Visible = txtValue2.Visible = !lForDate;

			// Default, falls kein Filter vorhanden ist
			cbbOp1.SelectedKeyValue = ">=";
			// These defaults stay when sText is empty or a part carries no value.
			cbbOp2.SelectedKeyValue = "<=";

			if (!String.IsNullOrEmpty(sText))
			{
				// Suche nach & oder |
				int p = sText.IndexOfAny(new char[] { '|', '&' });
				// A single condition, for example "<>3", fills only the first row.
				if (p == -1) // keine Verknüpfung
					SetControls(cbbOp1, txtValue1, dtpValue1, sText);
				else
				{
					// Suche nach einen zweiten & oder |
					int p2 = sText.IndexOfAny(new char[] { '|', '&' }, p + 1);
					// For "a|b|c" the second part is "b", and everything after the second
					// separator is dropped.
					string sTemp = p2 == -1 ? sText.Substring(p + 1) : sText.Substring(p + 1, p2 - p - 1);

					SetControls(this.cbbOp1, this.txtValue1, this.dtpValue1, sText.Substring(0, p));
					SetControls(this.cbbOp2, this.txtValue2, this.dtpValue2, sTemp);

					// Both buttons are set explicitly from the separator character that joins the
					// two conditions.
					rdbAnd.Checked = sText[p] == '&';
					rdbOr.Checked = sText[p] == '|';
				}
			}
			// The resource string gets the column name as {0}.
			bevHeader.Text = String.Format(lForDate ? global::RaldaRix.Core.Properties.Resources.rsBrowserExFilterDate : global::RaldaRix.Core.Properties.Resources.rsBrowserExFilterNumber, sColumn);
			ActiveControl = !lForDate ? txtValue1 : (Control)dtpValue1;
		} // proc Init

		/// <summary>
		/// Example "&lt;&gt;3": index 1 matches, so "&lt;&gt;" is selected and "3" remains as the
		/// value. With no matching prefix, "=" is used and the whole text is the value. Empty text
		/// returns at once and leaves the defaults.
		/// </summary>
		private void SetControls(TwComboBox cbb, TwTextBox txt, TwDateTimePicker dtp, string sText)
		{
			if (String.IsNullOrEmpty(sText))
				return;

			// Nach dem Operator suchen
			string sValue = null;
			for (int i = 0; i < cbb.Items.Count; i++)
			{
				string sPrefix = (string)((KeyValueItem)cbb.Items[i]).Key;
				if (sText.StartsWith(sPrefix))
				{
					cbb.SelectedIndex = i;
					sValue = sText.Substring(sPrefix.Length);
					break;
				}
			}
			if (sValue == null)
			{
				cbb.SelectedKeyValue = "="; // Fall wurde nicht gefunden, also Operator ist ist "gleich zu"
				sValue = sText;
			}
			// Ok, jetzt den Wert setzen
			if (lForDate)
			{
				DateTime dt;
				// A date that does not parse leaves the picker at its current value.
				if (DateTime.TryParse(sValue, out dt))
					dtp.Value = dt;
			}
			else
				txt.Text = sValue;
		} // proc SetControls

		#endregion

		private string GetDate(TwDateTimePicker dtp)
		{
			return String.Format(CultureInfo.InvariantCulture, "{0}", dtp);
		} // func GetDate

		/// <summary>
		/// Only checked pickers or non-empty text boxes add a condition. The separator is added
		/// only when both rows add one. Example: "&gt;=" with "5" and an empty second box gives
		/// "&gt;=5". Dates are written with ToShortDateString in the current culture.
		/// </summary>
		public string GetFilterExpression(string sDataPropertyName)
		{
			StringBuilder sb = new StringBuilder();
			if (lForDate)
			{
				if (dtpValue1.Checked)
					sb.Append(cbbOp1.SelectedKeyValue).Append(dtpValue1.Value.ToShortDateString());

				if ((sb.Length > 0) && dtpValue2.Checked)
					sb.Append(rdbAnd.Checked ? '&' : '|');

				if (dtpValue2.Checked)
					sb.Append(cbbOp2.SelectedKeyValue).Append(dtpValue2.Value.ToShortDateString());
			}
			else
			{
				if (txtValue1.TextLength > 0)
					sb.Append(cbbOp1.SelectedKeyValue).Append(txtValue1.Text);
				if ((sb.Length > 0) && (txtValue2.TextLength > 0))
					sb.Append(rdbAnd.Checked ? '&' : '|');
				if (txtValue2.TextLength > 0)
					sb.Append(cbbOp2.SelectedKeyValue).Append(txtValue2.Text);
			}
			return sb.ToString();
		} // func GetFilterExpression

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		} // func Dispose

		#region Windows Form Designer generated code

		private System.ComponentModel.IContainer components;
		private TwComboBox cbbOp1;
		private TwTextBox txtValue1;
		private System.Windows.Forms.RadioButton rdbAnd;
		private System.Windows.Forms.RadioButton rdbOr;
		private TwTextBox txtValue2;
		private TwComboBox cbbOp2;
		private TwBevel bevHeader;
		private TwButton cmdOk;
		private TwButton cmdCancel;
		private TwDateTimePicker dtpValue1;
		private TwDateTimePicker dtpValue2;

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.cbbOp1 = new RaldaRix.Core.Ctrls.TwComboBox();
			this.txtValue1 = new RaldaRix.Core.Ctrls.TwTextBox();
			this.rdbAnd = new System.Windows.Forms.RadioButton();
			this.rdbOr = new System.Windows.Forms.RadioButton();
			this.txtValue2 = new RaldaRix.Core.Ctrls.TwTextBox();
			this.cbbOp2 = new RaldaRix.Core.Ctrls.TwComboBox();
			this.bevHeader = new RaldaRix.Core.Ctrls.TwBevel();
			this.cmdOk = new RaldaRix.Core.Ctrls.TwButton();
			this.cmdCancel = new RaldaRix.Core.Ctrls.TwButton();
			this.dtpValue1 = new RaldaRix.Core.Ctrls.TwDateTimePicker();
			this.dtpValue2 = new RaldaRix.Core.Ctrls.TwDateTimePicker();
			this.SuspendLayout();
			// 
			// cbbOp1
			// 
			this.cbbOp1.FormattingEnabled = true;
			this.cbbOp1.Location = new System.Drawing.Point(12, 31);
			this.cbbOp1.Name = "cbbOp1";
			this.cbbOp1.Size = new System.Drawing.Size(121, 21);
			this.cbbOp1.TabIndex = 1;
			// 
			// txtValue1
			// 
			this.txtValue1.InputTyp = RaldaRix.Core.Ctrls.TwTextBoxInputType.Float;
			this.txtValue1.Location = new System.Drawing.Point(139, 31);
			this.txtValue1.MaxLength = 12;
			this.txtValue1.Name = "txtValue1";
			this.txtValue1.Size = new System.Drawing.Size(121, 20);
			this.txtValue1.TabIndex = 2;
			this.txtValue1.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// rdbAnd
			// 
			this.rdbAnd.AutoSize = true;
			this.rdbAnd.Location = new System.Drawing.Point(12, 58);
			this.rdbAnd.Name = "rdbAnd";
			this.rdbAnd.Size = new System.Drawing.Size(45, 17);
			this.rdbAnd.TabIndex = 4;
			this.rdbAnd.TabStop = true;
			this.rdbAnd.Text = "&Und";
			this.rdbAnd.UseVisualStyleBackColor = true;
			// 
			// rdbOr
			// 
			this.rdbOr.AutoSize = true;
			this.rdbOr.Location = new System.Drawing.Point(63, 58);
			this.rdbOr.Name = "rdbOr";
			this.rdbOr.Size = new System.Drawing.Size(48, 17);
			this.rdbOr.TabIndex = 5;
			this.rdbOr.TabStop = true;
			this.rdbOr.Text = "&Oder";
			this.rdbOr.UseVisualStyleBackColor = true;
			// 
			// txtValue2
			// 
			this.txtValue2.InputTyp = RaldaRix.Core.Ctrls.TwTextBoxInputType.Float;
			this.txtValue2.Location = new System.Drawing.Point(139, 81);
			this.txtValue2.MaxLength = 12;
			this.txtValue2.Name = "txtValue2";
			this.txtValue2.Size = new System.Drawing.Size(121, 20);
			this.txtValue2.TabIndex = 7;
			this.txtValue2.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// cbbOp2
			// 
			this.cbbOp2.FormattingEnabled = true;
			this.cbbOp2.Location = new System.Drawing.Point(12, 81);
			this.cbbOp2.Name = "cbbOp2";
			this.cbbOp2.Size = new System.Drawing.Size(121, 21);
			this.cbbOp2.TabIndex = 6;
			// 
			// bevHeader
			// 
			this.bevHeader.BorderSide = System.Windows.Forms.Border3DSide.Middle;
			this.bevHeader.BorderStyle = System.Windows.Forms.Border3DStyle.Raised;
			this.bevHeader.Location = new System.Drawing.Point(12, 12);
			this.bevHeader.Name = "bevHeader";
			this.bevHeader.Size = new System.Drawing.Size(248, 13);
			this.bevHeader.TabIndex = 0;
			// 
			// cmdOk
			// 
			this.cmdOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.cmdOk.Location = new System.Drawing.Point(54, 120);
			this.cmdOk.Name = "cmdOk";
			this.cmdOk.Size = new System.Drawing.Size(100, 23);
			this.cmdOk.TabIndex = 9;
			this.cmdOk.Text = "OK";
			// 
			// cmdCancel
			// 
			this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdCancel.Location = new System.Drawing.Point(160, 120);
			this.cmdCancel.Name = "cmdCancel";
			this.cmdCancel.Size = new System.Drawing.Size(100, 23);
			this.cmdCancel.TabIndex = 10;
			this.cmdCancel.Text = "Abbrechen";
			// 
			// dtpValue1
			// 
			this.dtpValue1.Checked = false;
			this.dtpValue1.CustomFormat = "                   ";
			this.dtpValue1.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.dtpValue1.Location = new System.Drawing.Point(139, 55);
			this.dtpValue1.Name = "dtpValue1";
			this.dtpValue1.ShowCheckBox = true;
			this.dtpValue1.Size = new System.Drawing.Size(121, 20);
			this.dtpValue1.TabIndex = 3;
			// 
			// dtpValue2
			// 
			this.dtpValue2.Checked = false;
			this.dtpValue2.CustomFormat = "                   ";
			this.dtpValue2.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.dtpValue2.Location = new System.Drawing.Point(139, 107);
			this.dtpValue2.Name = "dtpValue2";
			this.dtpValue2.ShowCheckBox = true;
			this.dtpValue2.Size = new System.Drawing.Size(121, 20);
			this.dtpValue2.TabIndex = 8;
			// 
			// BrowserExtendedFilterForm
			// 
			this.AcceptButton = this.cmdOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cmdCancel;
			this.ClientSize = new System.Drawing.Size(275, 155);
			this.Controls.Add(this.dtpValue2);
			this.Controls.Add(this.dtpValue1);
			this.Controls.Add(this.cmdCancel);
			this.Controls.Add(this.cmdOk);
			this.Controls.Add(this.bevHeader);
			this.Controls.Add(this.txtValue2);
			this.Controls.Add(this.cbbOp2);
			this.Controls.Add(this.rdbOr);
			this.Controls.Add(this.rdbAnd);
			this.Controls.Add(this.txtValue1);
			this.Controls.Add(this.cbbOp1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "BrowserExtendedFilterForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Erweiterter Filter";
			this.ResumeLayout(false);
			this.PerformLayout();
		} // proc InitializeComponent

		#endregion
	} // class BrowserExtendedFilterForm

	#endregion
} // namespace RaldaRix.Core.Ctrls
