using System;
using System.Windows.Forms;
using ZENVEVO.Controls;
using RaldaRix.Admin.UI;
using RaldaRix.Core.Ctrls;

namespace RaldaRix.Admin.Commands.Backup
{
	#region -- class BackupPanel ------------------------------------------------------

	/// <summary>
	/// Fragt das Ziel des Backups ab: ein Name (ohne Punkt und \) legt das Backup im
	/// Backupverzeichnis des Servers ab, eine Datei wird danach dorthin kopiert.
	/// </summary>
	public class BackupPanel : WizardPanel
	{
		private readonly BackupTask task;
		private TwTextBox txtTarget = new TwTextBox();

		public BackupPanel(BackupTask task)
		{
			this.task = task;
			Title = "Backup erstellen";

			TwLabel lblTarget = new TwLabel();
			lblTarget.Text = "Name des Backups im Backupverzeichnis des Servers, oder die Datei, in die das Backup geschrieben wird:";
			lblTarget.SetBounds(12, 12, 469, 30);
			txtTarget.SetBounds(12, 48, 439, 20);
			txtTarget.Text = "Backup_" + DateTime.Now.ToString("yyyyMMdd_HHmmss");
			Button cmdBrowse = new Button();
			cmdBrowse.Text = "...";
			cmdBrowse.SetBounds(457, 47, 24, 22);
			cmdBrowse.Click += (sender, e) => Browse();
			Controls.AddRange(new Control[] { lblTarget, txtTarget, cmdBrowse });
		} // ctor

		protected override void OnInit()
		{
			base.OnInit();
			SubTitle = task.Name;
		} // proc OnInit

		private void Browse()
		{
			using (SaveFileDialog dlg = new SaveFileDialog())
			{
				dlg.DefaultExt = task.Extension;
				dlg.Filter = String.Format("Backup (*.{0})|*.{0}", task.Extension);
				if (dlg.ShowDialog(this) == DialogResult.OK)
					txtTarget.Text = dlg.FileName;
			}
		} // proc Browse

		public override bool Accept()
		{
			if (txtTarget.Text.Trim().Length == 0)
			{
				PUMessageBox.ShowMessage(this, "Bitte geben Sie das Ziel des Backups an.");
				return false;
			}
			task.TargetFile = txtTarget.Text.Trim();
			return base.Accept();
		} // func Accept
	} // class BackupPanel

	#endregion
}
