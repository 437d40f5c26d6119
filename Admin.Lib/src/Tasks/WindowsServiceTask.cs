/*
 * Stops a fixed set of Windows service groups and keeps them from starting while the wizard runs,
 * then brings them back on Commit or Rollback. Execute stops the running services of each group,
 * recording in changedServices only those it actually stopped. It then disables the start mode of
 * the group's services and records each previous mode in originalStartModeByService. Commit and
 * Rollback both restore the recorded start modes first and then start only the recorded services.
 * Init must run before Execute, because Execute reads the connection of the Instance that Init
 * sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ServiceProcess;
using RaldaRix.Admin.UI;
using RaldaRix.Admin.Instance;
using RaldaRix.Core;
using System.Management;
using System.Diagnostics;
using SelfService;
using Raldarix.Admin;

namespace RaldaRix.Admin.Tasks
{
	public class WindowsServiceTask : Task, ITaskInit, ITaskTransaktion
	{
		/// <summary>
		/// Record of one service this task stopped; Stop only fills it with OriginalStatus Running
		/// and StatusSetByTask Stopped.
		/// </summary>
		private sealed class ChangedService
		{
			public string ServiceName { get; set; }
			public ServiceControllerStatus OriginalStatus { get; set; }
			public ServiceControllerStatus StatusSetByTask { get; set; }
		}

		/// <summary>
		/// Keyed by service name, case-insensitively; stopping the same service again overwrites
		/// its entry.
		/// </summary>
		private readonly Dictionary<string, ChangedService> changedServices;
		/// <summary>
		/// Holds the start mode read from WMI before this task disabled the service; only services
		/// whose disable was confirmed are stored.
		/// </summary>
		private readonly Dictionary<string, string> originalStartModeByService;

		public WindowsServiceTask(string dataSource)
		{
			DataSource = dataSource;
			ConfigContent = String.Empty;
			Instance = null;
			changedServices = new Dictionary<string, ChangedService>(StringComparer.InvariantCultureIgnoreCase);
			originalStartModeByService = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		} // ctor

		public string DataSource { get; set; }
		public ServerInstance Instance { get; set; }
		private string ConfigContent { get; set; }

		public void Init()
		{
			Log.WriteLine("Init WindowsServiceTask");

			Instance = Wizard.GetInstance(ServiceProvider, DataSource, ServerReadState.Connection | ServerReadState.OwnConnection, false);
		}

		public override void Execute()
		{
			Log.WriteLine("Execute WindowsServiceTask");

			// Instance is read again for the data source of the connection obtained in Init, so
			// Instance is null here if Init never ran.
			Instance = Wizard.GetInstance(ServiceProvider, Instance.Connection.Connection.DataSource, ServerReadState.Connection, true);

			// Services are stopped before they are disabled; the lock step also disables group
			// members that were already stopped or failed to stop.
			Stop();
			LockAllServiceGroupsAgainstStart();
		}

		public override string Name { get { return "Installierte Dienste verwalten"; } }

		#region -- Transaktion ------------------------------------------------------------

		public void Commit()
		{
			Log.WriteLine("Commit WindowsServiceTask");

			// Start modes must be restored before Start, because Windows refuses to start a
			// disabled service.
			UnlockAllServiceGroupsAgainstStart();
			Start();
		} // proc Commit

		public void Rollback()
		{
			Log.WriteLine("Rollback WindowsServiceTask");

			// Rollback does exactly what Commit does, so the services come back either way.
			UnlockAllServiceGroupsAgainstStart();
			Start();
		} // proc Rollback

		#endregion

		#region -- Stop/Start -------------------------------------------------------------

		private void Stop()
		{
			// Groups are handled in this order, and Start, the lock step and the unlock step use
			// the same order.
			Stop("WebservicesIvoris");
			Stop("AutomizeService");
			Stop("ivoris");
			Stop("dms.net.AutoProfiler");
		} // proc Stop

		private void Stop(string name)
		{
			// Errors in one group are logged and swallowed, so the remaining groups are still
			// processed.
			try
			{
				Log.WriteLine("Stop {0}*", name);

				ServiceObjectCollection services = ServiceObjectCollection.FromServicesLike(name);
				foreach (ServiceObject service in services)
				{
					var controller = service.ServiceController;
					controller.Refresh();

					// Only running services are touched, so a service that was already stopped is
					// never recorded and never started later.
					if (controller.Status != ServiceControllerStatus.Running)
					{
						Log.WriteLine("Skip service {0}: status is {1}", service.ServiceName, controller.Status);
						continue;
					}

					// Status stays cached until the next Refresh, so this value is still Running.
					var originalStatus = controller.Status;
					try
					{
						service.StopService(120000);
						controller.Refresh();

						// A service is recorded only if it is confirmed stopped afterwards; after
						// a failed or unfinished stop it is left out of the later restart.
						if (controller.Status == ServiceControllerStatus.Stopped)
						{
							changedServices[service.ServiceName] = new ChangedService
							{
								ServiceName = service.ServiceName,
								OriginalStatus = originalStatus,
								StatusSetByTask = ServiceControllerStatus.Stopped
							};

							Log.WriteLine("Service {0} stopped by this task", service.ServiceName);
						}
					}
					catch (Exception ex)
					{
						Log.WriteLine("Error stopping service {0}: {1}", service.ServiceName, ex.Message);
					}
				}
			}
			catch (Exception ex)
			{
				Log.WriteLine("Error stopping services: {0}", ex.Message);
			}
		} // proc Stop

		private void Start()
		{
			Start("WebservicesIvoris");
			Start("AutomizeService");
			Start("ivoris");
			Start("dms.net.AutoProfiler");
		} // proc Start

		private void Start(string name)
		{
			try
			{
				Log.WriteLine("Start {0}*", name);

				// The ivoris group gets an extra step before its restart, and the step runs on
				// Commit and Rollback alike.
				if (name.Equals("ivoris", StringComparison.InvariantCultureIgnoreCase))
				{
					Log.WriteLine("check if ivoris service is installed");

					// architekturänderung, dienst ist nicht(!) mehr im ivoris-service, sondern jetzt eigener Dienst "RelayConnector"
					// nachinstallieren, wenn
					// 1. der ivoris-Dienst vorhanden ist
					// 2. der neue ivoris-dienst noch nicht eingerichtet ist

					var ivorisWs = ServiceObjectCollection.FromServicesLike("WebservicesIvoris");
					var ivoris = ServiceObjectCollection.FromServicesLike("ivoris");
					// The relay connector is installed only when a WebservicesIvoris service
					// exists but no ivoris service does; the extended property then tells the
					// system to use the new connector.
					if (ivorisWs.Count > 0 && ivoris.Count == 0)
					{
						Log.WriteLine("ivoris service not installed - install");

						SelfServiceObject.RunServiceCommand(
							"start", "ivoris-RelayConnector", "ivoris RelayConnector",
							"Bietet Zugriff auf webservices über den Relay-Server an.",
							@"RelayConnector\CK.Ivoris.RelayConnector.Service.exe",
							this.Instance, Log);

						ExtendedPropertiesCollection myExtProps = new ExtendedPropertiesCollection(this.Instance.Connection);
						myExtProps.Load();
						myExtProps["Core", "UseNewRelayConnector"].Value = "True";
						myExtProps.Save();
					}
					else
						Log.WriteLine("ivoris service installed");
				}

				// Only services this task stopped are restarted, matched to the group by
				// case-insensitive name prefix; their entries remain in changedServices
				// afterwards.
				foreach (var service in changedServices.Values.Where(s => s.StatusSetByTask == ServiceControllerStatus.Stopped && s.ServiceName.StartsWith(name, StringComparison.InvariantCultureIgnoreCase)))
				{
					var serviceObject = new ServiceObject(service.ServiceName);
					var controller = serviceObject.ServiceController;

					// A service removed since the stop, or already started by someone else, is
					// skipped instead of failing the rest.
					if (controller == null)
					{
						Log.WriteLine("Skip service {0}: service no longer exists", service.ServiceName);
						continue;
					}

					controller.Refresh();
					if (controller.Status != ServiceControllerStatus.Stopped)
					{
						Log.WriteLine("Skip service {0}: current status is {1}", service.ServiceName, controller.Status);
						continue;
					}

					serviceObject.StartService(30000);
					Log.WriteLine("Service {0} started by this task", service.ServiceName);
				}
			}
			catch (Exception ex)
			{
				Log.WriteLine("Error starting services: {0}", ex.Message);
			}
		} // proc Start

		private void LockAllServiceGroupsAgainstStart()
		{
			LockServicesAgainstStart("WebservicesIvoris");
			LockServicesAgainstStart("AutomizeService");
			LockServicesAgainstStart("ivoris");
			LockServicesAgainstStart("dms.net.AutoProfiler");
		} // proc LockAllServiceGroupsAgainstStart

		private void UnlockAllServiceGroupsAgainstStart()
		{
			UnlockServicesAgainstStart("WebservicesIvoris");
			UnlockServicesAgainstStart("AutomizeService");
			UnlockServicesAgainstStart("ivoris");
			UnlockServicesAgainstStart("dms.net.AutoProfiler");
		} // proc UnlockAllServiceGroupsAgainstStart

		private static string GetStartMode(string serviceName)
		{
			// Backslashes and single quotes are escaped so the name stays inside the WQL string
			// literal.
			var escapedName = serviceName.Replace("\\", "\\\\").Replace("'", "\\'");
			SelectQuery query = new SelectQuery($"SELECT StartMode FROM Win32_Service WHERE Name = '{escapedName}'");
			using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
			{
				// Returns the StartMode of the first match, which WMI reports as values such as
				// Auto, Manual or Disabled, or null when no service has that name.
				foreach (ManagementObject service in searcher.Get())
				{
					return Convert.ToString(service["StartMode"]);
				}
			}

			return null;
		} // func GetStartMode

		private static bool SetStartMode(string serviceName, string startMode)
		{
			// Maps WMI start modes to sc.exe values; any other value, including null, becomes
			// demand. Example: "Boot" gives "start= demand".
			string scStart = "demand";

			if (String.Equals(startMode, "Auto", StringComparison.OrdinalIgnoreCase))
				scStart = "auto";
			else if (String.Equals(startMode, "Manual", StringComparison.OrdinalIgnoreCase))
				scStart = "demand";
			else if (String.Equals(startMode, "Disabled", StringComparison.OrdinalIgnoreCase))
				scStart = "disabled";

			var escapedName = serviceName.Replace("\"", "\\\"");
			// sc.exe requires the space after "start=", and the service name is quoted with its
			// inner quotes escaped.
			var psi = new ProcessStartInfo
			{
				FileName = "sc.exe",
				Arguments = $"config \"{escapedName}\" start= {scStart}",
				CreateNoWindow = true,
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};

			using (Process process = Process.Start(psi))
			{
				// Blocks until sc.exe exits; success is judged only by exit code 0.
				process.WaitForExit();
				return process.ExitCode == 0;
			}
		} // func SetStartMode

		private void LockServicesAgainstStart(string nameLike)
		{
			try
			{
				Log.WriteLine("LockServicesAgainstStart {0}*", nameLike);

				var services = ServiceObjectCollection.FromServicesLike(nameLike);
				foreach (ServiceObject service in services)
				{
					var serviceName = service.ServiceName;
					var originalStartMode = GetStartMode(serviceName);

					// Services already disabled or not found are left alone and never recorded, so
					// unlocking never enables a service that was disabled before this task ran.
					if (String.IsNullOrEmpty(originalStartMode) ||
						String.Equals(originalStartMode, "Disabled", StringComparison.OrdinalIgnoreCase))
					{
						continue;
					}

					if (!SetStartMode(serviceName, "Disabled"))
					{
						continue;
					}

					// The mode is read back to confirm the change before the original is recorded,
					// so only services this task really disabled are restored later.
					if (!String.Equals(GetStartMode(serviceName), "Disabled", StringComparison.OrdinalIgnoreCase))
					{
						continue;
					}

					originalStartModeByService[serviceName] = originalStartMode;
				}
			}
			catch (Exception ex)
			{
				Log.WriteLine("Error locking services: {0}", ex.Message);
			}
		} // proc LockServicesAgainstStart

		private void UnlockServicesAgainstStart(string nameLike)
		{
			try
			{
				Log.WriteLine("UnlockServicesAgainstStart {0}*", nameLike);

				// Works on a copied list of recorded services whose names start with nameLike,
				// compared case-insensitively.
				foreach (var lockedService in originalStartModeByService.Where(s => s.Key.StartsWith(nameLike, StringComparison.InvariantCultureIgnoreCase)).ToList())
				{
					var serviceName = lockedService.Key;
					var currentStartMode = GetStartMode(serviceName);

					// A start mode that someone else changed since the lock is kept as found.
					if (!String.Equals(currentStartMode, "Disabled", StringComparison.OrdinalIgnoreCase))
					{
						Log.WriteLine("Skip restoring start mode of service {0}: current mode is {1}", serviceName, currentStartMode);
						continue;
					}

					// Restores the mode recorded at lock time; for example, Auto becomes sc.exe
					// "start= auto".
					SetStartMode(serviceName, lockedService.Value);
					Log.WriteLine("Restored start mode of service {0} to {1}", serviceName, lockedService.Value);
				}
			}
			catch (Exception ex)
			{
				Log.WriteLine("Error unlocking services: {0}", ex.Message);
			}
		} // proc UnlockServicesAgainstStart

		#endregion
	}
} // namespace RaldaRix.Admin.Tasks
