using System;
using System.Windows.Forms;
using RaldaRix.Admin.Instance;
using RaldaRix.Admin.UI;
using RaldaRix.Core.Ctrls;

namespace RaldaRix.Admin.Commands.Instance
{
	#region -- class SqlServerUpgradePanel --------------------------------------------

	/// <summary>Erste Seite von ugradesqlserv: sagt, was die Aktualisierung tut, bevor sie beginnt.</summary>
	public class SqlServerUpgradePanel : WizardPanel
	{
		private TwLabel lblText = new TwLabel();

		public SqlServerUpgradePanel()
		{
			Title = "Microsoft SQL Server aktualisieren";
			lblText.Dock = DockStyle.Fill;
			Controls.Add(lblText);
		} // ctor

		protected override void OnInit()
		{
			base.OnInit();

			SqlServerUpgradeTask task = (SqlServerUpgradeTask)Task;
			string machine, name;
			ServerInstance.SplitDataSourceName(task.DataSource, out machine, out name);
			SubTitle = task.Name;
			lblText.Text = String.Format(
				"Der Microsoft SQL Server der Installation {0} (Version {1}) wird auf die Version {2} des Pakets MSSQL64 aktualisiert.\n\n" +
				"Vorher wird ein Backup der Installation erstellt. Während der Aktualisierung ist die Installation nicht erreichbar; " +
				"beenden Sie alle Programme, die mit ihr verbunden sind.\n\nMit \"Weiter\" beginnt die Aktualisierung.",
				task.DataSource, ServerInstance.LocalInstanceVersion(name), task.Wizard.FindTask<CollectPackagesTask>().FindByName("MSSQL64").Version);
		} // proc OnInit
	} // class SqlServerUpgradePanel

	#endregion
}
