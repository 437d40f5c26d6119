/*
 * Wizard page where the user picks the data, log and backup directories that a CheckTask stores.
 * OnInit copies the task's current paths into the three fields. Accept checks the paths, creates
 * missing folders after asking, and confirms use of non-empty data or log folders. Only then does
 * it write full paths and a summary back to the task. CheckDirectory is also callable from
 * elsewhere in the assembly.
 */
using System;
using System.Windows.Forms;
using Utils.FileFolder;

namespace RaldaRix.Admin.Commands.Instance
{
  public partial class SystemPathPanel : UI.WizardPanel
  {
    CheckTask oTask;

    public SystemPathPanel()
    {
      InitializeComponent();
    }
    protected override void OnInit()
    {
      base.OnInit();

      // The page assumes its task is a CheckTask; any other task type makes this cast throw.
      this.oTask = (CheckTask)Task;

      txtDataPath.Text = this.oTask.DatabasePath;
      txtLogPath.Text = this.oTask.LogPath;
      txtBackupPath.Text = this.oTask.BackupPath;
    } // proc OnInit

    internal static bool CheckDirectory(System.Windows.Forms.IWin32Window oOwner, System.IO.DirectoryInfo di, bool lQuiet, bool lCheckEmpty)
    {
      return CheckDirectory(oOwner, di, lQuiet, lCheckEmpty, true);
    } // func CheckDirectory

    /// <summary>
    /// A missing directory is created when quiet or when the user answers Yes; otherwise the method
    /// returns false. An existing directory fails when lCheckEmpty is set and it holds any file or
    /// subfolder, with an optional warning. Network-service access is granted only on the true
    /// path.
    /// </summary>
    internal static bool CheckDirectory(System.Windows.Forms.IWin32Window oOwner, System.IO.DirectoryInfo di, bool lQuiet, bool lCheckEmpty, bool doWarn)
    {
      if (!di.Exists)
      {
        if (lQuiet || ZENVEVO.Controls.PUMessageBox.ShowAsk(oOwner, String.Format(Properties.Resources.AskDirectoryCreate, di.FullName)) == DialogResult.Yes)
          di.Create();
        else
          return false;
      }
      else if (lCheckEmpty && di.GetFiles().Length + di.GetDirectories().Length > 0)
      {
        if (doWarn)
          ZENVEVO.Controls.PUMessageBox.ShowWarning(oOwner, String.Format(Properties.Resources.DirectoryNotEmpty, di.FullName));
        return false;
      }

      DirectoryUtils.AllowNetworkService(di.FullName);
      return true;
    } // func CheckDirectory

    public override bool Accept()
    {
      // With all three fields empty, the page accepts without validating or changing the task's
      // paths.
      if (String.IsNullOrEmpty(txtDataPath.Text) && String.IsNullOrEmpty(txtLogPath.Text) && String.IsNullOrEmpty(txtBackupPath.Text))
        return base.Accept();

      // An invalid or empty path makes the DirectoryInfo constructor throw, so the catch below
      // shows the error and keeps the page open.
      try
      {
        var di = new System.IO.DirectoryInfo(txtDataPath.Text);
        var log = new System.IO.DirectoryInfo(txtLogPath.Text);
        var backup = new System.IO.DirectoryInfo(txtBackupPath.Text);

        // The backup folder may not equal the log or data folder; this compares full paths
        // case-insensitively. The data and log folders may be the same.
        if (String.Compare(backup.FullName, log.FullName, true) == 0 || String.Compare(backup.FullName, di.FullName, true) == 0)
        {
          ZENVEVO.Controls.PUMessageBox.ShowWarning(this, Properties.Resources.BackuppathSameAsDataPath);
          return false;
        }

        if (!CheckDirectory(this, di, false, true, false))
        {
          // CheckDirectory returned false either because the user declined to create the folder
          // (it still doesn't exist) or because the folder is not empty. In the second case the
          // user must confirm; the default button is No.
          if (!di.Exists || ZENVEVO.Controls.PUMessageBox.Show(this, String.Format(Properties.Resources.AskReallyInstallInExistingDirectory, di.FullName),
            Properties.Resources.Frage, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.No
          )
            return false;
          // Access is granted here because CheckDirectory skips this step when it rejects a
          // non-empty folder.
          DirectoryUtils.AllowNetworkService(di.FullName);
        }

        if (!CheckDirectory(this, log, false, true, false))
        {
          if (!log.Exists || ZENVEVO.Controls.PUMessageBox.Show(this, String.Format(Properties.Resources.AskReallyInstallInExistingDirectory, log.FullName),
            Properties.Resources.Frage, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.No
          )
            return false;
          DirectoryUtils.AllowNetworkService(log.FullName);
        }

        // The backup folder may already contain files; only its existence is enforced, with the
        // default warning behaviour.
        if (!CheckDirectory(this, backup, false, false))
          return false;

        oTask.DatabasePath = di.FullName;
        oTask.LogPath = log.FullName;
        oTask.BackupPath = backup.FullName;
        // The summary shows the raw field text, while the task receives the normalized full paths.
        Task.Summary = new string[]
        {
          "Lege die Systemdatenbanken an. Folgende Pfade werden verwendet.",
          "Daten: " + txtDataPath.Text,
          "Log: " + txtLogPath.Text,
          "Backup: " + txtBackupPath.Text
        };
        return base.Accept();
      }
      catch (Exception e)
      {
        ZENVEVO.Controls.PUExceptionBox.Show(this, "Überprüfung der Pfade fehlgeschlagen.", e);
        return false;
      }
    } // prc Accept

    void Dir_CommandClick(object sender, EventArgs e)
    {
      // Runs only for TextBox senders. The field's Tag becomes the dialog description, and the
      // text is replaced only when the user confirms with OK.
      if (sender is TextBox c)
      {
        dirOpen.Description = (string)c.Tag;
        dirOpen.SelectedPath = c.Text;
        if (dirOpen.ShowDialog(this) == DialogResult.OK)
          c.Text = dirOpen.SelectedPath;
      }
    } // prc Dir_CommandClick
  } // class SystemPathPanel
}
