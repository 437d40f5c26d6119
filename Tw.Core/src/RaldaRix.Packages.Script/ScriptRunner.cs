using System;
using System.Data.Common;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using RaldaRix.Core.Compile;
using RaldaRix.Core.Data;
using RaldaRix.Core.Stuff;

namespace RaldaRix.Packages.Script
{
	#region -- interface IScriptRunnerMacro -------------------------------------------

	/// <summary>Liefert den Wert eines Makros $(Name) im Skript; null: unbekannt.</summary>
	public interface IScriptRunnerMacro
	{
		string GetMacroParameter(string sParameter);
	} // interface IScriptRunnerMacro

	#endregion

	#region -- interface IScriptExecuteCommand ----------------------------------------

	/// <summary>Wird vor jedem Befehl des Skripts gerufen.</summary>
	public interface IScriptExecuteCommand
	{
		void Before(DbCommand oCmd);
	} // interface IScriptExecuteCommand

	#endregion

	#region -- interface IScriptRunnerResultSet ---------------------------------------

	/// <summary>Nimmt die Ergebnisse eines Skripts entgegen: je Befehl den Reader mit allen Ergebnismengen.</summary>
	public interface IScriptRunnerResultSet
	{
		void BeginScript();
		void QueryData(DbDataReader r);
		void EndScript();
	} // interface IScriptRunnerResultSet

	#endregion

	#region -- class ScriptRunner -----------------------------------------------------

	/// <summary>
	/// Führt ein SQL-Skript auf der Verbindung (DBCon) des Besitzers aus: Zeilen, die nur "GO"
	/// enthalten, trennen die Befehle. Makros $(Name) löst der IScriptRunnerMacro des Besitzers
	/// auf, vor jedem Befehl wird sein IScriptExecuteCommand gerufen, die Ergebnisse gehen an
	/// seinen IScriptRunnerResultSet, sonst die betroffenen Zeilen an seinen ILogger; ebenso die
	/// Meldungen des Servers (Ereignis InfoMessage der Verbindung, z.B. PRINT).
	/// </summary>
	public sealed class ScriptRunner
	{
		private static readonly Regex macro = new Regex(@"\$\((\w+)\)");

		private readonly IServiceProvider sp;
		private readonly ILogger log;
		private readonly IScriptRunnerMacro macros;
		private readonly IScriptExecuteCommand execute;
		private readonly IScriptRunnerResultSet resultSet;
		private DbCommand cmdCurrent = null;
		private bool lCanceled = false;

		public ScriptRunner(IServiceProvider sp)
		{
			this.sp = sp;
			log = sp.GetService<ILogger>();
			macros = sp.GetService<IScriptRunnerMacro>();
			execute = sp.GetService<IScriptExecuteCommand>();
			resultSet = sp.GetService<IScriptRunnerResultSet>();
		} // ctor

		#region -- Run --------------------------------------------------------------------

		public void RunText(string sText)
		{
			using (TextBuffer b = new TextBuffer(sText))
				Run(b);
		} // proc RunText

		public void Run(ScannerBuffer buffer)
		{
			DBCon con = sp.GetService<DBCon>(true);
			lock (this)
				lCanceled = false;

			// Meldungen des Servers (SqlConnection.InfoMessage und Provider gleicher Art)
			EventInfo evInfo = con.Connection.GetType().GetEvent("InfoMessage");
			Delegate dlgInfo = evInfo == null ? null : Delegate.CreateDelegate(evInfo.EventHandlerType, this, GetType().GetMethod("InfoMessage", BindingFlags.NonPublic | BindingFlags.Instance));
			if (dlgInfo != null)
				evInfo.AddEventHandler(con.Connection, dlgInfo);
			if (resultSet != null)
				resultSet.BeginScript();
			try
			{
				while (!buffer.Eof)
				{
					int iLine;
					string sBatch = ReadBatch(buffer, out iLine);
					if (sBatch.Trim().Length > 0)
						ExecuteBatch(con, buffer.FileName, iLine, sBatch);
				}
			}
			finally
			{
				if (resultSet != null)
					resultSet.EndScript();
				if (dlgInfo != null)
					evInfo.RemoveEventHandler(con.Connection, dlgInfo);
			}
		} // proc Run

