/*
 * Contract for remove extensions: Init, Execute and Finish calls, plus a WizardPanel exposed as
 * FirstPanel.
 */
using RaldaRix.Admin.UI;

namespace RaldaRix.Admin.Commands.Module
{
  public interface IRemoveExtender
  {
    void Init();
    void Execute();
    void Finish();

    WizardPanel FirstPanel { get; }
  } // interface IRemoveExtender
} // namespace RaldaRix.Admin.Commands.Module
