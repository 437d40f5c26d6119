/*
 * Contract for update extensions: Init, Execute and Finish calls, plus a WizardPanel exposed as
 * FirstPanel.
 */
using RaldaRix.Admin.UI;

namespace RaldaRix.Admin.Commands.Module
{
  public interface IUpdateExtender
  {
    void Init();
    void Execute();
    void Finish();

    WizardPanel FirstPanel { get; }
  } // interface IUpdateExtender
} // namespace RaldaRix.Admin.Commands.Module
