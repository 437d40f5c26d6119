/*
 * Command-line entry for changing an instance's network settings. Its parameters fill three
 * nullable fields, where null means "not given", and Run hands them unchanged to a NetworkingTask
 * that the wizard executes.
 */
using System.ComponentModel;
using RaldaRix.Admin.UI;

namespace RaldaRix.Admin.Commands.Instance
{
	#region -- class NetworkingCommand -------------------------------------

	[Description("Änderung der Netzwerkeinstellungen")]
	[Command("networking")]
	public class NetworkingCommand : CommandForInstance
	{
		/// <summary>
		/// SqlBrowser can be set only through its property; no constructor takes it.
		/// </summary>
		private bool? lEnable = null;
		private ushort? wPort = null;
		private bool? lSqlBrowser = null;

		public NetworkingCommand()
			: base()
		{
		} // ctor

		public NetworkingCommand(string sDataSource)
			: base(sDataSource)
		{
		} // ctor

		public NetworkingCommand(string sDataSource, bool? lEnable, ushort? wPort)
			: base(sDataSource)
		{
			this.lEnable = lEnable;
			this.wPort = wPort;
		} // ctor

		public override void Run()
		{
			// The task decides how null values are treated; in interactive mode, for example, it
			// fills them from the instance.
			Wizard.Run(new NetworkingTask(DataSource, lEnable, wPort, lSqlBrowser));
		} // proc Run

		/// <summary>Soll das Netzwerkprotokoll aktiviert werden.</summary>
		[Description("Soll das Netzwerkprotokoll aktiviert werden.")]
		[CommandParameter(1002)]
		public bool? Enable { get { return lEnable; } set { lEnable = value; } }

		/// <summary>Port an dem die Datenbankinstanz hören soll. (0 steht für automatische Vergabe)</summary>
		[Description("Port an dem die Datenbankinstanz hören soll. (0 steht für automatische Vergabe)")]
		[CommandParameter(1003)]
		public ushort? Port { get { return wPort; } set { wPort = value; } }

		/// <summary>Soll der SqlBrowser gestartet werden.</summary>
		[Description("Soll der SqlBrowser gestartet werden.")]
		[CommandParameter(1004)]
		public bool? SqlBrowser { get { return lSqlBrowser; } set { lSqlBrowser = value; } }
	} // class NetworkingCommand

	#endregion
}
