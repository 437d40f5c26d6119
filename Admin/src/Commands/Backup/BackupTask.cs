/*
 * Creates a backup of an instance and, when the target is a path, brings the produced file there.
 * Init reads the backup folder and file type from the instance configuration. Execute lets the
 * base task write the backup, then aligns the target's ending with the produced file. It then
 * either moves the file on the same local drive or streams it through server procedures. A target
 * without dot or backslash counts as a backup name and stays in the default location.
 */
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;

using ZENVEVO.Controls;
using RaldaRix.Admin.Instance;
using RaldaRix.Admin.UI;
using RaldaRix.Core.Stuff;

namespace RaldaRix.Admin.Commands.Backup
{
	public class BackupTask : BackupBaseTask
	{
		public BackupTask(string dataSource, string description, string targetFile)
			: base(dataSource, "FileCopy.0BDEBD4EF68249F7A24284A1FA513711", description)
		{
			TargetFile = targetFile;
		} // ctor

		public string TargetFile { get; set; }

		private string sBackupPath { get; set; }
		public string Extension { get; private set; }

		public override WizardPanel FirstPanel
		{
			get
			{
				if (String.IsNullOrEmpty(TargetFile))
					return new BackupPanel(this);
				else
					return null;
			} // prop FirstPanel
		} // prop FirstPanel

		private void CheckTargetFile()
		{
			if (String.IsNullOrEmpty(TargetFile))
				throw new WizardException("Keine Ziel-Datei angegebenen.");

			// Backup names have no folder, so only real paths need an existing directory.
			if (!IsBackupName && !Directory.Exists(Path.GetDirectoryName(TargetFile)))
				throw new WizardException("Verzeichnis existiert nicht.");
		} // func CheckTargetFile

		public override void Init()
		{
			base.Init();

			// Check the target file
			if (IsQuiet)
				CheckTargetFile();

			sBackupPath = Instance.GetConfig("BackupPath");
			Extension = Instance.GetConfig("BackupType");
			if (String.IsNullOrEmpty(Extension))
				Extension = ".mbakz";
			// The configured value needs its leading dot; the default ".mbakz" becomes "mbakz",
			// which is later joined to names after an explicit dot.
			Extension = Extension.Substring(1); // remove .
		} // proc Init

		/// <summary>
		/// Makes the target's ending match the produced file, e.g. target "D:\x.mbak" with source
		/// "n.mbakz" and extension "mbakz": four characters are cut, keeping the dot, giving
		/// "D:\x.mbakz". A target with no known ending just gets "." plus the extension.
		/// </summary>
		private void CorrectEnding(string sourceFile)
		{
			if (TargetFile.EndsWith(".mbak.gz", StringComparison.OrdinalIgnoreCase))
			{
				if (!sourceFile.EndsWith(".mbak.gz", StringComparison.OrdinalIgnoreCase))
					TargetFile = TargetFile.Substring(0, TargetFile.Length - 7) + Extension;
			}
			else if (TargetFile.EndsWith(".mbakz", StringComparison.OrdinalIgnoreCase))
			{
				if (!sourceFile.EndsWith(".mbakz", StringComparison.OrdinalIgnoreCase))
					TargetFile = TargetFile.Substring(0, TargetFile.Length - 5) + Extension;
			}
			else if (TargetFile.EndsWith(".mbak", StringComparison.OrdinalIgnoreCase))
			{
				if (!sourceFile.EndsWith(".mbak", StringComparison.OrdinalIgnoreCase))
					TargetFile = TargetFile.Substring(0, TargetFile.Length - 4) + Extension;
			}
			else
				TargetFile = TargetFile + "." + Extension;
		} // proc CorrectEnding

		private void CopyOnLocalDisk(string sSourceFileName)
		{
			// File.Move fails when the destination exists, so an old target is deleted first; the
			// backup file itself is moved, not copied.
			if (File.Exists(TargetFile))
				File.Delete(TargetFile);
			File.Move(sSourceFileName, TargetFile);
		} // proc CopyOnLocalDisk

		private void CopyOnRemoteDisk(string sSourceFileName)
		{
			// Get the length
      long iSize;
      long iDone = 0;
      // The server reports the file size as the procedure's return value; it is used to scale the
      // progress bar.
      using (var dbc = Instance.Connection.CreateProcedure("Core.dbo.FileLength"))
      {
        Instance.Connection.AddParameter(dbc, "@sFileName", sSourceFileName);
        var pReturn = Instance.Connection.AddParameter(dbc, DbType.Int64, ParameterDirection.ReturnValue, null);

        dbc.ExecuteNonQuery();

        iSize = (long)pReturn.Value;
      }
			// Copy the file
			byte[] abBytes = new byte[4096];
			using (FileStream sw = new FileStream(TargetFile, FileMode.Create))
			using (ProgressBarProxy pb = CreateProgressBar("Kopiere das Backup ins Zielverzeichnis...", 0, 1000))
      using (var dbc = Instance.Connection.CreateProcedure("Core.dbo.FileLoad"))
			{
				Instance.Connection.AddParameter(dbc, "@sFileName", sSourceFileName);

				using (var dr = dbc.ExecuteReader())
				{
					while (dr.Read())
					{
						int iReadBytes = dr.GetInt32(0);
						iDone += iReadBytes;
						// Each row holds a byte count and that many bytes, which must fit the
						// 4096-byte buffer; with a size of 8192, the first full chunk sets the bar
						// to 500 of 1000.
						dr.GetBytes(1, 0, abBytes, 0, iReadBytes);
						sw.Write(abBytes, 0, iReadBytes);
						pb.Position = (int)(iDone * 1000 / iSize);
					} // while
				} // using dr
			} // using dbc
      // Remove the file
      using (var dbc = Instance.Connection.CreateProcedure("Core.dbo.FileDelete"))
      {
        Instance.Connection.AddParameter(dbc, "@sFileName", sSourceFileName);
        dbc.ExecuteNonQuery();
      } // using dbc
    } // proc CopyOnRemoteDisk

		public override void Execute()
		{
			if (!IsQuiet)
				CheckTargetFile();

			// Create only a backup to the default location
			if (IsBackupName)
			{
				BackupName = TargetFile;
				base.Execute();
			}
			else
			{
				base.Execute();

				// Move the file to the new location
				string sSourceFile = GetBackupToCopy();
				CorrectEnding(sSourceFile);

				// localy
				if (Instance.IsLocal && String.Compare(sSourceFile.Substring(0, 3), TargetFile.Substring(0, 3), true) == 0)
				{
					CopyOnLocalDisk(sSourceFile);
				}
				else // remote
				{
					CopyOnRemoteDisk(sSourceFile);
				} // if disk
			} // if create backup
		} // proc Execute

		private string GetBackupToCopy()
		{
			return Path.Combine(sBackupPath, BackupName + "." + Extension);
		} // func GetBackupToCopy

		/// <summary>
		/// "BeforeRestore" is a backup name; "D:\b.mbakz" is not.
		/// </summary>
		public bool IsBackupName { get { return !String.IsNullOrEmpty(TargetFile) && TargetFile.IndexOf('.') == -1 && TargetFile.IndexOf('\\') == -1; } }
		public override string Name { get { return String.Format(Properties.Resources.CreateBackupOfInstallation, base.DataSource); } }
	} // class BackupTask
} // namespace RaldaRix.Admin.Commands.Backup
