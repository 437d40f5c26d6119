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
    // CheckTask: stops the service with all that depend on it and starts it alone again, so that
    // the system databases are changed with no other connection (the dependents stay stopped)
    StopAll = 4 | Restart
  } // enum ServiceOperation
} // namespace RaldaRix.Admin.Commands
