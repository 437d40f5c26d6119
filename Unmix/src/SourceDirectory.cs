/*
 * Reads a backup from a directory tree. With the "proponly" option only the root's
 * ".backupinfo.xml" is read as the manifest. Otherwise every file below the directory becomes an
 * item, with the root manifest routed to AddBackupInfo instead. Item ids are paths relative to the
 * base directory.
 */
using System;
using System.IO;

namespace RaldaRix.Unmix
{
	internal class SourceDirectory : SourceBase
	{
		private DirectoryInfo diBase;

		public SourceDirectory(string sDirectoryName)
		{
			// Any failure, including an invalid name or a missing directory, becomes
			// ExitCode.SourceNotFound.
			try
			{
				diBase = new DirectoryInfo(sDirectoryName);
				if (!diBase.Exists)
					throw new ArgumentException();
			}
			catch
			{
				throw new ExitCodeException(ExitCode.SourceNotFound);
			}
		} // cons SourceDirectory

		private string GetId(string sFileName)
		{
			// Strips the base path and one leading separator: base "C:\bk" and file
			// "C:\bk\sub\a.txt" give "sub\a.txt".
			string sResult = sFileName.Substring(diBase.FullName.Length);
			if (String.IsNullOrEmpty(sResult))
				throw new ArgumentNullException();

			if (sResult[0] == '\\' || sResult[0] == '/')
				sResult = sResult.Substring(1);

			return sResult;
		} // func GetId

		public override void Analyse(Context ctx)
		{
			if (ctx.GetOption("proponly", false))
			{
				FileInfo fi = new FileInfo(Path.Combine(diBase.FullName, ".backupinfo.xml"));
				if (fi.Exists)
				{
					using (var io = Program.OpenFile(fi, false))
						if(io != null)
							AddBackupInfo(io);
				}
			}
			else
			{
				using (ctx.CreateProgress(Properties.Resources.rsAnalyseDirectory))
				{
					// Integrity checking is on unless "NoCheck" is set; it is passed as the vital
					// flag to Program.OpenFile.
					var lCheckIntegrity = !ctx.GetOption("NoCheck", false);
					DirectoryItem sfi;
					foreach (var fi in diBase.GetFiles("*", SearchOption.AllDirectories))
					{
						sfi = new DirectoryItem(this, fi, lCheckIntegrity);
						// Only the root manifest matches, because ids of nested files include
						// their subdirectory.
						if (String.Compare(sfi.Id, ".backupinfo.xml", true) == 0)
							AddBackupInfo(sfi);
						else
							AddSourceItem(sfi);
					}
				}
			}
		} // proc Analyse

		#region -- class DirectoryItem ------------------------------------------------

		private class DirectoryItem : ISourceItem
		{
			private SourceDirectory owner;
			private string sFileName;
			private long iLength;
			private DateTime dtStamp;
			/// <summary>
			/// Size and timestamp are taken once, when the directory is scanned.
			/// </summary>
			private bool lVital;

			public DirectoryItem(SourceDirectory owner, FileInfo fi, bool lVital)
			{
				this.owner = owner;
				this.sFileName = fi.FullName;
				this.iLength = fi.Length;
				this.dtStamp = fi.LastWriteTime;
				this.lVital = lVital;
			} // cons DirectoryItem

			public Stream OpenStream()
			{
				return Program.OpenFile(sFileName, lVital);
			} // func OpenStream

			public bool CheckFinish(Stream src)
			{
				return src != null;
			} // func CheckFinish

			public string Id
			{
				// The id is computed again on every access from the owner's base path.
				get { return owner.GetId(sFileName); }
			} // prop Id

			public long Size
			{
				get { return iLength; }
			} // prop Size

			public DateTime Stamp
			{
				get { return dtStamp; }
			} // prop Stamp
		} // class DirectoryItem

		#endregion
	} // class SourceDirectory
} // namespace RaldaRix.Unmix
