using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml.Linq;

namespace RaldaRix.Unmix
{
	/// <summary>
	/// Reads a .mix/.mbak file (or a gzipped .mbak.gz): "MIX1", the manifest as string, the
	/// number of items, then per item id, stamp (UTC ticks), size and the bytes (BinaryWriter
	/// format, see README).
	/// </summary>
	internal class SourceMixBackup : SourceBase
	{
		private string sFileName;
		private bool lGZip;
		private string sTempFile = null;

		public SourceMixBackup(string sFileName, bool lGZip)
		{
			if (!File.Exists(sFileName))
				throw new ExitCodeException(ExitCode.SourceNotFound);

			this.sFileName = sFileName;
			this.lGZip = lGZip;
		} // ctor

		public override void Dispose()
		{
			base.Dispose();
			if (sTempFile != null)
				File.Delete(sTempFile);
		} // proc Dispose

		public override void Analyse(Context ctx)
		{
			try
			{
				if (lGZip)
				{ // entpacken in eine temporäre Datei, die Einträge werden einzeln geöffnet
					sTempFile = Path.GetTempFileName();
					using (Stream src = new GZipStream(Program.OpenFile(sFileName, true), CompressionMode.Decompress))
					using (Stream dst = File.Create(sTempFile))
						src.CopyTo(dst);
				}

				using (BinaryReader r = new BinaryReader(Program.OpenFile(MixFileName, true), Encoding.UTF8))
				{
					if (Encoding.ASCII.GetString(r.ReadBytes(4)) != "MIX1")
						throw new InvalidDataException("Kein MIX1-Format.");
					AddBackupInfo(XElement.Parse(r.ReadString()));
					if (ctx.GetOption("proponly", false))
						return;

					int iCount = r.ReadInt32();
					for (int i = 0; i < iCount; i++)
					{
						string sId = r.ReadString();
						DateTime dtStamp = new DateTime(r.ReadInt64(), DateTimeKind.Utc);
						long iSize = r.ReadInt64();
						long iOffset = r.BaseStream.Position;
						CheckId(sId);
						if (iSize < 0 || iOffset + iSize > r.BaseStream.Length)
							throw new EndOfStreamException(sId);

						r.BaseStream.Position = iOffset + iSize;
						AddSourceItem(new MixItem(this, sId, dtStamp, iSize, iOffset));
					}
				}
			}
			catch (Exception e) when (!(e is ExitCodeException))
			{
				throw new ExitCodeException(ExitCode.SourceInvalid, e);
			}
		} // proc Analyse

		/// <summary>Refuses a rooted id and an id with ".." as a path part.</summary>
		internal static void CheckId(string sId)
		{
			if (sId.Length == 0 || sId[0] == '\\' || sId[0] == '/' || sId.IndexOf(':') >= 0 || Array.IndexOf(sId.Split('\\', '/'), "..") >= 0)
				throw new ExitCodeException(ExitCode.ItemInvalid, new ArgumentException(sId));
		} // proc CheckId

		private string MixFileName { get { return sTempFile ?? sFileName; } }

		#region -- class MixItem ----------------------------------------------------------

		private class MixItem : ISourceItem
		{
			private SourceMixBackup owner;
			private string sId;
			private DateTime dtStamp;
			private long iSize;
			private long iOffset;

			public MixItem(SourceMixBackup owner, string sId, DateTime dtStamp, long iSize, long iOffset)
			{
				this.owner = owner;
				this.sId = sId;
				this.dtStamp = dtStamp;
				this.iSize = iSize;
				this.iOffset = iOffset;
			} // ctor

			public Stream OpenStream()
			{
				Stream src = Program.OpenFile(owner.MixFileName, true);
				src.Position = iOffset;
				return src;
			} // func OpenStream

			public bool CheckFinish(Stream src)
			{
				return src.Position == iOffset + iSize;
			} // func CheckFinish

			public string Id { get { return sId; } }
			public long Size { get { return iSize; } }
			public DateTime Stamp { get { return dtStamp; } }
		} // class MixItem

		#endregion
	} // class SourceMixBackup
} // namespace RaldaRix.Unmix
