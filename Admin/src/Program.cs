/*
 * Runs the admin tool's startup. It sets up WinForms exception handling, then stops with a message
 * if Procs.IsAdministrator is false. Otherwise it queues each "command" argument in CommandLoop,
 * or "overview" when none were given, and runs the loop. Errors are shown in an exception box, a
 * wizard cancel ends quietly, and AppEnv.Done runs afterwards.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using ZENVEVO.Controls;
using RaldaRix.Core;
using RaldaRix.Core.Data;
using RaldaRix.Core.Stuff;

#region -- class Program ----------------------------------------------------------

namespace RaldaRix.Admin
{
  #region -- class Program --------------------------------------------------------

  public static class Program
  {
    [STAThread]
    public static void Main()
    {
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);
      // CatchException sends UI-thread exceptions to the ThreadException handler below instead of
      // ending the process.
      Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
      Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);

      if (!Procs.IsAdministrator())
      {
        PUExceptionBox.Show(Properties.Resources.NoAdministrator, Properties.Resources.NoAdministratorExtended);
        // Returning here also skips AppEnv.Done, which is fine because AppEnv was never
        // initialized.
        return;
      }

      try
      {
        // Standardkommandos
        ArgParser.Add("command", 1, Int32.MaxValue, 'c', "cmd");

        // Assembly mit den Kommandos laden
        Assembly.Load(typeof(Global).Assembly.FullName);

        // Init AppEnv
        AppEnv.Init("Admin", "1.1", new AppData(new AppDataAutoSaveFiles(5000)));

        // Fuehre Befehle aus
        foreach (ArgumentValue c in ArgParser.GetValues("command"))
        {
          // The first value is the command name and the rest are its arguments, so values [x, y,
          // z] become AddCommand("x", ["y", "z"]).
          CommandLoop.AddCommand(c.Params[0], c.Params.GetRange(1, c.Params.Count - 1).ToArray());
        }

        // default
        if (CommandLoop.IsEmpty)
          CommandLoop.AddCommand("overview");

        // Lauf Forrest, Lauf
        CommandLoop.Run();
      }
      catch (UI.WizardCancelException)
      {
        // CommandLoop.Exit: the process ends quietly
      }
      catch (Exception e)
      {
        PUExceptionBox.Show(e);
      }

      // Datenbasis beschreiben
      AppEnv.Done();
    } // func Main

    private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
    {
      PUExceptionBox.Show(e.Exception);
    } // proc Application_ThreadException
  } // class Program

  #endregion
}

#endregion
