/*
 * An action with a Title and a bool-returning AddCommand that takes an owner window.
 */
using System;
using System.Windows.Forms;

namespace RaldaRix.Admin
{
  public interface IAction
  {
    bool AddCommand(IWin32Window oOwner);

    String Title { get; }
  } // interface IAction
} // namespace RaldaRix.Admin
