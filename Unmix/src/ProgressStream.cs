using System;
using System.IO;

namespace RaldaRix.Unmix
{
	/// <summary>
	/// Reads through to src and sets the progress to (offset + read) of total; src stays open,
	/// because the item checks it after the copy.
	/// </summary>
	internal class ProgressStream : Stream
	{
		private Stream src;
		private ContextProgress progress;
		private long iLengthCur;
		private long iOverallLength;
		private long iRead = 0;

		public ProgressStream(Stream src, ContextProgress progress, long iLengthCur, long iOverallLength)
		{
			this.src = src;
			this.progress = progress;
			this.iLengthCur = iLengthCur;
			this.iOverallLength = iOverallLength;
		} // ctor

		public override int Read(byte[] buffer, int offset, int count)
		{
			int iReaded = src.Read(buffer, offset, count);
			iRead += iReaded;
			if (iOverallLength > 0)
				progress.Percent = (int)((iLengthCur + iRead) * 1000 / iOverallLength);
			return iReaded;
		} // func Read

		public override void Flush() { }
		public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
		public override void SetLength(long value) { throw new NotSupportedException(); }
		public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }

		public override bool CanRead { get { return true; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return false; } }
		public override long Length { get { return src.Length; } }
		public override long Position { get { return iRead; } set { throw new NotSupportedException(); } }
	} // class ProgressStream
} // namespace RaldaRix.Unmix
