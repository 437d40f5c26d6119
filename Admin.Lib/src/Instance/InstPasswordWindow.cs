/*
 * Modal dialog that asks for a login mode and, only for the SecuredSql mode, a password with an
 * option to save it. Items in the combo box map to LoginType by index. OK and Cancel set the
 * DialogResult, and callers then read LoginType, Password and PersistPassword.
 */
namespace RaldaRix.Admin.Instance
{
	#region -- using ------------------------------------------------------------------

	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
	using RaldaRix.Core;
	using RaldaRix.Core.Stuff;

	#endregion
	public class InstPasswordWindow : Form
	{
		#region --- Ctor/Dtor ----------------------------------------------------------

		public InstPasswordWindow()
		{
			InitializeComponent();

			// Nutzerkonten
			cbbUser.Items.Add("Standard-Login");
			cbbUser.Items.Add("Integrierte Sicherheit");
			cbbUser.Items.Add("sa (System Administrator)");
		} // ctor

		#endregion

		#region --- Methods-------------------------------------------------------------

		/// <summary>Setzt die Daten, die im Dialog verwendet werden sollen.</summary>
		/// <param name="sTitle">Titel</param>
		public void SetData(string sTitle)
		{
			Text = sTitle;
		} // proc SetData

		#endregion

		#region --- Properties ---------------------------------------------------------

		/// <summary>Ausgewählter Anmeldemodus für die Verbindung</summary>
		public LoginType LoginType { get { return (LoginType)cbbUser.SelectedIndex; } set { cbbUser.SelectedIndex = (int)value; } }
		/// <summary>Passwort, dass verwendet werden soll.</summary>
		public string Password { get { return txtPassword.Text; } set { txtPassword.Text = value; } }
		/// <summary>darf das Password wieder gespeichert werden</summary>
		public bool PersistPassword { get { return chkPersistPassword.Checked; } }

		#endregion

		#region --- Dialog Events ------------------------------------------------------

		private void cbbUser_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Password box and save checkbox are enabled only for SecuredSql; their contents are
			// kept while disabled and still returned by Password and PersistPassword.
			txtPassword.Enabled = chkPersistPassword.Enabled
				= cbbUser.SelectedIndex == (int)LoginType.SecuredSql;
		} // event cbbUser_SelectedIndexChanged

		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		} // proc Dispose

		#region Vom Windows Form-Designer generierter Code

		private void InitializeComponent()
		{
			this.lblPassword = new RaldaRix.Core.Ctrls.TwLabel();
			this.txtPassword = new RaldaRix.Core.Ctrls.TwTextBox();
			this.chkPersistPassword = new RaldaRix.Core.Ctrls.TwCheckBox();
			this.cmdOk = new RaldaRix.Core.Ctrls.TwButton();
			this.cmdCancel = new RaldaRix.Core.Ctrls.TwButton();
			this.lblUser = new RaldaRix.Core.Ctrls.TwLabel();
			this.cbbUser = new RaldaRix.Core.Ctrls.TwComboBox();
			this.SuspendLayout();
			// 
			// lblPassword
			// 
			this.lblPassword.AutoSize = true;
			this.lblPassword.Location = new System.Drawing.Point(12, 42);
			this.lblPassword.Name = "lblPassword";
			this.lblPassword.Size = new System.Drawing.Size(53, 13);
			this.lblPassword.TabIndex = 2;
			this.lblPassword.Text = "&Passwort:";
			// 
			// txtPassword
			// 
			this.txtPassword.Location = new System.Drawing.Point(79, 39);
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.Size = new System.Drawing.Size(147, 20);
			this.txtPassword.TabIndex = 3;
			this.txtPassword.UseSystemPasswordChar = true;
			// 
			// chkPersistPassword
			// 
			this.chkPersistPassword.AutoSize = true;
			this.chkPersistPassword.Location = new System.Drawing.Point(79, 65);
			this.chkPersistPassword.Name = "chkPersistPassword";
			this.chkPersistPassword.Size = new System.Drawing.Size(118, 17);
			this.chkPersistPassword.TabIndex = 4;
			this.chkPersistPassword.Text = "Passwort &speichern";
			this.chkPersistPassword.UseVisualStyleBackColor = true;
			// 
			// cmdOk
			// 
			this.cmdOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.cmdOk.Location = new System.Drawing.Point(70, 89);
			this.cmdOk.Name = "cmdOk";
			this.cmdOk.Size = new System.Drawing.Size(75, 23);
			this.cmdOk.TabIndex = 5;
			this.cmdOk.Text = "OK";
			// 
			// cmdCancel
			// 
			this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdCancel.Location = new System.Drawing.Point(151, 89);
			this.cmdCancel.Name = "cmdCancel";
			this.cmdCancel.Size = new System.Drawing.Size(75, 23);
			this.cmdCancel.TabIndex = 6;
			this.cmdCancel.Text = "Abbrechen";
			// 
			// lblUser
			// 
			this.lblUser.AutoSize = true;
			this.lblUser.Location = new System.Drawing.Point(12, 15);
			this.lblUser.Name = "lblUser";
			this.lblUser.Size = new System.Drawing.Size(41, 13);
			this.lblUser.TabIndex = 0;
			this.lblUser.Text = "&Nutzer:";
			// 
			// cbbUser
			// 
			this.cbbUser.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbbUser.FormattingEnabled = true;
			this.cbbUser.Location = new System.Drawing.Point(79, 12);
			this.cbbUser.Name = "cbbUser";
			this.cbbUser.Size = new System.Drawing.Size(147, 21);
			this.cbbUser.TabIndex = 1;
			this.cbbUser.SelectedIndexChanged += new System.EventHandler(this.cbbUser_SelectedIndexChanged);
			// 
			// frmInstPassword
			// 
			this.AcceptButton = this.cmdOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cmdCancel;
			this.ClientSize = new System.Drawing.Size(243, 124);
			this.Controls.Add(this.cbbUser);
			this.Controls.Add(this.lblUser);
			this.Controls.Add(this.cmdCancel);
			this.Controls.Add(this.cmdOk);
			this.Controls.Add(this.chkPersistPassword);
			this.Controls.Add(this.txtPassword);
			this.Controls.Add(this.lblPassword);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmInstPassword";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.ResumeLayout(false);
			this.PerformLayout();

		} // proc InitializeComponent

		#endregion

		private IContainer components = null;

		private RaldaRix.Core.Ctrls.TwLabel lblPassword;
		private RaldaRix.Core.Ctrls.TwTextBox txtPassword;
		private RaldaRix.Core.Ctrls.TwCheckBox chkPersistPassword;
		private RaldaRix.Core.Ctrls.TwButton cmdOk;
		private RaldaRix.Core.Ctrls.TwButton cmdCancel;
		private RaldaRix.Core.Ctrls.TwLabel lblUser;
		private RaldaRix.Core.Ctrls.TwComboBox cbbUser;
	} //class InstPasswordWindow
}
