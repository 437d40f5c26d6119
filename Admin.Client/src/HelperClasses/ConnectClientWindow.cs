/*
 * Asks for a data source and a login mode for a new connection. The three radio buttons form one
 * group whose checked button decides LoginType, and the password box is enabled only for a custom
 * password. Callers can preset the choice through the LoginType setter and read DataSource,
 * LoginType and Password after the dialog closes. The title comes from a resource format string
 * with its placeholder removed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RaldaRix.Admin.Client.HelperClasses
{
	#region -- class ConnectClientWindow ----------------------------------------------

	/// <summary>Fragt Server\Instanz und die Anmeldung für eine neue Verbindung ab.</summary>
	public class ConnectClientWindow : Form
	{
		private readonly TextBox txtDataSource = new TextBox();
		private readonly RadioButton optIntegrated = new RadioButton();
		private readonly RadioButton optStdPassword = new RadioButton();
		private readonly RadioButton optPassword = new RadioButton();
		private readonly TextBox txtPassword = new TextBox();

		public ConnectClientWindow()
		{
			// Removes "{0}" and then trims spaces and dots at both ends. Example: a text "Add
			// {0}." becomes "Add".
			Text = Properties.Resources.rsInstanceCreate.Replace("{0}", String.Empty).Trim(' ', '.');
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = MaximizeBox = ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(380, 214);

			Label lblDataSource = new Label { Text = "Server\\Instanz:", Bounds = new Rectangle(12, 15, 100, 20) };
			txtDataSource.SetBounds(116, 12, 252, 22);
			optIntegrated.Text = Properties.Resources.rsConnectAsIntegrated;
			optIntegrated.SetBounds(12, 46, 356, 22);
			optStdPassword.Text = Properties.Resources.rsConnectWithStdPwd;
			optStdPassword.SetBounds(12, 72, 356, 22);
			optPassword.Text = Properties.Resources.rsConnectWithCustomPwd;
			optPassword.SetBounds(12, 98, 356, 22);
			// The password box follows optPassword, so it is editable only while a custom password
			// is chosen.
			optPassword.CheckedChanged += (sender, e) => txtPassword.Enabled = optPassword.Checked;
			Label lblPassword = new Label { Text = "Kennwort (sa):", Bounds = new Rectangle(30, 131, 86, 20) };
			txtPassword.SetBounds(116, 128, 252, 22);
			txtPassword.UseSystemPasswordChar = true;
			// No radio button starts checked unless LoginType is set. In that case the getter
			// falls through to Integrated.
			txtPassword.Enabled = false;

			Button cmdOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Bounds = new Rectangle(196, 176, 84, 26) };
			Button cmdCancel = new Button { Text = "Abbrechen", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(286, 176, 84, 26) };
			AcceptButton = cmdOk;
			CancelButton = cmdCancel;
			Controls.AddRange(new Control[] { lblDataSource, txtDataSource, optIntegrated, optStdPassword, optPassword, lblPassword, txtPassword, cmdOk, cmdCancel });
		} // ctor

		/// <summary>
		/// Trimmed, so surrounding blanks do not reach the connection.
		/// </summary>
		public string DataSource { get { return txtDataSource.Text.Trim(); } }

		public ConnectType LoginType
		{
			// Checked in order Password, then StdPassword; anything else, including no choice at
			// all, counts as Integrated.
			get { return optPassword.Checked ? ConnectType.Password : optStdPassword.Checked ? ConnectType.StdPassword : ConnectType.Integrated; }
			set
			{
				optIntegrated.Checked = value == ConnectType.Integrated;
				optStdPassword.Checked = value == ConnectType.StdPassword;
				optPassword.Checked = value == ConnectType.Password;
			}
		} // prop LoginType

		/// <summary>Das eingegebene Kennwort, nur bei der Anmeldung mit eigenem Kennwort.</summary>
		public string Password { get { return LoginType == ConnectType.Password ? txtPassword.Text : null; } }
	} // class ConnectClientWindow

	#endregion
}
