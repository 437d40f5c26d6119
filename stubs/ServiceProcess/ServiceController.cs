// Stand-in for ServiceController, ServiceControllerStatus and TimeoutException of System.ServiceProcess (an assembly of
// the framework's name and identity: Mono's own ServiceController throws NotImplementedException), with the members that
// Admin.Lib, Admin.Client and Admin call. The services are those of ServiceStore (registry keys, state files). Start runs the program of
// the service's ImagePath as a process without standard streams, whose ServiceBase.Run reports it running; a service
// whose ImagePath names no program here (such as an instance of the SQL Server stand-in) runs without a process. Stop
// asks the process to stop (ServiceBase.Run sees it); a service whose process has ended counts as stopped.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;

[assembly: System.Reflection.AssemblyVersion("4.0.0.0")]

namespace System.ServiceProcess
{
	#region -- enum ServiceControllerStatus -------------------------------------------

	public enum ServiceControllerStatus
	{
		Stopped = ServiceState.Stopped,
		StartPending = ServiceState.StartPending,
		StopPending = ServiceState.StopPending,
		Running = ServiceState.Running,
		Paused = ServiceState.Paused
	} // enum ServiceControllerStatus

	#endregion

	#region -- class TimeoutException -------------------------------------------------

	public class TimeoutException : SystemException
	{
		public TimeoutException(string message)
			: base(message)
		{
		} // ctor
	} // class TimeoutException

	#endregion

	#region -- class ServiceController ------------------------------------------------

	public class ServiceController : Component
	{
		private ServiceState state; // read at the first question, again after Refresh
		private string displayName;

		public ServiceController(string name)
		{
			ServiceName = name;
		} // ctor

		public static ServiceController[] GetServices()
		{
			return Array.ConvertAll(ServiceStore.Names(), n => new ServiceController(n));
		} // func GetServices

		/// <summary>Only this machine has services here; another machine's service control manager cannot be reached.</summary>
		public static ServiceController[] GetServices(string machineName)
		{
			if (machineName != "." && String.Compare(machineName, Environment.MachineName, true) != 0 && String.Compare(machineName, "localhost", true) != 0)
				throw new InvalidOperationException(String.Format("Cannot open Service Control Manager on computer '{0}'. This operation might require other privileges.", machineName), new Win32Exception(1722, "The RPC server is unavailable."));
			return GetServices();
		} // func GetServices

		private InvalidOperationException NotFound()
		{
			return new InvalidOperationException(String.Format("Service {0} was not found on computer '.'.", ServiceName), new Win32Exception(1060, "The specified service does not exist as an installed service."));
		} // func NotFound

		private InvalidOperationException Failed(string operation, int error, string message)
		{
			return new InvalidOperationException(String.Format("Cannot {0} service {1} on computer '.'.", operation, ServiceName), new Win32Exception(error, message));
		} // func Failed

		private T FromKey<T>(Func<RegistryKey, T> read)
		{
			using (var k = ServiceStore.OpenKey(ServiceName, false))
				return k == null ? throw NotFound() : read(k);
		} // func FromKey

		private ServiceState Current()
		{
			return ServiceStore.Read(ServiceName) ?? throw NotFound();
		} // func Current

		public void Refresh()
		{
			state = null;
		} // proc Refresh

		public void Close()
		{
			state = null;
			displayName = null;
		} // proc Close

		protected override void Dispose(bool disposing)
		{
			Close();
			base.Dispose(disposing);
		} // proc Dispose

		public void Start()
		{
			var s = Current();
			var start = FromKey(k => Convert.ToInt32(k.GetValue("Start", (int)ServiceStartMode.Manual)));
			var image = FromKey(k => (string)k.GetValue("ImagePath")) ?? "";
			if (s.Status != ServiceState.Stopped)
				throw Failed("start", 1056, "An instance of the service is already running.");
			if (start == (int)ServiceStartMode.Disabled)
				throw Failed("start", 1058, "The service cannot be started, either because it is disabled or because it has no enabled devices associated with it.");

			// the program of ImagePath: in quotes, or up to the first blank
			var quoted = image.StartsWith("\"");
			var end = image.IndexOf(quoted ? '"' : ' ', quoted ? 1 : 0);
			if (end < 0)
				end = image.Length;
			var program = quoted ? image.Substring(1, end - 1) : image.Substring(0, end);
			if (File.Exists(program))
			{
				s.Status = ServiceState.StartPending;
				s.ProcessId = 0;
				ServiceStore.Write(s);
				// through the shell, which gives the process no standard streams (as a service has none) and execs it under
				// the same id; a program of .NET under mono
				var command = (program.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) ? "mono \"" : "\"") + program + "\" " + image.Substring(Math.Min(end + 1, image.Length));
				using (var p = Process.Start(new ProcessStartInfo("/bin/sh", "-c \"exec \\\"$0\\\" \\\"$@\\\" </dev/null >/dev/null 2>&1\" " + command) { UseShellExecute = false }))
					s.ProcessId = p.Id;
			}
			else
				s.Status = ServiceState.Running;
			ServiceStore.Write(s); // ServiceBase.Run in the process waits for its own id here
		} // proc Start

		/// <summary>Stops the running services that depend on this one first, as on Windows.</summary>
		public void Stop()
		{
			foreach (var d in DependentServices)
			{
				if (d.Status != ServiceControllerStatus.Stopped)
				{
					d.Stop();
					d.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
				}
			}
			var s = Current();
			if (s.Status != ServiceState.Running && s.Status != ServiceState.Paused)
				throw Failed("stop", 1062, "The service has not been started.");
			s.Status = s.ProcessId == 0 ? ServiceState.Stopped : ServiceState.StopPending;
			ServiceStore.Write(s);
		} // proc Stop

		public void Continue()
		{
			var s = Current();
			if (s.Status != ServiceState.Paused)
				throw Failed("resume", 1062, "The service has not been started.");
			s.Status = ServiceState.Running;
			ServiceStore.Write(s);
		} // proc Continue

		public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
		{
			var end = DateTime.UtcNow + timeout;
			for (Refresh(); Status != desiredStatus; Refresh())
			{
				if (DateTime.UtcNow >= end)
					throw new TimeoutException("Time out has expired and the operation has not been completed.");
				Thread.Sleep(250);
			}
		} // proc WaitForStatus

		public string ServiceName { get; private set; }
		public string DisplayName => displayName ?? (displayName = FromKey(k => (string)k.GetValue("DisplayName")) ?? ServiceName);
		public ServiceControllerStatus Status => (ServiceControllerStatus)(state ?? (state = Current())).Status;

		public ServiceController[] DependentServices
			=> Array.FindAll(GetServices(), s => s.FromKey(k => k.GetValue("DependOnService") as string[] ?? new string[0]).Any(n => String.Compare(n, ServiceName, true) == 0));
	} // class ServiceController

	#endregion
}
