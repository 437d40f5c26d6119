/*
 * Runs ScriptRunner on a temporary SQLite file with the test class itself as owner. GetService
 * hands out the connection and, through the interfaces the class implements, the macro source, the
 * before-execute hook, the logger and, only while lResults is set, the result-set sink. Every hook
 * appends a line to calls, so each assertion checks the exact order of events.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using RaldaRix.Core.Data;
using RaldaRix.Core.Stuff;
using RaldaRix.Packages.Script;
using Xunit;

namespace Tests
{
	public class ScriptRunnerTests : IServiceProvider, IScriptRunnerMacro, IScriptExecuteCommand, ILogger, IScriptRunnerResultSet, IDisposable
	{
		private readonly string file = Path.Combine(Path.GetTempPath(), "script" + Guid.NewGuid().ToString("N") + ".db");
		private readonly DBCon con;
		private readonly List<string> calls = new List<string>();
		private bool lResults;

		public ScriptRunnerTests()
		{
			con = new DBCon("Provider=Mono.Data.Sqlite;Data Source=" + file, true);
		}

		public void Dispose()
		{
			con.Dispose();
			File.Delete(file);
		}

		/// <summary>
		/// Returns null for IScriptRunnerResultSet while lResults is false, so the first runs have
		/// no result sink. Any other type is served only if this class implements it.
		/// </summary>
		object IServiceProvider.GetService(Type t) { return t == typeof(DBCon) ? (object)con : t == typeof(IScriptRunnerResultSet) && !lResults ? null : t.IsInstanceOfType(this) ? this : null; }
		/// <summary>
		/// Only the macro dbfile is known. Any other name gets null, and RunText then fails with
		/// the unknown-macro error.
		/// </summary>
		string IScriptRunnerMacro.GetMacroParameter(string s) { return s == "dbfile" ? @"D:\Data\Foo.mdf" : null; }
		void IScriptExecuteCommand.Before(DbCommand cmd) { calls.Add("before " + cmd.CommandText.Trim()); }
		void ILogger.LogMsg(LogMsgType typ, string text, params object[] args) { calls.Add(typ + " " + String.Format(text, args)); }
		void IScriptRunnerResultSet.BeginScript() { calls.Add("begin"); }
		void IScriptRunnerResultSet.QueryData(DbDataReader r) { while (r.Read()) calls.Add("row " + r.GetValue(0)); }
		void IScriptRunnerResultSet.EndScript() { calls.Add("end"); }

		[Fact]
		public void RunsBatchesSplitAtGoWithMacrosOnTheOwnersConnection()
		{
			// GO ends a batch whether it has surrounding spaces or is written in capitals. Two
			// statements in one batch go to the database as one command, and their rows are
			// reported in one message.
			new ScriptRunner(this).RunText("create table t (id integer, path text)\r\n go \r\ninsert into t values (1, '$(dbfile)');\ninsert into t values (2, 'b')\nGO\n");
			Assert.Equal(new[] { "before create table t (id integer, path text)", "before insert into t values (1, 'D:\\Data\\Foo.mdf');\ninsert into t values (2, 'b')", "Information 2 Zeilen betroffen" }, calls);

			calls.Clear();
			var e = Assert.Throws<ArgumentException>(() => new ScriptRunner(this).RunText("select 1\nGO\nselect '$(fehlt)'"));
			// The message gives the script line in parentheses, counted from 1 across batches,
			// before the macro name.
			Assert.Equal("(3): Makro 'fehlt' ist unbekannt.", e.Message);

			// From here on GetService returns the sink, so BeginScript and EndScript enclose the
			// run.
			lResults = true;
			calls.Clear();
			new ScriptRunner(this).RunText("select path from t order by id");
			Assert.Equal(new[] { "begin", "before select path from t order by id", @"row D:\Data\Foo.mdf", "row b", "end" }, calls);
		}
	}
}
