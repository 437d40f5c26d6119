/*
 * Extracts a backup into a directory tree on disk. Write first stores the backup manifest as
 * ".backupinfo.xml" and then copies each source item to a file under the base directory. WriteItem
 * keeps every target path inside that directory and gives each file its item's timestamp. Progress
 * is counted in bytes over the manifest plus all item sizes.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace RaldaRix.Unmix
{
	internal class DestinationDirectory : DestinationBase
	{
		/// <summary>
		/// Base directory for every written file; the constructor creates it when it does not
		/// exist.
		/// </summary>
		private DirectoryInfo diBase;

		public DestinationDirectory(string sDestination)
		{
			diBase = new DirectoryInfo(sDestination);
			if (!diBase.Exists)
				diBase.Create();
		} // cons DestinationDirectory

		private void WriteItem(string sId, DateTime dtStamp, long iLength, Stream src)
		{
			// '?' is not allowed in Windows file names, so it is written as '_'.
			if (sId.Contains("?"))
				sId = sId.Replace("?", "_");

			string sBasePath = diBase.FullName;
			// The trailing separator makes the prefix check exact: base "C:\out" would otherwise
			// also accept "C:\out2\x".
			if (!sBasePath.EndsWith(Path.DirectorySeparatorChar.ToString()) && !sBasePath.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
				sBasePath += Path.DirectorySeparatorChar;

			// GetFullPath resolves ".." segments, so an id such as "..\x" ends up outside the base
			// and is rejected here.
			string sFullName = Path.GetFullPath(Path.Combine(sBasePath, sId));
			if (!sFullName.StartsWith(sBasePath, StringComparison.OrdinalIgnoreCase))
				throw new ArgumentException(String.Format("Item '{0}' lies outside of the destination directory.", sId), "sId");

			FileInfo fi = new FileInfo(sFullName);
			if (!fi.Directory.Exists)
				fi.Directory.Create();

			using (FileStream dst = fi.Create())
				Program.CopySourceItem(src, iLength, dst);
			// Set after the stream is closed, so the writes and the close cannot change the
			// timestamp again.
			fi.LastWriteTimeUtc = dtStamp;
		} // proc WriteItem

		public override void Write(Context ctx, XElement backupInfo, ISourceItem[] items)
		{
			using (ContextProgress progress = ctx.CreateProgress(Properties.Resources.rsExtractBackup))
			{
				using (MemoryStream src = new MemoryStream())
				{
					WriteBackupInfo(backupInfo, src);
					src.Position = 0;

					// Summe
					long iOverallLength = items.Sum(cur => cur.Size) + src.Length;
					long iLengthCur = 0;

					// write the manifest
					using (new ProgressStream(src, progress, iLengthCur, iOverallLength))
					{
						WriteItem(".backupinfo.xml", GetBackupInfoDateTime(backupInfo), src.Length, src);
						iLengthCur += src.Length;
					}

					// Write content
					foreach (var cur in items)
					{
						var lSucc = false;
						progress.OnFileStarted(cur.Id);
						using (var src2 = cur.OpenStream())
						{
							if (src2 != null)
							{
								using (ProgressStream progressSrc = new ProgressStream(src2, progress, iLengthCur, iOverallLength))
								{
									WriteItem(cur.Id, cur.Stamp, cur.Size, progressSrc);
								}
								// An item counts as finished only if its stream opened and
								// CheckFinish accepts it; unopened streams report failure.
								lSucc = cur.CheckFinish(src2);
							}
						}
						progress.OnFileFinished(lSucc);
						// The offset grows by the declared Size, not by the bytes actually copied,
						// whether or not the item succeeded.
						iLengthCur += cur.Size;
					}
				}
			}
		} // proc Write

		private static DateTime GetBackupInfoDateTime(XElement backupInfo)
		{
			// Used when there is no usable "Created" property or it cannot be parsed.
			DateTime dt = DateTime.UtcNow;

			// Read additional description
			string str = (from cur in (from cur in backupInfo.Elements("property") select new { cur = cur, attrName = cur.Attribute("name") })
										where cur.attrName != null && String.Compare(cur.attrName.Value, "Created", true) == 0
										select cur.cur.Value).FirstOrDefault();

			// convert datetime in local time
			if (!String.IsNullOrEmpty(str))
			{
				try
				{
					var tc = TypeDescriptor.GetConverter(typeof(DateTime));
					// The "Created" value is parsed in invariant culture; any parse failure is
					// swallowed and UtcNow is kept.
					dt = (DateTime)tc.ConvertFromInvariantString(str);
					dt = dt.ToLocalTime();
				}
				catch
				{
				}
			}

			return dt;
		} // func GetBackupInfoDateTime
	} // class DestinationDirectory
} // namespace RaldaRix.Unmix
