/*
 * Registers a command that runs the wizard to create a SQL Server instance. It takes the instance
 * name as positional parameter 1 and, optionally as parameter 2, whether the service uses the
 * local system account.
 */
using System.ComponentModel;
using RaldaRix.Admin.UI;

namespace RaldaRix.Admin.Commands.Instance
{
  [CommandAttribute("instsqlserv")]
  [Description("Installiert eine neue SQL-Server Instanz")]
  public class CreateCommand : Command
  {
    string sInstanceName;
    bool lUseLocalSystem;

    public override void Run()
    {
      // Tasks are passed in order, so package collection comes before the create task. Both get
      // the same instance name and a false flag.
      Wizard.Run(new CollectPackagesTask(sInstanceName, false), new CreateTask(sInstanceName, false, lUseLocalSystem));
    }

    [Description("Gibt den zu verwendenden Instanznamen an")]
    [CommandParameter(1, Name = "Instanz")]
    public string InstanceName { get { return sInstanceName; } set { sInstanceName = value; } } // prop InstanceName

    [CommandParameter(2, Optional = true)]
    [Description("Bei der Einrichtung des Dienstes das lokale Systemkonto verwenden.")]
    public bool UseLocalSystem { get { return lUseLocalSystem; } set { lUseLocalSystem = value; } } // prop UseLocalSystem
  } // class CreateCommand
}
