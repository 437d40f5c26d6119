/*
 * Enumerations for server instances: the kinds of login, the actions on a module, and a flags set
 * naming which parts of a server to read. Many members are aliases with the same value, so they
 * compare equal and cannot be told apart once stored.
 */
using System;

namespace RaldaRix.Admin.Instance
{
  public enum LoginType
  {
    StdPassword,
    Integrated,
    UserPassword,
    /// <summary>
    /// Sql and SecuredSql both equal UserPassword, so either one stored reads back as UserPassword.
    /// </summary>
    Sql = UserPassword,
    SecuredSql = UserPassword,
    WindowsUser = Integrated,
    InstallAccount = StdPassword
  } // enum LoginType

  public enum ModulAction
  {
    None,
    Install,
    Update,
    Remove,
    Deinstall = Remove,
    Create = Install,
    Keep = None, // an installed module without an action stays
    KeepUpdate = Update
  } // enum ModulAction

  /// <summary>
  /// All covers the four bits 1 to 8, while NewInstance (16) and OwnConnection (32) lie outside it.
  /// A check against All therefore never includes them, and Write equals OwnConnection alone.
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
    OwnConnection = 32,
    // Namen der Aufrufer für die Teile, die sie lesen
    State = All,
    Prepared = All,
    Engine = Connection | Service,
    /// <summary>
    /// Registry and Setup share the value 10 (2 | 8), so they are the same request.
    /// </summary>
    Registry = Service | Network,
    Setup = Service | Network,
    LocalEndpointConfg = Network,
    Schema = Connection,
    Content = Connection,
    Core = Connection,
    Connect = Connection,
    MasterDatabase = Connection,
    Form = Connection,
    ModulInstalled = Connection,
    Primaries = Connection,
    Secondaries = Connection,
    Standbys = Connection,
    Write = OwnConnection
  } // enum ServerReadState
} // namespace RaldaRix.Admin.Instance
