/*
 * A "restore" command that runs, as one wizard sequence, an optional backup named "BeforeRestore"
 * followed by the restore of the chosen backup. If the wizard succeeds and updates were requested,
 * it runs UpdateCommand. In quiet mode this happens directly; otherwise it first compares the
 * program's file version with the versions stored in the module and core databases. It also serves
 * as service provider handing out the global log.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using RaldaRix.Admin.Instance;
using RaldaRix.Admin.UI;
using ZENVEVO.Controls;
using RaldaRix.Core.Stuff;
using RaldaRix.Admin.Commands.Module;

namespace RaldaRix.Admin.Commands.Backup
{
  [Description("Stellt einen früheren Zustand einer Installation wieder her. Die Installation sollte dazu existent und gültig sein.")]
  [Command("restore")]
  public class RestoreCommand : CommandForInstance, IServiceProvider
  {
    private string sBackupName = null;

    private bool lAddUpdate;
    private bool lBackupBeforeRestore;

    /// <summary>
    /// All flags stay false, so Run only restores; BackupName comes from the command line.
    /// </summary>
    public RestoreCommand()
    {
    } // ctor

    /// <summary>This constructor is used by visual wizards.</summary>
    public RestoreCommand(string sDataSource, bool lAddUpdate, bool lBackupBeforeRestore)
      : base(sDataSource)
    {
      this.lAddUpdate = lAddUpdate;
      this.lBackupBeforeRestore = lBackupBeforeRestore;
    } // ctor

    /// <summary>
    /// Restores the named backup with no backup beforehand and no module update.
    /// </summary>
    public RestoreCommand(string sDataSource, string sBackupName)
      : base(sDataSource)
    {
      this.lAddUpdate = false;
      this.sBackupName = sBackupName;
    } // ctor

    public override void Run()
    {
      List<Task> taskList = new List<Task>();

      // Backup before restore
      if (lBackupBeforeRestore)
      {
        // The backup is skipped only when the program runs internally and the nobackup argument
        // exists.
        if (!Global.IsIntern || !ArgParser.ExistsValue("nobackup"))
          taskList.Add(new BackupTask(DataSource, String.Format("Backup vor Wiederherstellung von {0}.", DateTime.Now), "BeforeRestore"));
      } // if

      // restore backup
      taskList.Add(new RestoreTask(DataSource, sBackupName));

      // Wizard.Run reports success; updates happen only then and only when requested.
      if (Wizard.Run(taskList.ToArray()) && lAddUpdate)
      {
        // update all modules only in quiet mode
        if (Global.IsQuietMode)
        {
          new UpdateCommand(DataSource).Run();
        }
        // ask to update the modules for newer versions, or if they does not exists
        else
        {
          Version verOldModuleVersion = new Version("0.0.0.0");
          Version verLastDbVersion = new Version("0.0.0.0");
          // Passes this command as service provider, so the instance can reach the log through
          // GetService.
          using (var si = new ServerInstance(this, DataSource, null, ServerReadState.Connection))
          {
            using (var cmd = si.Connection.CreateCommand("select value from module.sys.extended_properties where class = 0 and name = 'Version'"))
            {
              // ExecuteScalar returns null when the property is missing; the version
              // then stays at 0.0.0.0.
              string sModuleVersion = cmd.ExecuteScalar() as string;
              if (sModuleVersion != null)
                verOldModuleVersion = new Version(sModuleVersion);
            }

            using (var cmd = si.Connection.CreateCommand("select value from core.sys.extended_properties where class = 0 and name = 'Version'"))
            {
              verLastDbVersion = new Version((string)cmd.ExecuteScalar());
            }

						// The program version comes from the file version attribute of the
						// assembly holding Global.
						AssemblyFileVersionAttribute aProg = (AssemblyFileVersionAttribute)Attribute.GetCustomAttribute(typeof(Global).Assembly, typeof(AssemblyFileVersionAttribute));
						// Update a new version
						Version verAppVersion = new Version(aProg.Version);
            if (verAppVersion > verOldModuleVersion || verAppVersion > verLastDbVersion)
            {
              // Only internal runs ask; otherwise the update runs without a question.
              if (!Global.IsIntern || PUMessageBox.ShowAsk(Properties.Resources.AskForUpdateModules) == DialogResult.Yes)
              {
                new UpdateCommand(DataSource).Run();
              }
            }
          }
        }
      }
    } // proc Run

    [CommandParameter(1001)]
    [Description("Dateiname eines Backups oder ein Backupname in der Installation.")]
    public string BackupName
    {
      get { return sBackupName; }
      set { sBackupName = value; }
    } // prop BackupName

    #region -- GetService ---------------------------------------------

    public object GetService(Type serviceType)
    {
      // Any other service type yields null.
      if (serviceType == typeof(LogFile))
        return Global.Log;
      else
        return null;

    } // func GetService

    #endregion
  } // class RestoreCommand
} // namespace RaldaRix.Admin.Commands.Backup
