using System;

namespace RaldaRix.Admin.Instance
{
  public enum LoginType
  {
    StdPassword,
    Integrated,
    UserPassword
  } // enum LoginType

  public enum ModulAction
  {
    None,
    Install,
    Update,
    Remove
  } // enum ModulAction

  /// <summary>
  /// Read flags combine; All covers the four read steps only, not NewInstance or OwnConnection.
  /// </summary>
  [Flags]
  public enum ServerReadState
  {
    None = 0,
    Connection = 1,
    Service = 2,
    Configuration = 4,
    Network = 8,
    All = Connection | Service | Configuration | Network,
    NewInstance = 16,
    OwnConnection = 32
  } // enum ServerReadState
} // namespace RaldaRix.Admin.Instance
