/*
 * Validates the global archive and throws a WizardException if it is damaged.
 */
using RaldaRix.Admin.Exceptions;
using RaldaRix.Admin.Properties;
using RaldaRix.Admin.UI;

namespace RaldaRix.Admin.Tasks
{
	public class ArcValidateTask : Task
	{
		public ArcValidateTask(bool showSuccess)
		{
			ShowSuccess = showSuccess;
		} // ctor

		public override void Execute()
		{
			if (!Global.Archive.Validate(true))
				throw new WizardException(Resources.ArchiveDamaged);
			
			// Success is reported by throwing WizardFinishException with a no-errors message
			// rather than by returning.
			if (ShowSuccess)
				throw new WizardFinishException(Resources.KeineFehlerGefunden);
		} // proc Execute

		public override string Name { get { return "Überprüft das lokale Archiv..."; } }

		private bool ShowSuccess { get; set; }
	} // class ArcValidateTask
}
