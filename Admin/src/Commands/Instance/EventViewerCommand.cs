using System.Diagnostics;

using ADMIN = RaldaRix.Admin;

namespace RaldaRix.Admin.Commands.Instance
{
	/// <summary>Startet die Ereignisvorwaltung von Windows.</summary>
	[System.ComponentModel.Description("Zeigt die Windows-Ereignisanzeige an")]
	[ADMIN.Command("eventview")]
	public class EventViewerCommand : ADMIN.CommandForInstance
	{
		public EventViewerCommand()
		{
		} // ctor

		public EventViewerCommand(string sDataSource)
			: base(sDataSource)
		{
		} // ctor

		/// <summary>
		/// Ignores the data source; always opens the local event viewer.
		/// </summary>
		public override void Run()
		{
			// Disposing the Process releases only the handle; the started event viewer keeps
			// running independently.
			using (Process p = new Process())
			{
				p.StartInfo.FileName = "eventvwr.exe";
				p.Start();
			} // using
		} // proc Run
	} // class EventViewerCommand
} // namespace RaldaRix.Admin.Commands.Instance
