namespace PU.Utils.OnlineSupport
{
  using System;
  using System.Diagnostics;
  using System.IO;
  using System.Windows.Forms;
  using ZENVEVO.Controls;

  /// <summary>
  /// Starts the remote-support program (OnlineSupport.exe), with which the support can see and work on this
  /// computer: the one beside the calling program, else the one on the PATH.
  /// </summary>
  public static class OnlineSupportHelper
  {
    public const string ProgramName = "OnlineSupport.exe";

    /// <param name="owner">Window over which a failure is shown.</param>
    /// <param name="programLocation">Path of the calling program; its folder is searched first.</param>
    public static void OnOnlineSupport(Form owner, string programLocation)
    {
      string local = String.IsNullOrEmpty(programLocation) ? null : Path.Combine(Path.GetDirectoryName(programLocation), ProgramName);
      try
      {
        Process.Start(new ProcessStartInfo(local != null && File.Exists(local) ? local : ProgramName) { UseShellExecute = false }).Dispose();
      }
      catch (Exception e)
      {
        PUExceptionBox.Show(owner, "Das Programm für den Online-Support konnte nicht gestartet werden.", e);
      }
    }
  }
}
