/*
 * Dialog that collects an ODBC data source, a user name and a password for a PPS2000 connection
 * and writes them into the DBCon passed to the constructor. When shown, it fills the data source
 * list and preselects the source and the user from the connection string, or else from the values
 * remembered under PPS2000\\LastDSN and PPS2000\\LastUID. OK copies the choice into the
 * connection, remembers it and connects. The advanced button applies the same values and then lets
 * frmConnect edit and open the connection.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.Data.Odbc;
using System.Text;

using RaldaRix.Core;
using RaldaRix.Core.Ctrls;
using RaldaRix.Core.Data;
using RaldaRix.Core.Stuff;

namespace RaldaRix.Core.PPS2000
{
	#region -- LoginForm ----------------------------------------------------------

	internal class LoginForm : Form
	{
		private DBCon con;
		private System.ComponentModel.IContainer components;
		private TwComboBox cbbDSN;
		private TwTextBox txtUser;
		private TwTextBox txtPassword;
		private TwButton cmdAdvanced;
		private TwButton cmdOK;

		public LoginForm(DBCon con)
		{
			this.con = con;
			InitializeComponent();
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown (e);

			// Setze dem ListpanelDatasource die Datenquellen und
			// wähle ein vorher ausgewählte aus.
			KeyValueItem[] dsnList = PPSMain.GetODBCDataSourceNames();
			cbbDSN.DataSource = dsnList;
			object sLastDSN;
			// The connection's own data source name wins; the remembered one is used only when it
			// is missing or empty.
			if(!con.ConnectionStringObject.TryGetValue("DataSourceName", out sLastDSN) || String.IsNullOrEmpty((string)sLastDSN))
				sLastDSN = AppEnv.Data.Values["PPS2000\\LastDSN"];

			// Setze den letzten Benutzer
			Object oUID;
			if(con.ConnectionStringObject.TryGetValue("UserID", out oUID) && !String.IsNullOrEmpty((string)oUID))
				txtUser.Text = oUID.ToString();
			else
				txtUser.Text = AppEnv.Data.Values.GetString("PPS2000\\LastUID");

			// Wähle die DSN
			cbbDSN.SelectedIndex = Array.FindIndex<KeyValueItem>(dsnList, delegate(KeyValueItem cur) {  return String.Compare((string)cur.Key, (string)sLastDSN, true) == 0; });
			// FindIndex compares keys case-insensitively and yields -1 when nothing matches, so
			// the first listed source is taken instead; with an empty list the selection stays -1.
			if (cbbDSN.SelectedIndex == -1 && cbbDSN.Items.Count > 0)
				cbbDSN.SelectedIndex = 0;

			// setze den aktiven Fokus
			if (txtUser.TextLength == 0)
				ActiveControl = txtUser;
			else
				ActiveControl = txtPassword;
		} // proc OnShown

		/// <summary>
		/// Returns false, leaving the connection and the remembered values untouched, when no
		/// string key is selected or the source cannot be copied.
		/// </summary>
		private bool ApplyToConnection()
		{
			if (cbbDSN.SelectedKeyValue == null || !(cbbDSN.SelectedKeyValue is string))
				return false;
			if (!PPSMain.CopyODBCDataSourceToConnection((string)cbbDSN.SelectedKeyValue, con))
				return false;
			con.PPS2000 = true;
			con.ConnectionStringObject["UID"] = txtUser.Text;
			con.ConnectionStringObject["Password"] = txtPassword.Text;
			con.ConnectionStringObject["Persist Security Info"] = true;

			// Merke die letzte Auswahl
			AppEnv.Data.Values["PPS2000\\LastDSN"] = cbbDSN.SelectedKeyValue;
			AppEnv.Data.Values["PPS2000\\LastUID"] = txtUser.Text;

			return true;
		} // func ApplyToConnection

		private void cmdAdvanced_Click(object sender, EventArgs e)
		{
			ApplyToConnection();
			using (frmConnect frmCon = new frmConnect(con))
			{
				// Forces Persist Security Info on the connection frmConnect is about to open, just
				// as ApplyToConnection does.
				frmCon.BeforeConnect += new EventHandler<frmConnect.BeforeConnectArgs>(
					delegate(object sender2, frmConnect.BeforeConnectArgs e2)
					{
						e2.Connection.ConnectionStringObject["Persist Security Info"] = true;
					});

				// Only an OK from the advanced dialog closes this dialog, also with OK.
				if (frmCon.ShowDialog(this) == DialogResult.OK)
				{
					this.DialogResult = DialogResult.OK;
					this.Close();
				}
			}
		}



		private void cmdOK_Click(object sender, EventArgs e)
		{
			if (!ApplyToConnection())
				return;
			// DialogResult is set only after Connect returns, which closes the modal dialog; on
			// failure the error is shown and the dialog stays open for new input.
			try
			{
				using (new WaitCursor())
					con.Connect();
				DialogResult = DialogResult.OK;
			}
			catch (Exception ex)
			{
				StdDias.ShowException(ex, this, "Verbindung fehlgeschlagen.");
			}
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}



		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			TwLabel lblDSN = new TwLabel();
			this.cbbDSN = new TwComboBox();
			TwLabel lblUser = new TwLabel();
			this.txtUser = new TwTextBox();
			TwLabel lblPassword = new TwLabel();
			this.txtPassword = new TwTextBox();
			this.cmdAdvanced = new TwButton();
			this.cmdOK = new TwButton();
			this.SuspendLayout();
			// 
			// lblDSN
			// 
			lblDSN.AutoSize = true;
			lblDSN.Location = new System.Drawing.Point(16, 20);
			lblDSN.Name = "lblDSN";
			lblDSN.Size = new System.Drawing.Size(67, 13);
			lblDSN.TabIndex = 0;
			lblDSN.Text = "&Datenquelle:";
			// 
			// lblUser
			// 
			lblUser.AutoSize = true;
			lblUser.Location = new System.Drawing.Point(16, 46);
			lblUser.Name = "lblUser";
			lblUser.Size = new System.Drawing.Size(41, 13);
			lblUser.TabIndex = 2;
			lblUser.Text = "&Nutzer:";
			// 
			// lblPassword
			// 
			lblPassword.AutoSize = true;
			lblPassword.Location = new System.Drawing.Point(16, 72);
			lblPassword.Name = "lblPassword";
			lblPassword.Size = new System.Drawing.Size(53, 13);
			lblPassword.TabIndex = 4;
			lblPassword.Text = "&Passwort:";
			// 
			// cbbDSN
			// 
			this.cbbDSN.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.cbbDSN.DrawStandardListBoxItemOnOwnerDraw = true;
			this.cbbDSN.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbbDSN.FormattingEnabled = true;
			this.cbbDSN.Location = new System.Drawing.Point(98, 16);
			this.cbbDSN.Name = "cbbDSN";
			this.cbbDSN.Size = new System.Drawing.Size(195, 21);
			this.cbbDSN.TabIndex = 1;
			// 
			// txtUser
			// 
			this.txtUser.Location = new System.Drawing.Point(98, 43);
			this.txtUser.Name = "txtUser";
			this.txtUser.Size = new System.Drawing.Size(195, 20);
			this.txtUser.TabIndex = 3;
			// 
			// txtPassword
			// 
			this.txtPassword.Location = new System.Drawing.Point(98, 69);
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.Size = new System.Drawing.Size(195, 20);
			this.txtPassword.TabIndex = 5;
			this.txtPassword.UseSystemPasswordChar = true;
			// 
			// cmdAdvanced
			// 
			this.cmdAdvanced.Location = new System.Drawing.Point(87, 107);
			this.cmdAdvanced.Name = "cmdAdvanced";
			this.cmdAdvanced.Size = new System.Drawing.Size(100, 23);
			this.cmdAdvanced.TabIndex = 6;
			this.cmdAdvanced.Text = "Erweitert";
			this.cmdAdvanced.Click += new System.EventHandler(this.cmdAdvanced_Click);
			// 
			// cmdOK
			// 
			this.cmdOK.Location = new System.Drawing.Point(193, 107);
			this.cmdOK.Name = "cmdOK";
			this.cmdOK.Size = new System.Drawing.Size(100, 23);
			this.cmdOK.TabIndex = 7;
			this.cmdOK.Text = "OK";
			this.cmdOK.Click += new System.EventHandler(this.cmdOK_Click);
			// 
			// LoginForm
			// 
			this.AcceptButton = this.cmdOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(310, 143);
			this.Controls.Add(this.cmdOK);
			this.Controls.Add(this.cmdAdvanced);
			this.Controls.Add(this.txtPassword);
			this.Controls.Add(lblPassword);
			this.Controls.Add(this.txtUser);
			this.Controls.Add(lblUser);
			this.Controls.Add(this.cbbDSN);
			this.Controls.Add(lblDSN);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LoginForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "PPS2000 Login";
			this.ResumeLayout(false);
			this.PerformLayout();
		} // proc InitializeComponent
	} // class LoginForm

	#endregion
}