		/// <summary>Liest bis zu einer Zeile, die nur "GO" enthält (ohne diese), oder bis zum Ende.</summary>
		private static string ReadBatch(ScannerBuffer buffer, out int iLine)
		{
			StringBuilder sbBatch = new StringBuilder();
			StringBuilder sbLine = new StringBuilder();
			iLine = buffer.Line;
			while (true)
			{
				char c = buffer.Read();
				if (c == '\n' || buffer.Eof)
				{
					string sLine = sbLine.ToString();
					sbLine.Length = 0;
					if (String.Compare(sLine.Trim(), "GO", StringComparison.OrdinalIgnoreCase) == 0)
						return sbBatch.ToString();
					sbBatch.Append(sLine).Append('\n');
					if (buffer.Eof)
						return sbBatch.ToString();
				}
				else if (c != '\r')
					sbLine.Append(c);
			}
		} // func ReadBatch

		private void ExecuteBatch(DBCon con, string sFileName, int iLine, string sBatch)
		{
			if (macros != null)
			{
				sBatch = macro.Replace(sBatch, m =>
					{
						string sValue = macros.GetMacroParameter(m.Groups[1].Value);
						if (sValue == null)
							throw new ArgumentException(String.Format("{0}({1}): Makro '{2}' ist unbekannt.", sFileName, iLine, m.Groups[1].Value));
						return sValue;
					});
			}

			using (DbCommand cmd = con.CreateCommand(sBatch))
			{
				lock (this)
				{
					if (lCanceled)
						throw new OperationCanceledException();
					cmdCurrent = cmd;
				}
				try
				{
					if (execute != null)
						execute.Before(cmd);
					if (resultSet != null)
					{
						using (DbDataReader r = cmd.ExecuteReader())
							resultSet.QueryData(r);
					}
					else
					{
						int iRows = cmd.ExecuteNonQuery();
						if (iRows > 0 && log != null)
							log.LogMsg(LogMsgType.Information, "{0} Zeilen betroffen", iRows);
					}
				}
				catch (Exception e)
				{
					if (log != null && !lCanceled)
						log.LogMsg(LogMsgType.Error, "{0}({1}): {2}", sFileName, iLine, e.Message);
					throw;
				}
				finally
				{
					lock (this)
						cmdCurrent = null;
				}
			}
		} // proc ExecuteBatch

		/// <summary>Bricht das laufende Skript ab: der laufende Befehl wird abgebrochen, kein weiterer beginnt.</summary>
		public void Cancel()
		{
			lock (this)
			{
				lCanceled = true;
				if (cmdCurrent != null)
					cmdCurrent.Cancel();
			}
		} // proc Cancel

		private void InfoMessage(object sender, EventArgs e)
		{
			PropertyInfo pi = e.GetType().GetProperty("Message");
			if (log != null && pi != null)
				log.LogMsg(LogMsgType.Information, (string)pi.GetValue(e));
		} // proc InfoMessage

		#endregion

		#region -- class TextBuffer -------------------------------------------------------

		private sealed class TextBuffer : ScannerBuffer
		{
			private readonly string sText;
			private int iOffset = 0;
			private bool lEof = false;

			public TextBuffer(string sText)
				: base(ScannerBufferFlag.Line, 1, 0L, null)
			{
				this.sText = sText;
			} // ctor

			protected override char InternalRead()
			{
				if (iOffset < sText.Length)
					return sText[iOffset++];
				lEof = true;
				return '\0';
			} // func InternalRead

			public override bool Eof { get { return lEof; } }
		} // class TextBuffer

		#endregion
	} // class ScriptRunner

	#endregion
}
