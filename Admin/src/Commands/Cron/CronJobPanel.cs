/*
 * Wizard page for CronJobTask that shows the job read-only, prefills the active state and the
 * start time, and writes the user's choice back into Task.Time in Accept.
 */
using System;
using System.Data.Common;
using System.Windows.Forms;

using ZENVEVO.Controls;
using RaldaRix.Admin.UI;

namespace RaldaRix.Admin.Commands.Cron
{
	public partial class CronJobPanel : WizardPanel
	{
		public CronJobPanel()
		{
			InitializeComponent();

			// Binding Enabled to Checked makes the time box editable only while the job is marked
			// active.
			txtTime.DataBindings.Add( "Enabled", chkActive, "Checked", false );
		} // ctor

		protected override void OnInit()
		{
			base.OnInit();

			txtName.Text = Task.CronName;
			txtDescription.Text = Task.CronDescription;

			// A barrier already stored in the database takes priority over the time passed on the
			// command line.
			if (Task.CurrentTime != null)
			{
				chkActive.Checked = true;
				txtTime.Text = Task.CurrentTime.Value.ToLongTimeString();
			}
			else
			{
				chkActive.Checked = false;
				txtTime.Text = Task.Time != null ? Task.Time.Value.ToLongTimeString() : "";
			}
		} // proc OnInit

		public override bool Accept()
		{
			if (chkActive.Checked)
			{
				try
				{
					// Example: "03:15" gives today at 03:15, and "1.03:15" gives tomorrow at
					// 03:15.
					Task.Time = DateTime.Today.Add( TimeSpan.Parse( txtTime.Text ) );
				}
				catch (FormatException)
				{
					PUMessageBox.ShowMessage(this, "Zeit ist ungültig.");
					// Returning false keeps the wizard on this page so the user can correct the
					// entry.
					return false;
				}
				catch (OverflowException)
				{
					PUMessageBox.ShowMessage(this, "Zeit ist ungültig.");
					return false;
				}
			}
			else
				Task.Time = null;
			
			return true;
		} // func Accept

		public CronJobTask Task { get { return (CronJobTask)base.Task; } }
	} // class CronJobPanel
}
