/*
 * Upgrades an existing SQL Server instance through the wizard. The command queues three tasks:
 * collect packages, back up, then upgrade. Init checks the installed version and the platform, and
 * requires a strictly newer "MSSQL64" package from the collect task. It then asks for that package
 * to be updated and stores the local copy when PackagesUpdated fires. Execute unpacks the setup
 * from that copy into a fresh temp folder, runs the upgrade and reinitializes the instance.
 * Execute depends on Init having run and on that event having set LocalPackage.
 */
using System;
using System.IO;
using RaldaRix.Admin.Commands.Backup;
using RaldaRix.Admin.Helper;
using RaldaRix.Admin.Instance;
using RaldaRix.Admin.UI;
using RaldaRix.Core.Stuff;
using RaldaRix.Packages;

namespace RaldaRix.Admin.Commands.Instance
{
  [System.ComponentModel.Description("Führt ein Upgrade auf eine bestehende Instanz aus")]
  [CommandAttribute("ugradesqlserv")]
  public class SqlServerUpgradeCommand : CommandForInstance
  {
    #region -- Ctor/Dtor ----------------------------------------------------------

    public SqlServerUpgradeCommand()
    {
    }

    public SqlServerUpgradeCommand(IServiceProvider serviceProvider, string dataSource)
      : base(dataSource)
    {
      // Kept so the upgrade task can get the same provider for instance lookup and service
      // resolution.
      ServiceProvider = serviceProvider;
    }

    IServiceProvider ServiceProvider { get; set; }

    #endregion

    #region -- Run ----------------------------------------------------------------

    public override void Run()
    {
      Wizard.Run(
        new CollectPackagesTask(DataSource, false),
        new BackupTask(DataSource, "Backup vor Aktualisierung des Sql-Servers", "SqlUpgrade"),
        new SqlServerUpgradeTask(ServiceProvider, DataSource)
        );
    }

    #endregion
  }

  public class SqlServerUpgradeTask : Task, ITaskInit, ILogger
  {
    /// <summary>
    /// Resolved in Init and used by Execute for the instance name and the final reinitialization.
    /// </summary>
    ServerInstance Instance;
    /// <summary>
    /// Assigned only inside the PackagesUpdated handler that Init registers; Execute reads its
    /// Items and Version.
    /// </summary>
    public Package LocalPackage;
    /// <summary>
    /// The root of the temp path's drive plus a 32-hex-digit GUID without dashes, for example C:\
    /// followed by 32 hex characters. It is computed once per task object.
    /// </summary>
    string TempPath = Path.Combine(Path.GetPathRoot(Path.GetTempPath()), Guid.NewGuid().ToString("N"));

    public SqlServerUpgradeTask(IServiceProvider serviceProvider, string dataSource)
    {
      DataSource = dataSource;
      ServiceProvider = serviceProvider;
    }

    public string DataSource { get; private set; }

    public override string Name => $"Installation {DataSource} aktualisieren";

    public void Init()
    {
      // Find instance
      Instance = Wizard.GetInstance(ServiceProvider, DataSource, ServerReadState.Prepared, false);

      // Get current version
      var oldVersion = ServerInstance.LocalInstanceVersion(Instance.Name);
      // A null version means the installed version could not be read, so the upgrade stops before
      // any package work.
      if (oldVersion == null)
        throw new ArgumentException("Version konnte nicht gelesen werden.");


      // Ist die Version zulässig
      if (!IsVersionAllowed(oldVersion))
        throw new WizardException(Properties.Resources.WrongSQLVersion);

      if (Procs.Is64BitWindows == false)
        throw new WizardException(Properties.Resources.NoSQLUpgrade64Bit);

      // Ist package bekannt
      var collectPackagesTask = Wizard.FindTask<CollectPackagesTask>();
      if (collectPackagesTask == null)
        throw new ArgumentNullException("CollectPackagesTask needed");

      // The lookup is by the exact package name "MSSQL64".
      var package = collectPackagesTask.FindByName("MSSQL64");
      if (package == null)
        throw new WizardException(Properties.Resources.NoSQLPackage);

      // Ist das Package von der version her korrekt
      if (package.Version <= oldVersion)
        throw new ArgumentException($"Es wurde geeignetes Aktualisierungspaket gefunden (max {package.Version}).", DataSource);

      // update package
      collectPackagesTask.UpdatePackage(package);
      // The handler re-reads the package after the update and fails if it is gone, so LocalPackage
      // is non-null whenever the handler completes.
      collectPackagesTask.PackagesUpdated += (sender, e) =>
      {
        LocalPackage = collectPackagesTask.FindByName("MSSQL64");
        if (LocalPackage == null)
          throw new ArgumentException("Lokales Paket nicht gefunden.");
      };

      Instance.ChangeFileStream(Log, this);
    } // proc Init

