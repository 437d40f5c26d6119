// Stand-in for System.Data.SqlClient (SqlClientFactory, SqlConnection, SqlParameter): the ADO.NET
// provider that the programs' .config files register for the invariant name System.Data.SqlClient.
// A connection logs in against the instance's master.db (Integrated Security: the Windows login
// of the current user; else User ID and Password), opens the SQLite file of its database and is a
// session in sys.dm_exec_sessions while it is open.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.IO;

namespace SqlServerStandIn
{
	#region -- class SqlStandInFactory ------------------------------------------------

	/// <summary>
	/// Takes the place of SqlClient's factory, command builder, connection, parameter and parameter
	/// collection. A connection's Open checks the login and the database in the instance's
	/// master.db and records a session row. It then opens the database's SQLite file, which Batch
	/// reaches through Sql and Schema.
	/// </summary>
	public sealed class SqlStandInFactory : DbProviderFactory
	{
		public static readonly SqlStandInFactory Instance = new SqlStandInFactory();

		public override DbConnection CreateConnection() { return new SqlStandInConnection(); }
		public override DbCommand CreateCommand() { return new SqlStandInCommand(); }
		public override DbParameter CreateParameter() { return new SqlStandInParameter(); }
		/// <summary>
		/// SqlClientFactory gives a SqlConnectionStringBuilder; this stub gives a plain
		/// DbConnectionStringBuilder.
		/// </summary>
		public override DbConnectionStringBuilder CreateConnectionStringBuilder() { return new DbConnectionStringBuilder(); }
		public override DbCommandBuilder CreateCommandBuilder() { return new SqlStandInCommandBuilder(); }
	} // class SqlStandInFactory

	#endregion

	#region -- class SqlStandInCommandBuilder -----------------------------------------

	/// <summary>Only DeriveParameters, as SqlCommandBuilder has it: the parameters of a procedure.</summary>
	public sealed class SqlStandInCommandBuilder : DbCommandBuilder
	{
		public static void DeriveParameters(SqlStandInCommand command)
		{
			string[] parts = command.CommandText.Split('.');
			Procedure proc = Procedure.Find(parts.Length >= 3 && parts[0].Length > 0 ? parts[0] : command.Connection.Database, parts[parts.Length - 1]);
			if (proc == null)
				throw SqlServer.Error(2812, "Could not find stored procedure '{0}'.", command.CommandText);
			command.Parameters.Clear();
			// SqlCommandBuilder.DeriveParameters reads each parameter's type, direction and size
			// from the server. Here every parameter after @RETURN_VALUE keeps the defaults, Input
			// and String.
			command.Parameters.Add(new SqlStandInParameter { ParameterName = "@RETURN_VALUE", DbType = DbType.Int32, Direction = ParameterDirection.ReturnValue });
			foreach (string p in proc.Parameters)
				command.Parameters.Add(new SqlStandInParameter { ParameterName = p });
		} // proc DeriveParameters

		protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, StatementType statementType, bool whereClause) { }
		protected override string GetParameterName(int parameterOrdinal) { return "@p" + parameterOrdinal; }
		protected override string GetParameterName(string parameterName) { return "@" + parameterName; }
		protected override string GetParameterPlaceholder(int parameterOrdinal) { return "@p" + parameterOrdinal; }
		protected override void SetRowUpdatingHandler(DbDataAdapter adapter) { }
	} // class SqlStandInCommandBuilder

	#endregion

	#region -- class SqlStandInConnection ---------------------------------------------

	public sealed class SqlStandInConnection : DbConnection
	{
		private string connectionString = "";
		private string folder;
		private string database;
		private string version;
		private long spid;
		private DbConnection sql;
		private readonly HashSet<string> attached = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		/// <summary>Messages of the server (PRINT, DBCC), as SqlConnection.InfoMessage; the arguments carry Message.</summary>
		public event EventHandler InfoMessage;

		internal void Message(string text)
		{
			if (InfoMessage != null)
				InfoMessage(this, new SqlStandInInfoMessageEventArgs { Message = text });
		} // proc Message

		public override string ConnectionString { get { return connectionString; } set { connectionString = value ?? ""; } }
		public override string Database { get { return database; } }
		public override string DataSource { get { return Option("Data Source", "Server", "Address"); } }
		public override string ServerVersion { get { var v = new Version(version); return String.Format("{0:00}.{1:00}.{2:0000}", v.Major, v.Minor, v.Build); } }
		public override ConnectionState State { get { return sql == null ? ConnectionState.Closed : ConnectionState.Open; } }
		internal long Spid { get { return spid; } }
		internal DbConnection Sql { get { return sql; } }

		private string Option(params string[] keys)
		{
			var csb = new DbConnectionStringBuilder { ConnectionString = connectionString };
			foreach (string k in keys)
			{
				object v;
				if (csb.TryGetValue(k, out v))
					return Convert.ToString(v);
			}
			return null;
		} // func Option

		/// <summary>
		/// SqlConnection.Open throws when the connection is already open; this one logs in again
		/// and records another session row.
		/// </summary>
		public override void Open()
		{
			folder = SqlServer.InstanceFolder(DataSource);
			if (!File.Exists(Path.Combine(folder, "master.db")))
				throw SqlServer.Error(-1, "A network-related or instance-specific error occurred while establishing a connection to SQL Server. The server was not found or was not accessible. Verify that the instance name is correct and that SQL Server is configured to allow remote connections. (provider: SQL Network Interfaces, error: 26 - Error Locating Server/Instance Specified)");

			string integrated = (Option("Integrated Security", "Trusted_Connection") ?? "false").ToLowerInvariant();
			string login = integrated == "true" || integrated == "sspi" || integrated == "yes" ? Environment.UserDomainName + "\\" + Environment.UserName : Option("User ID", "UID") ?? "";
			string catalog = Option("Initial Catalog", "Database") ?? "master";
			using (DbConnection master = SqlServer.OpenFile(Path.Combine(folder, "master.db")))
			{
				object hash = SqlServer.Scalar(master, "select ifnull(password_hash, '') from srv_logins where name = @p0 and type = @p1", login, login.Contains("\\") ? "U" : "S");
				if (hash == null || (!login.Contains("\\") && (string)hash != SqlServer.Hash(Option("Password", "PWD"))))
					throw SqlServer.Error(18456, "Login failed for user '{0}'.", login);
				if (SqlServer.Scalar(master, "select filename from srv_databases where dbname = @p0", catalog) == null)
					throw SqlServer.Error(4060, "Cannot open database \"{0}\" requested by the login. The login failed.", catalog);
				version = (string)SqlServer.Scalar(master, "select value from srv_properties where name = 'ProductVersion'");

				EndDeadSessions(master, "main");
				SqlServer.Scalar(master, "insert into sys_dm_exec_sessions (program_name, login_name, host_process_id, host_name) values (@p0, @p1, @p2, @p3)", Option("Application Name", "App") ?? ".Net SqlClient Data Provider", login, Process.GetCurrentProcess().Id, Environment.MachineName);
				spid = (long)SqlServer.Scalar(master, "select last_insert_rowid()");
			}
			ChangeDatabase(catalog);
		} // proc Open

		/// <summary>Sessions of processes that ended are gone, as their network connections would be.</summary>
		internal static void EndDeadSessions(DbConnection c, string masterSchema)
		{
			using (DbCommand cmd = c.CreateCommand())
			{
				cmd.CommandText = "select distinct host_process_id from " + masterSchema + ".sys_dm_exec_sessions";
				var dead = new List<long>();
				using (DbDataReader r = cmd.ExecuteReader())
					while (r.Read())
						if (!ProcessAlive(r.GetInt32(0)))
							dead.Add(r.GetInt32(0));
				foreach (long pid in dead)
					SqlServer.Scalar(c, "delete from " + masterSchema + ".sys_dm_exec_sessions where host_process_id = @p0", pid);
			}
		} // proc EndDeadSessions

		private static bool ProcessAlive(int pid)
		{
			try { using (Process.GetProcessById(pid)) return true; }
			catch (ArgumentException) { return false; }
		} // func ProcessAlive

		public override void Close()
		{
			if (sql == null)
				return;
			SqlServer.Scalar(sql, "delete from " + Schema("master") + ".sys_dm_exec_sessions where session_id = @p0", spid);
			sql.Dispose();
			sql = null;
		} // proc Close

		/// <summary>"use [name]": the SQLite file of that database becomes main, master stays attached.</summary>
		public override void ChangeDatabase(string databaseName)
		{
			string file = FileOf(databaseName);
			if (sql != null)
				sql.Dispose();
			attached.Clear();
			sql = SqlServer.OpenFile(file);
			database = databaseName;
			database = (string)SqlServer.Scalar(sql, "select dbname from " + Schema("master") + ".srv_databases where dbname = @p0", databaseName);
		} // proc ChangeDatabase

		private string FileOf(string databaseName)
		{
			using (DbConnection master = SqlServer.OpenFile(Path.Combine(folder, "master.db")))
			{
				string file = SqlServer.Scalar(master, "select filename from srv_databases where dbname = @p0", databaseName) as string;
				if (file == null)
					throw SqlServer.Error(911, "Database '{0}' does not exist. Make sure that the name is entered correctly.", databaseName);
				return file;
			}
		} // func FileOf

		/// <summary>SQLite schema name under which a database is reached (attached on first use).</summary>
		internal string Schema(string databaseName)
		{
			if (String.IsNullOrEmpty(databaseName) || String.Compare(databaseName, database, true) == 0)
				return "main";
			if (!attached.Contains(databaseName))
			{
				using (DbCommand cmd = sql.CreateCommand())
				{
					cmd.CommandText = "attach database @f as \"" + databaseName.Replace("\"", "\"\"") + "\"";
					DbParameter p = cmd.CreateParameter();
					p.ParameterName = "@f";
					p.Value = databaseName == "master" ? Path.Combine(folder, "master.db") : FileOf(databaseName);
					cmd.Parameters.Add(p);
					cmd.ExecuteNonQuery();
				}
				attached.Add(databaseName);
			}
			return "\"" + databaseName.Replace("\"", "\"\"") + "\"";
		} // func Schema

		internal void CreateDatabase(string name, string file)
		{
			SqlServer.CreateDatabase(folder, name, file);
		} // proc CreateDatabase

		internal void DropDatabase(string name)
		{
			if (String.Compare(name, database, true) == 0)
				throw SqlServer.Error(3702, "Cannot drop database \"{0}\" because it is currently in use.", name);
			string file = FileOf(name);
			if (attached.Remove(name))
				SqlServer.Scalar(sql, "detach database \"" + name.Replace("\"", "\"\"") + "\"");
			using (DbConnection master = SqlServer.OpenFile(Path.Combine(folder, "master.db")))
				SqlServer.Scalar(master, "delete from srv_databases where dbname = @p0", name);
			File.Delete(file);
		} // proc DropDatabase

		/// <summary>The schema collection Databases (database_name, dbid, create_date), as SqlClient gives it.</summary>
		public override DataTable GetSchema(string collectionName)
		{
			if (String.Compare(collectionName, "Databases", true) != 0)
				return base.GetSchema(collectionName);
			var b = new Batch(this);
			b.Run("select name as database_name, database_id as dbid, create_date from sys.databases order by name", new Dictionary<string, object>());
			return b.Tables[0];
		} // func GetSchema

		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
		{
			return sql.BeginTransaction(isolationLevel);
		} // func BeginDbTransaction

		protected override DbCommand CreateDbCommand()
		{
			return new SqlStandInCommand { Connection = this };
		} // func CreateDbCommand

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				Close();
			base.Dispose(disposing);
		} // proc Dispose
	} // class SqlStandInConnection

	#endregion

	public sealed class SqlStandInInfoMessageEventArgs : EventArgs
	{
		public string Message { get; set; }
	} // class SqlStandInInfoMessageEventArgs

	#region -- class SqlStandInParameter ----------------------------------------------

	public sealed class SqlStandInParameter : DbParameter
	{
		/// <summary>
		/// SqlParameter infers its type from Value until one is set; here DbType stays String
		/// unless it is set.
		/// </summary>
		public override DbType DbType { get; set; } = DbType.String;
		public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
		public override bool IsNullable { get; set; }
		public override string ParameterName { get; set; }
		public override int Size { get; set; }
		public override string SourceColumn { get; set; }
		public override bool SourceColumnNullMapping { get; set; }
		public override DataRowVersion SourceVersion { get; set; }
		public override object Value { get; set; }
		public override void ResetDbType() { DbType = DbType.String; }
	} // class SqlStandInParameter

	#endregion

	#region -- class SqlStandInParameterCollection ------------------------------------

	public sealed class SqlStandInParameterCollection : DbParameterCollection
	{
		private readonly List<DbParameter> items = new List<DbParameter>();

		public override int Count { get { return items.Count; } }
		public override object SyncRoot { get { return items; } }
		public override int Add(object value) { items.Add((DbParameter)value); return items.Count - 1; }
		public override void AddRange(Array values) { foreach (object v in values) Add(v); }
		public override void Clear() { items.Clear(); }
		public override bool Contains(object value) { return items.Contains((DbParameter)value); }
		public override bool Contains(string value) { return IndexOf(value) >= 0; }
		public override void CopyTo(Array array, int index) { ((ICollection)items).CopyTo(array, index); }
		public override IEnumerator GetEnumerator() { return items.GetEnumerator(); }
		protected override DbParameter GetParameter(int index) { return items[index]; }
		/// <summary>
		/// An unknown name gives index -1 and List's ArgumentOutOfRangeException, where
		/// SqlParameterCollection throws IndexOutOfRangeException.
		/// </summary>
		protected override DbParameter GetParameter(string parameterName) { return items[IndexOf(parameterName)]; }
		public override int IndexOf(object value) { return items.IndexOf((DbParameter)value); }
		public override int IndexOf(string parameterName) { return items.FindIndex(p => String.Compare(p.ParameterName, parameterName, true) == 0); }
		public override void Insert(int index, object value) { items.Insert(index, (DbParameter)value); }
		public override void Remove(object value) { items.Remove((DbParameter)value); }
		public override void RemoveAt(int index) { items.RemoveAt(index); }
		public override void RemoveAt(string parameterName) { items.RemoveAt(IndexOf(parameterName)); }
		protected override void SetParameter(int index, DbParameter value) { items[index] = value; }
		protected override void SetParameter(string parameterName, DbParameter value) { items[IndexOf(parameterName)] = value; }
	} // class SqlStandInParameterCollection

	#endregion
}
