/*
 * Wizard page that shows and edits the networking settings of a NetworkingTask. OnInit copies the
 * task's enable flag, port and optional SQL Browser state into the controls, and Accept writes
 * them back after checking the port range. A task port of 0 stands for no fixed port. When the SQL
 * Browser choice differs from the task's state, Accept hands a ServiceTask to the wizard next to
 * this task to start or stop the SQLBrowser service.
 */
using System;
using System.Windows.Forms;

using ZENVEVO.Controls;

namespace RaldaRix.Admin.Commands.Instance
{
	public partial class NetworkingPanel : RaldaRix.Admin.UI.WizardPanel
	{
		public NetworkingPanel()
		{
			InitializeComponent();

			txtNetworkPort.Text = Admin.Properties.Resources.txtNetworkingPanel;
		} // ctor

		protected override void OnInit()
		{
			base.OnInit();

			var task = (Instance.NetworkingTask)base.Task;
			chkNetworkingEnabled.Checked = task.Enable;
			// Only a non-zero port ticks the fixed-port box; the text box still shows the value,
			// e.g. "0".
			chkNetworkPort.Checked = task.Port != 0;

			txtPort.Text = task.Port.ToString();
			// SqlBrowser is nullable; null hides the check box, and Accept then queues no service
			// task.
			chkSqlBrowser.Visible = task.SqlBrowser.HasValue;
			if (chkSqlBrowser.Visible)
				chkSqlBrowser.Checked = task.SqlBrowser.Value;
		} // proc OnInit

		private void CheckBox_CheckedChanged(object sender, EventArgs e)
		{
			// Shared handler for both check boxes: the port box is usable only with networking on,
			// and the port field only when both boxes are ticked.
			chkNetworkPort.Enabled = chkNetworkingEnabled.Checked;
			// this line is intended to whipe the cursor in text edit.
			txtPort.Enabled = false;
			txtPort.Enabled = chkNetworkingEnabled.Checked && chkNetworkPort.Checked;
		} // event CheckBox_CheckedChanged

		public override bool Accept()
		{
			var task = (Instance.NetworkingTask)base.Task;

			task.Enable = chkNetworkingEnabled.Checked;
			if (chkNetworkPort.Checked)
			{
				// E.g. 70000 fails the range test, shows the message and returns false without
				// base.Accept; task.Enable has already been written by then.
				int iPort = txtPort.TextAsInt;
				if (iPort < 1 || iPort > 65535)
				{
					PUMessageBox.ShowMessage(this, "Port muss zwischen 1 und 65535 liegen.");
					return false;
				}
				task.Port = iPort;
			}
			else
				task.Port = 0;

			if (chkSqlBrowser.Visible)
			{
				// Only a change from the loaded state queues a service task, e.g. loaded true and
				// now unticked gives Stop; updating task.SqlBrowser below keeps a second Accept
				// with the same choice from queuing another.
				if (chkSqlBrowser.Checked != task.SqlBrowser || !task.SqlBrowser.HasValue)
				{
					var service = new ServiceTask("SQLBrowser", chkSqlBrowser.Checked ? ServiceOperation.Start : ServiceOperation.Stop);
					// The service task is initialised before it joins the wizard's tasks.
					service.Init();
					base.Task.Wizard.InsertTask(base.Task, service);

					task.SqlBrowser = chkSqlBrowser.Checked;
				}
			}

			return base.Accept();
		} // func Accept
	}
}
