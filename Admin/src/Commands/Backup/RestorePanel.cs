/*
 * Wizard page on which the user picks either a row from the server backup list that
 * RestoreTask.Init loaded, or a local file. Next stays disabled until the warning box is checked
 * and the chosen source has a value. The event handlers keep the radio buttons in step with
 * whichever control the user enters, and grey out the unused one. Accept writes the choice into
 * Task.BackupSource, and RestoreTask.Execute treats a value that contains a directory separator as
 * a file to upload.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using RaldaRix.Admin.Properties;

namespace RaldaRix.Admin.Commands.Backup
{
  public partial class RestorePanel : RaldaRix.Admin.UI.WizardPanel
  {
    public RestorePanel()
    {
      InitializeComponent();
      imgWarning.Image = Core.StdRes.imgWarning32s;
    } // ctor

    protected override void OnInit()
    {
      base.OnInit();
      // Task.Backups is only filled in interactive mode, which is the only mode in which this
      // panel is shown.
      bsSource.DataSource = Task.Backups;
      // Mono's DataGridView shows no values in rows of a list that its binding source gets after binding
      grdSource.DataSource = null;
      grdSource.DataSource = bsSource;
      // Selects the server list by default. Its CheckedChanged event runs Control_Changed, which
      // colours the controls and refreshes the buttons.
      rdbServSource.Checked = true;
    } // proc OnInit

    public override bool IsBtnEnabled(UI.WizardButton iBtn)
    {
      if (iBtn == UI.WizardButton.Next)
      {
        if (chkWarning.Checked)
        {
          // A Position of -1 means no row is selected, for example when the list is empty. For the
          // file source, any non-empty text is enough.
          return rdbServSource.Checked ? bsSource.Position != -1 : !String.IsNullOrEmpty(txtBackupFile.Text);
        }
        else
          return false;
      }
      else
        return base.IsBtnEnabled(iBtn);
    } // func IsBtnEnabled

    public override bool Accept()
    {
      if (rdbServSource.Checked)
      {
        if (bsSource.Position == -1)
          return false;

        // Stores the row's Name, which Execute passes straight to the restore unless it contains a
        // directory separator.
        Task.BackupSource = (string)((DataRowView)bsSource.Current)["Name"];
      }
      else
      {
        if (String.IsNullOrEmpty(txtBackupFile.Text))
          return false;

        // The file's existence is checked here to show a message, and checked again in Execute.
        if (!File.Exists(txtBackupFile.Text))
        {
          ZENVEVO.Controls.PUMessageBox.ShowMessage(this, Resources.FileNotFound);
          return false;
        }

        Task.BackupSource = txtBackupFile.Text;
      }

      return true;
    } // func Accept

    new public RestoreTask Task { get { return (RestoreTask)base.Task; } }

    private void Control_Changed(object sender, EventArgs e)
    {
      // The chained assignment sets both the grid background and the row background.
      grdSource.BackgroundColor = grdSource.RowsDefaultCellStyle.BackColor = rdbServSource.Checked ? SystemColors.Window : SystemColors.ButtonFace;
      grdSource.TabStop = rdbServSource.Checked;
      txtBackupFile.BackColor = rdbFileSource.Checked ? SystemColors.Window : SystemColors.ButtonFace;
      txtBackupFile.TabStop = rdbFileSource.Checked;

      RefreshBtnState();
    }

    private void grdSource_Enter(object sender, EventArgs e)
    {
      // Entering a control selects its source, so the radio buttons follow the focus.
      rdbServSource.Checked = true;
    }

    private void txtBackupFile_Enter(object sender, EventArgs e)
    {
      rdbFileSource.Checked = true;
    }

    private void txtBackupFile_CommandClick(object sender, EventArgs e)
    {
      rdbFileSource.Checked = true;
      // The file dialog opens on the current text, and its result is kept only when the user
      // confirms with OK.
      diaFileSource.FileName = txtBackupFile.Text;
      if (diaFileSource.ShowDialog(this) == DialogResult.OK)
        txtBackupFile.Text = diaFileSource.FileName;
    }

    private void grdSource_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
    {
      if (e.Value == null || e.Value == DBNull.Value)
        return;

      if (e.RowIndex > -1)
      {
        if (e.ColumnIndex == colCreated.Index)
        {
          // Shows the creation time as a short date plus a short time in the current culture.
          e.Value = ((DateTime)(e.Value)).ToShortDateString() + " " + ((DateTime)(e.Value)).ToShortTimeString();
        }
        else if (e.ColumnIndex == colDescription.Index)
        {
          // The cell shows only the first line of the description; the tooltip shows the full
          // text.
          e.Value = Core.Stuff.Strs.GetFirstLine((string)(e.Value));
        }
      }
    }

    private void grdSource_GetToolTip(object sender, Core.Ctrls.TwGrid.GetToolTipArgs e)
    {
      if (e.HitTest.RowIndex >= 0)
      {
        if (e.HitTest.ColumnIndex == colName.Index)
        {
          DataRowView drv = grdSource.GetDataRowView(e.HitTest.RowIndex);
          if (drv != null)
          {
            // A null Packed value is shown as "gepackt", the same as true. The size line is left
            // out when Size is null.
            e.SetToolTip(drv["Name"].ToString() + Environment.NewLine +
              (drv["Size"] == DBNull.Value ? "" : "Größe: " + Core.Stuff.Procs.FormatFileSize((long)drv["Size"]) + Environment.NewLine) +
              (drv["Packed"] == DBNull.Value || ((bool)drv["Packed"]) ? "gepackt" : "ungepackt"));
          }
        }
        else if (e.HitTest.ColumnIndex == colDescription.Index)
        {
          DataRowView drv = grdSource.GetDataRowView(e.HitTest.RowIndex);
          if (drv != null)
          {
            // Machine and version lines are left out when their values are null. Literal "\n"
            // sequences in the description become real line breaks.
            e.SetToolTip((drv["MachineName"] == DBNull.Value ? string.Empty : "Computer: " + (string)(drv["MachineName"]) + Environment.NewLine) +
              (drv["AdminVersion"] == DBNull.Value ? string.Empty : "Version: " + (string)(drv["AdminVersion"]) + Environment.NewLine + Environment.NewLine) +
              drv["Description"].ToString().Replace(@"\n", "\n"));
          }
        }
      }
    }
    
		private void chkWarning_CheckedChanged(object sender, EventArgs e)
		{
			RefreshBtnState();
		}
	}
}
