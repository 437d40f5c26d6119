/*
 * Restores an installation from a backup and guards the update steps around it with a backup of
 * its own. RestoreTask.Init must run before Execute because it sets Instance; in interactive mode
 * it also loads the server's backup list for RestorePanel, which writes the chosen name or path
 * back into BackupSource. Execute takes either a backup name that is already on the server, or a
 * local file that it first copies or uploads to the server under a fixed name. It then runs the
 * server's restore procedure and deletes the copied file. SecureBackupTask sets an admin flag,
 * waits for other connections to close, and takes a backup; Commit clears the flag, and Rollback
 * restores that backup and then clears the flag. Both tasks share RevokeStatus,
 * SingleConnectionBlocker and EnsureProcedure.
 */
using CK.Admin.Utils;
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using RaldaRix.Admin.UI;
using RaldaRix.Core;
using RaldaRix.Core.Data;
using RaldaRix.Core.Stuff;

namespace RaldaRix.Admin.Commands.Backup
{
    public class RestoreTask : Task, ITaskInit
	{
		public RestoreTask(string dataSource, string backupSource)
		{
			this.DataSource = dataSource;
			this.BackupSource = backupSource;
			this.Backups = null;
			this.Instance = null;
		}

		public override string Name
		{
			get { return String.Format("Zustand der Installation {0} wiederherstellen", DataSource); }
		}

		public DataTable Backups { get; private set; }
		public string BackupSource { get; set; }

		private string DataSource { get; set; }
		private Admin.Instance.ServerInstance Instance { get; set; }

		/// <summary>
		/// Instance is set here and Execute depends on it. In quiet mode no panel is shown, so the
		/// backup list is not loaded.
		/// </summary>
		public void Init()
		{
			Instance = Wizard.GetInstance(ServiceProvider, DataSource, RaldaRix.Admin.Instance.ServerReadState.Content, true);
			if (IsQuiet) // Quiet mode don't need further init
			{
				CheckSource();
				return;
			}

			// RestorePanel binds to this table and reads its Name, Created, Description, Size,
			// Packed, MachineName and AdminVersion columns.
			Backups = new DataTable("Backups");
			using (DbCommand dbc = Instance.Connection.CreateProcedure("Core.dbo.BackupList"))
			using (DbDataReader r = dbc.ExecuteReader())
				Backups.Load(r);
    }

		private void CheckSource()
		{
			if (String.IsNullOrEmpty(BackupSource))
				throw new WizardException("Keine Backup-Datei für Wiederherstellung angegeben.");
		}

		public override WizardPanel FirstPanel
		{
			// Returns null when a source was already given, so no selection page is shown.
			get { return String.IsNullOrEmpty(BackupSource) ? new RestorePanel() : null; }
		}

		/// <summary>
		/// Path.GetExtension alone would turn "x.mbak.gz" into ".gz", so the double extension is
		/// checked first. For example, "x.MBAK.GZ" gives ".mbak.gz" and "x.mbak" gives ".mbak".
		/// </summary>
		private string GetExtension(string backupSource)
		{
			if (backupSource.EndsWith(".mbak.gz", StringComparison.OrdinalIgnoreCase))
				return ".mbak.gz";
			else
				return Path.GetExtension(backupSource);
		}

