/*
 * Command registered as IgnoreInteruptedActionCommand. Running it starts a wizard with an
 * IgnoreInteruptedActionTask for the command's data source.
 */
using RaldaRix.Admin.UI;

using ADMIN = RaldaRix.Admin;

namespace RaldaRix.Admin.Commands.Instance
{
	[System.ComponentModel.Description("Ignoriere den letzten unterbrochenen Vorgang")]
	[ADMIN.Command("IgnoreInteruptedActionCommand")]
	public class IgnoreInteruptedActionCommand : ADMIN.CommandForInstance
	{
		public IgnoreInteruptedActionCommand()
		{
		} // ctor

		public IgnoreInteruptedActionCommand(string dataSource)
			: base(dataSource)
		{
		} // ctor

		public override void Run()
		{
			Wizard.Run(new IgnoreInteruptedActionTask(DataSource));
		} // proc Run
	} // class IgnoreInteruptedActionCommand
} // namespace RaldaRix.Admin.Commands.Instance
