using System;
using System.Data;
using System.Data.Common;
using RaldaRix.Admin.Instance;
using RaldaRix.Admin.UI;
using RaldaRix.Core;
using RaldaRix.Core.Data;

namespace RaldaRix.Admin.Commands.Backup
{
	#region -- class BackupBaseTask -----------------------------------------------------

	/// <summary>
	/// Sichert die Datenbanken der Installation unter einem Namen in das Backupverzeichnis des
	/// Servers (Core.dbo.BackupSystem, das den Lauf in Core.dbo.Backups mit Typ 'B' festhält).
	/// </summary>
	public abstract class BackupBaseTask : Task, ITaskInit
	{
		protected BackupBaseTask(string sDataSource, string sBackupName, string sDescription)
		{
			this.DataSource = sDataSource;
			this.BackupName = sBackupName;
			this.Description = sDescription;
		} // ctor

		public virtual void Init()
		{
			Instance = Wizard.GetInstance(ServiceProvider, DataSource, ServerReadState.Connection, true);
		} // proc Init

		public override void Execute()
		{
			using (DbCommand cmd = Instance.Connection.CreateProcedure("Core.dbo.BackupSystem"))
			{
				cmd.CommandTimeout = AppEnv.Data.Values.GetInt32("Tasks\\Backup\\Timeout");
				Instance.Connection.AddParameter(cmd, "@sName", DbType.String, 128, ParameterDirection.Input, BackupName);
				Instance.Connection.AddParameter(cmd, "@sDescription", DbType.String, 1024, ParameterDirection.Input, Description);
				cmd.ExecuteNonQueryExtended(this, "Datenbanksystem wird gesichert...", GetLastDuration(Instance.Connection, 'B'));
			}
		} // proc Execute

		/// <summary>Dauer (Sekunden) des letzten fehlerfreien Laufs dieser Art ('B' Backup, 'R' Wiederherstellung), null ohne einen.</summary>
		public static int? GetLastDuration(DBCon con, char cType)
		{
			using (DbCommand cmd = con.CreateCommand("select top 1 datediff(second, Start, Finish) from Core.dbo.Backups where Type = @cType and Finish is not null and Error is null order by Start desc"))
			{
				con.AddParameter(cmd, "@cType", cType.ToString());
				object r = cmd.ExecuteScalar();
				return r == null || r is DBNull ? (int?)null : Convert.ToInt32(r);
			}
		} // func GetLastDuration

		public override string Name { get { return String.Format("Backup der Installation {0}", DataSource); } }

		public string DataSource { get; private set; }
		public string BackupName { get; set; }
		public string Description { get; set; }
		public ServerInstance Instance { get; private set; }
	} // class BackupBaseTask

	#endregion
}
