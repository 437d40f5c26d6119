/*
 * Wizard page for an interrupted operation: it lists one row for each interruption flag that its
 * task read from the instance, and it links to the administrator log so the user can check when
 * the interruption happened.
 */
using System.Windows.Forms;
using RaldaRix.Admin.Instance;
using RaldaRix.Admin.Properties;
using RaldaRix.Admin.UI;

namespace RaldaRix.Admin.Commands.Instance
{
    #region -- class IgnoreInteruptedActionPanel --------------------------------------

    public partial class IgnoreInteruptedActionPanel : WizardPanel
    {
        public IgnoreInteruptedActionPanel(IgnoreInteruptedActionTask task)
        {
            // Task is stored before InitializeComponent, so it is already set when the
            // designer-wired Load handler reads it.
            Task = task;

            InitializeComponent();
        }

        private IgnoreInteruptedActionTask Task { get; set; }

        private void IgnoreInteruptedActionPanel_Load(object sender, System.EventArgs e)
        {
            DataToWindow();
        }

        private void DataToWindow()
        {
            // The list is cleared first so a repeated load does not duplicate rows; with both
            // flags false the list stays empty.
            listView1.Items.Clear();

            if (Task.RollbackPending)
            {
                var itm = new ListViewItem(Resources.RollbackPendingReason);

                itm.ImageIndex = 0;
                listView1.Items.Add(itm);
            }
            if (Task.InAdminOperation)
            {
                var itm = new ListViewItem(Resources.InAdminOperationReason);

                itm.ImageIndex = 0;
                listView1.Items.Add(itm);
            }
        }

        private void logLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            LogViewWindow.ShowLog(this, Global.LogFileName, "lanvotro Administrator");
        }
    }
    #endregion
}
