/*
 * Defines numbered exit codes and an exception that carries one code up to the caller that reports
 * it. GetErrorMessage gives each code a German message template, whose {0} (source) and {1}
 * (detail) are filled in later.
 */
using System;

namespace RaldaRix.Unmix
{
	/// <summary>Exit codes of the process; the messages take {0} = source, {1} = detail.</summary>
	internal enum ExitCode
	{
		ArgumentsInvalid = 1,
		SourceNotFound = 2,
		SourceInvalid = 3,
		ItemInvalid = 4,
		FileNotReadable = 5,
		Failed = 6
	} // enum ExitCode

	#region -- class ExitCodeException ------------------------------------------------

	internal class ExitCodeException : Exception
	{
		private ExitCode exitCode;

		public ExitCodeException(ExitCode exitCode, Exception innerException = null)
			: base(GetErrorMessage(exitCode), innerException)
		{
			this.exitCode = exitCode;
		} // ctor

		public static string GetErrorMessage(ExitCode exitCode)
		{
			switch (exitCode)
			{
				// This template has no placeholders, so any source or detail passed with it is not
				// shown.
				case ExitCode.ArgumentsInvalid:
					return "Aufruf: Unmix.exe <Quelle> (<Zielverzeichnis> | -list) [-computer | -silent] [-proponly] [-NoCheck] [<Id> ...]";
				case ExitCode.SourceNotFound:
					return "Die Quelle '{0}' wurde nicht gefunden.";
				case ExitCode.SourceInvalid:
					return "Die Quelle '{0}' ist ungültig. {1}";
				case ExitCode.ItemInvalid:
					return "Die Quelle '{0}' enthält einen ungültigen Eintrag (absoluter Pfad oder '..'): {1}";
				case ExitCode.FileNotReadable:
					return "Eine Datei von '{0}' kann nicht gelesen werden: {1}";
				// Failed and any code not listed above fall through to this generic template.
				default:
					return "Fehler bei '{0}': {1}";
			}
		} // func GetErrorMessage

		public ExitCode ExitCode { get { return exitCode; } }
	} // class ExitCodeException

	#endregion
} // namespace RaldaRix.Unmix
