/*
 * Registered as the "config" command, it opens the configuration dialog modally for its data
 * source, which is null when the parameterless constructor is used, and returns when the dialog
 * closes.
 */
using System.ComponentModel;
using RaldaRix.Admin.Overview.Configuration;

namespace RaldaRix.Admin.Commands.Configuration
{
	[Command("config")]
	[Description("Festlegen von Einstellungen im Administrator. Dieser Befehl verfügt über keine Parameter, er kann demnach nicht im Quiet-Modus ausgeführt werden.")]
	public class ConfigurationCommand : Command
	{
		public ConfigurationCommand()
			: this(null)
		{
		}

		public ConfigurationCommand(string dataSource)
		{
			DataSource = dataSource;
		}

		private string DataSource { get; set; }

		public override void Run()
		{
			using (ConfigurationDialog dia = new ConfigurationDialog(DataSource))
				dia.ShowDialog();
		}
	}
}
