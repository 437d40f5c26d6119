using System;
using System.ComponentModel;
using RaldaRix.Core.Stuff;
using RaldaRix.Core;
using RaldaRix.Admin.UI;
using RaldaRix.Admin.Commands.Module;
using System.ServiceProcess;

namespace RaldaRix.Admin.Commands
{
	#region -- class ServiceCommand ---------------------------------------------------

	/// <summary>
	/// Verwaltet den Dienst der Datenbankinstanz.
	/// </summary>
	[Command("service"), Description("Verwaltet den Dienst der Datenbankinstanz.")]
	public class ServiceCommand : Command
	{
		private string sDataSource; // Datenbankinstanz
		private ServiceOperation iOperation; // Gibt an, ob der Dienst gestoppt oder gestartet wird.

		/// <summary>Erzeugt eine Dienste verwalten Kommando</summary>
		public ServiceCommand()
		{
		}// ctor

		/// <summary>Erzeugt eine Dienste verwalten Kommando</summary>
		/// <param name="sDataSource"></param>
		/// <param name="iOperation"></param>
		public ServiceCommand(string sDataSource, ServiceOperation iOperation)
			: base()
		{
			this.sDataSource = sDataSource;
			this.iOperation = iOperation;
		} // ctor

		/// <summary>Startet/Stoppt den Service der Datenbankinstanz.
		/// </summary>
		public override void Run()
		{
			// A leading '@' means a plain local Windows service name and bypasses the instance and
			// cron ordering.
			if (!String.IsNullOrEmpty(sDataSource) && sDataSource[0] == '@')
			{
				Wizard.Run(new ServiceTask(sDataSource.Substring(1), Operation));
				return;
			}

			switch (Operation)
			{
				case ServiceOperation.Start:
					// Starte den Datenbankdienst
					Wizard.Run(new ServiceInstanceTask(DataSource, ServiceOperation.Start), new ServiceTask("DorleNo_Cron", ServiceOperation.Start));
					break;
				case ServiceOperation.Stop:
					Wizard.Run(new ServiceTask("DorleNo_Cron", ServiceOperation.Stop), new ServiceInstanceTask(DataSource, ServiceOperation.Stop));
					break;
				case ServiceOperation.Restart:
					Wizard.Run(new ServiceTask("DorleNo_Cron", ServiceOperation.Stop), new ServiceInstanceTask(DataSource, ServiceOperation.Stop), new ServiceInstanceTask(DataSource, ServiceOperation.Start), new ServiceTask("DorleNo_Cron", ServiceOperation.Start));
					break;
			}
		} // proc Run

		/// <summary>
		/// Datenbankinstanz oder ein Dienstname des lokalen Computers. Nur Dienstnamen muss ein '@' voran gestellt werden.
		/// Geben Sie an dieser Stelle ein '~' so wird die Standardinstanz angesetzt.
		/// </summary>
		[CommandParameter(2, Optional = false), Description("Datenbankinstanz oder ein Dienstname des lokalen Computers. Nur Dienstnamen muss ein '@' voran gestellt werden. Geben Sie an dieser Stelle ein '~' so wird die Standardinstanz angesetzt.")]
		public string DataSource
		{
			get { return sDataSource; }
			set
			{
				if (value == "~")
					sDataSource = Environment.MachineName + "\\" + Global.StdInstanceName;
				else
					sDataSource = value;
			} // set
		} // prop DataSource

		/// <summary>
		/// Soll die Instanz gestartet 'Start', gestoppt 'Stop' oder neu gestartet 'restart' werden.
		/// </summary>
		[CommandParameter(1, Optional = false, Name = "Operation"), Description("Soll die Instanz gestartet 'Start', gestoppt 'Stop' oder neu gestartet 'restart' werden.")]
		public ServiceOperation Operation
		{
			get { return iOperation; }
			set { iOperation = value; }
		} // prop Operation
	} // class ServiceCommand

	#endregion
}
