// Stand-in for sc.exe, the Windows service control program, for the calls that Admin.Lib makes and those that register a
// service: `create <name> binPath= <path> [DisplayName= <text>] [start= auto|demand|disabled] [depend= <a/b>]
// [obj= <account>]`, `config <name> <same options>`, `delete`, `start`, `stop`, `query`, `failure <name> reset= <s>
// actions= <action/delay/...>`, `failureflag <name> 0|1`, `qfailure`, `qfailureflag`. It writes the service keys and
// state of the System.ServiceProcess stand-in (ServiceStore.cs); the failure actions go to the key's `FailureActions`
// (SERVICE_FAILURE_ACTIONS as binary) and `FailureActionsOnNonCrashFailures`, as on Windows. Output and exit codes
// as sc.exe gives them in English.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.ServiceProcess;

static class Program
{
	private static readonly string[] actionNames = { "NONE", "RESTART", "REBOOT", "RUN PROCESS" };
	private static readonly string[] actionWords = { "none", "restart", "reboot", "run" };
	/// <summary>
	/// The table has no "delayed-auto", which sc.exe accepts for start=, so that value throws
	/// KeyNotFoundException here.
	/// </summary>
	private static readonly Dictionary<string, int> startModes = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase) { { "boot", 0 }, { "system", 1 }, { "auto", 2 }, { "demand", 3 }, { "disabled", 4 } };

	static int Main(string[] args)
	{
		if (args.Length < 2)
		{
			Console.WriteLine("DESCRIPTION:\n        SC is a command line program used for communicating with the Service Control Manager and services.\nUSAGE:\n        sc <command> <service name> [option= value ...]");
			return 1639;
		}
		var name = args[1];
		var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		for (var i = 2; i + 1 < args.Length; i += 2)
			options[args[i].TrimEnd('=')] = args[i + 1];
		string value;
		try
		{
			switch (args[0].ToLowerInvariant())
			{
				case "create":
					ServiceStore.Create(name, options.TryGetValue("binPath", out value) ? value : "", options.TryGetValue("DisplayName", out value) ? value : name,
						options.TryGetValue("start", out value) ? startModes[value] : (int)ServiceStartMode.Manual, options.TryGetValue("depend", out value) ? value.Split('/') : null,
						options.TryGetValue("obj", out value) ? value : "LocalSystem");
					return Success("CreateService");
				case "config":
					using (var k = Key(name))
					{
						if (options.TryGetValue("binPath", out value))
							k.SetValue("ImagePath", value);
						if (options.TryGetValue("DisplayName", out value))
							k.SetValue("DisplayName", value);
						if (options.TryGetValue("start", out value))
							k.SetValue("Start", startModes[value]);
						if (options.TryGetValue("depend", out value))
							k.SetValue("DependOnService", value.Split('/'));
						if (options.TryGetValue("obj", out value))
							k.SetValue("ObjectName", value);
					}
					return Success("ChangeServiceConfig");
				case "delete":
					Key(name).Close();
					ServiceStore.Delete(name);
					return Success("DeleteService");
				case "start":
					new ServiceController(name).Start();
					return Query(name);
				case "stop":
					new ServiceController(name).Stop();
					return Query(name);
				case "query":
					return Query(name);
				case "failure":
					using (var k = Key(name))
					{
						var actions = (options.TryGetValue("actions", out value) ? value : "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
						var data = new BinaryWriter(new MemoryStream());
						data.Write(options.TryGetValue("reset", out value) ? UInt32.Parse(value) : 0u); // dwResetPeriod
						data.Write(0); // lpRebootMsg
						// sc.exe failure also takes reboot= and command=; this stub ignores them,
						// so lpRebootMsg and lpCommand are always 0 and qfailure prints both as
						// empty.
						data.Write(0); // lpCommand
						data.Write(actions.Length / 2); // cActions
						data.Write(actions.Length > 0 ? 20 : 0); // lpsaActions: right after this header
						for (var i = 0; i + 1 < actions.Length; i += 2)
						{
							data.Write(Array.IndexOf(actionWords, actions[i].ToLowerInvariant()));
							data.Write(UInt32.Parse(actions[i + 1]));
						}
						k.SetValue("FailureActions", ((MemoryStream)data.BaseStream).ToArray());
					}
					return Success("ChangeServiceConfig2");
				case "failureflag":
					using (var k = Key(name))
						k.SetValue("FailureActionsOnNonCrashFailures", args.Length > 2 && args[2] == "1" ? 1 : 0);
					return Success("ChangeServiceConfig2");
				case "qfailure":
					using (var k = Key(name))
					{
						var data = k.GetValue("FailureActions") as byte[] ?? new byte[20];
						Console.WriteLine("[SC] QueryServiceConfig2 SUCCESS\n\nSERVICE_NAME: {0}\n        RESET_PERIOD (in seconds)    : {1}\n        REBOOT_MESSAGE               : \n        COMMAND_LINE                 : ",
							ServiceStore.Read(name).Name, BitConverter.ToUInt32(data, 0));
						for (var i = 0; i < BitConverter.ToInt32(data, 12); i++)
							Console.WriteLine("{0}{1} -- Delay = {2} milliseconds.", i == 0 ? "        FAILURE_ACTIONS              : " : "                                       ",
								actionNames[BitConverter.ToInt32(data, 20 + 8 * i)], BitConverter.ToUInt32(data, 24 + 8 * i));
					}
					return 0;
				case "qfailureflag":
					using (var k = Key(name))
						Console.WriteLine("[SC] QueryServiceConfig2 SUCCESS\n\nSERVICE_NAME: {0}\n        FAILURE_ACTIONS_ON_NONCRASH_FAILURES: {1}",
							ServiceStore.Read(name).Name, Equals(k.GetValue("FailureActionsOnNonCrashFailures"), 1) ? "TRUE" : "FALSE");
					return 0;
				default:
					Console.WriteLine("[SC] {0}: unknown command", args[0]);
					return 1639;
			}
		}
		catch (InvalidOperationException e) when (e.InnerException is Win32Exception)
		{
			var w = (Win32Exception)e.InnerException;
			return Failed(w.NativeErrorCode == 1060 ? "OpenService" : args[0].ToLowerInvariant() == "stop" ? "ControlService" : "StartService", w);
		}
		catch (Win32Exception e)
		{
			return Failed(e.NativeErrorCode == 1060 ? "OpenService" : "CreateService", e);
		}
	} // func Main

	private static Microsoft.Win32.RegistryKey Key(string name)
	{
		return ServiceStore.OpenKey(name, true) ?? throw new Win32Exception(1060, "The specified service does not exist as an installed service.");
	} // func Key

	private static int Success(string call)
	{
		Console.WriteLine("[SC] {0} SUCCESS", call);
		return 0;
	} // func Success

	private static int Failed(string call, Win32Exception e)
	{
		Console.WriteLine("[SC] {0} FAILED {1}:\n\n{2}\n", call, e.NativeErrorCode, e.Message);
		return e.NativeErrorCode;
	} // func Failed

	private static int Query(string name)
	{
		var s = ServiceStore.Read(name) ?? throw new Win32Exception(1060, "The specified service does not exist as an installed service.");
		// TYPE is always printed as 10 WIN32_OWN_PROCESS here. Unlike sc.exe query, which prints
		// no PID but does print WIN32_EXIT_CODE, SERVICE_EXIT_CODE, CHECKPOINT and WAIT_HINT, this
		// prints the PID and none of those four lines.
		Console.WriteLine("\nSERVICE_NAME: {0}\n        TYPE               : 10  WIN32_OWN_PROCESS\n        STATE              : {1}  {2}\n        PID                : {3}",
			s.Name, s.Status, ((ServiceControllerStatus)s.Status).ToString().Replace("Pending", "_Pending").ToUpperInvariant(), s.ProcessId);
		return 0;
	} // func Query
}
