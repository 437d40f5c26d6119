using System;
using System.Diagnostics;

namespace RaldaRix.Core.Stuff
{
	#region -- enum LogMsgType --------------------------------------------------------

	public enum LogMsgType
	{
		Debug,
		Information,
		Warning,
		Error
	} // enum LogMsgType

	#endregion

	#region -- interface ILogger ------------------------------------------------------

	/// <summary>Nimmt Meldungen an (Dienst, den ein IServiceProvider liefert).</summary>
	public interface ILogger
	{
		/// <summary>Meldung; mit Argumenten ist sText eine Formatzeichenfolge.</summary>
		void LogMsg(LogMsgType typ, string sText, params object[] args);
	} // interface ILogger

	#endregion

	#region -- class LoggerProxy ------------------------------------------------------

	/// <summary>
	/// Schreibt an den ILogger, den der Dienstanbieter liefert (ohne einen an die
	/// Trace-Ausgabe), mit Einrückung.
	/// </summary>
	public class LoggerProxy
	{
		private readonly ILogger log;
		private int iIndent = 0;

		public LoggerProxy(IServiceProvider sp)
		{
			log = sp.GetService<ILogger>();
		} // ctor

		private void Log(LogMsgType typ, string sText, object[] args)
		{
			string sMessage = ExceptionStuff.FormatMessage(sText, args);
			if (iIndent > 0)
			{
				string sIndent = new string(' ', iIndent);
				sMessage = sIndent + sMessage.Replace("\n", "\n" + sIndent);
			}

			// Already formatted: passed without arguments, so braces in the text stay as they are.
			if (log != null)
				log.LogMsg(typ, sMessage);
			else
				Trace.WriteLine(sMessage, typ.ToString());
		} // proc Log

		public void Info(string sText, params object[] args)
		{
			Log(LogMsgType.Information, sText, args);
		} // proc Info

		public void Warn(string sText, params object[] args)
		{
			Log(LogMsgType.Warning, sText, args);
		} // proc Warn

		public void Except(Exception e)
		{
			Log(LogMsgType.Error, e.GetMessageString(), null);
		} // proc Except

		/// <summary>Rückt folgende Meldungen um iChange Zeichen ein (negativ: aus).</summary>
		public void Indent(int iChange)
		{
			iIndent = Math.Max(0, iIndent + iChange);
		} // proc Indent
	} // class LoggerProxy

	#endregion
}
