/*
 * Contract for install extensions: Init, Execute and Finish calls, plus a WizardPanel exposed as
 * FirstPanel.
 */
using RaldaRix.Admin.UI;

namespace RaldaRix.Admin.Commands.Module
{
  public interface IInstallExtender
  {
    void Init();
    void Execute();
    void Finish();

    WizardPanel FirstPanel { get; }
  } // interface IInstallExtender
} // namespace RaldaRix.Admin.Commands.Module
