using System;

namespace RaldaRix.Core.Compile
{
	#region -- enum ScannerBufferFlag -------------------------------------------------

	[Flags]
	public enum ScannerBufferFlag
	{
		/// <summary>Zählt die Zeilen mit (jedes '\n' erhöht Line).</summary>
		Line = 1
	} // enum ScannerBufferFlag

	#endregion

	#region -- class ScannerBuffer ----------------------------------------------------

	/// <summary>
	/// Zeichenquelle für einen Scanner: abgeleitete Klassen liefern die Zeichen über InternalRead
	/// (am Ende '\0' und Eof = true); Read führt Position und Zeile mit.
	/// </summary>
	public abstract class ScannerBuffer : IDisposable
	{
		private readonly ScannerBufferFlag flags;
		private readonly string sFileName;
		private int iLine;
		private long iPosition;

		protected ScannerBuffer(ScannerBufferFlag flags, int iLine, long iPosition, string sFileName)
		{
			this.flags = flags;
			this.iLine = iLine;
			this.iPosition = iPosition;
			this.sFileName = sFileName;
		} // ctor

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		} // proc Dispose

		/// <summary>Die Basis hält keine Quelle; abgeleitete Klassen geben hier ihre frei.</summary>
		protected virtual void Dispose(bool lDisposing)
		{
		} // proc Dispose

		/// <summary>Nächstes Zeichen; am Ende '\0' (dann ist Eof true).</summary>
		public char Read()
		{
			char c = InternalRead();
			if (!Eof)
			{
				iPosition++;
				if (c == '\n' && (flags & ScannerBufferFlag.Line) != 0)
					iLine++;
			}
			return c;
		} // func Read

		protected abstract char InternalRead();

		public abstract bool Eof { get; }
		/// <summary>Zeile des nächsten Zeichens (nur mit ScannerBufferFlag.Line gezählt).</summary>
		public int Line { get { return iLine; } }
		/// <summary>Anzahl der gelesenen Zeichen (ab der Startposition).</summary>
		public long Position { get { return iPosition; } }
		public string FileName { get { return sFileName; } }
	} // class ScannerBuffer

	#endregion
}
