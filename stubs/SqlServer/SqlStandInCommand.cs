// Stand-in for System.Data.SqlClient.SqlCommand: runs the T-SQL that the project sends on the
// SQLite files of the instance. A batch is split at ';' and before a statement keyword (outside
// parentheses and BEGIN ... END); `use`, `exec`,
// `reconfigure`, `create database` and `if <condition> begin ... end` are done here, every other
// statement is translated to SQLite (three-part names, brackets, top n, the sys views,
// INFORMATION_SCHEMA.TABLES, SERVERPROPERTY, DATABASEPROPERTYEX, @@SPID, @@SERVICENAME, @@VERSION).
// Results are read whole, with SQL Server's types (an integer expression is an int); the reader
// tells the rows changed. Cancel interrupts the running statement.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
	#region -- class SqlStandInCommand ------------------------------------------------

	/// <summary>
	/// Takes the place of SqlCommand. Run checks the connection and gathers the input parameters
	/// under @-names. For a procedure it calls Batch.Exec and writes the return and output values
	/// back to the parameters. For text it runs Batch.Run while Cancel can reach the batch. The
	/// three Execute methods and SqlStandInDataReader then read that Batch's tables and changed-row
	/// count.
	/// </summary>
	public sealed class SqlStandInCommand : DbCommand
	{
		private readonly SqlStandInParameterCollection parameters = new SqlStandInParameterCollection();

		public override string CommandText { get; set; }
		public override int CommandTimeout { get; set; } = 30;
		public override CommandType CommandType { get; set; } = CommandType.Text;
		public override bool DesignTimeVisible { get; set; }
		public override UpdateRowSource UpdatedRowSource { get; set; }
		protected override DbConnection DbConnection { get; set; }
		protected override DbParameterCollection DbParameterCollection { get { return parameters; } }
		/// <summary>
		/// The transaction set here is not read when a command runs, so statements go to the
		/// connection whatever it holds; SqlCommand instead requires the connection's pending
		/// transaction to be set on it.
		/// </summary>
		protected override DbTransaction DbTransaction { get; set; }
		protected override DbParameter CreateDbParameter() { return new SqlStandInParameter(); }

		private Batch running;

		/// <summary>Stops the running batch: its current statement is interrupted, no further one starts.</summary>
		public override void Cancel()
		{
			Batch b = running;
			if (b != null)
				b.Cancel();
		} // proc Cancel

		/// <summary>
		/// SqlCommand.Prepare does not throw NotSupportedException; this stub throws it for every
		/// command.
		/// </summary>
		public override void Prepare() { throw new NotSupportedException("Der SQL-Server-Ersatz übersetzt jeden Befehl beim Ausführen."); }

		private Batch Run()
		{
			var con = Connection as SqlStandInConnection;
			// The message names ExecuteReader whichever Execute method was called, while SqlClient
			// names the method called and the connection's current state.
			if (con == null || con.State != ConnectionState.Open)
				throw new InvalidOperationException("ExecuteReader requires an open and available Connection.");

			var args = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
			foreach (DbParameter p in parameters)
				if (p.ParameterName != null && (p.Direction == ParameterDirection.Input || p.Direction == ParameterDirection.InputOutput))
					args[p.ParameterName.StartsWith("@") ? p.ParameterName : "@" + p.ParameterName] = p.Value ?? DBNull.Value;

			var b = new Batch(con);
			// Output and return values reach the parameters only on this path, while SqlCommand
			// also fills output parameters after a text batch. Cancel does not reach a procedure,
			// since running is set only for text.
			if (CommandType == CommandType.StoredProcedure)
			{
				object result = b.Exec(CommandText, new List<object>(), args);
				foreach (DbParameter p in parameters)
				{
					if (p.Direction == ParameterDirection.ReturnValue)
						p.Value = Batch.ToDbType(result, p.DbType);
					else if (p.Direction != ParameterDirection.Input && p.ParameterName != null && args.ContainsKey(p.ParameterName))
						p.Value = Batch.ToDbType(args[p.ParameterName], p.DbType);
				}
			}
			else
			{
				running = b;
				try
				{
					b.Run(CommandText, args);
				}
				finally
				{
					running = null;
				}
			}
			return b;
		} // func Run

		/// <summary>
		/// SqlCommand.ExecuteNonQuery gives -1 when no INSERT, UPDATE or DELETE ran. Affected
		/// starts at 0 here, so a batch of only DDL or SELECT statements gives 0.
		/// </summary>
		public override int ExecuteNonQuery() { return Run().Affected; }

		public override object ExecuteScalar()
		{
			DataTable t = Run().Tables.FirstOrDefault();
			return t == null || t.Rows.Count == 0 ? null : t.Rows[0][0];
		} // func ExecuteScalar

		/// <summary>
		/// behavior is ignored, so flags such as CommandBehavior.CloseConnection or SingleRow
		/// change nothing here, unlike SqlCommand.
		/// </summary>
		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			Batch b = Run();
			return new SqlStandInDataReader(b.Tables.Count == 0 ? new DataTable[] { new DataTable() } : b.Tables.ToArray(), b.Affected);
		} // func ExecuteDbDataReader
	} // class SqlStandInCommand

	#endregion

	#region -- class SqlStandInDataReader ---------------------------------------------

	/// <summary>The result sets of a batch (read whole) and the number of rows it changed.</summary>
	public sealed class SqlStandInDataReader : DbDataReader
	{
		private readonly DataTable[] tables;
		private readonly DataTableReader r;
		private readonly int affected;
		private int current = 0;

		internal SqlStandInDataReader(DataTable[] tables, int affected)
		{
			this.tables = tables;
			r = new DataTableReader(tables);
			this.affected = affected;
		} // ctor

		/// <summary>
		/// For a batch of only SELECT statements SqlDataReader gives -1, while this stub gives 0.
		/// </summary>
		public override int RecordsAffected { get { return affected; } }
		public override int Depth { get { return r.Depth; } }
		public override int FieldCount { get { return r.FieldCount; } }
		public override bool HasRows { get { return r.HasRows; } }
		public override bool IsClosed { get { return r.IsClosed; } }
		public override object this[int ordinal] { get { return r[ordinal]; } }
		public override object this[string name] { get { return r[name]; } }
		public override void Close() { r.Close(); }
		public override bool NextResult() { return r.NextResult() && ++current > 0; }
		public override bool Read() { return r.Read(); }
		public override DataTable GetSchemaTable()
		{
			// with the declared precision and scale that Batch.Load kept of SQLite's schema (decimal(10,2): 10, 2)
			DataTable schema = r.GetSchemaTable();
			foreach (DataRow row in schema.Rows)
				foreach (DictionaryEntry p in tables[current].Columns[(int)row["ColumnOrdinal"]].ExtendedProperties)
					row[(string)p.Key] = p.Value;
			return schema;
		} // func GetSchemaTable
		public override IEnumerator GetEnumerator() { return new DbEnumerator(this); }
		public override string GetName(int ordinal) { return tables[current].Columns[ordinal].Caption; }
		public override int GetOrdinal(string name) { return r.GetOrdinal(name); }
		public override string GetDataTypeName(int ordinal) { return r.GetDataTypeName(ordinal); }
		public override Type GetFieldType(int ordinal) { return r.GetFieldType(ordinal); }
		public override object GetValue(int ordinal) { return r.GetValue(ordinal); }
		public override int GetValues(object[] values) { return r.GetValues(values); }
		public override bool IsDBNull(int ordinal) { return r.IsDBNull(ordinal); }
		public override bool GetBoolean(int ordinal) { return r.GetBoolean(ordinal); }
		public override byte GetByte(int ordinal) { return r.GetByte(ordinal); }
		public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) { return r.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length); }
		public override char GetChar(int ordinal) { return r.GetChar(ordinal); }
		public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) { return r.GetChars(ordinal, dataOffset, buffer, bufferOffset, length); }
		public override DateTime GetDateTime(int ordinal) { return r.GetDateTime(ordinal); }
		public override decimal GetDecimal(int ordinal) { return r.GetDecimal(ordinal); }
		public override double GetDouble(int ordinal) { return r.GetDouble(ordinal); }
		public override float GetFloat(int ordinal) { return r.GetFloat(ordinal); }
		public override Guid GetGuid(int ordinal) { return r.GetGuid(ordinal); }
		public override short GetInt16(int ordinal) { return r.GetInt16(ordinal); }
		public override int GetInt32(int ordinal) { return r.GetInt32(ordinal); }
		public override long GetInt64(int ordinal) { return r.GetInt64(ordinal); }
		public override string GetString(int ordinal) { return r.GetString(ordinal); }
	} // class SqlStandInDataReader

	#endregion

	#region -- class Batch ------------------------------------------------------------

	/// <summary>One run of a command: its result sets and the rows it changed.</summary>
	internal sealed class Batch
	{
		private static readonly Regex tokenizer = new Regex(@"\s+|--[^\n]*|/\*[\s\S]*?\*/|[Nn]?'(?:[^']|'')*'|\[(?:[^\]]|\]\])*\]|""(?:[^""]|"""")*""|@@?\w+|[\p{L}_#][\w$#@]*|\d+(?:\.\d+)?|<>|!=|<=|>=|\S");
		private static readonly string[] serverViews = { "databases", "configurations", "dm_exec_sessions" };
		private static readonly string[] statementStarts = { "select", "insert", "update", "delete", "create", "drop", "use", "exec", "execute", "if", "return" };
		private static readonly string[] continuations = { "union", "all", "except", "intersect", "as" };
		private static readonly string[] textTypes = { "uniqueidentifier", "nvarchar", "varchar", "nchar", "char", "sysname", "ntext", "text" };

		private readonly SqlStandInConnection con;
		public readonly List<DataTable> Tables = new List<DataTable>();
		public int Affected;
		private DbCommand current;
		private bool cancelled;
		/// <summary>Database of the procedure that runs.</summary>
		public string Database;

		public Batch(SqlStandInConnection con)
		{
			this.con = con;
		} // ctor

		#region -- Statements --

		public void Run(string tsql, IDictionary<string, object> args)
		{
			var tokens = tokenizer.Matches(tsql ?? "").Cast<Match>().Select(m => m.Value).ToList();
			var lead = tokens.Where(Significant).Take(2).Select(x => x.ToLowerInvariant()).ToList();
			if (lead.Count == 2 && lead[0] == "create" && (lead[1] == "procedure" || lead[1] == "proc"))
			{
				Statement(tokens, args); // as on SQL Server, the rest of the batch is the procedure's body
				return;
			}
			int start = 0, depth = 0;
			string first = null, prev = null;
			for (int i = 0; i <= tokens.Count; i++)
			{
				string l = i == tokens.Count ? null : tokens[i].ToLowerInvariant();
				// as on SQL Server, a statement keyword also begins the next statement (insert ... select, ... union select, create view ... as select go on)
				bool next = depth == 0 && first != null && statementStarts.Contains(l) && !continuations.Contains(prev) && !(l == "select" && (first == "insert" || first == "with"));
				if (next && first == "if") // the statement after the if's condition belongs to it
					first = l;
				else if (l == null || (l == ";" && depth == 0) || next)
				{
					var stmt = tokens.GetRange(start, i - start);
					if (stmt.Any(Significant))
						Statement(stmt, args);
					start = next ? i : i + 1;
					first = null;
				}
				if (l != null && l != ";" && Significant(l))
				{
					first = first == "if" && l == "begin" && depth == 0 ? l : first ?? l;
					depth += l == "begin" || l == "case" || l == "(" ? 1 : l == "end" || l == ")" ? -1 : 0;
					prev = l;
				}
			}
		} // proc Run

		public void Cancel()
		{
			lock (this)
			{
				cancelled = true;
				if (current != null) // sqlite3_interrupt of its connection
				{
					object sqlite = current.Connection.GetType().GetField("_sql", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(current.Connection);
					sqlite.GetType().GetMethod("Cancel", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(sqlite, null);
				}
			}
		} // proc Cancel

		private void CheckCancelled()
		{
			if (cancelled)
				throw SqlServer.Error(0, "Operation cancelled by user.");
		} // proc CheckCancelled

		/// <summary>Runs T-SQL and returns its first result set without keeping it (for procedures).</summary>
		public DataTable Query(string tsql, IDictionary<string, object> args)
		{
			int n = Tables.Count;
			Run(tsql, args);
			DataTable t = Tables.Count > n ? Tables[n] : null;
			Tables.RemoveRange(n, Tables.Count - n);
			return t;
		} // func Query

		private void Statement(List<string> t, IDictionary<string, object> args)
		{
			var sig = t.Where(Significant).ToList();
			switch (sig[0].ToLowerInvariant())
			{
				case "use":
					con.ChangeDatabase(Name(sig[1]));
					break;
				case "exec":
				case "execute":
					ExecText(sig, args);
					break;
				case "if":
					// if <condition> <statement> | if <condition> begin <statements> end: the condition ends at the first statement word outside parentheses
					int depth = 0, c = t.IndexOf(sig[0]) + 1, k = c;
					for (; k < t.Count && (depth > 0 || !statementStarts.Contains(t[k].ToLowerInvariant()) && t[k].ToLowerInvariant() != "begin"); k++)
						depth += t[k] == "(" ? 1 : t[k] == ")" ? -1 : 0;
					if (Convert.ToInt32(Query("select case when " + String.Concat(t.GetRange(c, k - c)) + " then 1 else 0 end", args).Rows[0][0]) != 1 || k == t.Count)
						break;
					if (t[k].ToLowerInvariant() == "begin")
						Run(String.Concat(t.GetRange(k + 1, t.FindLastIndex(x => x.ToLowerInvariant() == "end") - k - 1)), args);
					else
						Statement(t.GetRange(k, t.Count - k), args);
					break;
				case "alter" when sig.Count == 5 && sig[1].ToLowerInvariant() == "database" && sig[3].ToLowerInvariant() == "set":
					// SINGLE_USER, MULTI_USER: the access; ONLINE, OFFLINE, EMERGENCY: the state
					con.Schema(Name(sig[2])); // an unknown database fails with 911
					Sqlite("update " + Master + ".srv_databases set " + (sig[4].ToUpperInvariant().EndsWith("_USER") ? "user_access_desc" : "state_desc") + " = @value where dbname = @db",
						new Dictionary<string, object> { ["@value"] = sig[4].ToUpperInvariant(), ["@db"] = Name(sig[2]) }, String.Concat(t).Trim());
					break;
				case "dbcc" when sig.Count >= 5 && sig[1].ToLowerInvariant() == "checkdb":
					CheckDb(Name(sig[3]), sig[4] == "," ? sig[5].ToUpperInvariant() : null);
					break;
				case "reconfigure":
					Run("update sys.configurations set value_in_use = value", args);
					break;
				case "create" when sig[1].ToLowerInvariant() == "procedure" || sig[1].ToLowerInvariant() == "proc":
					// create procedure [schema.]name [@parameter type, ...] as body
					var head = sig.Take(sig.FindIndex(x => x.ToLowerInvariant() == "as")).ToList();
					int p = head.FindIndex(2, x => x.StartsWith("@") || x == "(");
					Procedure.Create(this, Name(head[(p < 0 ? head.Count : p) - 1]), head.Where(x => x.StartsWith("@")).ToArray(), String.Concat(t.Skip(t.FindIndex(x => x.ToLowerInvariant() == "as") + 1)));
					break;
				case "drop" when sig[1].ToLowerInvariant() == "procedure" || sig[1].ToLowerInvariant() == "proc":
					Procedure.Drop(this, Name(sig.Last()));
					break;
				case "return":
					throw new Procedure.Return(sig.Count > 1 ? Query("select " + String.Concat(t.Skip(t.IndexOf(sig[0]) + 1)), args).Rows[0][0] : 0);
				case "create" when sig.Count >= 3 && sig[1].ToLowerInvariant() == "database":
					// create database name [on (name = ..., filename = 'file') ...]: the first file given holds the database
					con.CreateDatabase(Name(sig[2]), sig.Skip(3).Where(s => s.StartsWith("'") || s.StartsWith("N'")).Select(s => (string)Value(s, args)).FirstOrDefault());
					break;
				case "drop" when sig.Count == 3 && sig[1].ToLowerInvariant() == "database":
					con.DropDatabase(Name(sig[2]));
					break;
				case "select":
				case "insert":
				case "update":
				case "delete":
				case "with":
				case "create":
				case "drop":
					Sqlite(Translate(t, sig[0].ToLowerInvariant() == "create"), args, String.Concat(t).Trim());
					break;
				default:
					// Statements such as SET, DECLARE or PRINT, which SQL Server runs, end here
					// with error 102 when they begin a statement.
					throw SqlServer.Error(102, "Incorrect syntax near '{0}'. The SQL Server stand-in does not know the statement: {1}", sig[0], String.Concat(t).Trim());
			}
		} // proc Statement

		private void Sqlite(string sql, IDictionary<string, object> args, string tsql)
		{
			try
			{
				using (DbCommand cmd = con.Sql.CreateCommand())
				{
					cmd.CommandText = sql;
					foreach (var a in args)
						if (Regex.IsMatch(sql, Regex.Escape(a.Key) + @"\b", RegexOptions.IgnoreCase))
						{
							DbParameter p = cmd.CreateParameter();
							p.ParameterName = a.Key;
							p.Value = a.Value ?? DBNull.Value;
							cmd.Parameters.Add(p);
						}
					lock (this)
					{
						CheckCancelled();
						current = cmd;
					}
					try
					{
						using (DbDataReader r = cmd.ExecuteReader())
						{
							if (r.FieldCount > 0)
								Tables.Add(Load(r));
							r.Close();
							if (r.RecordsAffected > 0 && !Regex.IsMatch(sql, @"^\s*(create|drop)\b", RegexOptions.IgnoreCase)) // SQLite's count after DDL is the statement's before
								Affected += r.RecordsAffected;
						}
					}
					finally
					{
						lock (this)
							current = null;
					}
				}
			}
			catch (DbException e) when (!(e is System.Data.SqlClient.SqlException))
			{
				CheckCancelled();
				string msg = e.Message.Split('\n').Last().Trim();
				int number = msg.StartsWith("no such table") ? 208 : msg.StartsWith("no such column") ? 207 : msg.Contains("syntax error") ? 102 : msg.Contains("UNIQUE constraint") ? 2627 : 50000;
				throw SqlServer.Error(number, "{0} (in: {1})", msg, tsql);
			}
		} // proc Sqlite

		/// <summary>DBCC CHECKDB: SQLite's integrity check of the database's file, its findings as messages; a repair
		/// option (single user mode only, as on SQL Server) rebuilds the indexes first.</summary>
		private void CheckDb(string db, string repair)
		{
			string schema = con.Schema(db);
			if (repair != null && Convert.ToString(Query("select user_access_desc from master.sys.databases where name = @db", new Dictionary<string, object> { ["@db"] = db }).Rows[0][0]) != "SINGLE_USER")
				throw SqlServer.Error(7919, "Repair statement not processed. Database needs to be in single user mode.");
			var errors = new List<string>();
			using (DbCommand cmd = con.Sql.CreateCommand())
			{
				cmd.CommandText = (repair != null ? "reindex; " : "") + "pragma " + schema + ".integrity_check";
				using (DbDataReader r = cmd.ExecuteReader())
					while (r.Read())
						if (r.GetString(0) != "ok")
							errors.Add(r.GetString(0));
			}
			foreach (string e in errors)
				con.Message(e);
			con.Message(String.Format("CHECKDB found 0 allocation errors and {0} consistency errors in database '{1}'.", errors.Count, db));
		} // proc CheckDb

		private static DataTable Load(DbDataReader r)
		{
			DataTable schema = null; // SQLite's schema table, read only for a decimal column: it costs a query per table
			var rows = new List<object[]>();
			while (r.Read())
			{
				var v = new object[r.FieldCount];
				r.GetValues(v);
				rows.Add(v);
			}
			var table = new DataTable();
			for (int i = 0; i < r.FieldCount; i++)
			{
				Type type = String.IsNullOrEmpty(r.GetDataTypeName(i)) ? null : r.GetFieldType(i);
				if (type == null)
				{
					var values = rows.Select(v => v[i]).Where(v => !(v is DBNull)).ToList();
					if (values.Count > 0 && values.All(v => v is long && (long)v >= Int32.MinValue && (long)v <= Int32.MaxValue))
						type = typeof(int); // integer expressions (count(*), literals) are int on SQL Server
					else
						type = values.Count > 0 && values.All(v => v.GetType() == values[0].GetType()) ? values[0].GetType() : typeof(object);
				}
				string name = r.GetName(i);
				if (String.IsNullOrEmpty(name) || table.Columns.Contains(name))
					name = "Column" + (i + 1);
				DataColumn col = table.Columns.Add(name, type);
				col.Caption = r.GetName(i); // the reader tells this name, as SQL Server (also twice)
				if (type == typeof(decimal))
				{
					schema = schema ?? r.GetSchemaTable();
					foreach (string p in new[] { "NumericPrecision", "NumericScale" })
						if (!(schema.Rows[i][p] is DBNull))
							col.ExtendedProperties[p] = schema.Rows[i][p];
				}
			}
			foreach (object[] v in rows)
				table.Rows.Add(v.Select((x, i) => x is long && table.Columns[i].DataType == typeof(int) ? (object)Convert.ToInt32(x) : x).ToArray());
			return table;
		} // func Load

		#endregion

		#region -- Procedures --

		/// <summary>exec name arg, @p, @name = value, ...</summary>
		private void ExecText(List<string> sig, IDictionary<string, object> args)
		{
			int i = 1;
			var name = new StringBuilder(Name(sig[i]));
			while (i + 1 < sig.Count && sig[i + 1] == ".")
			{
				name.Append('.');
				i++;
				if (i + 1 < sig.Count && sig[i + 1] != ".")
					name.Append(Name(sig[++i]));
			}
			var positional = new List<object>();
			var named = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
			for (i++; i < sig.Count; i++)
			{
				if (sig[i] == ",")
					continue;
				if (sig[i].StartsWith("@") && i + 1 < sig.Count && sig[i + 1] == "=")
				{
					named[sig[i]] = Value(sig[i + 2], args);
					i += 2;
				}
				else
					positional.Add(Value(sig[i], args));
			}
			Exec(name.ToString(), positional, named);
		} // proc ExecText

		private static object Value(string token, IDictionary<string, object> args)
		{
			object v;
			if (token.StartsWith("@"))
				return args.TryGetValue(token, out v) ? v : DBNull.Value;
			if (token.StartsWith("'") || token.StartsWith("N'") || token.StartsWith("n'"))
				return token.Substring(token.IndexOf('\'') + 1, token.Length - token.IndexOf('\'') - 2).Replace("''", "'");
			if (Char.IsDigit(token[0]))
				return token.Contains(".") ? (object)Double.Parse(token, System.Globalization.CultureInfo.InvariantCulture) : Int64.Parse(token);
			return String.Compare(token, "null", true) == 0 ? DBNull.Value : (object)Name(token);
		} // func Value

		/// <summary>Runs a procedure; positional arguments fill its parameters in order, named ones
		/// (and output values) live in args. Returns the procedure's return value.</summary>
		public object Exec(string procName, List<object> positional, IDictionary<string, object> args)
		{
			string[] parts = procName.Split('.');
			string name = parts[parts.Length - 1];
			string db = parts.Length >= 3 && parts[0].Length > 0 ? parts[0] : con.Database;
			con.Schema(db); // an unknown database fails with 911
			Procedure proc = Procedure.Find(db, name) ?? Procedure.Stored(this, db, name);
			if (proc == null)
				throw SqlServer.Error(2812, "Could not find stored procedure '{0}'.", procName);
			for (int i = 0; i < proc.Parameters.Length; i++)
				if (i < positional.Count)
					args[proc.Parameters[i]] = positional[i];
				else if (!args.ContainsKey(proc.Parameters[i]))
					args[proc.Parameters[i]] = DBNull.Value;
			Database = db;
			return proc.Body(this, args) ?? 0;
		} // func Exec

		public static object ToDbType(object v, DbType type)
		{
			if (v == null || v is DBNull)
				return DBNull.Value;
			switch (type)
			{
				case DbType.Boolean: return v is string ? Boolean.Parse((string)v) : Convert.ToBoolean(v);
				case DbType.Int32: return Convert.ToInt32(v);
				case DbType.Int64: return Convert.ToInt64(v);
				case DbType.String: return Convert.ToString(v);
				case DbType.Guid: return v is Guid ? v : new Guid(v.ToString());
				default: return v;
			}
		} // func ToDbType

		#endregion

		#region -- Translation --

		private static bool Significant(string t) { return !Char.IsWhiteSpace(t[0]) && !t.StartsWith("--") && !t.StartsWith("/*"); }
		private static bool IsIdent(string t) { return Char.IsLetter(t[0]) || t[0] == '_' || t[0] == '#' || t[0] == '[' || t[0] == '"'; }
		private static string Quote(string name) { return "\"" + name.Replace("\"", "\"\"") + "\""; }

		private static string Name(string t)
		{
			if (t.StartsWith("["))
				return t.Substring(1, t.Length - 2).Replace("]]", "]");
			if (t.StartsWith("\""))
				return t.Substring(1, t.Length - 2).Replace("\"\"", "\"");
			return t;
		} // func Name

		private static int Prev(List<string> t, int i)
		{
			for (i--; i >= 0; i--)
				if (Significant(t[i]))
					return i;
			return -1;
		} // func Prev

		private static int Next(List<string> t, int i)
		{
			for (i++; i < t.Count; i++)
				if (Significant(t[i]))
					return i;
			return -1;
		} // func Next

		private string Master { get { return con.Schema("master"); } }

		/// <summary>Name of the object in SQLite: sys.x are the tables sys_x (server views in master).</summary>
		private string Object(string db, string schema, string obj)
		{
			bool sys = String.Compare(schema, "sys", true) == 0;
			if (sys && String.Compare(obj, "dm_exec_sessions", true) == 0)
				SqlStandInConnection.EndDeadSessions(con.Sql, Master);
			if (sys && serverViews.Contains(obj.ToLowerInvariant()))
				return Master + ".sys_" + obj;
			if (String.Compare(schema, "information_schema", true) == 0 && String.Compare(obj, "tables", true) == 0)
				return String.Format(@"(select '{0}' as TABLE_CATALOG, 'dbo' as TABLE_SCHEMA, name as TABLE_NAME, case type when 'view' then 'VIEW' else 'BASE TABLE' end as TABLE_TYPE from {1}.sqlite_master where type in ('table', 'view') and name not like 'sys\_%' escape '\' and name not like 'sqlite\_%' escape '\')",
					(db ?? con.Database).Replace("'", "''"), db == null ? "main" : con.Schema(db));
			return (db == null ? "" : con.Schema(db) + ".") + (sys ? "sys_" + obj : Quote(obj));
		} // func Object

		private string Translate(List<string> t, bool ddl)
		{
			var sb = new StringBuilder();
			string limit = null;
			for (int i = 0; i < t.Count; i++)
			{
				string s = t[i];
				string l = s.ToLowerInvariant();
				if (!Significant(s))
					sb.Append(Char.IsWhiteSpace(s[0]) ? s : " ");
				else if ((s[0] == '\'' || (l.StartsWith("n'"))) && Prev(t, i) >= 0 && t[Prev(t, i)].ToLowerInvariant() == "like" && Regex.IsMatch(s, @"\[.\]"))
					sb.Append(Regex.Replace(s.Substring(s.IndexOf('\'')).Replace("\\", "\\\\"), @"\[(.)\]", @"\$1")).Append(@" escape '\'"); // SQL Server's class [x] of one character
				else if (s[0] == '\'' || (l.StartsWith("n'")))
					sb.Append(s.Substring(s.IndexOf('\'')));
				else if (l == "@@spid")
					sb.Append(con.Spid);
				else if (l == "@@servicename")
					sb.Append("(select value from " + Master + ".srv_properties where name = 'ServiceName')");
				else if (l == "@@version")
					sb.Append("('Microsoft SQL Server (SQLite stand-in) ' || (select value from " + Master + ".srv_properties where name = 'ProductVersion'))");
				else if (l == "top" && Next(t, i) > 0 && Char.IsDigit(t[Next(t, i)][0]))
					limit = t[i = Next(t, i)];
				else if (l == "serverproperty" || l == "databasepropertyex" || l == "db_id" || l == "object_id" || l == "datediff" || (l == "len" && Next(t, i) > 0 && t[Next(t, i)] == "("))
				{
					// name ( args ): the arguments up to the closing parenthesis, split at top-level commas
					var argv = new List<List<string>> { new List<string>() };
					int depth = 0, j = Next(t, i);
					for (j++; j < t.Count && (depth > 0 || t[j] != ")"); j++)
					{
						depth += t[j] == "(" ? 1 : t[j] == ")" ? -1 : 0;
						if (depth == 0 && t[j] == ",")
							argv.Add(new List<string>());
						else
							argv.Last().Add(t[j]);
					}
					i = j;
					if (l == "datediff") // datediff(unit, start, end) in whole units
						sb.Append("cast(round((julianday(" + Translate(argv[2], false) + ") - julianday(" + Translate(argv[1], false) + ")) * " + new Dictionary<string, int> { ["second"] = 86400, ["minute"] = 1440, ["hour"] = 24, ["day"] = 1 }[String.Concat(argv[0]).Trim().ToLowerInvariant()] + ") as integer)");
					else if (l == "len") // characters without the trailing blanks, as LEN counts them
						sb.Append("length(rtrim(" + Translate(argv[0], false) + "))");
					else if (l == "db_id")
						sb.Append("(select database_id from " + Master + ".srv_databases where dbname = " + Translate(argv[0], false) + ")");
					else if (l == "object_id")
					{
						// 'db.schema.name' or 'schema.name' or 'name': the object's row in the SQLite catalogue of its database
						string[] parts = String.Concat(argv[0]).Trim().Trim('\'').Split('.').Select(Name).ToArray();
						sb.Append("(select rowid from " + (parts.Length == 3 ? con.Schema(parts[0]) : "main") + ".sqlite_master where name = '" + parts.Last().Replace("'", "''") + "' collate nocase)");
					}
					else if (l == "serverproperty")
						sb.Append("(select value from " + Master + ".srv_properties where name = " + Translate(argv[0], false) + ")");
					else if (argv.Count == 2 && String.Concat(argv[1]).Trim().ToUpperInvariant() == "'STATUS'")
						sb.Append("(select state_desc from " + Master + ".srv_databases where dbname = (" + Translate(argv[0], false) + "))");
					else
						throw SqlServer.Error(102, "The SQL Server stand-in knows only DATABASEPROPERTYEX(name, 'STATUS'): {0}", String.Concat(t).Trim());
				}
				else if (l == "isnull")
					sb.Append("ifnull");
				else if (ddl && textTypes.Contains(l))
				{
					// text columns compare without case, as under SQL Server's default collation
					int p = Next(t, i), q = p > 0 && t[p] == "(" ? t.IndexOf(")", p) : i;
					sb.Append(String.Concat(t.GetRange(i, q - i + 1))).Append(" collate nocase");
					i = q;
				}
				else if (IsIdent(s))
				{
					// multi-part name: db.schema.object, db..object, schema.object, alias.column
					var parts = new List<string> { Name(s) };
					int j = i;
					while (true)
					{
						int d = Next(t, j);
						if (d < 0 || t[d] != ".")
							break;
						int n = Next(t, d);
						if (n >= 0 && t[n] == ".")
						{
							parts.Add("");
							j = d;
						}
						else if (n >= 0 && IsIdent(t[n]))
						{
							parts.Add(Name(t[n]));
							j = n;
						}
						else
							break;
					}
					string schema = parts.Count >= 2 ? parts[parts.Count - 2].ToLowerInvariant() : null;
					int f = Next(t, j);
					if (f > 0 && t[f] == "(" && String.Compare(parts.Last(), "GetConfigStr", true) == 0)
					{
						// the scalar function Core.dbo.GetConfigStr(id): the setting's value in Core's Config
						int e = t.IndexOf(")", f);
						sb.Append("(select Value from " + Object(parts.Count == 3 ? parts[0] : null, "dbo", "Config") + " where ID = " + Translate(t.GetRange(f + 1, e - f - 1), false) + ")");
						i = e;
						continue;
					}
					if (parts.Count == 3)
						sb.Append(Object(parts[0].Length == 0 ? null : parts[0], parts[1], parts[2]));
					else if (parts.Count == 2 && (schema == "sys" || schema == "dbo" || schema == "information_schema"))
						sb.Append(Object(null, parts[0], parts[1]));
					else if (parts.Count == 1 && l == "sysdatabases")
						sb.Append(Master + ".sysdatabases");
					else
						sb.Append(String.Join(".", parts.Select((p, k) => t[i][0] == '[' || t[i][0] == '"' || k > 0 ? Quote(p) : p)));
					i = j;
				}
				else
					sb.Append(s);
			}
			if (limit != null)
				sb.Append(" limit ").Append(limit);
			return Regex.Replace(sb.ToString(), @"\(\s*max\s*\)", "", RegexOptions.IgnoreCase);
		} // func Translate

		#endregion
	} // class Batch

	#endregion
}
