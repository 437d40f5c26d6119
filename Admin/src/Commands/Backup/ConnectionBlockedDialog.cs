/*
 * Shows the connections that block the databases, sorted by host, and lets the user retry or
 * cancel. The nested Sync class lets wizard code request the dialog through IWizardShowDialog. On
 * each ShowDialog call it builds the form from its table, copies KillAllConnections back after the
 * modal form closes and then disposes it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;

namespace RaldaRix.Admin.Commands.Backup
{
	public class ConnectionBlockedDialog : Form
	{
		public class Sync : RaldaRix.Admin.UI.IWizardShowDialog
		{
			DataTable dt;

			#region -- Ctor/Dtor --------------------------------------------------------------

			public Sync(DataTable dt)
				: base()
			{
				this.dt = dt;
				KillAllConnections = false;
			} // ctor

			#endregion

			public bool KillAllConnections { get; set; }

			public DialogResult ShowDialog(IWin32Window oOwner)
			{
				using (ConnectionBlockedDialog dlg = new ConnectionBlockedDialog(dt))
				{
					DialogResult result = dlg.ShowDialog(oOwner);
					// Read before the using block disposes the dialog.
					KillAllConnections = dlg.KillAllConnections;
					return result;
				} // using
			} // proc ShowDialog

		} // class Sync

		#region Windows-Code

		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Label lblText;
		private System.Windows.Forms.ListView lst;
		/// <summary>
		/// Retry answers DialogResult.Retry and is the accept button; cmdCancel answers Cancel and
		/// is the cancel button.
		/// </summary>
		private System.Windows.Forms.Button cmdRetry;
		private System.Windows.Forms.Button cmdCancel;
		private System.Windows.Forms.ColumnHeader Anmeldung;
		private System.Windows.Forms.PictureBox warningPictureBox;
		private System.Windows.Forms.CheckBox killAllConnectionsBox;

		#endregion

    #region -- Ctor/Dtor ----------------------------------------------

    public ConnectionBlockedDialog(DataTable dt)
		{
			InitializeComponent();
      // The checkbox is hidden, so KillAllConnections only changes if it is shown and checked.
      killAllConnectionsBox.Visible = false;
      warningPictureBox.Image = RaldaRix.Core.StdRes.imgWarning32s; 

      // An empty filter keeps all current rows; deleted rows are skipped and the rest are sorted
      // by Hostname.
      foreach (DataRowView rv in new DataView(dt, "", "Hostname", DataViewRowState.CurrentRows))
      {
        ListViewItem lvi = new ListViewItem(rv["Hostname"].ToString());
        string sProgramName = rv["ProgramName"].ToString();
        // The Admin.Cron program gets a readable German label.
        if (sProgramName.Equals("Admin.Cron", StringComparison.CurrentCultureIgnoreCase))
          sProgramName = "Automatischer Updatedienst";
        lvi.SubItems.Add(sProgramName);

        string sLogin = "";
        // Login and Intern are optional columns. A positive Intern value replaces the login, and
        // because this happens before the "sa" check, that renaming then does not apply.
        if (rv.Row.Table.Columns["Login"] != null)
          sLogin = rv["Login"].ToString();
        if (rv.Row.Table.Columns["Intern"] != null && Convert.ToInt32(rv["Intern"]) > 0)
          sLogin = "Intern";

        if (sLogin.Equals("sa", StringComparison.CurrentCultureIgnoreCase))
          sLogin = "Administrator";

        lvi.SubItems.Add(sLogin);

        lst.Items.Add(lvi);
      }
      KillAllConnections = false;
    } // ctor

    #endregion

    #region -- Eigenschaften ------------------------------------------

    public bool KillAllConnections { get; set; }

    void killAllConnectionsBox_CheckedChanged(object sender, EventArgs e)
    {
      KillAllConnections = killAllConnectionsBox.Checked;
    } // event killAllConnectionsBox_CheckedChanged

    #endregion

    /// <summary>
    /// Releases designer components only on explicit disposal.
    /// </summary>
    protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		#region Vom Windows Form-Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Codeeditor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConnectionBlockedDialog));
      this.lblText = new System.Windows.Forms.Label();
      this.lst = new System.Windows.Forms.ListView();
      this.Anmeldung = new System.Windows.Forms.ColumnHeader();
      this.cmdRetry = new System.Windows.Forms.Button();
      this.cmdCancel = new System.Windows.Forms.Button();
      this.warningPictureBox = new System.Windows.Forms.PictureBox();
      this.killAllConnectionsBox = new System.Windows.Forms.CheckBox();
      System.Windows.Forms.ColumnHeader columnHeader1 = new System.Windows.Forms.ColumnHeader();
      System.Windows.Forms.ColumnHeader columnHeader2 = new System.Windows.Forms.ColumnHeader();
      ((System.ComponentModel.ISupportInitialize)(this.warningPictureBox)).BeginInit();
      this.SuspendLayout();
      // 
      // columnHeader1
      // 
      columnHeader1.Text = "Computer";
      columnHeader1.Width = 144;
      // 
      // columnHeader2
      // 
      columnHeader2.Text = "Anwendung";
      columnHeader2.Width = 228;
      // 
      // lblText
      // 
      this.lblText.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right));
      this.lblText.Location = new System.Drawing.Point(56, 12);
      this.lblText.Name = "lblText";
      this.lblText.Size = new System.Drawing.Size(478, 55);
      this.lblText.TabIndex = 0;
      this.lblText.Text = resources.GetString("lblText.Text");
      // 
      // lst
      // 
      this.lst.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                  | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.lst.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            columnHeader1,
            columnHeader2,
            this.Anmeldung});
      this.lst.FullRowSelect = true;
      this.lst.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
      this.lst.Location = new System.Drawing.Point(12, 76);
      this.lst.Margin = new System.Windows.Forms.Padding(3, 9, 3, 3);
      this.lst.Name = "lst";
      this.lst.ShowItemToolTips = true;
      this.lst.Size = new System.Drawing.Size(522, 137);
      this.lst.TabIndex = 1;
      this.lst.UseCompatibleStateImageBehavior = false;
      this.lst.View = System.Windows.Forms.View.Details;
      // 
      // Anmeldung
      // 
      this.Anmeldung.Text = "Anmeldung";
      this.Anmeldung.Width = 119;
      // 
      // cmdRetry
      // 
      this.cmdRetry.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.cmdRetry.DialogResult = System.Windows.Forms.DialogResult.Retry;
      this.cmdRetry.Location = new System.Drawing.Point(328, 268);
      this.cmdRetry.Name = "cmdRetry";
      this.cmdRetry.Size = new System.Drawing.Size(100, 23);
      this.cmdRetry.TabIndex = 2;
      this.cmdRetry.Text = "&Wiederholen";
      // 
      // cmdCancel
      // 
      this.cmdCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.cmdCancel.Location = new System.Drawing.Point(434, 268);
      this.cmdCancel.Name = "cmdCancel";
      this.cmdCancel.Size = new System.Drawing.Size(100, 23);
      this.cmdCancel.TabIndex = 3;
      this.cmdCancel.Text = "Abbrechen";
      // 
      // warningPictureBox
      // 
      this.warningPictureBox.Location = new System.Drawing.Point(12, 12);
      this.warningPictureBox.Name = "warningPictureBox";
      this.warningPictureBox.Size = new System.Drawing.Size(32, 32);
      this.warningPictureBox.TabIndex = 4;
      this.warningPictureBox.TabStop = false;
      // 
      // killAllConnectionsBox
      // 
      this.killAllConnectionsBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.killAllConnectionsBox.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
      this.killAllConnectionsBox.Location = new System.Drawing.Point(12, 219);
      this.killAllConnectionsBox.Name = "killAllConnectionsBox";
      this.killAllConnectionsBox.Size = new System.Drawing.Size(522, 43);
      this.killAllConnectionsBox.TabIndex = 5;
      this.killAllConnectionsBox.Text = resources.GetString("killAllConnectionsBox.Text");
      this.killAllConnectionsBox.UseVisualStyleBackColor = true;
      this.killAllConnectionsBox.CheckedChanged += new System.EventHandler(this.killAllConnectionsBox_CheckedChanged);
      // 
      // ConnectionBlockedDialog
      // 
      this.AcceptButton = this.cmdRetry;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.cmdCancel;
      this.ClientSize = new System.Drawing.Size(546, 303);
      this.Controls.Add(this.killAllConnectionsBox);
      this.Controls.Add(this.warningPictureBox);
      this.Controls.Add(this.cmdCancel);
      this.Controls.Add(this.cmdRetry);
      this.Controls.Add(this.lst);
      this.Controls.Add(this.lblText);
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.MinimumSize = new System.Drawing.Size(562, 342);
      this.Name = "ConnectionBlockedDialog";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Datenbanken sind blockiert";
      ((System.ComponentModel.ISupportInitialize)(this.warningPictureBox)).EndInit();
      this.ResumeLayout(false);

    }
    #endregion
  } // class ConnectionBlockedDialog
} // namespace RaldaRix.Admin.Commands.Backup
