// Stand-in for a SQL Server instance: an instance is the folder <root>\<INSTANCE> (root from the
// environment variable SQLSTANDIN_ROOT, else <LocalApplicationData>\SqlServerStandIn; instances of
// another machine name lie in <root>\<machine>\<INSTANCE>), one SQLite file per database
// (Mono.Data.Sqlite). master.db holds the server's catalogue: databases, configuration, logins,
// sessions and server properties. Failures are real System.Data.SqlClient.SqlExceptions with
// SQL Server's error numbers.
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace SqlServerStandIn
{
	public static class SqlServer
	{
		private static readonly DbProviderFactory sqlite = DbProviderFactories.GetFactory("Mono.Data.Sqlite");

		public static string Root
		{
			get
			{
				string root = Environment.GetEnvironmentVariable("SQLSTANDIN_ROOT");
				return String.IsNullOrEmpty(root) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SqlServerStandIn") : root;
			}
		} // prop Root

		/// <summary>Folder of the instance that a data source ("machine\instance,port") names.</summary>
		public static string InstanceFolder(string dataSource)
		{
			string machine = dataSource ?? "";
			string name = "MSSQLSERVER";
			int i = machine.IndexOf(',');
			if (i >= 0)
				machine = machine.Substring(0, i);
			if ((i = machine.IndexOf('\\')) >= 0)
			{
				name = machine.Substring(i + 1);
				machine = machine.Substring(0, i);
			}
			machine = machine.Trim();
			bool local = machine == "." || machine == "127.0.0.1" || String.Compare(machine, "(local)", true) == 0 || String.Compare(machine, "localhost", true) == 0 || String.Compare(machine, Environment.MachineName, true) == 0;
			return local ? Path.Combine(Root, name.ToUpperInvariant()) : Path.Combine(Root, machine.ToUpperInvariant(), name.ToUpperInvariant());
		} // func InstanceFolder

		internal static DbConnection OpenFile(string file)
		{
			DbConnection c = sqlite.CreateConnection();
			c.ConnectionString = "Data Source=" + file + ";BinaryGUID=False";
			c.Open();
			return c;
		} // func OpenFile

		internal static object Scalar(DbConnection c, string sql, params object[] args)
		{
			using (DbCommand cmd = c.CreateCommand())
			{
				cmd.CommandText = sql;
				for (int i = 0; i < args.Length; i++)
				{
					DbParameter p = cmd.CreateParameter();
					p.ParameterName = "@p" + i;
					p.Value = args[i] ?? DBNull.Value;
					cmd.Parameters.Add(p);
				}
				return cmd.ExecuteScalar();
			}
		} // func Scalar

		internal static string Hash(string password)
		{
			using (SHA256 sha = SHA256.Create())
				return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(password ?? "")));
		} // func Hash

		#region -- Catalogue -------------------------------------------------------------

		/// <summary>Creates the instance folder with master, tempdb, model and msdb (setup).</summary>
		public static void CreateInstance(string folder, string name, string version, string saPassword, string windowsLogin)
		{
			Directory.CreateDirectory(folder);
			using (DbConnection c = OpenFile(Path.Combine(folder, "master.db")))
			{
				Scalar(c, "create table srv_databases (dbname nvarchar(128) collate nocase primary key, database_id integer, filename nvarchar(260), state_desc nvarchar(60) default 'ONLINE', user_access_desc nvarchar(60) default 'MULTI_USER', create_date datetime default current_timestamp);" +
					"create view sys_databases as select dbname as name, database_id, state_desc, user_access_desc, create_date from srv_databases;" +
					"create view sysdatabases as select dbname as name, database_id as dbid, filename from srv_databases;" +
					"create table sys_configurations (configuration_id int primary key, name nvarchar(35) collate nocase, value int, value_in_use int);" +
					"insert into sys_configurations values (1562, 'clr enabled', 0, 0), (1580, 'filestream access level', 0, 0);" +
					"create table srv_logins (name nvarchar(128) collate nocase primary key, type char(1), password_hash nvarchar(64));" +
					"create table sys_dm_exec_sessions (session_id integer primary key autoincrement, program_name nvarchar(128), login_name nvarchar(128), host_process_id int, host_name nvarchar(128), is_user_process bit default 1);" +
					"insert into sqlite_sequence (name, seq) values ('sys_dm_exec_sessions', 50);" +
					"create table srv_properties (name nvarchar(128) collate nocase primary key, value nvarchar(4000))");
				Scalar(c, "insert into srv_logins values ('sa', 'S', @p0)", Hash(saPassword));
				if (windowsLogin != null)
					Scalar(c, "insert into srv_logins values (@p0, 'U', null)", windowsLogin);
				Scalar(c, "insert into srv_properties values ('ServiceName', @p0), ('InstanceName', @p0), ('MachineName', @p1), ('Edition', 'Express Edition (64-bit)')", name, Environment.MachineName);
				SetVersion(c, version);
			}
			foreach (string db in new string[] { "master", "tempdb", "model", "msdb" })
				CreateDatabase(folder, db);
		} // proc CreateInstance

		/// <summary>Sets the product version of the instance (setup's install and upgrade).</summary>
		public static void SetVersion(DbConnection master, string version)
		{
			Scalar(master, "insert or replace into srv_properties values ('ProductVersion', @p0), ('ProductLevel', 'RTM')", version);
		} // proc SetVersion

		internal static void CreateDatabase(string folder, string name)
		{
			string file = Path.Combine(folder, name + ".db");
			using (DbConnection master = OpenFile(Path.Combine(folder, "master.db")))
			{
				if (Scalar(master, "select count(*) from srv_databases where dbname = @p0", name) is long n && n > 0)
					throw Error(1801, "Database '{0}' already exists. Choose a different database name.", name);
				if (String.Compare(name, "master", true) != 0)
					File.Delete(file);
				using (DbConnection c = OpenFile(file))
					Scalar(c, "create table sys_extended_properties (class int, major_id int, minor_id int, name nvarchar(128) collate nocase, value nvarchar(4000));" +
						"create table sys_procedures (name nvarchar(128) collate nocase primary key, parameters nvarchar(4000), definition text);" +
						"create view sys_objects as select name, 'P' as type from sys_procedures union all select name, case type when 'view' then 'V' else 'U' end from sqlite_master " +
						"where type in ('table', 'view') and name not like 'sys\\_%' escape '\\' and name not like 'sqlite\\_%' escape '\\'");
				Scalar(master, "insert into srv_databases (dbname, database_id, filename) values (@p0, (select ifnull(max(database_id), 0) + 1 from srv_databases), @p1)", name, file);
			}
		} // proc CreateDatabase

		#endregion

		#region -- Errors ----------------------------------------------------------------

		/// <summary>Makes the framework's SqlException (its constructors are internal) with one error.</summary>
		public static SqlException Error(int number, string message, params object[] args)
		{
			const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
			object error = typeof(SqlError).GetConstructor(flags, null, new Type[] { typeof(int), typeof(byte), typeof(byte), typeof(string), typeof(string), typeof(string), typeof(int), typeof(Exception) }, null)
				.Invoke(new object[] { number, (byte)1, (byte)(number == 18456 ? 14 : 16), Environment.MachineName, String.Format(message, args), "", 1, null });
			object errors = typeof(SqlErrorCollection).GetConstructor(flags, null, Type.EmptyTypes, null).Invoke(null);
			typeof(SqlErrorCollection).GetMethod("Add", flags).Invoke(errors, new object[] { error });
			return (SqlException)typeof(SqlException).GetMethod("CreateException", BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(SqlErrorCollection), typeof(string) }, null)
				.Invoke(null, new object[] { errors, null });
		} // func Error

		#endregion
	} // class SqlServer
}
