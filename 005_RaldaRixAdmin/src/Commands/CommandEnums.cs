using System;

namespace RaldaRix.Admin.Commands
{
  public enum AdminClientCommand
  {
    Add,
    Update,
    Sync
  } // enum AdminClientCommand

  /// <summary>
  /// Restart is the combination of Start and Stop, so a Restart value also tests true for each of
  /// them.
  /// </summary>
  [Flags]
  public enum ServiceOperation
  {
    Start = 1,
    Stop = 2,
    Restart = Start | Stop,
    StopAll = 4 | Stop
  } // enum ServiceOperation
} // namespace RaldaRix.Admin.Commands
