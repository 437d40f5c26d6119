/*
 * Shows modal Windows Forms message boxes with a caption, button set and icon fixed for each kind:
 * question, information, warning or error. Overloads without a parent pass null, and each kind
 * then goes through the parent-taking Show, which adds Button1 as the default button. The captions
 * are public static fields read on each call, so reassigning one changes every later dialog of
 * that kind.
 */
namespace ZENVEVO.Controls
{
  using System;
  using System.Windows.Forms;

  /// <summary>
  /// Static Helper Classes to display message boxes
  /// </summary>
  public abstract class PUMessageBox
  {
    public static String AskCaption = "Frage";
    public static String MessageCaption = "Meldung";
    public static String WarningCaption = "Warnung";
    public static String ErrorCaption = "Fehler";

    public static DialogResult ShowAsk(string ask)
    {
      return ShowAsk(null, ask);
    }
    public static DialogResult ShowAsk(IWin32Window parent, string ask)
    {
      // With YesNo buttons the returned result is Yes or No.
      return(Show(parent, ask, AskCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question));
    }
    
    public static DialogResult ShowMessage(string message)
    {
      return(ShowMessage(null, message));
    }
    public static DialogResult ShowError(string error)
    {
      return ShowError(null, error);
    }
    public static DialogResult ShowError(IWin32Window parent, string error)
    {
      return(Show(parent, error, ErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error));
    }
    public static DialogResult ShowMessage(IWin32Window parent, string message)
    {
      return(Show(parent, message, MessageCaption, MessageBoxButtons.OK, MessageBoxIcon.Information));
    }
    public static DialogResult Show(string message, string caption, 
      MessageBoxButtons buttons, MessageBoxIcon icon)
    {
      // Unlike the parent-taking overloads, this calls MessageBox.Show directly without naming a
      // default button.
      return MessageBox.Show(null, message, caption, buttons, icon);
    }
    public static DialogResult Show(IWin32Window parent, string message, string caption, 
      MessageBoxButtons buttons, MessageBoxIcon icon)
    {
      // Button1 makes the first button the default, which is OK here or Yes for ShowAsk.
      return Show(parent, message, caption, buttons, icon, MessageBoxDefaultButton.Button1);
    }
    public static DialogResult Show(IWin32Window parent, string message, string caption, 
      MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
    {
      // Every wrapper except the parentless Show ends at this call.
      return MessageBox.Show(parent, message, caption, buttons, icon, defaultButton);
    }
    public static DialogResult ShowWarning(string warning)
    {
      return ShowWarning(null, warning);
    }
    public static DialogResult ShowWarning(IWin32Window parent, string warning)
    {
      return(Show(parent, warning, WarningCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning));
    }
  }
}
