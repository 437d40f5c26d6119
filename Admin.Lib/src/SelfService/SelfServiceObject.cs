using System;
using System.IO;
using Raldarix.Admin;
using RaldaRix.Admin.Instance;
using RaldaRix.Core.Stuff;

namespace SelfService
{
	#region -- class SelfServiceObject --------------------------------------------------

	/// <summary>Dienste, deren Programm mit dem Administrator ausgeliefert wird.</summary>
	public static class SelfServiceObject
	{
		/// <summary>
		/// Richtet den Dienst ein, falls es ihn noch nicht gibt (Programm relativ zum Administrator,
		/// die Datenquelle der Instanz als Argument), und führt sCommand aus ("start" oder "stop").
		/// </summary>
		public static void RunServiceCommand(string sCommand, string sServiceName, string sDisplayName, string sDescription, string sRelativePath, ServerInstance instance, LogFile log)
		{
			ServiceObject so = new ServiceObject(sServiceName);
			if (so.ServiceController == null)
			{
				string sPath = Path.Combine(Path.GetDirectoryName(typeof(SelfServiceObject).Assembly.Location), sRelativePath);
				log.WriteLine("Richte Dienst {0} ein: {1}", sServiceName, sPath);
				so.InstallService(String.Format("\"{0}\" \"{1}\"", sPath, instance.DataSource), sDisplayName, sDescription);
				so = new ServiceObject(sServiceName);
			}

			log.WriteLine("Dienst {0}: {1}", sServiceName, sCommand);
			if (sCommand == "start")
				so.StartService(120000);
			else if (sCommand == "stop")
				so.StopService(120000);
			else
				throw new ArgumentException(String.Format("Unbekannter Dienstbefehl '{0}'.", sCommand));
		} // proc RunServiceCommand
	} // class SelfServiceObject

	#endregion
}
