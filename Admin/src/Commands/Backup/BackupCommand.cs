/*
 * A command registered as "backup" that receives a target file or backup name and a description as
 * numbered command parameters. Run hands them, with the data source, to a BackupTask that the
 * wizard executes.
 */
using System.ComponentModel;
using RaldaRix.Admin.UI;

namespace RaldaRix.Admin.Commands.Backup
{
	[Description("Erstellt ein Backup der Installation.")]
  [Command("backup")]
	public class BackupCommand : CommandForInstance
	{
		private string sDescription;
    private string sTargetFile;

		public BackupCommand()
		{
		}  // ctor

		public BackupCommand(string sDataSource)
			: base(sDataSource)
		{
		} // ctor

		public override void Run()
		{
			// Either value may still be null here; an empty target makes the task open its panel
			// to ask for one.
			Wizard.Run(new BackupTask(base.DataSource, sDescription, sTargetFile));
		} // proc Run

		[CommandParameter(1001, Name = "BackupName")]
		[Description("Dateiname für das Backup oder ein Backupname.")]
		public string TargetFile
		{
			get { return sTargetFile; }
			set { sTargetFile = value; }
		} // func TargetFile

		[CommandParameter(1002, Name = "Description")]
		[Description("Beschreibung des Backups.")]
		public string BackupDescription
		{
			get { return sDescription; }
			set { sDescription = value; }
		} // func BackupDescription
	} // class BackupCommand
} // namespace RaldaRix.Admin.Commands.Backup
