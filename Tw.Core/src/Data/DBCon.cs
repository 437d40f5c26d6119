using System;
using System.Data;
using System.Configuration;
using System.Data.Common;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace RaldaRix.Core.Data
{
	#region -- class DBCon ------------------------------------------------------------

	/// <summary>
	/// Provider-neutral database connection. The connection string may start with
	/// "Provider=&lt;invariant name&gt;;" (and "PPS2000=true;"); both are taken off before the
	/// rest goes into the provider's DbConnectionStringBuilder. Without a provider the string is
	/// one for SQL Server (System.Data.SqlClient).
	/// </summary>
	public class DBCon : IDisposable
	{
		private const string csDefaultProvider = "System.Data.SqlClient";

		private string sProvider = null;
		private DbProviderFactory factory = null;
		private DbConnectionStringBuilder csb = null;
		private DbConnection connection = null;
		private bool lPPS2000 = false;
		private int iCommandTimeout = 30;

		public DBCon()
		{
		} // ctor

		public DBCon(string sConnectionString, bool lConnectNow)
		{
			ConnectionString = sConnectionString;
			if (lConnectNow)
				Connect();
		} // ctor

		public void Dispose()
		{
			Disconnect();
		} // proc Dispose

		#region -- Connect, Disconnect ----------------------------------------------------

		public void Connect(string sConnectionString)
		{
			ConnectionString = sConnectionString;
			Connect();
		} // proc Connect

		/// <summary>Opens a new connection; errors of the provider are passed on unchanged.</summary>
		public void Connect()
		{
			Disconnect();
			if (factory == null)
				throw new InvalidOperationException("Kein Datenbank-Provider gesetzt.");

			DbConnection c = factory.CreateConnection();
			try
			{
				c.ConnectionString = csb.ConnectionString;
				c.Open();
			}
			catch
			{
				c.Dispose();
				throw;
			}
			connection = c;
		} // proc Connect

		public void Disconnect()
		{
			if (connection != null)
			{
				connection.Dispose();
				connection = null;
			}
		} // proc Disconnect

		#endregion

		#region -- Commands ---------------------------------------------------------------

		public DbCommand CreateCommand(string sCommandText)
		{
			if (connection == null)
				throw new InvalidOperationException("Keine Verbindung zur Datenbank.");

			DbCommand cmd = connection.CreateCommand();
			cmd.CommandText = sCommandText;
			cmd.CommandTimeout = iCommandTimeout;
			return cmd;
		} // func CreateCommand

		public DbCommand CreateProcedure(string sProcedureName)
		{
			return CreateProcedure(sProcedureName, false);
		} // func CreateProcedure

		/// <summary>Command for a stored procedure; with lDeriveParameters the parameters are read from the server.</summary>
		public DbCommand CreateProcedure(string sProcedureName, bool lDeriveParameters)
		{
			DbCommand cmd = CreateCommand(sProcedureName);
			try
			{
				cmd.CommandType = CommandType.StoredProcedure;
				if (lDeriveParameters)
					DeriveParameters(cmd);
				return cmd;
			}
			catch
			{
				cmd.Dispose();
				throw;
			}
		} // func CreateProcedure

		private void DeriveParameters(DbCommand cmd)
		{
			// DeriveParameters is a static member of each provider's command builder (SqlCommandBuilder, ...).
			using (DbCommandBuilder cb = factory.CreateCommandBuilder())
			{
				MethodInfo mi = cb == null ? null : cb.GetType().GetMethod("DeriveParameters", BindingFlags.Public | BindingFlags.Static, null, new Type[] { cmd.GetType() }, null);
				if (mi == null)
					throw new NotSupportedException(String.Format("Der Provider {0} kann die Parameter einer Prozedur nicht ermitteln.", sProvider));
				try
				{
					mi.Invoke(null, new object[] { cmd });
				}
				catch (TargetInvocationException e)
				{
					ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				}
			}
		} // proc DeriveParameters

		public object ExecuteScalarCommand(string sCommandText)
		{
			using (DbCommand cmd = CreateCommand(sCommandText))
				return cmd.ExecuteScalar();
		} // func ExecuteScalarCommand

		public int ExecuteNonQueryCommand(string sCommandText)
		{
			using (DbCommand cmd = CreateCommand(sCommandText))
				return cmd.ExecuteNonQuery();
		} // func ExecuteNonQueryCommand

		#endregion

		#region -- AddParameter -----------------------------------------------------------

		public DbParameter AddParameter(DbCommand cmd, string sName, object value)
		{
			return cmd.AddParameter(sName, value);
		} // func AddParameter

		public DbParameter AddParameter(DbCommand cmd, string sName, DbType type, int iSize, ParameterDirection direction, object value = null)
		{
			DbParameter p = cmd.CreateParameter();
			if (sName != null)
				p.ParameterName = sName;
			p.DbType = type;
			if (iSize > 0)
				p.Size = iSize;
			p.Direction = direction;
			p.Value = value ?? DBNull.Value;
			cmd.Parameters.Add(p);
			return p;
		} // func AddParameter

		public DbParameter AddParameter(DbCommand cmd, DbType type, int iSize, ParameterDirection direction, object value = null)
		{
			return AddParameter(cmd, null, type, iSize, direction, value);
		} // func AddParameter

		public DbParameter AddParameter(DbCommand cmd, DbType type, ParameterDirection direction, object value = null)
		{
			return AddParameter(cmd, null, type, 0, direction, value);
		} // func AddParameter

		#endregion

		#region -- Data sources -----------------------------------------------------------

		public bool CanEnumerateDataSources { get { return factory != null && factory.CanCreateDataSourceEnumerator; } }

		/// <summary>Servers of the provider: server name in column 0, instance name in column 1.</summary>
		public DataTable GetDataSources()
		{
			if (!CanEnumerateDataSources)
				throw new NotSupportedException(String.Format("Der Provider {0} kann keine Server auflisten.", sProvider));
			return factory.CreateDataSourceEnumerator().GetDataSources();
		} // func GetDataSources

		#endregion

		#region -- Connection string ------------------------------------------------------

		/// <summary>Takes "sKey=value;" off the start of the string, if it is there.</summary>
		private static bool CutKey(ref string sConStr, string sKey, out string sValue)
		{
			sValue = null;
			string sTrimmed = sConStr.TrimStart();
			if (!sTrimmed.StartsWith(sKey + "=", StringComparison.OrdinalIgnoreCase))
				return false;

			int iEnd = sTrimmed.IndexOf(';');
			if (iEnd == -1)
				iEnd = sTrimmed.Length;
			sValue = sTrimmed.Substring(sKey.Length + 1, iEnd - sKey.Length - 1).Trim();
			sConStr = iEnd < sTrimmed.Length ? sTrimmed.Substring(iEnd + 1) : String.Empty;
			return true;
		} // func CutKey

		/// <summary>Invariant name of the ADO.NET provider; a new provider gets a new, empty builder.</summary>
		public string Provider
		{
			get { return sProvider; }
			set
			{
				if (String.IsNullOrEmpty(value))
				{
					sProvider = null;
					factory = null;
					csb = null;
				}
				else if (String.Compare(sProvider, value, StringComparison.OrdinalIgnoreCase) != 0)
				{
					// DbProviderFactories puts the framework's own providers before the program's .config
					// entries, so a provider that the .config maps anew is taken from that section first.
					DataTable configured = (ConfigurationManager.GetSection("system.data") as DataSet)?.Tables["DbProviderFactories"];
					DataRow row = configured == null ? null : configured.Rows.Find(value);
					DbProviderFactory f = row != null ? DbProviderFactories.GetFactory(row) : DbProviderFactories.GetFactory(value);
					factory = f;
					sProvider = value;
					csb = f.CreateConnectionStringBuilder() ?? new DbConnectionStringBuilder();
				}
			}
		} // prop Provider

		public string ConnectionString
		{
			get
			{
				if (csb == null || String.IsNullOrEmpty(csb.ConnectionString))
					return String.Empty;
				return "Provider=" + sProvider + ";" + (lPPS2000 ? "PPS2000=true;" : String.Empty) + csb.ConnectionString;
			}
			set
			{
				if (String.IsNullOrEmpty(value))
				{
					lPPS2000 = false;
					if (csb != null)
						csb.Clear();
					return;
				}

				string sRest = value;
				string sNewProvider = null;
				string sPPS = null;
				for (int i = 0; i < 2; i++)
				{
					if (sNewProvider == null)
						CutKey(ref sRest, "Provider", out sNewProvider);
					if (sPPS == null)
						CutKey(ref sRest, "PPS2000", out sPPS);
				}

				Provider = String.IsNullOrEmpty(sNewProvider) ? csDefaultProvider : sNewProvider;
				lPPS2000 = sPPS != null && String.Compare(sPPS, "true", StringComparison.OrdinalIgnoreCase) == 0;
				csb.ConnectionString = sRest;
			}
		} // prop ConnectionString

		/// <summary>The provider's connection string builder (null without provider).</summary>
		public DbConnectionStringBuilder ConnectionStringObject { get { return csb; } }

		/// <summary>Marks a connection to PPS2000; kept in the connection string as "PPS2000=true;".</summary>
		public bool PPS2000 { get { return lPPS2000; } set { lPPS2000 = value; } }

		#endregion

		/// <summary>Open connection or null.</summary>
		public DbConnection Connection { get { return connection; } }
		/// <summary>Reflects the real connection, also when it was closed directly.</summary>
		public bool IsConnected { get { return connection != null && (connection.State & ConnectionState.Open) != 0; } }
		/// <summary>Timeout in seconds for every command created here (0 = unlimited).</summary>
		public int CommandTimeout { get { return iCommandTimeout; } set { iCommandTimeout = value; } }
	} // class DBCon

	#endregion
}