		public override void Execute()
		{
			string sServerFile;
			string sUploadedFile = null;

			// The check is repeated here so that an empty source fails before anything on the
			// server changes.
			CheckSource();

      SecureBackupTask.EnsureProcedure(Instance.Connection);
			// Returns only when the blocker procedure reports no rows, so the restore does not
			// start while other connections remain.
			SecureBackupTask.SingleConnectionBlocker(this, Instance.Connection, WizardUI);

      // A directory separator marks a local file path. A plain name is taken as a backup already
      // on the server and is passed through unchanged.
      if (BackupSource.IndexOf(Path.DirectorySeparatorChar) != -1)
			{
				FileInfo fi = new FileInfo(BackupSource);
				if (!fi.Exists)
					throw new WizardException("Datei nicht gefunden.\nBackupquelle: {0}", fi.FullName);

				// The target is the server's BackupPath joined with a fixed name plus the source's
				// extension. sServerFile then passes the same fixed name to the restore without
				// that extension.
				sUploadedFile = Path.Combine(Instance.GetConfig("BackupPath"), "D4137C64EBF04102ADD48C9EDAA44329" + GetExtension(BackupSource));

				using (ProgressBarProxy p = CreateProgressBar("Datei auf den Server laden...", 0, 1000))
				using (Stream srcStream = fi.Open(FileMode.Open, FileAccess.Read))
				{
					// A local instance or a network target path is written straight through the
					// file system. Otherwise the file is streamed over the database connection.
					if (Instance.IsLocal || CK.Admin.Utils.Helper.PathIsNetworkPath(sUploadedFile))
					{
						using (Stream destStream = new FileStream(sUploadedFile, FileMode.Create))
						{
							int iReadByteCount = 0;
							Byte[] buffer = new Byte[4096];
							while ((iReadByteCount = srcStream.Read(buffer, 0, buffer.Length)) > 0)
							{
								destStream.Write(buffer, 0, iReadByteCount);
								// Scales the bytes written to a range of 0 to 1000; for example,
								// 2,048,000 of 4,096,000 bytes gives 500. An empty file never
								// enters the loop, so this division is not reached.
								p.Position = (int)(destStream.Length * 1000 / srcStream.Length);
							}
						}
					}
					else
					{
						CoreDB.FileUpload(srcStream, Instance.Connection, sUploadedFile, fi.Length, p, 0, 1000);
					}
				}

				sServerFile = "D4137C64EBF04102ADD48C9EDAA44329";
			}
			else
				sServerFile = BackupSource;

			using (DbCommand dbc = Instance.Connection.CreateProcedure("Core.dbo.RestoreSystem"))
			{
				// Moves the connection away from its current database before the restore procedure
				// runs.
				Instance.Connection.Connection.ChangeDatabase("master");
				dbc.CommandTimeout = AppEnv.Data.Values.GetInt32("Tasks\\Backup\\Timeout");
				Instance.Connection.AddParameter(dbc, "@sName", DbType.String, 128, ParameterDirection.Input, sServerFile);
				CanCancel = false;
				// Shows progress under this title, using the duration last recorded for the 'R'
				// kind as the estimate.
				dbc.ExecuteNonQueryExtended(this, "Datenbanksystem wird wiederhergestellt...", BackupBaseTask.GetLastDuration(Instance.Connection, 'R'));
				// Clears the InAdminOperation flag once the restore has finished.
				SecureBackupTask.RevokeStatus(Instance.Connection);
				CanCancel = true;
			}

			// A copied file is only present for a path source. On a local instance it is deleted
			// directly; otherwise the server's FileDelete procedure removes it.
			if (!String.IsNullOrEmpty(sUploadedFile))
			{
				if (Instance.IsLocal)
					File.Delete(sUploadedFile);
				else
				{
					using (DbCommand dbc = Instance.Connection.CreateProcedure("Core.dbo.FileDelete"))
					{
						Instance.Connection.AddParameter(dbc, "@sFileName", DbType.String, 4000, ParameterDirection.Input, sUploadedFile);
						dbc.ExecuteNonQuery();
					}
				}
			}
		}
	} // class RestoreTask

  public class SecureBackupTask : BackupBaseTask, ITaskTransaktion
	{
		public SecureBackupTask(string dataSource)
			: base(dataSource, Admin.Properties.Resources.Update, String.Format(Admin.Properties.Resources.SecureBackupFrom, DateTime.Now))
		{
			// Rollback reads this flag to decide whether the backup exists and should be restored.
			BackupDone = false;
		}

		private bool BackupDone { get; set; }

		/// <summary>
		/// Sets the InAdminOperation setting to false. RestoreTask, Commit and Rollback all use it
		/// to end an admin operation.
		/// </summary>
		public static void RevokeStatus(Core.Data.DBCon oCon)
		{
			using (DbCommand dbc = oCon.CreateProcedure("Core.dbo.ConfigSet"))
			{
				oCon.AddParameter(dbc, "@sID", "InAdminOperation");
				oCon.AddParameter(dbc, "@sValue", "false");
				dbc.ExecuteNonQuery();
			}
		}

    public override void Execute()
    {
      // Status der Datenbank muss gesetzt sein für Logins nach dem Admin-Zugriff
      using (DbCommand dbc = Instance.Connection.CreateProcedure("Core.dbo.ConfigSet"))
      {
        Instance.Connection.AddParameter(dbc, "@sID", "InAdminOperation");
        Instance.Connection.AddParameter(dbc, "@sValue", "true");
        dbc.ExecuteNonQuery();
      }

      SingleConnectionBlocker(this, Instance.Connection, WizardUI);
      // The backup is skipped only when both the intern mode and the "nobackup" argument are
      // present.
      if (!Global.IsIntern || !Core.Stuff.ArgParser.ExistsValue("nobackup"))
        base.Execute();

      // This line is reached only if every step above returned without throwing.
      BackupDone = true;
    }

    public void Commit()
		{
			RevokeStatus(Instance.Connection);
		}

