using System;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Text;

namespace RaldaRix.Core
{
	#region -- class TwException ------------------------------------------------------

	/// <summary>Fehler mit Text für den Benutzer; CanIgnore sagt, ob das Programm danach weiterlaufen kann.</summary>
	public class TwException : Exception
	{
		private readonly bool lCanIgnore;

		public TwException(bool lCanIgnore, string sFormat, params object[] args)
			: this(lCanIgnore, null, sFormat, args)
		{
		} // ctor

		public TwException(bool lCanIgnore, Exception innerException, string sFormat, params object[] args)
			: base(ExceptionStuff.FormatMessage(sFormat, args), innerException)
		{
			this.lCanIgnore = lCanIgnore;
		} // ctor

		/// <summary>Der Fehler ist nicht schwerwiegend, der Benutzer darf ihn ignorieren.</summary>
		public bool CanIgnore { get { return lCanIgnore; } }
	} // class TwException

	#endregion

	#region -- class InternalException ------------------------------------------------

	/// <summary>Programmfehler (Zustand, der nicht eintreten darf).</summary>
	public class InternalException : Exception
	{
		public InternalException(string sFormat, params object[] args)
			: base(ExceptionStuff.FormatMessage(sFormat, args))
		{
		} // ctor
	} // class InternalException

	#endregion

	#region -- class ExceptionStuff ---------------------------------------------------

	public static class ExceptionStuff
	{
		/// <summary>Formatiert nur, wenn Argumente da sind, damit Texte mit { } unverändert bleiben.</summary>
		internal static string FormatMessage(string sFormat, object[] args)
		{
			return args != null && args.Length > 0 ? String.Format(sFormat, args) : sFormat;
		} // func FormatMessage

		/// <summary>
		/// Vollständiger Fehlertext für Protokoll und Detailansicht: Typ und Meldung jeder
		/// Exception der Kette (innere und AggregateException), SQL-Fehler mit Nummer, Prozedur
		/// und Zeile, HRESULT bei COM-Fehlern, jeweils mit Stacktrace.
		/// </summary>
		public static string GetMessageString(this Exception e)
		{
			StringBuilder sb = new StringBuilder();
			AppendException(sb, e, 0);
			return sb.ToString().TrimEnd();
		} // func GetMessageString

		private static void AppendException(StringBuilder sb, Exception e, int iLevel)
		{
			if (e == null)
				return;

			if (iLevel > 0)
				sb.AppendLine().AppendLine(new string('-', 20) + " Innere Exception " + iLevel.ToString() + " " + new string('-', 20));

			sb.Append('[').Append(e.GetType().FullName).Append("] ").AppendLine(e.Message);

			SqlException se = e as SqlException;
			if (se != null)
			{
				foreach (SqlError err in se.Errors)
				{
					sb.AppendFormat("  Meldung {0}, Ebene {1}, Status {2}", err.Number, err.Class, err.State);
					if (!String.IsNullOrEmpty(err.Procedure))
						sb.AppendFormat(", Prozedur {0}", err.Procedure);
					sb.AppendFormat(", Zeile {0}: {1}", err.LineNumber, err.Message).AppendLine();
				}
			}
			else if (e is ExternalException)
				sb.AppendFormat("  HRESULT 0x{0:X8}", e.HResult).AppendLine();

			if (!String.IsNullOrEmpty(e.StackTrace))
				sb.AppendLine(e.StackTrace);

			AggregateException ae = e as AggregateException;
			if (ae != null)
			{
				foreach (Exception cur in ae.InnerExceptions)
					AppendException(sb, cur, iLevel + 1);
			}
			else
				AppendException(sb, e.InnerException, iLevel + 1);
		} // proc AppendException
	} // class ExceptionStuff

	#endregion
}
