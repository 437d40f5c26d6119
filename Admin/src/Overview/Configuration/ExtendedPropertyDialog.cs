using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RaldaRix.Core.Ctrls;
using RaldaRix.Admin.Tasks;
using ZENVEVO.Controls;

namespace RaldaRix.Admin.Overview.Configuration
{
	#region -- class ExtendedPropertyDialog -------------------------------------------

	/// <summary>
	/// Bearbeitet Name und Wert einer erweiterten Eigenschaft einer Datenbank. OK schreibt in die
	/// übergebene Eigenschaft, wenn der Name gesetzt ist und in der Datenbank nicht schon vorkommt.
	/// </summary>
	public class ExtendedPropertyDialog : Form
	{
		public enum Modus
		{
			Create,
			Change
		} // enum Modus

		private readonly ExtendedProperty property;
		private readonly ExtendedPropertiesCollection properties;
		private TwTextBox txtName = new TwTextBox();
		private TwTextBox txtValue = new TwTextBox();

		public ExtendedPropertyDialog(ExtendedProperty property, Modus modus, ExtendedPropertiesCollection properties)
		{
			this.property = property;
			this.properties = properties;

			TwLabel lblDataBase = new TwLabel();
			lblDataBase.Text = "Datenbank: " + property.DataBase;
			lblDataBase.SetBounds(12, 12, 360, 16);
			TwLabel lblName = new TwLabel();
			lblName.Text = "Name:";
			lblName.SetBounds(12, 39, 60, 16);
			txtName.SetBounds(78, 36, 294, 20);
			txtName.Text = property.Name;
			TwLabel lblValue = new TwLabel();
			lblValue.Text = "Wert:";
			lblValue.SetBounds(12, 65, 60, 16);
			txtValue.SetBounds(78, 62, 294, 20);
			txtValue.Text = property.Value;
			TwButton cmdOk = new TwButton();
			cmdOk.Text = "OK";
			cmdOk.SetBounds(216, 98, 75, 23);
			// OK has no DialogResult of its own. The form stays open until Accept sets OK, so a
			// rejected name only shows a message.
			cmdOk.Click += (sender, e) => Accept();
			TwButton cmdCancel = new TwButton();
			cmdCancel.Text = "Abbrechen";
			cmdCancel.DialogResult = DialogResult.Cancel;
			cmdCancel.SetBounds(297, 98, 75, 23);

			Controls.AddRange(new Control[] { lblDataBase, lblName, txtName, lblValue, txtValue, cmdOk, cmdCancel });
			AcceptButton = cmdOk;
			CancelButton = cmdCancel;
			ClientSize = new Size(384, 133);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			// Modus only picks the caption. Both modes check and write the property the same way.
			Text = modus == Modus.Create ? "Erweiterte Eigenschaft hinzufügen" : "Erweiterte Eigenschaft ändern";
		} // ctor

		private void Accept()
		{
			// The name is trimmed before both checks and is stored trimmed, so a name of blanks
			// counts as empty. The value is stored exactly as typed.
			string name = txtName.Text.Trim();
			if (name.Length == 0)
				PUMessageBox.ShowMessage(this, "Bitte geben Sie einen Namen an.");
			// the property keeps its own name; entries marked for deletion may be created again
			else if (!name.Equals(property.Name, StringComparison.CurrentCultureIgnoreCase)
				&& properties.Any(p => !p.Delete && p.DataBase.Equals(property.DataBase, StringComparison.CurrentCultureIgnoreCase) && p.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase)))
				PUMessageBox.ShowMessage(this, String.Format("Die Eigenschaft '{0}' gibt es in der Datenbank '{1}' schon.", name, property.DataBase));
			else
			{
				// The property changes only after both checks pass. Cancel leaves it untouched.
				property.Name = name;
				property.Value = txtValue.Text;
				DialogResult = DialogResult.OK;
			}
		} // proc Accept
	} // class ExtendedPropertyDialog

	#endregion
}
