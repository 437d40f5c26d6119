/*
 * Stops, starts or restarts a Windows service through ServiceController and shows the progress on
 * a wizard progress bar. ServiceBaseTask holds the operation logic and gets only the controller
 * from its subclasses. ServiceInstanceTask takes the controller from the server instance loaded in
 * Init and re-reads the instance after running; ServiceTask looks the service up by name in Init.
 * Init must run before Execute, because both Service properties return what Init found. On
 * restart, running dependent services are collected first and started again after the main
 * service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using RaldaRix.Admin.UI;
using RaldaRix.Admin.Properties;
using System.Threading;
using RaldaRix.Admin.Instance;
using RaldaRix.Core.Stuff;
using RaldaRix.Core;
using RaldaRix.Admin.Commands.Module;

namespace RaldaRix.Admin.Commands
{
	#region -- abstract class ServiceBaseTask -----------------------------------------

	public abstract class ServiceBaseTask : Task
	{
		private ServiceOperation iOperation; // Typ der Operation

		public ServiceBaseTask(ServiceOperation iOperation)
			: base()
		{
			this.iOperation = iOperation;
		} // ctor

		/// <summary>
		/// Polls once a second, up to 30 times, stepping the bar once per poll. Step(i) then adds
		/// the unused polls, so each call advances the bar by 30 in total. Example: reaching the
		/// target after 4 polls leaves i at 26, and 4 + 26 = 30.
		/// </summary>
		private void ServiceChange(ProgressBarProxy oBar, ServiceController sc, ServiceControllerStatus stateTarget)
		{
			oBar.StatusText = String.Format("Dienst {0} wird {1}...", sc.DisplayName, stateTarget == ServiceControllerStatus.Running ? "gestartet" : "gestoppt");

			int i = 30;
			do
			{
				Thread.Sleep(1000);
				sc.Refresh();
				oBar.Step(1);
			} while (--i > 0 && sc.Status != stateTarget);

			if (i == 0)
				throw new TwException(true, "Operation konnte nicht abgeschlossen werden.");

			oBar.Step(i);

			// Waits three more seconds after the status change so that the service is ready.
			Thread.Sleep(3000); // Anhalten damit der Dienst auch wirklich bereit ist
		} // func ServiceChange

		public override void Execute()
		{
			ServiceController sc = Service;
			List<string> runningDependentServices = new List<string>();

			// Refreshes the controller so the restart check sees the current status.
			sc.Refresh();
			if (iOperation == ServiceOperation.Restart && sc.Status != ServiceControllerStatus.Stopped)
			{
				// Fahre alle abhängigen Dienste herunter
				CollectRunningDependentServices(sc, runningDependentServices);
			}

			// The range is 29, or 59 for a restart, plus 29 for each dependent service that will
			// be restarted.
			using (ProgressBarProxy bar = CreateProgressBar(Name, 0, ((iOperation == ServiceOperation.Restart) ? 59 : 29) + runningDependentServices.Count * 29))
			{
				// Stoppe zuerst
				if ((iOperation & ServiceOperation.Stop) != 0)
				{
					if (sc.Status == ServiceControllerStatus.Stopped)
					{
						bar.Step(30);
					}
					else
					{
						sc.Stop();
						ServiceChange(bar, sc, ServiceControllerStatus.Stopped);
					}
				}

				sc.Refresh();

				// dann starten
				if ((iOperation & ServiceOperation.Start) != 0)
				{
					if (sc.Status == ServiceControllerStatus.Running)
					{
						bar.Step(30);
					}
					else
					{
						// A paused service is resumed with Continue instead of Start.
						if (sc.Status == ServiceControllerStatus.Paused)
							sc.Continue();
						else
							sc.Start();
						ServiceChange(bar, sc, ServiceControllerStatus.Running);
					}
				}

				if (iOperation == ServiceOperation.Restart)
				{
					StartServices(bar, runningDependentServices);
				}
			}
		} // proc Execute

		/// <summary>
		/// Walks dependents depth-first and records only running ones. Names already in the list
		/// are skipped, and each dependent controller is disposed after use.
		/// </summary>
		private static void CollectRunningDependentServices(ServiceController service, List<string> serviceNames)
		{
			foreach (ServiceController d in service.DependentServices)
			{
				using (d)
				{
					d.Refresh();
					if (d.Status == ServiceControllerStatus.Running && !serviceNames.Contains(d.ServiceName))
					{
						serviceNames.Add(d.ServiceName);
						CollectRunningDependentServices(d, serviceNames);
					}
				}
			}
		} // proc CollectRunningDependentServices

		/// <summary>
		/// Restarts the services in collection order; a service that is not Stopped only advances
		/// the bar by 30.
		/// </summary>
		private void StartServices(ProgressBarProxy oBar, List<string> serviceNames)
		{
			foreach (string dependentService in serviceNames)
			{
				ServiceController sc = new ServiceController(dependentService);
				try
				{
					sc.Refresh();
					if (sc.Status == ServiceControllerStatus.Stopped)
					{
						sc.Start();
						ServiceChange(oBar, sc, ServiceControllerStatus.Running);
					}
					else
						oBar.Step(30);
				}
				finally
				{
					sc.Close();
				}
			}
		} // proc StartServices

		/// <summary>
		/// Before Init the Service property is null, so a generic name is shown.
		/// </summary>
		public override string Name
		{
			get
			{
				ServiceController sc = Service;
				if (sc == null)
					return "Dienst verwalten";
				else
					return GetOperationName(sc, iOperation);
			} // get
		} // prop Name

		private static string GetOperationName(ServiceController sc, ServiceOperation oOp)
		{
			switch (oOp)
			{
				case ServiceOperation.Start:
					return String.Format("Starte '{0}'", sc.DisplayName);
				case ServiceOperation.Stop:
					return String.Format("Stoppe '{0}'", sc.DisplayName);
				case ServiceOperation.Restart:
					return String.Format("Starte '{0}' neu", sc.DisplayName);
				default:
					return "<error>";
			}
		} // func GetOperationName

		protected abstract ServiceController Service { get; }
	} // class ServiceBaseTask

	#endregion

	#region -- class ServiceInstanceTask ----------------------------------------------

	public class ServiceInstanceTask : ServiceBaseTask, ITaskInit
	{
		private ServerInstance oInst; // Datenbankinstanz
		private string sDataSource; // ServerInfo
		
		public ServiceInstanceTask(string sDataSource, ServiceOperation iOperation)
			: base(iOperation)
		{
			this.sDataSource = sDataSource;
		} // ctor

		public void Init()
		{
			// Loads the instance at the Service read state, which is where the Service controller
			// comes from.
			oInst = Wizard.GetInstance(ServiceProvider, sDataSource, ServerReadState.Service, true);
		} // proc Init

		public override void Execute()
		{
			base.Execute();
			// After the state change, the instance is read again up to the Connection state.
			oInst.ReRead(ServerReadState.Connection);
		} // proc Execute

		protected override ServiceController Service
		{
			get
			{
				return oInst == null ? null : oInst.Service;
			} // get
		} // prop Service
	} // class ServiceInstanceTask

	#endregion

	#region -- class ServiceTask ------------------------------------------------------

	public class ServiceTask : ServiceBaseTask, ITaskInit
	{
		private string sServiceName;
		private ServiceController sc;

		public ServiceTask(string sServiceName, ServiceOperation iOperation)
			: base(iOperation)
		{
			this.sServiceName = sServiceName;
		} // ctor

		public void Init()
		{
			// Searches all services on the local computer; if none matches, Init throws.
			sc = ServerInstance.FindService(ServiceController.GetServices(), sServiceName);
			if (sc == null)
				throw new TwException(false, "Angegebener Dienst '{0}' nicht gefunden.", sServiceName);
		} // proc Init

		protected override ServiceController Service
		{
			get
			{
				return sc;
			} // get
		} // prop Service
	} // class ServiceTask

	#endregion
}