    /// <summary>
    /// Decides by major version. For 11, only build 7001 or higher passes: 11.0.7001 is true, while
    /// 11.0.6000 hits break and returns false. Any 12, 13 or 14 version is accepted. Every other
    /// major, for example 10 or 15, returns false.
    /// </summary>
    public static bool IsVersionAllowed(Version version)
    {
      // versions are from https://de.wikipedia.org/wiki/Microsoft_SQL_Server and https://dbversions.com
      switch (version.Major)
      {
        case 11: // SQLServer2012
          if (version.Build >= 7001)
            return true;
          break;
        case 12: // SQLServer2014 - CU4 Feature Pack SqlLocalDB = 12.0.2402.1
          if (version.Build >= 5000)
            return true;
          return true;
        case 13: // SQLServer2016 - CU4
          return true;
        case 14: // SQLServer2017 - RTM
          return true;
      }

      return false;
    } // func IsVersionAllowed

    public override void Execute()
    {
      // The upgrade is not cancellable once files start being unpacked.
      CanCancel = false;

      // Unpack archiv in the directory TempPath
      using (CreateProgressBar("Entpacke Aktualisierungsdateien..."))
      {

        Directory.CreateDirectory(TempPath);

        PackageItem item = null;
        // Takes the first item whose file name matches exactly and case-sensitively. Without a
        // match there is no setup to run.
        foreach (PackageItem c in LocalPackage.Items)
          if (c.FileName == "SQLEXPR_GER.EXE")
          {
            item = c;
            break;
          }
        if (item == null)
          throw new ArgumentNullException("Sql Server Setup nicht gefunden.");

        SqlServerHelper.UnpackSetupArchiv(TempPath, item, Log);
      }

      // do the upgrade
      var statusText = $"Aktualisiere Microsoft SQL Server auf {LocalPackage.Version}...";
      using (var proxy = CreateProgressBar(statusText))
      {
        // Runs the upgrade from the unpacked files in TempPath and reports progress through the
        // proxy bar.
        SqlServerHelper.UpgradeSQLServer(proxy, Log, Instance.Name, TempPath);
        proxy.StatusText = "Fertigstellen der Aktualisierung...";
        // Re-reads the instance state after the upgrade, so later steps see the new version.
        Instance.ReInitialize(ServerReadState.LocalEndpointConfg);
      }
    } // proc Execute

    public override WizardPanel FirstPanel => new SqlServerUpgradePanel();

    /// <summary>Returns the requested service.</summary>
    /// <param name="serviceType">Type to search for.</param>
    /// <returns>Service or null, if service not exists.</returns>
    public override object GetService(Type serviceType)
    {
      // ILogger requests get the task itself, so LogMsg output goes to the task's Log. All other
      // types go to the injected provider.
      if (serviceType == typeof(ILogger))
        return this;
      return ServiceProvider.GetService(serviceType);
    } // func GetService


    public void LogMsg(LogMsgType fTyp, string sText, params object[] args)
    {
      // The message type is ignored. Text is formatted with args and dropped when no Log is
      // attached.
      Log?.WriteLine(sText, args);
    }

  } // class SqlServerUpgradeTask
}
