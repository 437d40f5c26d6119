using System;
using System.IO;
using System.Text;

namespace RaldaRix.Unmix.Formats
{
	internal class DescriptionFileSource : SourceBase
	{
		public DescriptionFileSource(string source)
		{
			if (!GetDescriptionFile(source))
				throw new ExitCodeException(ExitCode.SourceNotFound);
		} // cons DescriptionFileSource

		private bool GetDescriptionFile(string source)
		{
			Console.WriteLine("I>GetDescriptionFile: " + source);
			// For "desc:C:\list.txt" the path is "C:\list.txt", everything after the first colon;
			// a source without a colon fails.
			int offset = source.IndexOf(':');
			if (offset >= 0)
			{
				DescriptionFile = source.Substring(offset + 1);
				if (File.Exists(DescriptionFile))
					return true;
			}
			return false;
		} // func GetDescriptionFile

		public override void Analyse(Context ctx)
		{
			// Lines are read in the system's default ANSI encoding.
			var lines = File.ReadAllLines(DescriptionFile, Encoding.Default);
			foreach (var l in lines)
			{
				// Lines without a type letter and '=' in the first two positions are ignored.
				if (l.Length > 2 && l[1] == '=')
				{
					char t = l[0];
					DescriptionFileItem item = null;
					if (t == 'I' || t == 'i')
					{
						item = ParseFileLine(l, false);
					}
					else if (t == 'V' || t == 'v')
					{
						item = ParseFileLine(l, true);
					}
					else if (t == 'F' || t == 'f')
					{
						string fileName = l.Substring(2);
						// An F line ends the scan even when it names no file; later lines are
						// never read.
						if (String.IsNullOrEmpty(fileName))
							break;
						using (var stream = Program.OpenFile(fileName, true))
							AddBackupInfo(stream);
						break;
					}
					if (item != null)
						AddSourceItem(item);
				}
			}
		} // proc Analyse

		private DescriptionFileItem ParseFileLine(string line, bool vital)
		{
			// '|' takes precedence over ';'. "V=C:\d\a.txt|docs/a.txt" gives file "C:\d\a.txt" and
			// id "docs/a.txt".
			int splittPos = line.IndexOf('|');
			if (splittPos == -1)
			{
				splittPos = line.IndexOf(';');
				if (splittPos == -1)
					return null;
			}

			string fileName = line.Substring(2, splittPos - 2);
			string id = line.Substring(splittPos + 1);

			DateTime stamp = DateTime.Now;
			long size = 0;
			FileInfo fi = new FileInfo(fileName);
			if (fi.Exists)
			{
				// If reading the metadata fails, the item keeps the current time and size 0.
				try
				{
					stamp = fi.LastWriteTime;
					size = fi.Length;
				}
				catch { }

				return new DescriptionFileItem(fileName, id, stamp, size, vital);
			}
			else
				return null;
		} // func ParseFileLine

		#region -- class DescriptionFileItem ------------------------------------------

		private class DescriptionFileItem : ISourceItem
		{
			public DescriptionFileItem(string fileName, string id, DateTime stamp, long size, bool vital)
			{
				FileName = fileName;
				Id = id;
				Size = size;
				Stamp = stamp;
				Vital = vital;
			} // cons DescriptionFileItem

			public Stream OpenStream()
			{
				return Program.OpenFile(FileName, Vital);
			} // func OpenStream

			public bool CheckFinish(Stream src)
			{
				// Success means only that the stream could be opened.
				return src != null;
			} // func CheckFinish

			public string FileName { get; set; }
			public string Id { get; set; }
			public long Size { get; set; }
			public DateTime Stamp { get; set; }
			public bool Vital { get; set; }
		} // class DescriptionFileItem

		#endregion

		private string DescriptionFile { get; set; }
	} // class DescriptionFileSource
} // namespace RaldaRix.Unmix.Formats
