using System;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;
using LanvoTro.PUDataBase.Properties;
using RaldaRix.Core.Data;
using ZENVEVO.Controls;

namespace LanvoTro.PUDataBase
{
	#region -- class ConnectionForm ---------------------------------------------------

	/// <summary>
	/// Anmeldung am SQL Server: Server (Instanz), Benutzer und Kennwort; ohne Benutzer die
	/// Windows-Anmeldung. OK prüft die Verbindung und schließt erst, wenn sie gelingt.
	/// </summary>
	public class ConnectionForm : Form
	{
		private readonly TextBox txtDataSource = new TextBox();
		private readonly TextBox txtUserName = new TextBox();
		private readonly TextBox txtPassword = new TextBox();

		public ConnectionForm()
		{
			Text = Resources.Connect;
			Icon = Resources.pu_database;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = MaximizeBox = ShowInTaskbar = false;
			ClientSize = new Size(360, 150);

			txtPassword.UseSystemPasswordChar = true;
			AddField(0, "&Server:", txtDataSource);
			AddField(1, "&Benutzer:", txtUserName);
			AddField(2, "&Kennwort:", txtPassword);

			Button cmdOk = new Button { Text = "OK", Location = new Point(192, 112), Size = new Size(75, 25) };
			// Cancel closes without a test. OK closes only through cmdOk_Click.
			Button cmdCancel = new Button { Text = "Abbrechen", Location = new Point(273, 112), Size = new Size(75, 25), DialogResult = DialogResult.Cancel };
			cmdOk.Click += cmdOk_Click;
			Controls.Add(cmdOk);
			Controls.Add(cmdCancel);
			AcceptButton = cmdOk;
			CancelButton = cmdCancel;
		} // ctor

		/// <summary>Der Fokus steht im ersten leeren Feld.</summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Checks the fields in row order. With all three filled, focus goes to the password.
			ActiveControl = txtDataSource.TextLength == 0 ? txtDataSource : txtUserName.TextLength == 0 ? txtUserName : txtPassword;
		} // proc OnLoad

		private void AddField(int iRow, string sLabel, TextBox txt)
		{
			// Rows are 30 pixels apart, with each label 3 pixels below its box. For example, row 2
			// puts the box at y 72 and the label at y 75.
			Controls.Add(new Label { Text = sLabel, Location = new Point(12, 15 + iRow * 30), AutoSize = true });
			txt.Location = new Point(100, 12 + iRow * 30);
			txt.Width = 248;
			Controls.Add(txt);
		} // proc AddField

		private void cmdOk_Click(object sender, EventArgs e)
		{
			try
			{
				// The connection is opened and disposed at once only as a test. Any exception
				// skips the OK result, so the form stays open for correction.
				using (new DBCon(ConnectionString, true))
				{
				}
				DialogResult = DialogResult.OK;
			}
			catch (Exception ex)
			{
				PUExceptionBox.Show(this, Resources.ErrorConnect, ex);
			}
		} // event cmdOk_Click

		public string DataSource { get { return txtDataSource.Text; } set { txtDataSource.Text = value; } }
		public string UserName { get { return txtUserName.Text; } set { txtUserName.Text = value; } }
		public string Password { get { return txtPassword.Text; } set { txtPassword.Text = value; } }

		/// <summary>Verbindungszeichenfolge für DBCon (SQL Server).</summary>
		public string ConnectionString
		{
			get
			{
				SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder();
				csb.DataSource = DataSource;
				// An empty user name selects Windows authentication, and any entered password is
				// left out of the string.
				if (String.IsNullOrEmpty(UserName))
					csb.IntegratedSecurity = true;
				else
				{
					csb.UserID = UserName;
					csb.Password = Password;
				}
				// The provider part is put in front of the builder's output as literal text. It
				// does not go through the builder.
				return "Provider=System.Data.SqlClient;" + csb.ConnectionString;
			}
		} // prop ConnectionString
	} // class ConnectionForm

	#endregion
}