		/// <summary>
		/// Clearing all pools after the disconnect means no pooled connection is reused when the
		/// connection is rebuilt. The backup is restored only if Execute finished; the flag is
		/// cleared in either case.
		/// </summary>
		public void Rollback()
		{
			Instance.Connection.Disconnect();
			System.Data.SqlClient.SqlConnection.ClearAllPools();
			Instance.Connection.Connect();
			if (BackupDone)
			{
				// The procedure is called by its short name, so the connection has to be on Core.
				Instance.Connection.Connection.ChangeDatabase("Core");
				using (DbCommand dbc = Instance.Connection.CreateProcedure("dbo.RestoreSystem"))
				{
					dbc.CommandTimeout = AppEnv.Data.Values.GetInt32("Tasks\\Backup\\Timeout");
					Instance.Connection.AddParameter(dbc, "@sName", DbType.String, 128, ParameterDirection.Input, BackupName);
					dbc.ExecuteNonQueryExtended(this, "Zurückdrehen des Updatevorgangs...", BackupBaseTask.GetLastDuration(Instance.Connection, 'R'));
				}
			}
			RevokeStatus(Instance.Connection);
		}

		#region -- SingleConnectionBlocker --------------------------------------------------

		/// <summary>
		/// Repeats the blocker query until it returns no rows. Each non-empty result is shown in a
		/// dialog: Cancel aborts the current thread, and the kill option switches each module
		/// database to single user and back. After any other choice the query simply runs again, so
		/// the user can close connections and retry.
		/// </summary>
		public static void SingleConnectionBlocker(Task task, Core.Data.DBCon oCon, IWizardUI oWizUI)
		{
			EnsureProcedure(oCon);

			using (DbCommand dbc = oCon.CreateProcedure("Core.dbo.SingleConnectionBlocker"))
			{
				while (true)
				{
					using (DbDataReader r = dbc.ExecuteReader())
					using (DataTable tab = new DataTable())
					{
						tab.Load(r);

						if (tab.Rows.Count == 0)
							break;

            ConnectionBlockedDialog.Sync dia = new ConnectionBlockedDialog.Sync(tab);
						switch (oWizUI.ShowDialog(dia))
						{
							case System.Windows.Forms.DialogResult.Cancel:
								System.Threading.Thread.CurrentThread.Abort();
								break;
						}

						if (dia.KillAllConnections)
						{
							using (DbCommand dbcModul = oCon.CreateProcedure("Module.dbo.ModulList"))
							using (DbDataReader rModule = dbcModul.ExecuteReader())
							{
								while (rModule.Read())
								{
									string sDBName = rModule.GetString("DatabaseName");
									if (!String.IsNullOrEmpty(sDBName))
									{
										task.Log.WriteLine("-- Verbindung zur Datenbank {0} trennen", sDBName);
                                        // Datenbank auf single_user setzen und rollback immediate -> alle Verbindungen werden geschlossen, und user kann anderer anmelden
                                        using (DbCommand dbcSingleUser = oCon.CreateCommand(String.Format("ALTER DATABASE [{0}] SET SINGLE_USER WITH ROLLBACK IMMEDIATE", sDBName.Replace("]", "]]")))) {
                                            dbcSingleUser.ExecuteNonQuery();
                                        }
                                        //Datenbank wieder auf multi_user setzen.
                                        using (DbCommand dbcMultiUser = oCon.CreateCommand(String.Format("ALTER DATABASE [{0}] SET MULTI_USER", sDBName.Replace("]", "]]")))) {
                                            dbcMultiUser.ExecuteNonQuery();
                                        }
									}
								}
							}
						}
					}
				}
			}
		}

    /// <summary>
    /// Leaves the connection on Core. Both procedures are dropped first because CREATE PROCEDURE
    /// fails on a name that already exists, and they are then recreated from the resource scripts.
    /// </summary>
    public static void EnsureProcedure(Core.Data.DBCon oCon)
    {
      using (DbCommand dbc = oCon.CreateCommand("use Core"))
        dbc.ExecuteNonQuery();

      using (DbCommand dbc = oCon.CreateCommand("if exists(select * from sys.objects where name = 'SingleConnectionBlocker' and type = 'P') drop procedure dbo.SingleConnectionBlocker"))
        dbc.ExecuteNonQuery();

      using (DbCommand dbc = oCon.CreateCommand("if exists(select * from sys.objects where name = 'IsSingleConnection' and type = 'P') drop procedure dbo.IsSingleConnection")) //Wichtig auch der alte Prozess muss gelöscht werden wegen der Umbennenung
        dbc.ExecuteNonQuery();

      using (DbCommand dbc = oCon.CreateCommand(Admin.Properties.Resources.SingleConnectionBlocker))
        dbc.ExecuteNonQuery();


      using (DbCommand dbc = oCon.CreateCommand(Admin.Properties.Resources.IsSingleConnection))
        dbc.ExecuteNonQuery();
    }
    #endregion

  }
} // namespace RaldaRix.Admin.Commands.Backup
