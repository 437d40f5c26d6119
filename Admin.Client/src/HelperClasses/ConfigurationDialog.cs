/*
 * Edits settings held by the update service: five boolean options, three proxy texts and a
 * connection timeout for one instance. Keys and labels are paired arrays matched by index. The
 * constructor lays the controls out top to bottom and loads each value through IUpdateService.
 * Save writes every value back when OK is clicked. The timeout can only be edited and saved when
 * an instance was passed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RaldaRix.Admin.Client.HelperClasses
{
	#region -- class ConfigurationDialog ----------------------------------------------

	/// <summary>
	/// Einstellungen, die der Dienst hält: Updatesuche und -meldung, Proxy (das Kennwort
	/// speichert der Dienst verschlüsselt) und die Wartezeit der gewählten Instanz.
	/// </summary>
	public class ConfigurationDialog : Form
	{
		/// <summary>
		/// boolKeys and boolTexts must keep the same length and order, because index i pairs a key
		/// with its label and the checks array is sized from boolKeys.
		/// </summary>
		private static readonly string[] boolKeys = { "AutomaticUpdateSearch", "AutomaticUpdateReport", "SearchForCoreProductUpdates", "UseProxy", "AnonymousProxy" };
		private static readonly string[] boolTexts = { "Automatisch nach Updates suchen", "Installierte Versionen melden", "Auch nach Updates für lanvotro suchen", "Proxy verwenden", "Anonymer Proxy" };
		/// <summary>
		/// The same pairing holds for textKeys and textTexts. Index 2 is the box masked below, so
		/// reordering changes which text is hidden.
		/// </summary>
		private static readonly string[] textKeys = { "WebProxy", "ProxyUserName", "ProxyPassword" };
		private static readonly string[] textTexts = { "Proxy:", "Benutzer:", "Kennwort:" };

		private readonly IUpdateService service;
		private readonly InstanceInfo instance;
		private readonly CheckBox[] checks = new CheckBox[boolKeys.Length];
		private readonly TextBox[] texts = new TextBox[textKeys.Length];
		private readonly NumericUpDown numTimeout = new NumericUpDown();

		public ConfigurationDialog(IUpdateService service, InstanceInfo instance, bool lSettingsDisabled)
		{
			this.service = service;
			this.instance = instance;

			Text = "Einstellungen";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = MaximizeBox = ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(400, 330);

			int y = 12;
			for (int i = 0; i < boolKeys.Length; i++, y += 24)
			{
				checks[i] = new CheckBox { Text = boolTexts[i], Bounds = new Rectangle(12, y, 376, 22) };
				object value = service.GetConfigValue(boolKeys[i]);
				// A missing or non-bool value shows as unchecked.
				checks[i].Checked = value is bool && (bool)value;
			}
			for (int i = 0; i < textKeys.Length; i++, y += 28)
			{
				Controls.Add(new Label { Text = textTexts[i], Bounds = new Rectangle(12, y + 3, 120, 20) });
				// A null or non-string value shows as an empty box.
				texts[i] = new TextBox { Bounds = new Rectangle(136, y, 252, 22), Text = service.GetConfigValue(textKeys[i]) as string ?? String.Empty };
			}
			texts[2].UseSystemPasswordChar = true;

			// Example: after five checkbox rows, y is 12 + 5 * 24 = 132. After three text rows it
			// is 132 + 3 * 28 = 216, and this gap moves the timeout row to 224.
			y += 8;
			Controls.Add(new Label { Text = "Wartezeit der Verbindung (s):", Bounds = new Rectangle(12, y + 3, 180, 20) });
			numTimeout.SetBounds(196, y, 80, 22);
			numTimeout.Maximum = 3600;
			numTimeout.Enabled = instance != null;
			int iTimeout;
			// A value that does not parse as an int leaves the control at its default.
			if (instance != null && Int32.TryParse(service.GetInstanceValue(instance, "Timeout") as string, out iTimeout))
				numTimeout.Value = iTimeout;

			// With lSettingsDisabled set, OK is disabled and Save cannot run, but Cancel still
			// closes the dialog.
			Button cmdOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Bounds = new Rectangle(216, 292, 84, 26), Enabled = !lSettingsDisabled };
			cmdOk.Click += (sender, e) => Save();
			Button cmdCancel = new Button { Text = "Abbrechen", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(306, 292, 84, 26) };
			AcceptButton = cmdOk;
			CancelButton = cmdCancel;
			Controls.AddRange(checks);
			Controls.AddRange(texts);
			Controls.AddRange(new Control[] { numTimeout, cmdOk, cmdCancel });
		} // ctor

		private void Save()
		{
			for (int i = 0; i < boolKeys.Length; i++)
				service.SetConfigValue(boolKeys[i], checks[i].Checked);
			for (int i = 0; i < textKeys.Length; i++)
				service.SetConfigValue(textKeys[i], texts[i].Text);
			if (instance != null)
				service.SetInstanceValue(instance, "Timeout", (int)numTimeout.Value);
		} // proc Save
	} // class ConfigurationDialog

	#endregion
}
