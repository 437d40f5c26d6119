// Stand-in for Admin.Cron.exe, the program of the cron service DorleNo_Cron (the service for periodic
// tasks that the msiexec stand-in registers with ADDLOCAL=Cron), an outside program that the admin
// program only registers instances for, changes jobs of and starts and stops: a service that starts
// and runs until it is stopped, nothing more.
using System.ServiceProcess;

// Main stands in a class of its own (see stubs/SqlServer/Service): Mono would load ServiceBase from
// its own System.ServiceProcess for a class that derives from it.
static class Program
{
	static void Main()
	{
		ServiceBase.Run(new ServiceBase { ServiceName = "DorleNo_Cron" });
	} // proc Main
} // class Program
