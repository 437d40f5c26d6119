using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace RaldaRix.Core.Stuff
{
	#region -- enum LogColor ----------------------------------------------------------

	/// <summary>
	/// Textfarbe im Protokoll. Der Zahlenwert ist der Index in die Farbtabelle der Anzeige
	/// (TwLogViewer: 0 Text, 1 Rot, 2 Dunkelblau, 4 Hellblau, 5 Orange, 6 Violett, 7 Grau).
	/// </summary>
	public enum LogColor
	{
		/// <summary>Normale Textfarbe (auf der Konsole weiß).</summary>
		White = 0,
		Red = 1,
		Error = Red,
		/// <summary>Hervorgehobene Abschnitte, z.B. "Run Script".</summary>
		Up = 2,
		Cyan = 4,
		Yellow = 5,
		Warning = Yellow,
		/// <summary>Ausgaben aufgerufener Programme (Setup).</summary>
		TYPE_METHOD = 6,
		Comment = 7
	} // enum LogColor

	#endregion

	#region -- enum LogLineStyle ------------------------------------------------------

	/// <summary>Was am Anfang jeder Protokollzeile steht.</summary>
	[Flags]
	public enum LogLineStyle
	{
		None = 0,
		Date = 1,
		Time = 2
	} // enum LogLineStyle

	#endregion

	#region -- class LogFile ----------------------------------------------------------

	/// <summary>
	/// Protokolldatei mit Farben für die Anzeige. Jeder geschriebene Text geht an die Datei
	/// und als WriteText-Ereignis (mit der aktuellen Farbe) an angemeldete Anzeigen.
	/// </summary>
	public class LogFile : ILogger
	{
		#region -- class TextWriteArgs ------------------------------------------------

		public class TextWriteArgs : EventArgs
		{
			private readonly LogColor color;
			private readonly string sText;

			public TextWriteArgs(LogColor color, string sText)
			{
				this.color = color;
				this.sText = sText;
			} // ctor

			public LogColor Color { get { return color; } }
			public string Text { get { return sText; } }
		} // class TextWriteArgs

		#endregion

		/// <summary>Die Datei wurde geleert.</summary>
		public event EventHandler ClearText;
		/// <summary>Text wurde geschrieben (kann von jedem Thread kommen).</summary>
		public event EventHandler<TextWriteArgs> WriteText;

		private readonly object oLock = new object();
		private readonly string sFileName;
		private readonly long iShrinkSize;
		private readonly long iMaxSize;
		private readonly Stack<LogColor> colors = new Stack<LogColor>();
		private LogLineStyle lineStyle = LogLineStyle.None;
		private bool lLineStart = true;

		#region -- Ctor ---------------------------------------------------------------

		/// <summary>Protokolldatei ohne Größenbeschränkung.</summary>
		public LogFile(string sFileName)
			: this(sFileName, 0, 0)
		{
		} // ctor

		/// <summary>Protokolldatei mit Größenbeschränkung.</summary>
		/// <param name="sFileName">Datei; der Ordner wird bei Bedarf angelegt.</param>
		/// <param name="iShrinkSize">Wird die Datei zu groß, bleiben nur die letzten iShrinkSize Bytes (ab einem Zeilenanfang).</param>
		/// <param name="iMaxSize">Größe in Bytes, ab der gekürzt wird; 0 für unbeschränkt.</param>
		public LogFile(string sFileName, int iShrinkSize, int iMaxSize)
		{
			this.sFileName = Path.GetFullPath(sFileName);
			this.iMaxSize = iMaxSize;
			this.iShrinkSize = Math.Min(iShrinkSize, iMaxSize);

			string sDirectory = Path.GetDirectoryName(this.sFileName);
			if (!Directory.Exists(sDirectory))
				Directory.CreateDirectory(sDirectory);
		} // ctor

		#endregion

		#region -- Farben -------------------------------------------------------------

		public LogFile PushColor(LogColor color)
		{
			lock (oLock)
				colors.Push(color);
			return this;
		} // func PushColor

		/// <summary>Stellt die Farbe vor dem letzten PushColor wieder her.</summary>
		public LogFile PopColor()
		{
			lock (oLock)
			{
				if (colors.Count > 0)
					colors.Pop();
			}
			return this;
		} // func PopColor

		#endregion

		#region -- Write/WriteLine ----------------------------------------------------

		/// <summary>Schreibt Text; mit Argumenten wird sText als Formatzeichenfolge benutzt.</summary>
		public LogFile Write(string sText, params object[] args)
		{
			OnTextWrite(ExceptionStuff.FormatMessage(sText ?? String.Empty, args));
			return this;
		} // func Write

		public LogFile WriteLine()
		{
			OnTextWrite(Environment.NewLine);
			return this;
		} // func WriteLine

		/// <summary>Schreibt eine Zeile; mit Argumenten wird sText als Formatzeichenfolge benutzt.</summary>
		public LogFile WriteLine(string sText, params object[] args)
		{
			OnTextWrite(ExceptionStuff.FormatMessage(sText ?? String.Empty, args) + Environment.NewLine);
			return this;
		} // func WriteLine

		/// <summary>
		/// Schreibt Text in der aktuellen Farbe: jede neue Zeile bekommt den Zeilenkopf (LineStyle),
		/// dann geht der Text an die Datei und an WriteText.
		/// </summary>
		protected virtual void OnTextWrite(string sText)
		{
			TextWriteArgs e;
			lock (oLock)
			{
				StringBuilder sb = new StringBuilder();
				int iPos = 0;
				while (iPos < sText.Length)
				{
					if (lLineStart)
						sb.Append(GetLinePrefix());

					int iEnd = sText.IndexOf('\n', iPos);
					lLineStart = iEnd >= 0;
					iEnd = iEnd >= 0 ? iEnd + 1 : sText.Length;
					sb.Append(sText, iPos, iEnd - iPos);
					iPos = iEnd;
				}

				e = new TextWriteArgs(colors.Count > 0 ? colors.Peek() : LogColor.White, sb.ToString());
				AppendToFile(e.Text);
			}

			EventHandler<TextWriteArgs> ev = WriteText;
			if (ev != null)
				ev(this, e);
		} // proc OnTextWrite

		private string GetLinePrefix()
		{
			DateTime dt = DateTime.Now;
			if ((lineStyle & (LogLineStyle.Date | LogLineStyle.Time)) == (LogLineStyle.Date | LogLineStyle.Time))
				return dt.ToString("yyyy-MM-dd HH:mm:ss ");
			else if ((lineStyle & LogLineStyle.Date) != 0)
				return dt.ToString("yyyy-MM-dd ");
			else if ((lineStyle & LogLineStyle.Time) != 0)
				return dt.ToString("HH:mm:ss ");
			else
				return String.Empty;
		} // func GetLinePrefix

		/// <summary>Leert die Datei und meldet das über ClearText.</summary>
		public void Clear()
		{
			lock (oLock)
			{
				try
				{
					using (FileStream fs = new FileStream(sFileName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
						fs.Write(Encoding.UTF8.GetPreamble(), 0, Encoding.UTF8.GetPreamble().Length);
				}
				catch (IOException)
				{
				}
				lLineStart = true;
			}

			EventHandler ev = ClearText;
			if (ev != null)
				ev(this, EventArgs.Empty);
		} // proc Clear

		#endregion

		#region -- Datei --------------------------------------------------------------

		/// <summary>
		/// Hängt den Text an. Ein gesperrtes Protokoll (z.B. zweite Programminstanz) darf die
		/// eigentliche Arbeit nicht abbrechen; der Text erreicht dann nur die Anzeige.
		/// </summary>
		private void AppendToFile(string sText)
		{
			try
			{
				long iLength;
				using (FileStream fs = new FileStream(sFileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
				{
					byte[] bText = Encoding.UTF8.GetBytes(sText);
					if (fs.Position == 0)
						fs.Write(Encoding.UTF8.GetPreamble(), 0, Encoding.UTF8.GetPreamble().Length);
					fs.Write(bText, 0, bText.Length);
					iLength = fs.Position;
				}

				if (iMaxSize > 0 && iLength > iMaxSize)
					Shrink();
			}
			catch (IOException)
			{
			}
		} // proc AppendToFile

		/// <summary>Behält nur die letzten iShrinkSize Bytes, beginnend mit einer ganzen Zeile.</summary>
		private void Shrink()
		{
			using (FileStream fs = new FileStream(sFileName, FileMode.Open, FileAccess.ReadWrite, FileShare.Read))
			{
				byte[] bTail = new byte[iShrinkSize];
				fs.Position = fs.Length - bTail.Length;
				int iRead = 0;
				while (iRead < bTail.Length)
				{
					int r = fs.Read(bTail, iRead, bTail.Length - iRead);
					if (r <= 0)
						break;
					iRead += r;
				}

				// '\n' kommt in UTF-8 nur als Zeilenende vor, der Schnitt trifft also kein Zeichen.
				int iStart = Array.IndexOf(bTail, (byte)'\n', 0, iRead) + 1;
				if (iStart == 0)
					iStart = iRead;

				byte[] bPreamble = Encoding.UTF8.GetPreamble();
				fs.SetLength(0);
				fs.Write(bPreamble, 0, bPreamble.Length);
				fs.Write(bTail, iStart, iRead - iStart);
			}
		} // proc Shrink

		#endregion

		#region -- ILogger ------------------------------------------------------------

		void ILogger.LogMsg(LogMsgType typ, string sText, params object[] args)
		{
			switch (typ)
			{
				case LogMsgType.Error:
					PushColor(LogColor.Error).Write("Error: ").WriteLine(sText, args).PopColor();
					break;
				case LogMsgType.Warning:
					PushColor(LogColor.Warning).Write("Warning: ").WriteLine(sText, args).PopColor();
					break;
				case LogMsgType.Debug:
					PushColor(LogColor.Comment).WriteLine(sText, args).PopColor();
					break;
				default:
					WriteLine(sText, args);
					break;
			}
		} // proc ILogger.LogMsg

		#endregion

		/// <summary>Zeilenkopf: Datum und/oder Uhrzeit.</summary>
		public LogLineStyle LineStyle { get { return lineStyle; } set { lineStyle = value; } }
	} // class LogFile

	#endregion
}
