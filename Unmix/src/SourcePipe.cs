using System;
using System.IO;
using System.Text;

namespace RaldaRix.Unmix
{
	internal class SourcePipe : SourceBase
	{
		public SourcePipe(Encoding enc)
		{
			// A null encoding leaves the console's current input encoding unchanged.
			if (enc != null)
				Console.InputEncoding = enc;
		} // cons SourcePipe

		private PipeItem ParseFileLine(string sLine, bool lVital)
		{
			// '|' takes precedence over ';'. "I=C:\d\a.txt;docs/a.txt" gives file "C:\d\a.txt" and
			// id "docs/a.txt".
			int	iSplittPos = sLine.IndexOf('|');
			if (iSplittPos == -1)
			{
				iSplittPos = sLine.IndexOf(';');
				if(iSplittPos == -1)
					return null;
			}

			string sFileName = sLine.Substring(2, iSplittPos - 2);
			string sId = sLine.Substring(iSplittPos + 1);

			// read the file information
			DateTime dtStamp = DateTime.Now;
			long iLength = 0;
			FileInfo fi = new FileInfo(sFileName);
			// Lines naming files that do not exist are dropped; if the metadata cannot be read,
			// the current time and size 0 are kept.
			if (fi.Exists)
			{
				try
				{
					dtStamp = fi.LastWriteTime;
					iLength = fi.Length;
				}
				catch { }

				return new PipeItem(sFileName, sId, dtStamp, iLength, lVital);
			}
			return null;
		} // proc ParseFileLine

		public override void Analyse(Context ctx)
		{
			string sLine;
			// ReadLine returns null at end of input, which ends the loop.
			while ((sLine = Console.ReadLine()) != null)
			{
				if (sLine.Length > 2 && sLine[1] == '=')
				{
					char cType = sLine[0];
					PipeItem psi = null;
					if (cType == 'I' || cType == 'i')
					{
						psi = ParseFileLine(sLine, false);
					}
					else if (cType == 'V' || cType == 'v')
					{
						psi = ParseFileLine(sLine, true);
					}
					else if (cType == 'F' || cType == 'f')
					{
						string sFileName = sLine.Substring(2);
						// An F line stops reading stdin even when it names no file.
						if (String.IsNullOrEmpty(sFileName))
							break;
						using (Stream src = Program.OpenFile(sFileName, true))
							AddBackupInfo(src);
						break;
					}

					if (psi != null)
						AddSourceItem(psi);
				}
			}
		} // proc Analyse

		public static Encoding ParseEncoding(string sEncoding, ExitCode error)
		{
			// "pipe:1252" selects code page 1252, and a value without a colon uses
			// Encoding.Default.
			int	iPos = sEncoding.IndexOf(':');
			if (iPos == -1)
				return Encoding.Default;

			int iEnc;
			// A non-numeric or unknown code page raises the caller's exit code.
			if (Int32.TryParse(sEncoding.Substring(iPos + 1), out iEnc))
				try { return Encoding.GetEncoding(iEnc); }
				catch { throw new ExitCodeException(error); }
			else
				throw new ExitCodeException(error);
		} // func ParseEncoding

		private class PipeItem : ISourceItem
		{
			private string sFileName;
			private string sId;
			private long iSize;
			private DateTime dtStamp;
			private bool lVital;

			public PipeItem(string sFileName, string sId, DateTime dtStamp, long iSize, bool lVital)
			{
				this.sFileName = sFileName;
				this.sId = sId;
				this.iSize = iSize;
				this.dtStamp = dtStamp;
				this.lVital = lVital;
			} // cons PipeItem

			public Stream OpenStream()
			{
				return Program.OpenFile(sFileName, lVital);
			} // func OpenStream

			public bool CheckFinish(Stream src)
			{
				// Success means only that the stream could be opened.
				return src != null;
			} // func CheckFinish

			public string Id
			{
				get { return sId; }
			} // prop Id

			public long Size
			{
				get { return iSize; }
			} // prop Size

			public DateTime Stamp
			{
				get { return dtStamp; }
			} // prop Stamp
		} // class PipeItem
	}// class SourcePipe
} // namespace RaldaRix.Unmix
