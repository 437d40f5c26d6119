/*
 * Runs administrative operations as tasks: commands hand tasks to a wizard, and tasks look up the
 * wizard, UI, log and progress services through a chain of service providers. One task starts a
 * client executable whose arguments depend on the chosen action and on whether a named mutex
 * already exists. The service wrapper stops, starts, restarts, installs and uninstalls Windows
 * services. When a normal stop fails, it saves the recovery settings through WMI and sc.exe, turns
 * them off, kills the service process and then writes the settings back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using System.Configuration.Install;
using System.Reflection;
using System.ComponentModel;
using System.ServiceProcess;
using System.Collections.Specialized;
using System.IO;
using System.Management;           // <-- For WMI
using System.Security.AccessControl;
using System.Text.RegularExpressions;
using System.Threading;
using RaldaRix.Core.Stuff;
using RaldaRix.Admin.UI;
using RaldaRix.Packages;
using RaldaRix.Admin.Properties;
using RaldaRix.Admin.Instance;
using RaldaRix.Admin.Tasks;

namespace RaldaRix.Admin.Commands
{
  #region -- ArcUpdate ----------------------------------------------------------

  /// <summary>
  /// Run builds two tasks in order, so packages are collected from DataSource before the update
  /// task receives the Packages value read at that moment.
  /// </summary>
  [Description("Aktualisiert die angegebenen Pakete.")]
  [Command("arcupd")]
  public class ArcUpdateCommand : ArcCommand
  {
    public ArcUpdateCommand()
    {
    }

    public ArcUpdateCommand(string dataSource)
    {
      this.DataSource = dataSource;
    }

    public override void Run()
    {
      // The collect task gets the data source and false, and its result feeds the update task that
      // follows it in the wizard sequence.
      Wizard.Run(
        new CollectPackagesTask(DataSource, false),
        new ArcUpdateTask(Packages)
      );
    }

    /// <summary>
    /// Required first positional parameter, so a command line without it is not expected to reach
    /// Run.
    /// </summary>
    [CommandParameter(1, Optional = false), Description("Datenbankinstanz, aus deren Quellen aktualisiert wird.")]
    public string DataSource { get; set; }
  } // class ArcUpdateCommand

  [Command("arcval")]
  [Description("Überpüft das lokale Archiv auf fehlhafte oder ungültige Inhalte. Details der Überprüfung werden ins Log geschrieben")]
  public class ArcValidateCommand : Command
  {
    /// <summary>
    /// Optional first parameter; if it is never assigned it keeps the bool default false.
    /// </summary>
    [CommandParameter(1, Optional = true)]
    public bool ShowSuccess { get; set; }

    public override void Run()
    {
      Wizard.Run(new ArcValidateTask(ShowSuccess));
    }
  } // class ArcValidateCommand

  #endregion
}

namespace RaldaRix.Admin.UI
{
  #region -- Task ---------------------------------------------------------------

  /// <summary>
  /// Base class for wizard steps, which also act as service providers: a request is answered by the
  /// task itself when its type fits, and otherwise passed to ServiceProvider. Next and Child link
  /// tasks into sequences and nested groups.
  /// </summary>
  public abstract class Task : IServiceProvider
  {
    private Task oNext;
    private Task oChild;
    private IServiceProvider sp;
    private LogFile oLog;
    private IWizard oWizard;
    private IWizardUI oWizardUI;
    private string[] asSummary;
    private string[] asFinishSummary;

    protected Task()
    {
    }

    public abstract void Execute();

    public abstract string Name { get; }

    public virtual WizardPanel FirstPanel { get { return null; } }
    public virtual string[] Summary { get { return asSummary; } set { asSummary = value; } }
    public virtual string[] SummaryFinish { get { return asFinishSummary; } set { asFinishSummary = value; } }

    /// <summary>
    /// Reads a process-wide flag, so every task reports the same quiet state.
    /// </summary>
    public bool IsQuiet { get { return Global.IsQuietMode; } }

    /// <summary>
    /// Because of the Conditional attribute, calls to this method are dropped outside DEBUG builds,
    /// so the null check on sp only runs in debug builds.
    /// </summary>
    [Conditional("DEBUG")]
    private void CheckSP()
    {
      if (sp == null)
        throw new ArgumentNullException("ServiceProvider");
    }

    /// <summary>
    /// Asking any task for typeof(Task) or IServiceProvider returns the task itself, because
    /// IsAssignableFrom is true for its own base types. Other types go to the provider, and the
    /// result is null when no provider is set.
    /// </summary>
    public virtual object GetService(Type serviceType)
    {
      if (serviceType.IsAssignableFrom(GetType()))
        return this;
      if (ServiceProvider != null)
        return ServiceProvider.GetService(serviceType);
      return null;
    }

    public ProgressBarProxy CreateProgressBar(string sInitialStatusText)
    {
      // Passes -1 for both bounds.
      return CreateProgressBar(sInitialStatusText, -1, -1);
    }

    /// <summary>
    /// The lookup starts at this task, so a progress provider can come from the task or from its
    /// provider chain. With no provider the proxy wraps null, so callers never need a null check.
    /// </summary>
    public ProgressBarProxy CreateProgressBar(string sInitialStatusText, int iMin, int iMax)
    {
      var provider = Procs.GetService<IProgressProvider>(this);
      if (provider == null)
        return new ProgressBarProxy(null);
      return new ProgressBarProxy(provider.Create(sInitialStatusText, iMin, iMax));
    }

    public IServiceProvider ServiceProvider { get { return sp; } set { sp = value; } }

    /// <summary>
    /// Both accessors lock on the task instance around WizardUI.CanCancel; if no IWizardUI service
    /// resolves, the access throws NullReferenceException.
    /// </summary>
    public bool CanCancel
    {
      get
      {
        lock (this)
          return WizardUI.CanCancel;
      }
      set
      {
        lock (this)
          WizardUI.CanCancel = value;
      }
    }

    /// <summary>
    /// The result is cached only once it is non-null; a null lookup leaves the field empty and is
    /// retried on the next access. WizardUI and Log work the same way.
    /// </summary>
    public IWizard Wizard
    {
      get
      {
        if (oWizard == null)
          oWizard = Procs.GetService<IWizard>(this);
        return oWizard;
      }
    }

    public IWizardUI WizardUI
    {
      get
      {
        if (oWizardUI == null)
          oWizardUI = Procs.GetService<IWizardUI>(this);
        return oWizardUI;
      }
    }

    public LogFile Log
    {
      get
      {
        if (oLog == null)
          oLog = Procs.GetService<LogFile>(this);
        return oLog;
      }
    }

    internal Task Next { get { return oNext; } set { oNext = value; } }
    internal Task Child { get { return oChild; } set { oChild = value; } }
  } // class Task

  #endregion
}

namespace RaldaRix.Admin.Tasks
{
  #region -- ArcTask ------------------------------------------------------------

  /// <summary>
  /// A null array is rejected with ArgumentException. An array holding only "*" is stored as null,
  /// so derived tasks receive null for that wildcard, not a list with a star.
  /// </summary>
  public abstract class ArcTask : Task
  {
    public ArcTask(string[] packages)
    {
      if (packages == null)
        throw new ArgumentException(Resources.EsWurdenKeinePaketeAngegeben);
      if (packages.Length == 1 && packages[0] == "*")
        packages = null;
      this.Packages = packages;
    }

    protected string[] Packages { get; private set; }
    /// <summary>
    /// Fetched from the global archive on first use and cached after a non-null read.
    /// </summary>
    protected Archive Arc { get { if (arc == null) arc = Global.Archive; return arc; } }
    private Archive arc = null;
  } // class ArcTask

  #endregion
}

namespace RaldaRix.Admin.Commands
{
  #region -- AdminClientTask ----------------------------------------------------

  /// <summary>
  /// Starts the client executable found next to this assembly to add or update an instance. The
  /// constructor is private, so CreateClientTask is the only way to create one.
  /// </summary>
  public class AdminClientTask : Task
  {
    /// <summary>
    /// Name of a named mutex; the task only checks whether it exists.
    /// </summary>
    private const string ADMIN_CLIENT_MUTEX_GUID = "ADM_CLIENT_2D4BCD09A44347B28977DE3080BD5210";

    private AdminClientTask(string dataSource, string processName, AdminClientCommand command)
    {
      this.DataSource = dataSource;
      this.ProcessName = processName;
      this.Command = command;
    }

    public override void Execute()
    {
      // Resolves the instance for DataSource; its login type, password, data source and name build
      // the client arguments below.
      var instance = Wizard.GetInstance(this.ServiceProvider, this.DataSource, ServerReadState.Connection, true);

      // args for Admin.Client.exe
      string pArgs;
      // pSecret stays null unless a password is encrypted; the log line uses it to mask the secret
      // with *** in the written arguments.
      string pSecret = null;
      // Add with a user/password login yields "--add <datasource> Password <encrypted>". Add with
      // any other login yields "--add <datasource>". Update passes the instance Name, not its data
      // source. Any other command starts with empty arguments.
      switch (this.Command)
      {
        case AdminClientCommand.Add:
          if (instance.LoginType == LoginType.UserPassword)
          {
            pSecret = Strs.EncryptString(instance.Password);
            pArgs = "--add " + instance.DataSource + " Password " + pSecret;
          }
          else
            pArgs = "--add " + instance.DataSource;
          break;

        case AdminClientCommand.Update:
          pArgs = "--update " + instance.Name;
          break;

        default:
          pArgs = String.Empty;
          break;
      }

      try
      {
        // The handle is closed at once because only the mutex's existence matters. If it opens, "
        // --min" is appended. If no such mutex exists, WaitHandleCannotBeOpenedException leads to
        // " --close". Any other failure, such as denied access, is treated as if the mutex exists.
        Mutex.OpenExisting(ADMIN_CLIENT_MUTEX_GUID, MutexRights.Synchronize).Close();
        pArgs += " --min";
      }
      catch (WaitHandleCannotBeOpenedException)
      {
        pArgs += " --close";
      }
      catch (Exception)
      {
        pArgs += " --min";
      }

      // start admin.client
      Log.WriteLine("Append Instance to Client: {0} {1}", this.ProcessName, String.IsNullOrEmpty(pSecret) ? pArgs : pArgs.Replace(pSecret, "***"));
      // Dispose releases only the Process object; the task does not wait for the started client or
      // check its exit code.
      Process.Start(this.ProcessName, pArgs).Dispose();
    }

    /// <summary>
    /// Display text depends on Command; a value that is neither Add nor Update shows a placeholder.
    /// </summary>
    public override string Name
    {
      get
      {
        switch (this.Command)
        {
          case AdminClientCommand.Update:
            return "Aktualisiere Installation im Start-Center";
          case AdminClientCommand.Add:
            return "Registriere die Installation im Start-Center";
          default:
            return "<Fehler>";
        }
      }
    }

    private string DataSource { get; set; }
    private string ProcessName { get; set; }
    private AdminClientCommand Command { get; set; }

    #region -- Static Methods -----------------------------------------------------

    public static AdminClientTask CreateClientTask(AdminClientCommand command, string dataSource)
    {
      // Builds the path from the directory of this assembly's file location, not the current
      // working directory.
      string clientPath = Path.Combine(Path.GetDirectoryName(typeof(AdminClientTask).Assembly.Location), "Admin.Client.exe");
      // Returns null when the executable is absent, so callers must handle a missing task.
      if (File.Exists(clientPath))
        return new AdminClientTask(dataSource, clientPath, command);
      else
        return null;
    }

    #endregion
  } // class AdminClientTask

  #endregion
}

namespace Raldarix.Admin
{
  #region -- class ServiceObject ------------------------------------------------

  /// <summary>
  /// Wraps one Windows service by name with a ServiceController. Stop, start and restart use the
  /// controller; the forced stop path uses WMI and sc.exe.
  /// </summary>
  public class ServiceObject
  {
    /// <summary>
    /// Holds settings read before a forced stop so they can be written back afterwards. Fields not
    /// found while parsing keep their defaults (null, 0, false), and those defaults make
    /// RestoreRecovery skip the matching step.
    /// </summary>
    private sealed class ServiceConfigSnapshot
    {
      public string StartMode;
      public int ResetPeriodSeconds;
      public string Actions;
      public bool HasValidFailureActions;
      public bool FailureActionsOnNonCrashFailures;
      public bool HasFailureFlag;
    }

    public ServiceObject(string serviceName)
    {
      this.ServiceName = serviceName;
      // Null when no installed service matches the name; the start, stop and restart methods then
      // return without doing anything.
      this.ServiceController = GetService();
    }

    public ServiceObject(ServiceController controller)
    {
      this.ServiceName = controller.ServiceName;
      this.ServiceController = controller;
    }

    public ServiceController GetService()
    {
      // Enumerates all installed services and takes the first name that matches case-insensitively
      // under the invariant culture.
      return ServiceController.GetServices().FirstOrDefault(s => s.ServiceName.Equals(this.ServiceName, StringComparison.InvariantCultureIgnoreCase));
    }

    /// <summary>
    /// Stop and start share a single timeout. For example, with 30000 ms and a stop that takes
    /// 12000 ms, the start waits at most 18000 ms. A service in a pending state is neither stopped
    /// nor started here. A TimeoutException from either wait propagates to the caller.
    /// </summary>
    public void RestartService(int timeoutMilliseconds)
    {
      if (this.ServiceController == null)
        return;

      // refresh status
      var timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);
      ServiceController.Refresh();

      // Time bookkeeping
      int start = Environment.TickCount;

      // Stop service if running
      if (ServiceController.Status == ServiceControllerStatus.Running)
      {
        ServiceController.Stop();
        ServiceController.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
      }

      // Calculate elapsed time and adjust the timeout so that start
      // gets the full remaining time if it triggers its own timeout logic.
      int end = Environment.TickCount;
      // In the default unchecked context, subtracting TickCount values still gives the elapsed
      // time when the counter wraps.
      int stopElapsed = end - start;
      int remaining = timeoutMilliseconds - stopElapsed;
      // Clamped so a stop that ran over budget cannot produce a negative TimeSpan.
      if (remaining < 0) remaining = 0;
      timeout = TimeSpan.FromMilliseconds(remaining);

      // Refresh controller and start
      ServiceController.Refresh();
      if (ServiceController.Status == ServiceControllerStatus.Stopped)
      {
        ServiceController.Start();
        ServiceController.WaitForStatus(ServiceControllerStatus.Running, timeout);
      }
    }

    /// <summary>
    /// Acts only from the Stopped state; a wait that runs past the timeout throws and propagates.
    /// </summary>
    public void StartService(int timeoutMilliseconds)
    {
      if (this.ServiceController == null)
        return;

      var timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);
      ServiceController.Refresh();
      if (ServiceController.Status == ServiceControllerStatus.Stopped)
      {
        ServiceController.Start();
        ServiceController.WaitForStatus(ServiceControllerStatus.Running, timeout);
      }
    }


    /// <summary>
    /// Only a running service is handled. A stop that ends in Stopped returns. Still not stopped, a
    /// wait timeout, an invalid operation or a Win32 error falls back to HardenedStop. Other
    /// exceptions propagate.
    /// </summary>
    public void StopService(int timeoutMilliseconds)
    {
      if (this.ServiceController == null)
        return;

      var timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);
      ServiceController.Refresh();

      // phase 1: managed stop (Service Control Manager)
      if (ServiceController.Status == ServiceControllerStatus.Running)
      {
        try
        {
          ServiceController.Stop();
          ServiceController.WaitForStatus(ServiceControllerStatus.Stopped, timeout);

          // post-stop refresh and check
          ServiceController.Refresh();
          if (ServiceController.Status == ServiceControllerStatus.Stopped)
            return;

          // If not stopped, run hardened kill
          HardenedStop();
        }
        catch (System.ServiceProcess.TimeoutException)
        {
          HardenedStop();
        }
        catch (InvalidOperationException)
        {
          HardenedStop();
        }
        catch (Win32Exception)
        {
          HardenedStop();
        }
      }
    }

    #region -- Hardened Stop Implementation --

    /// <summary>
    /// Complete stop sequence: capture config, disable recovery, kill process, restore config.
    /// </summary>
    private void HardenedStop()
    {
      // Capture and disable share one catch-all, so snap may be null (capture failed) or set
      // (disable failed), and the kill runs either way. The finally block restores settings even
      // when the kill throws, and that exception still propagates.
      ServiceConfigSnapshot snap = null;
      try
      {
        // 1 — Capture current config before we mess with it
        snap = CaptureServiceConfig();

        // 2 — Disable recovery actions so Windows won’t restart the service after exit()
        DisableRecoveryTemporarily(snap);
      }
      catch { }

      try
      {
        // 3 — Force stop the process
        KillServiceProcess();
      }
      finally
      {
        // Refresh status before restoring recovery
        try { ServiceController.Refresh(); } catch { }

        if (snap != null)
        {
          try { RestoreRecovery(snap); } catch { }
        }
      }
    }

    /// <summary>
    /// Kill the process that backs this Windows Service (hard stop).
    /// Does not propagate exit code.
    /// </summary>
    private void KillServiceProcess()
    {
      // Looks up the service's process id through WMI, escaping the name so it fits inside the
      // quoted WQL literal.
      string svcName = ServiceController.ServiceName;
      var q = new SelectQuery(
        string.Format("SELECT * FROM Win32_Service WHERE Name = '{0}'", EscapeWql(svcName))
      );
      using (var searcher = new ManagementObjectSearcher(q))
      {
        foreach (ManagementObject mo in searcher.Get())
        {
          uint pid = (uint)mo["ProcessId"];
          // A ProcessId of 0 in the WMI result means no process is reported, so there is nothing
          // to kill.
          if (pid == 0) return; // not running

          try
          {
            // GetProcessById throws ArgumentException when no process has that id, so a process
            // that exits between the query and this call is caught below. WaitForExit has no
            // timeout and blocks until the process ends, so restore runs only after it is gone.
            using (var proc = Process.GetProcessById((int)pid))
            {
              if (!proc.HasExited)
              {
                proc.Kill();         // Immediate termination
                proc.WaitForExit();  // Ensure it's gone before restore
              }
            }
          }
          catch (ArgumentException)
          {
            // Process already gone — fine
          }
        }
      }
    }

    /// <summary>
    /// Disables crash recovery actions and failure flag during manual stop.
    /// </summary>
    private void DisableRecoveryTemporarily(ServiceConfigSnapshot snap)
    {
      // Remove failure actions entirely (SCM won’t restart)
      RunSc(string.Format("failure \"{0}\" reset= 0 actions= \"\"", EscapeScArg(ServiceName)));
      // Return codes are ignored, so a failed change still lets the kill go ahead. A null snapshot
      // skips the start-mode change, and an already disabled service is not rewritten.
      RunSc(string.Format("failureflag \"{0}\" 0", EscapeScArg(ServiceName)));

      // Optionally disable service temporarily (prevents restart during the manual window)
      if (snap != null && !string.Equals(snap.StartMode, "Disabled", StringComparison.OrdinalIgnoreCase))
      {
        SetStartMode("Disabled");
      }
    }

    /// <summary>
    /// Restores start type and failure recovery.
    /// </summary>
    private void RestoreRecovery(ServiceConfigSnapshot snap)
    {
      // Restores in order: start mode, then actions, then the flag. Each step runs only if that
      // part was captured; actions are rewritten only from a parsed six-token list.
      if (snap == null) return;

      // Restore StartType
      if (!string.IsNullOrEmpty(snap.StartMode))
        SetStartMode(snap.StartMode);

      // Restore recovery actions (if valid)
      if (snap.HasValidFailureActions && !string.IsNullOrEmpty(snap.Actions))
      {
        RunSc(string.Format("failure \"{0}\" reset= {1} actions= {2}",
          EscapeScArg(ServiceName),
          snap.ResetPeriodSeconds,
          snap.Actions));
      }

      // Restore failure-actions-on-nonzero-exit flag
      if (snap.HasFailureFlag)
      {
        RunSc(string.Format("failureflag \"{0}\" {1}",
          EscapeScArg(ServiceName),
          snap.FailureActionsOnNonCrashFailures ? 1 : 0));
      }
    }

    /// <summary>
    /// Runs sc.exe and captures output for parsing (e.g., qfailure).
    /// Throws if process fails to start.
    /// </summary>
    private string RunScCapture(string args)
    {
      // Process.Start throws if sc.exe cannot be launched. Standard output is read to the end
      // before standard error, and the exit code is not checked. The two streams are returned
      // joined with CRLF for regex parsing.
      var psi = new ProcessStartInfo
      {
        FileName = "sc.exe",
        Arguments = args,
        CreateNoWindow = true,
        UseShellExecute = false,
        RedirectStandardOutput = true,
        RedirectStandardError = true
      };

      using (var p = Process.Start(psi))
      {
        string stdOut = p.StandardOutput.ReadToEnd();
        string stdErr = p.StandardError.ReadToEnd();
        p.WaitForExit();
        // We don't throw on non-zero here because sc.exe sometimes returns non-zero for benign conditions.
        // Callers can parse output to decide.
        return (stdOut ?? "") + "\r\n" + (stdErr ?? "");
      }
    }

    /// <summary>
    /// Runs sc.exe with given arguments and ignores its output.
    /// </summary>
    private void RunSc(string args)
    {
      // We treat failures as non-fatal here (best-effort restore). Parent code can log if needed.
      RunScCapture(args);
    }

    private static string EscapeWql(string value)
    {
      // Doubles backslashes and puts a backslash before single quotes, so the name a'b becomes
      // a\'b inside the quoted literal. A null value is returned unchanged.
      return value == null ? value : value.Replace("\\", "\\\\").Replace("'", "\\'");
    }

    private static string EscapeScArg(string value)
    {
      // Puts a backslash before each double quote so the name stays inside its quoted sc.exe
      // argument. Null passes through, and string.Format renders it as empty.
      return value == null ? value : value.Replace("\"", "\\\"");
    }

    /// <summary>
    /// Returns current StartMode: one of "Auto", "Manual", "Disabled" (or null if unknown).
    /// </summary>
    private string GetStartMode()
    {
      // Returns the first row's StartMode. Convert.ToString turns a null property into an empty
      // string, which RestoreRecovery then skips; the method returns null when no service row is
      // found.
      var q = new SelectQuery(
        string.Format("SELECT StartMode FROM Win32_Service WHERE Name = '{0}'", EscapeWql(ServiceName))
      );
      using (var searcher = new ManagementObjectSearcher(q))
      {
        foreach (ManagementObject mo in searcher.Get())
        {
          return Convert.ToString(mo["StartMode"]);
        }
      }
      return null;
    }

    /// <summary>
    /// Sets StartType to Auto, Manual, or Disabled using sc.exe "config ... start= ..."
    /// </summary>
    private void SetStartMode(string startMode)
    {
      // sc.exe "start=" expects "auto" | "demand" | "disabled"
      string scArg = "demand";
      // Maps Auto to auto, Manual to demand and Disabled to disabled. Any other value, including
      // null, falls back to demand.
      if (string.Equals(startMode, "Auto", StringComparison.OrdinalIgnoreCase))
        scArg = "auto";
      else if (string.Equals(startMode, "Manual", StringComparison.OrdinalIgnoreCase))
        scArg = "demand";
      else if (string.Equals(startMode, "Disabled", StringComparison.OrdinalIgnoreCase))
        scArg = "disabled";

      // sc.exe expects the value after "start=" as a separate token, as in config "name" start=
      // auto.
      RunSc(string.Format("config \"{0}\" start= {1}", EscapeScArg(ServiceName), scArg));
    }

    /// <summary>
    /// Capture current failure recovery actions and failure flag state via sc.exe queries.
    /// </summary>
    private ServiceConfigSnapshot CaptureServiceConfig()
    {
      // Always returns a snapshot; each part that fails to parse keeps its default. For example,
      // RESTART 30000, RESTART 60000, NONE 0 gives "restart/30000/restart/60000/none/0".
      var snap = new ServiceConfigSnapshot();

      // --- 1) Get StartMode via WMI (Win32_Service.StartMode). ---
      snap.StartMode = GetStartMode();

      // --- 2) Get failure actions via "sc qfailure <name>" and parse output. ---
      // Example (English):
      //   SERVICE_FAILURE_ACTIONS :  RESTART -- Delay = 30000 milliseconds, RESTART -- Delay = 60000 milliseconds, NONE -- Delay = 0 milliseconds
      //   RESET_PERIOD (in seconds) :  3600
      //
      // We'll parse flexibly:
      var qf = RunScCapture(string.Format("qfailure \"{0}\"", EscapeScArg(ServiceName)));

      // Reset period (seconds):
      var resetMatch = Regex.Match(qf, @"RESET_PERIOD\s*\(in seconds\)\s*:\s*(\d+)", RegexOptions.IgnoreCase);
      // With no match, or digits too large for an int, the reset period stays 0.
      if (resetMatch.Success)
      {
        int rs;
        if (int.TryParse(resetMatch.Groups[1].Value, out rs))
          snap.ResetPeriodSeconds = rs;
      }

      // Actions: parse the "<ACTION> -- Delay = X milliseconds" style entries
      // We'll build a canonical "restart/<time>/none/0/none/0" like actions expected by sc.exe.
      var actionMatches = Regex.Matches(qf, @"(RESTART|REBOOT|RUN\s+PROCESS|NONE)\s*--\s*Delay\s*=\s*(\d+)\s*milliseconds", RegexOptions.IgnoreCase);

      // If none found, keep failure actions invalid/untouched later.
      if (actionMatches != null && actionMatches.Count > 0)
      {
        // sc.exe accepts slash separated action/delay pairs like: restart/60000/restart/120000/none/0
        var parts = new List<string>();
        // At most three actions are kept. RUN PROCESS maps to run, REBOOT to reboot, NONE to none,
        // and anything else to restart.
        for (int i = 0; i < actionMatches.Count && i < 3; i++)
        {
          var kindText = actionMatches[i].Groups[1].Value.ToUpperInvariant();
          string scKind = kindText == "REBOOT" ? "reboot" : kindText.StartsWith("RUN") ? "run" : kindText == "NONE" ? "none" : "restart";
          var delayText = actionMatches[i].Groups[2].Value;
          int delayVal;
          // The regex allows only digits, so TryParse fails only on int overflow. That discards
          // every part and leaves the actions unset.
          if (!int.TryParse(delayText, out delayVal) || delayVal < 0)
          {
            // invalid → abort parse
            parts.Clear();
            break;
          }
          parts.Add(scKind + "/" + delayVal);
        }

        // If we successfully created 1..3 parts, make them canonical to 6 values (three actions).
        if (parts.Count > 0)
        {
          // Fill to exactly 3 actions using "none/0"
          while (parts.Count < 3)
            parts.Add("none/0");

          string actionsStr = string.Join("/", parts.ToArray());
          // We will pass this straight to "sc failure ... actions= <this>"
          var tokens = actionsStr.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
          // Three kind/delay pairs split on '/' into six tokens, the pair count sc.exe receives on
          // restore.
          if (tokens.Length == 6)
          {
            snap.Actions = actionsStr;
            snap.HasValidFailureActions = true;
          }
        }
      }

      // Failure flag (FailureActionsOnNonzeroExitCode) via qfailureflag
      var qflag = RunScCapture(string.Format("qfailureflag \"{0}\"", EscapeScArg(ServiceName)));

      // Typical output mentions: "FAILURE_ACTIONS_ON_NONCRASH_FAILURES : 0" or "1"
      var flagMatch = Regex.Match(qflag, @"FAILURE_ACTIONS_ON_NONCRASH_FAILURES\s*:\s*(\d+)", RegexOptions.IgnoreCase);
      // Digits "1" mean true and any other digits mean false. With no match HasFailureFlag stays
      // false and the flag is not restored.
      if (flagMatch.Success)
      {
        snap.HasFailureFlag = true;
        snap.FailureActionsOnNonCrashFailures = (flagMatch.Groups[1].Value == "1");
      }

      return snap;
    }

    #endregion

    #region -- InstallService / UninstallService --

    /// <summary>
    /// Installs ServiceName under LocalSystem with automatic start. The executable path is passed
    /// through the /assemblypath context parameter. The saved-state dictionary is local and
    /// discarded after Install.
    /// </summary>
    public void InstallService(string servicePath, string serviceDisplayName, string serviceDescription)
    {
      var mySavedState = new ListDictionary();

      using (System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller =
               new System.ServiceProcess.ServiceProcessInstaller())
      using (ServiceInstaller serviceInstaller = new ServiceInstaller())
      {
        string parameter = string.Format("/assemblypath={0}", servicePath);
        string[] cmdline = { parameter };

        InstallContext Context = new InstallContext("", cmdline);
        serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
        serviceInstaller.Context = Context;
        serviceInstaller.ServiceName = ServiceName;
        serviceInstaller.DisplayName = serviceDisplayName;
        serviceInstaller.Description = serviceDescription;
        serviceInstaller.StartType = ServiceStartMode.Automatic;
        // The ServiceProcessInstaller parent supplies the account the service runs under.
        serviceInstaller.Parent = serviceProcessInstaller;

        // At most one dependency is set. DorleNo_Cron wins over TW_Admin_Client when both are
        // installed.
        var serviceControllerArray = ServiceController.GetServices();

        // If DorleNo_Cron is installed:
        if (serviceControllerArray.Count(
              s => s.ServiceName.Equals("DorleNo_Cron", StringComparison.CurrentCultureIgnoreCase)) == 1)
        {
          serviceInstaller.ServicesDependedOn = new string[] { "DorleNo_Cron" };
        }
        // If TW_Admin_Client is installed:
        else if (serviceControllerArray.Count(
              s => s.ServiceName.Equals("tw_admin_client", StringComparison.CurrentCultureIgnoreCase)) == 1)
        {
          serviceInstaller.ServicesDependedOn = new string[] { "TW_Admin_Client" };
        }

        // Install the service
        serviceInstaller.Install(mySavedState);
      }
    }

    /// <summary>
    /// Removes the service by name only; it does not stop the service or use the stored controller
    /// first.
    /// </summary>
    public void UninstallService()
    {
      var serviceInstaller = new ServiceInstaller();

      // No special parameters needed for uninstall
      serviceInstaller.Context = new InstallContext("", null);
      serviceInstaller.ServiceName = ServiceName;

      serviceInstaller.Uninstall(null);
    }

    #endregion

    public string ServiceName { get; set; }
    public System.ServiceProcess.ServiceController ServiceController { get; set; }
  } // class ServiceObject

  #endregion

  #region -- class ServiceObjectCollection --------------------------------------

  /// <summary>
  /// A list of ServiceObject values that applies one operation to every item in turn.
  /// </summary>
  public class ServiceObjectCollection : List<ServiceObject>
  {
    public static ServiceObjectCollection FromServicesLike(string serviceStartsWith)
    {
      // Prefix match, case-insensitive in the current culture. An empty prefix matches every
      // service, and a null prefix makes StartsWith throw. The query runs when AddRange enumerates
      // it.
      var serviceObjArray = from s in ServiceController.GetServices()
                            where s.ServiceName.StartsWith(serviceStartsWith, StringComparison.CurrentCultureIgnoreCase)
                            select new ServiceObject(s);
      var collection = new ServiceObjectCollection();
      collection.AddRange(serviceObjArray);
      return collection;
    }

    public void RestartServices(int timeoutMilliseconds)
    {
      // Runs in list order and each service gets the full timeout; an exception from one item
      // stops the remaining ones. StartServices and StopServices behave the same way.
      foreach (var sobj in this)
        sobj.RestartService(timeoutMilliseconds);
    }

    public void StartServices(int timeoutMilliseconds)
    {
      foreach (var sobj in this)
        sobj.StartService(timeoutMilliseconds);
    }

    public void StopServices(int timeoutMilliseconds)
    {
      foreach (var sobj in this)
        sobj.StopService(timeoutMilliseconds);
    }
  } // class ServiceObjectCollection

  #endregion
}
