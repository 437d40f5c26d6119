using System;
using System.IO;
using System.IO.Compression;

namespace RaldaRix.Unmix
{
	/// <summary>
	/// Reads a .mbakz zip archive: the entry ".backupinfo.xml" is the manifest, every other file
	/// entry is an item (id = entry name, stamp = LastWriteTime).
	/// </summary>
	internal class SourceZipBackup : SourceBase
	{
		private string sFileName;
		private ZipArchive zip = null;

		public SourceZipBackup(string sFileName)
		{
			if (!File.Exists(sFileName))
				throw new ExitCodeException(ExitCode.SourceNotFound);

			this.sFileName = sFileName;
		} // ctor

		public override void Dispose()
		{
			base.Dispose();
			if (zip != null)
				zip.Dispose();
		} // proc Dispose

		public override void Analyse(Context ctx)
		{
			try
			{
				zip = new ZipArchive(Program.OpenFile(sFileName, true), ZipArchiveMode.Read);
				bool lPropOnly = ctx.GetOption("proponly", false);
				foreach (ZipArchiveEntry entry in zip.Entries)
				{
					if (String.Compare(entry.FullName, ".backupinfo.xml", true) == 0)
						AddBackupInfo(entry.Open());
					else if (!lPropOnly && entry.Name.Length > 0) // Verzeichniseinträge haben keinen Namen
					{
						SourceMixBackup.CheckId(entry.FullName);
						AddSourceItem(new ZipItem(entry));
					}
				}
			}
			catch (Exception e) when (!(e is ExitCodeException))
			{
				throw new ExitCodeException(ExitCode.SourceInvalid, e);
			}
		} // proc Analyse

		#region -- class ZipItem ----------------------------------------------------------

		private class ZipItem : ISourceItem
		{
			private ZipArchiveEntry entry;

			public ZipItem(ZipArchiveEntry entry)
			{
				this.entry = entry;
			} // ctor

			public Stream OpenStream()
			{
				return entry.Open();
			} // func OpenStream

			public bool CheckFinish(Stream src)
			{
				return src != null;
			} // func CheckFinish

			public string Id { get { return entry.FullName; } }
			public long Size { get { return entry.Length; } }
			public DateTime Stamp { get { return entry.LastWriteTime.UtcDateTime; } }
		} // class ZipItem

		#endregion
	} // class SourceZipBackup
} // namespace RaldaRix.Unmix
