/*
 * Clears the interruption markers of a database instance. Init opens the instance with the schema
 * read state and records whether an admin operation is still marked as running and whether a
 * rollback is pending. Execute then runs one SQL statement for each flag that was found set. Init
 * has to run before Execute, since Instance stays null until then.
 */
using System.Windows.Forms;
using RaldaRix.Admin.Instance;
using RaldaRix.Admin.Properties;
using RaldaRix.Admin.UI;
using RaldaRix.Core.Ctrls;

namespace RaldaRix.Admin.Commands.Instance
{
    #region -- class IgnoreInteruptedActionTask ---------------------------------------

    public class IgnoreInteruptedActionTask : Task, ITaskInit
    {
        public IgnoreInteruptedActionTask(string dataSource)
        {
            DataSource = dataSource;
            InAdminOperation = false;
            RollbackPending = false;
            Instance = null;
        }

        #region -- Properties ---------------------------------------------------------

        private string DataSource { get; set; }
        public override string Name { get { return "Unterbrochenen Vorgang ignorieren"; } }

        public bool InAdminOperation { get; set; }
        public bool RollbackPending { get; set; }

        private ServerInstance Instance { get; set; }

        #endregion

        #region -- Init ---------------------------------------------------------------

        public void Init()
        {
            // Execute later reuses this instance's connection for both reset statements.
            Instance = Wizard.GetInstance(ServiceProvider, DataSource, ServerReadState.Schema, true);

            InAdminOperation = Instance.IsInAdminOperation();
            RollbackPending = Instance.GetRollbackPending();
        }

        #endregion

        #region -- OnExcute -----------------------------------------------------------

        public override void Execute()
        {
            using (CreateProgressBar(Name))
            {
                if (InAdminOperation)
                {
                    // Writes 'false' back to the InAdminOperation configuration value, so this
                    // statement resets only the admin marker.
                    using (var cmd = Instance.Connection.CreateCommand("exec core.dbo.ConfigSet 'InAdminOperation', 'false';"))
                        cmd.ExecuteNonQuery();
                }
                if (RollbackPending)
                {
                    // The rollback reset statement comes from the resources; when both flags are
                    // set, it runs after the admin reset.
                    using (var cmd = Instance.Connection.CreateCommand(Resources.IgnoreRollbackPendingCommand))
                        cmd.ExecuteNonQuery();
                }

            }
        }

        #endregion

        /// <summary>
        /// Quiet mode skips the panel, so the flags are reset without a confirmation page.
        /// </summary>
        public override WizardPanel FirstPanel => IsQuiet ? null : new IgnoreInteruptedActionPanel(this);
    }
    #endregion
}
