using System;
using System.IO;
using System.ServiceProcess;
using RaldaRix.Core;
using RaldaRix.Core.Data;
using RaldaRix.Core.Stuff;

namespace RaldaRix.Admin.Client
{
	#region -- class ClientService ----------------------------------------------------

	/// <summary>
	/// Windows-Dienst Tw_Admin_Client: stellt den UpdateService über TCP-Remoting auf
	/// 127.0.0.1 bereit (Port in HKLM\Software\RaldaRix\Admin.Client\1.0, Wert port) und
	/// sucht regelmäßig nach Updates.
	/// </summary>
	internal class ClientService : ServiceBase
	{
		private ILogger log = null;
		private UpdateService service = null;

		public ClientService()
		{
			ServiceName = "Tw_Admin_Client";
		} // ctor

		protected override void OnStart(string[] args)
		{
			AppEnv.Init("Admin.ClientSv", "1.0", new AppData(new AppDataFiles()));
			log = new LogFile(Path.Combine(AppEnv.CommonApplicationData.FullName, "ClientSv.log"));
			log.LogMsg(LogMsgType.Information, "Start des Dienstes {0}", ServiceName);

			service = new UpdateService(log);
			service.RegisterCommunication();
			service.RegisterWebserviceQuery();
		} // proc OnStart

		protected override void OnStop()
		{
			log.LogMsg(LogMsgType.Information, "Stopp des Dienstes {0}", ServiceName);
			service.UnregisterCommunication();
			AppEnv.Done();
		} // proc OnStop
	} // class ClientService

	#endregion

	#region -- class Program ----------------------------------------------------------

	/// <summary>Start des Dienstes; nicht in ClientService, weil Mono die Basisklasse der
	/// Startklasse lädt, bevor es neben dem Programm sucht (sonst fehlt der ServiceBase-Ersatz).</summary>
	internal static class Program
	{
		public static void Main()
		{
			ServiceBase.Run(new ClientService());
		} // proc Main
	} // class Program

	#endregion
}
