using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RaldaRix.Unmix
{
	#region -- class Program ----------------------------------------------------------

	/// <summary>
	/// Unmix.exe &lt;source&gt; (&lt;destination&gt; | -list) [-&lt;option&gt;[:&lt;value&gt;] ...] [&lt;id&gt; ...]
	/// </summary>
	internal static class Program
	{
		public static readonly IEqualityComparer<string> IgnoreCaseEqualityComparer = StringComparer.OrdinalIgnoreCase;

		public static int Main(string[] args)
		{
			// Optionen (-name oder -name:wert) gehen in den Kontext, der Rest ist Quelle, Ziel, Filter
			ContextBase umixContext = new ConsoleContext();
			List<string> free = new List<string>();
			foreach (string cur in args)
			{
				int iPos = cur.IndexOf(':');
				if (cur.Length > 1 && cur[0] == '-')
					umixContext.SetOption(iPos == -1 ? cur.Substring(1) : cur.Substring(1, iPos - 1), iPos == -1 ? Boolean.TrueString : cur.Substring(iPos + 1));
				else
					free.Add(cur);
			}

			Context ctx = new Context(umixContext);
			bool lList = ctx.GetOption("list", false);
			int iFilter = lList ? 1 : 2;
			if (free.Count > iFilter)
				umixContext.Filter = free.Skip(iFilter).ToArray();

			// Ausgabe für Personen an der Konsole, für Programme (umgeleitete Ausgabe) das Zeilenprotokoll
			if (ctx.GetOption("silent", false))
				umixContext = new SilentContext(umixContext);
			else if (ctx.GetOption("computer", Console.IsOutputRedirected))
				umixContext = new ComputerContext(umixContext);
			ctx = new Context(umixContext);

			string sSource = free.Count > 0 ? free[0] : null;
			try
			{
				if (sSource == null || (!lList && free.Count < 2))
					throw new ExitCodeException(ExitCode.ArgumentsInvalid);

				using (SourceBase src = SourceBase.Create(sSource))
				{
					src.Analyse(ctx);
					DestinationBase dst = lList ? (DestinationBase)new DestinationList() : new DestinationDirectory(free[1]);
					dst.Write(ctx, src.BackupInfo, src.List(ctx.Filter).ToArray());
				}
			}
			catch (ExitCodeException e)
			{
				Exit(ctx, e.ExitCode, e.InnerException, sSource);
			}
			catch (ArgumentException e) when (e.ParamName == "sId")
			{
				Exit(ctx, ExitCode.ItemInvalid, e, sSource);
			}
			catch (Exception e)
			{
				Exit(ctx, ExitCode.Failed, e, sSource);
			}
			return 0;
		} // func Main

		private static void Exit(Context ctx, ExitCode exitCode, Exception innerException, string sSource)
		{
			ctx.Exception(exitCode, innerException, sSource, innerException == null ? String.Empty : innerException.Message.Replace(Environment.NewLine, " "));
		} // proc Exit

		/// <summary>Opens a file for reading; a not vital file that cannot be opened gives null.</summary>
		public static Stream OpenFile(FileInfo fi, bool lVital)
		{
			try
			{
				return fi.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
			}
			catch (Exception e)
			{
				if (lVital)
					throw new ExitCodeException(ExitCode.FileNotReadable, e);
				return null;
			}
		} // func OpenFile

		public static Stream OpenFile(string sFileName, bool lVital)
		{
			return OpenFile(new FileInfo(sFileName), lVital);
		} // func OpenFile

		/// <summary>Copies iLength bytes (or less, when src ends before).</summary>
		public static void CopySourceItem(Stream src, long iLength, Stream dst)
		{
			byte[] buffer = new byte[81920];
			int iReaded;
			while (iLength > 0 && (iReaded = src.Read(buffer, 0, (int)Math.Min(buffer.Length, iLength))) > 0)
			{
				dst.Write(buffer, 0, iReaded);
				iLength -= iReaded;
			}
		} // proc CopySourceItem

		/// <summary>Size in B, KB, MB, GB or TB, at most 8 characters.</summary>
		public static string FormatFileSize(long iSize)
		{
			string[] units = { "B", "KB", "MB", "GB", "TB" };
			double dSize = iSize;
			int iUnit = 0;
			while (dSize >= 1000 && iUnit < units.Length - 1)
			{
				dSize /= 1024;
				iUnit++;
			}
			return iUnit == 0 ? iSize.ToString() + " B" : dSize.ToString("N1") + " " + units[iUnit];
		} // func FormatFileSize

		/// <summary>Shortens an id to iMaxLength characters, keeping its end (the file name).</summary>
		public static string TrimId(string sId, int iMaxLength)
		{
			if (sId.Length <= iMaxLength)
				return sId;
			return iMaxLength > 3 ? "..." + sId.Substring(sId.Length - iMaxLength + 3) : sId.Substring(sId.Length - Math.Max(iMaxLength, 0));
		} // func TrimId
	} // class Program

	#endregion
} // namespace RaldaRix.Unmix
