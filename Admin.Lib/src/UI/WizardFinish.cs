/*
 * Shows the summary text of a successful run in a read-only box, with nothing selected.
 */
using RaldaRix.Core;
using RaldaRix.Core.Stuff;

namespace RaldaRix.Admin.UI
{
	partial class WizardFinish : WizardPanel
    {
        public WizardFinish(string sFinishText)
        {
            InitializeComponent();
            txt.Text = sFinishText;
            txt.Select(0, 0);
        }
    }
}
