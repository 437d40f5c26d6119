// Stand-in for ServiceBase of System.ServiceProcess (the framework's assembly identity; see ServiceController.cs), for
// the service host that Admin.ClientSv lacks. ServiceController.Start runs the service's program; its Run waits until the
// service's state names this process as the one starting, calls OnStart, reports the service running, waits until a
// Stop asks it to stop (state StopPending, or the service deleted), calls OnStop, reports it stopped and returns.
// Started by hand (not by ServiceController.Start), Run says so and returns, as on Windows.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;

namespace System.ServiceProcess
{
	#region -- class ServiceBase ------------------------------------------------------

	public class ServiceBase : Component
	{
		protected virtual void OnStart(string[] args)
		{
		} // proc OnStart

		protected virtual void OnStop()
		{
		} // proc OnStop

		public static void Run(ServiceBase service)
		{
			Run(new[] { service });
		} // proc Run

		public static void Run(ServiceBase[] services)
		{
			var pid = Process.GetCurrentProcess().Id;
			foreach (var service in services)
			{
				ServiceState s;
				for (var i = 0; (s = ServiceStore.Read(service.ServiceName)) == null || s.Status != ServiceState.StartPending || s.ProcessId != pid; i++)
				{
					if (i == 120)
					{
						Console.Error.WriteLine("Cannot start service {0} from the command line or a debugger. A Windows Service must first be installed and then started with ServiceController or sc.exe.", service.ServiceName);
						return;
					}
					Thread.Sleep(250);
				}
				service.OnStart(new string[0]);
				s.Status = ServiceState.Running;
				ServiceStore.Write(s);
			}

			for (var running = new List<ServiceBase>(services); running.Count > 0; Thread.Sleep(250))
				foreach (var service in running.ToArray())
				{
					var s = ServiceStore.Read(service.ServiceName);
					if (s != null && s.Status == ServiceState.Running)
						continue;
					service.OnStop();
					running.Remove(service);
					if (s != null)
					{
						s.Status = ServiceState.Stopped;
						s.ProcessId = 0;
						ServiceStore.Write(s);
					}
				}
		} // proc Run

		public string ServiceName { get; set; }
	} // class ServiceBase

	#endregion
}
