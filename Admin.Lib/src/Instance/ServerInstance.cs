/*
 * Represents one SQL Server instance, found either by a data source string or by a local registry
 * key, and reads its state lazily in groups (service, connection, configuration, TCP). The groups
 * already read are kept as ServerReadState bits in iInitialized. ReInitialize works out the
 * machine name, instance name, registry key and whether the instance is local, picks the
 * per-instance settings section and calls Read. Properties such as Connection, IsClrEnabled and
 * NetPort start the matching reader on first use. Connecting depends on the service check, steps
 * through login types stored in the section and may show a password dialog through IWizardUI. The
 * filestream level is read and changed through the SQL Server WMI providers, trying
 * ComputerManagement10 to 16 in turn.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Windows.Forms;
using DistributeClientsLib.ShareFolder;
using Microsoft.Win32;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using System.ServiceProcess;
using System.Management;
using System.Text;

using RaldaRix.Core;
using RaldaRix.Core.Data;
using RaldaRix.Core.Stuff;
using RaldaRix.Admin.UI;

namespace RaldaRix.Admin.Instance
{
	#region -- class ServerInstance ---------------------------------------------------

	/// <summary>
	/// Each reader returns early when its bit is set in iInitialized, so a group is normally read
	/// once until ReRead or ReInitialize clears the bit.
	/// </summary>
	public class ServerInstance : IDisposable
	{
		#region -- Fields -------------------------------------------------------------

		/// <summary>
		/// Bitmask of groups already read; the NewInstance bit marks an instance that is set up but
		/// not yet read from a server.
		/// </summary>
		private ServerReadState iInitialized;
		private IServiceProvider sp;
		private LogFile oLog;
		private IWizardUI oWizardUI;
		/// <summary>
		/// True only when the machine name is local and a registry key for the instance was found,
		/// or when the instance came from a registry key or the NewInstance flag.
		/// </summary>
		private bool lIsLocal;
		private string sMachineName;
		private string sDataSource;
		private string sRegKey;
		/// <summary>
		/// Per-instance settings section that holds Password, LoginType and Overview; ReInitialize
		/// chooses it by local or remote naming.
		/// </summary>
		private AppDataSectionInstance oSection;
		private ServiceController scService;
		private bool lClrEnabled;
		private bool lNetEnabled;
		private string sPassword;
		/// <summary>
		/// Error from the last TryConnect; it is reset at the start of each attempt and stays null
		/// after a login failure.
		/// </summary>
		private Exception eConnectionError;
		private string sName = "Unknown";
		private DBCon oCon = new DBCon();
		/// <summary>
		/// Stays -1 until ReadTCP runs; 0 means no port could be read.
		/// </summary>
		private int iNetPort = -1;
		/// <summary>
		/// Stays -1 until ReadConfiguration has combined the WMI and SQL values.
		/// </summary>
		private int iFileStreamLevel = -1;
		/// <summary>
		/// Cleared by the service readers when the service is missing or stopped; ReadConnection
		/// then skips connecting.
		/// </summary>
		private bool lCanConnect = true;

		#endregion

		#region -- Ctror/Dtor ---------------------------------------------------------

		public ServerInstance(IServiceProvider sp, string sDataSource, string sRegKey, ServerReadState iFlags)
		{
			this.sp = sp;
			this.sDataSource = sDataSource;
			this.sRegKey = sRegKey;
			
			if (sp == null)
				throw new ArgumentNullException("ServiceProvider");

			// With OwnConnection each object gets a unique application name, so the session count
			// in ConnectToDatabase only finds its own connections; without it every instance
			// shares one fixed name and sees other programs connected under that name.
			AppName = String.Format("Admin_{0}", ((iFlags & ServerReadState.OwnConnection) == ServerReadState.OwnConnection) ? Guid.NewGuid().ToString("N") : "085E733254EA4739B420BCE813B22449");
			
			ReInitialize(iFlags);
		} // ctror

		public void ReInitialize(ServerReadState iFlags)
		{
			if ((iFlags & ServerReadState.NewInstance) == 0)
			{
				// Carries the groups read so far (except NewInstance) into iFlags and clears
				// iInitialized, so Read loads them again instead of skipping them.
				iFlags |= iInitialized & ~ServerReadState.NewInstance;
				iInitialized = ServerReadState.None;
			}

			if (!String.IsNullOrEmpty(sDataSource))
			{
				// For example "srv\\INST" gives the machine "srv" and the name "INST".
				SplitDataSourceName(sDataSource, out sMachineName, out sName);

				Log.WriteLine().PushColor(LogColor.Cyan).WriteLine(("-- " + sDataSource + " ").PadRight(80, '-')).PopColor();

				if ((iFlags & ServerReadState.NewInstance) != 0) // Neue Instanz anlegen
				{
					// Only the exact machine name is accepted here; "(local)", "localhost" and "."
					// throw.
					if (String.Compare(sMachineName, Environment.MachineName, true) != 0)
						throw new ArgumentException("NewInstance ist nur lokal verwendbar.");

					sRegKey = null;
					lIsLocal = true;
				}
				else
				{
					sRegKey = null;
					// The assignment inside the condition runs only when the machine name is
					// local, so a remote server keeps sRegKey null. A local name whose instance
					// has no registry entry counts as remote, and ReadTCP then reports port 0.
					lIsLocal =
						(String.Compare(sMachineName, "(local)", true) == 0 ||
						String.Compare(sMachineName, "localhost", true) == 0 ||
						String.Compare(sMachineName, ".", true) == 0 ||
						String.Compare(sMachineName, Environment.MachineName, true) == 0)
						&& (sRegKey = LocalInstanceRegKey(sName)) != null;
				}
			}
			else if (!String.IsNullOrEmpty(sRegKey))
			{
				if ((iFlags & ServerReadState.NewInstance) != 0)
				{
					throw new ArgumentException("NewInstance kann nicht im Zusammenhang mit RegKey verwendet werden.");
				}

				// The default value of the registry key holds the instance name.
				using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(sRegKey))
					sName = (string)rk.GetValue(null);

				Log.WriteLine().PushColor(LogColor.Cyan).WriteLine(("-- " + sName + " ").PadRight(80, '-')).PopColor();

				sMachineName = Environment.MachineName;
				// The default instance maps to the bare machine name and a named one to
				// "MACHINE\\NAME".
				if (String.Compare(sName, "MSSQLServer", true) == 0)
					sDataSource = sMachineName;
				else
					sDataSource = sMachineName + "\\" + sName;

				lIsLocal = true;
			}
			else
				throw new ArgumentNullException("sRegKey|sDataSource", "Ein Parameter sollte einen Wert ungleich null haben.");

			// ordne die Section zu
			if (lIsLocal)
				oSection = AppEnv.Data.Sections[sName + "@LocInst"];
			else
				oSection = AppEnv.Data.Sections[sDataSource.Replace('\\', '$') + "@RemoteInst"];

			// Runs the readers with the merged flags, after the section is assigned, because the
			// login settings come from it.
			Read(iFlags);
		} // proc ReInitialize

		public void Dispose()
		{
			Procs.FreeAndNil(ref scService);
			Procs.FreeAndNil(ref oCon);
		} // proc Dispose

		#endregion

		#region -- Connect ------------------------------------------------------------
		
		/// <summary>
		/// Loops until connected, until a non-login error, or until the password dialog is
		/// cancelled. Each login failure moves to the next login type: Integrated, then
		/// StdPassword, then UserPassword, then the dialog. Because LoginType is stored in the
		/// section, the type that is reached is kept for later sessions.
		/// </summary>
		private void ConnectToDatabase()
		{
			Log.Write("Connect to ").PushColor(LogColor.White).WriteLine(sDataSource).PopColor();
			
			TryConnectReturn rv = TryConnectReturn.LoginFailed;

			while (true)
			{
				rv = TryConnect();

				if (rv == TryConnectReturn.Connected)
				{
					// Polls up to three times, one second apart, for other sessions with this
					// application name, leaving out its own session. If they are still there after
					// the third poll, iCount is 3 and a WizardException is thrown.
					int iCount = 0;
					do
					{
						using (DbCommand dbCommToObserseLogonUsersOnDB = oCon.CreateCommand("select count(*) from sys.dm_exec_sessions where session_id <> @@spid and program_name = @appName"))
						{
							dbCommToObserseLogonUsersOnDB.AddParameter("@appName", AppName);
							if ((int)dbCommToObserseLogonUsersOnDB.ExecuteScalar() <= 0)
							{
								break;
							}
							else
								iCount++;
						}
						System.GC.Collect();
						System.Threading.Thread.Sleep(1000);
					} while (iCount < 3);

					if (iCount >= 3)
						throw new WizardException("Auf der Datenbankinstanz befindet sich schon eine Verbindung des Programmes ivoris®\uFE0F Administrator.");

					// On success the connection stays open in oCon for later reads.
					Global.CheckForNewVersion(null, oCon, false);					
					return;
				} // if
				else if (rv != TryConnectReturn.LoginFailed)
					break;

				// After the user or password login type, each further failure shows the dialog
				// again with the values the user entered, until it connects or the user cancels.
				if (LoginType == LoginType.Integrated)
					LoginType = LoginType.StdPassword;
				else if (LoginType == LoginType.StdPassword)
					LoginType = LoginType.UserPassword;
				else if (LoginType == LoginType.UserPassword)
				{
					if (WizardUI.ShowDialog(new InstPasswordDialog(this)) == DialogResult.Cancel)
						break;
				}
			} // while
		} // proc ConnectToDatabase

		/// <summary>
		/// The outcome of one connection attempt; only LoginFailed leads ConnectToDatabase to try
		/// the next login type.
		/// </summary>
		private enum TryConnectReturn : int
		{
			Connected,
			LoginFailed,
			Error
		}

		private TryConnectReturn TryConnect()
		{
			try
			{
				eConnectionError = null;
				
				// The command timeout comes from the application settings value "CommandTimeout".
				oCon.CommandTimeout = AppEnv.Data.Values.GetInt32("CommandTimeout");
				oCon.Connect(ConnectionString);


				// Servers older than version 10.0 are disconnected and reported as Error, so no
				// other login type is tried.
				if (new Version(oCon.Connection.ServerVersion) < new Version(10, 0, 0, 0))
				{
					oCon.Disconnect();
					eConnectionError = new Exception("Microsoft SQL Server 2008 erwartet.");
					return TryConnectReturn.Error;
				}

				return TryConnectReturn.Connected;
			}
			catch (SqlException e)
			{
				// These three error numbers count as a failed login and lead to the next login
				// type; other SQL errors end the loop with eConnectionError set.
				switch (e.Number)
				{
					case 18452:
					case 18456:
					case 18470:
						return TryConnectReturn.LoginFailed;

					default:
						eConnectionError = e;
						Log.PushColor(LogColor.Red).WriteLine("Login failed: {0}", e.Message).PopColor();
						return TryConnectReturn.Error;
				}
			}
			catch(Exception e)
			{
				Log.PushColor(LogColor.Red).WriteLine("Login failed: {0}", e.Message).PopColor();
				eConnectionError = e;
				return TryConnectReturn.Error;
			}
		} // proc TryConnect

		#endregion

		#region -- Read ---------------------------------------------------------------

		/// <summary>
		/// For a new instance nothing is read; the flags are only recorded, so IsNewInstance stays
		/// true and later Read calls return at once. Otherwise the groups are read in the order
		/// Connection, Service, Configuration, Network.
		/// </summary>
		public void Read(ServerReadState iFlags)
		{
			if ((iFlags & ServerReadState.NewInstance) != 0 || IsNewInstance)
			{
				iInitialized |= iFlags;
				return;
			}

			if ((iFlags & ServerReadState.Connection) != 0)
				ReadConnection();
			if ((iFlags & ServerReadState.Service) != 0)
				ReadService();
			if ((iFlags & ServerReadState.Configuration) != 0)
				ReadConfiguration();
			if ((iFlags & ServerReadState.Network) != 0)
				ReadTCP();
		} // proc Read

		/// <summary>
		/// Only acts if at least one requested group was read before, but then it clears and reads
		/// all requested groups. For example, with Service|Connection read,
		/// ReRead(Connection|Network) reconnects and also reads Network. The service is not checked
		/// again unless Service is included, because ReadConnection sees its bit still set.
		/// </summary>
		public void ReRead(ServerReadState iFlags)
		{
			if ((iFlags & iInitialized) != 0)
			{
				iInitialized &= ~iFlags;
				Read(iFlags);
			}
		} // proc ReRead

		/// <summary>
		/// The service is read first because lCanConnect comes from it. If the service is
		/// unavailable, Connection is still marked as read without a connection, and IsConnected
		/// stays false until ReRead.
		/// </summary>
		private void ReadConnection()
		{
			if ((iInitialized & ServerReadState.Connection) != 0)
				return;

			ReadService();

			if (lCanConnect)
				ConnectToDatabase();

			iInitialized |= ServerReadState.Connection;
		} // proc ReadConnection



		private void ReadService()
		{
			if ((iInitialized & ServerReadState.Service) != 0)
				return;

			// Set to true before the local or remote check, which may clear it.
			lCanConnect = true;

			if (IsLocal)
				ReadLocalService();
			else
				ReadRemoteService();

			iInitialized |= ServerReadState.Service;
		} // proc ReadService

		private void ReadLocalService()
		{
			// A cached controller for the same service is refreshed; otherwise all local services
			// are searched.
			if (scService == null || scService.ServiceName != ServiceName)
				scService = FindService(ServiceController.GetServices(), ServiceName);
			else
				scService.Refresh();

			if (scService == null)
			{
				lCanConnect = false;
				Log.WriteLine("Service not found!");
			}
			else if (scService.Status != ServiceControllerStatus.Running)
			{
				lCanConnect = false;
				Log.WriteLine("Service is stopped!");
			}
			else
				Log.WriteLine("Service is running!");
		} // proc ReadLocalService
		
		/// <summary>
		/// Queries the remote machine only when no matching controller is cached, so a cached one
		/// keeps the status from its lookup. A failed lookup is logged and leaves lCanConnect true.
		/// Only Stopped blocks connecting here, while the local check requires Running.
		/// </summary>
		public void ReadRemoteService()
		{
			if (scService == null || scService.ServiceName != ServiceName)
			{
				try
				{
					scService = FindService(ServiceController.GetServices(sMachineName), ServiceName);

					if (scService == null)
					{
						Log.PushColor(LogColor.Red).WriteLine("Service not found!").PopColor();
					}
					else if (scService.Status == ServiceControllerStatus.Stopped)
					{
						Log.WriteLine("Service is stopped!");
					}
					else
					{
						Log.WriteLine("Service is running!");
					}
				}
				catch (Exception ex)
				{
					Log.PushColor(LogColor.Red).WriteLine("Service not found: {0}", ex.Message).PopColor();
				}
			}

			if (scService != null && scService.Status == ServiceControllerStatus.Stopped)
				lCanConnect = false;
		} // proc ReadRemoteService

		/// <summary>
		/// Connects first through ReadConnection. Without a connection, CLR counts as off and the
		/// SQL filestream value stays -1.
		/// </summary>
		private void ReadConfiguration()
		{
			if ((iInitialized & ServerReadState.Configuration) != 0)
				return;

			ReadConnection();

			#region -- Allgemein --

			#region -- lClrEnabled --

			if (IsConnected)
			{
				// Reads the value in use of 'clr enabled'; any nonzero value means enabled.
				using (DbCommand cmd = oCon.CreateCommand("select value_in_use from sys.configurations where configuration_id = 1562"))
				using (DbDataReader dbr = cmd.ExecuteReader())
				{
					if (!dbr.Read())
						throw new InternalException("missing config value 'clr enabled'");

					if (dbr.GetInt32(0) == 0)
						lClrEnabled = false;
					else
						lClrEnabled = true;
				} // using
			}
			else
				lClrEnabled = false;

			#endregion

			#region -- lFileStreamSqlLevel --

			// The result is the larger of the WMI and SQL levels. A remote server gets
			// Int32.MaxValue from WMI, so it always ends with that value; locally WMI 0 and SQL 1
			// give 1. With no WMI answer and no connection the result is -1.
			int iWmiFileStreamLevel = -1;
			int iSqlFileStreamLevel = -1;

			// aktuell eingestellten Wert auslesen
			if (IsLocal)
				iWmiFileStreamLevel = GetFileStreamLevel();
			else
				iWmiFileStreamLevel = Int32.MaxValue;

			if (IsConnected)
			{

				using (DbCommand cmd = oCon.CreateCommand("select value_in_use from sys.configurations where configuration_id = 1580"))
				using (DbDataReader dbr = cmd.ExecuteReader())
				{
					if (!dbr.Read())
						throw new InternalException("missing config value 'filestream_access_level'");

					iSqlFileStreamLevel = dbr.GetInt32(0);
				} // using
			} // if


			this.iFileStreamLevel = Math.Max(iWmiFileStreamLevel, iSqlFileStreamLevel);
			

			#endregion


			#endregion


			iInitialized |= ServerReadState.Configuration;
		} // proc ReadConfiguration

		#region -- tcp --

		/// <summary>
		/// Only instances with a registry key are read, and those are local ones. TCP is enabled
		/// when the DWORD "Enabled" is nonzero, and the port comes from IPAll\\TcpPort.
		/// </summary>
		private void ReadTCP()
		{
			if ((iInitialized & ServerReadState.Network) != 0)
				return;

			string sSubKey;

			lNetEnabled = false;

			if (!String.IsNullOrEmpty(sRegKey))
			{
				sSubKey = sRegKey + "\\MSSQLServer\\SuperSocketNetLib\\Tcp";
				using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(sSubKey, false))
				{
					if (rk != null)
					{
						if ((int)rk.GetValue("Enabled") != 0)
							lNetEnabled = true;
					}
					else
					{
						// A missing Tcp key gives port 0 and returns without setting the Network
						// bit, so the next access reads again.
						iNetPort = 0;
						return;
					}
				}

				sSubKey = sRegKey + "\\MSSQLServer\\SuperSocketNetLib\\Tcp\\IPAll";
				using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(sSubKey))
				{
					if (rk != null)
					{
						// An empty or non-numeric TcpPort gives port 0.
						if (!Int32.TryParse((string)rk.GetValue("TcpPort"), out iNetPort))
							iNetPort = 0;
					}
					else
						throw new InternalException("error by reading port");
				}

				iInitialized |= ServerReadState.Network;
			} // if
			else
			{
				// Without a registry key the port is 0, NetEnabled stays false and the Network bit
				// stays unset.
				iNetPort = 0;
			}
		} // proc ReadTCP
		
		#endregion

		#endregion

		#region -- Properties ---------------------------------------------------------

		/// <summary>
		/// Fetched from the service provider on first use; throws if no LogFile is registered.
		/// </summary>
		private LogFile Log
		{
			get
			{
				if (oLog == null)
				{
					oLog = sp.GetService(typeof(LogFile)) as LogFile;
					
					if (oLog == null)
						throw new ArgumentNullException("Log");
				}

				return oLog;
			}
		} // prop Log

		/// <summary>
		/// Fetched like Log on first use; needed only when the password dialog is shown.
		/// </summary>
		IWizardUI WizardUI
		{
			get
			{
				if (oWizardUI == null)
				{
					oWizardUI = sp.GetService(typeof(IWizardUI)) as IWizardUI;

					if (oWizardUI == null)
						throw new ArgumentNullException("WizardUI");
				}

				return oWizardUI;
			}
		} // prop WizardUI

		/// <summary> Der Name der Instanz </summary>
		public string Name { get { return sName; } }

		/// <summary>Registry-Zweig der Instanz</summary>
		public string RegKey { get { return sRegKey; } }

		/// <summary>Der Name des Dienstes</summary>
		public string ServiceName
		{
			get
			{
				// For example "INST" gives "MSSQL$INST", while the default instance keeps its
				// name.
				return String.Compare(sName, "MSSQLServer", true) == 0 ? sName : "MSSQL$" + sName;
			} // get
		} // prop ServiceName

		public ServiceController Service { get { return scService; } }

		/// <summary> Ist der Server lokal </summary>
		public bool IsLocal { get { return lIsLocal; } }

		public bool Overview
		{
			get { return this.Section.Values.GetBool("Overview"); }
			set { this.Section.Values["Overview"] = value; }
		} // prop Overview

		/// <summary>
		/// The getter may connect, show the password dialog or throw on first use.
		/// </summary>
		public DBCon Connection { get { ReadConnection(); return oCon; } protected set { oCon = value; } }
		public string DataSource { get { return sDataSource; } }

		/// <summary>
		/// Always targets master with pooling off and this object's application name, which the
		/// session check in ConnectToDatabase counts. Integrated security is used for the
		/// Integrated type; the other types log in as sa with either the configured standard
		/// password or Password.
		/// </summary>
		string ConnectionString
		{
			get
			{
				string sConnStrBase = @"Provider=System.Data.SqlClient;Data Source={0};Application Name=" + AppName + ";MultipleActiveResultSets=true;Pooling=false;Initial Catalog=master;";

				if (Password == null || LoginType == LoginType.Integrated)
					return String.Format(sConnStrBase + @"Integrated Security=true", sDataSource);
				else if(LoginType==LoginType.StdPassword)
					return String.Format(sConnStrBase + @"Integrated Security=false;User ID=sa;Password={1}", sDataSource, StdPassword);
				else
					return String.Format(sConnStrBase + @"Integrated Security=false;User ID=sa;Password={1}", sDataSource, this.Password);
			} // get
		} // prop ConnectionString

		/// <summary>
		/// Decrypted from the application setting "CreateInstance\\Password".
		/// </summary>
		static string StdPassword { get { return Strs.DecryptString(AppEnv.Data.Values.GetString("CreateInstance\\Password")); } }

		/// <summary>
		/// Whenever the in-memory value is empty, it falls back to the stored password, so the
		/// getter returns "" rather than null when nothing is stored.
		/// </summary>
		public string Password
		{
			get
			{
				if (String.IsNullOrEmpty(sPassword))
				{
					sPassword = PersistPassword;
					if (sPassword == null)
						sPassword = "";
				}

				return sPassword;
			} // get
			set { sPassword = value; }
		} // prop Password

		/// <summary>
		/// Kept encrypted in the instance section; the dialog writes it only when the user asks for
		/// it to be kept.
		/// </summary>
		string PersistPassword
		{
			get { return Strs.DecryptString(this.Section.Values.GetString("Password")); } // hole Passwort für Key der Instanz und decke auf
			set { this.Section.Values["Password"] = Strs.EncryptString(value); } // verbirgt das Passwort mit einer Verschlüsselung
		} // prop Password

		/// <summary>
		/// Stored as an integer in the section, so a change made while connecting lasts beyond this
		/// object.
		/// </summary>
		public LoginType LoginType
		{
			get { return (LoginType)this.Section.Values.GetInt32("LoginType"); }
			set { this.Section.Values["LoginType"] = (int)value; }
		} // prop LoginType

		/// <summary>
		/// Set once in the constructor and used in the connection string and in the session check.
		/// </summary>
		string AppName
		{
			get;
			set;
		}

		/// <summary>Gibt an ob auf dem Ziel SQL.Net freigeschaltet ist</summary>
		public bool IsClrEnabled
		{ 
			// May connect to the server, because ReadConfiguration calls ReadConnection.
			get
			{
				ReadConfiguration();
				return lClrEnabled;
			}
		} // prop IsClrEnabled

		/// <summary>Gibt an ob auf dem Ziel tcp/ip aktiv ist</summary>
		public bool NetEnabled
		{
			get
			{
				ReadTCP();
				return lNetEnabled;
			}
		} // prop NetEnabled
		
		/// <summary>
		/// 0 when no port is known, for remote servers or missing registry values.
		/// </summary>
		public int NetPort
		{
			get
			{
				ReadTCP();
				return iNetPort;
			}
		} // prop NetPort

		public int FileStreamAccessLevel
		{
			get
			{
				ReadConfiguration();
				return iFileStreamLevel;
			}
		} // prop Getfunktion: FileStreamAccessLevel

		public AppDataSectionInstance Section { get { return oSection; } }
		public bool IsNewInstance { get { return (iInitialized & ServerReadState.NewInstance) != 0; } }
		/// <summary>
		/// Unlike Connection, this does not start a read or a connection.
		/// </summary>
		public bool IsConnected { get { return oCon != null && oCon.IsConnected; } }

		public Exception ConnectionError { get { return eConnectionError; } }

		#endregion

		#region -- Read Information ---------------------------------------------------

		/// <summary>
		/// Calls the procedure Core.dbo.GetConfigStr with the key and returns its return value as a
		/// string; a DBNull value gives "".
		/// </summary>
		public String GetConfig(string sPropertyName)
		{
			ReadConnection();
			String cRetValue; // Rückgabevariable

			using (DbCommand cmd = Connection.CreateProcedure("Core.dbo.GetConfigStr"))
			{
				Connection.AddParameter(cmd, "@sID", sPropertyName);
				DbParameter sqlParReturn = Connection.AddParameter(cmd, System.Data.DbType.String, ParameterDirection.ReturnValue);
				cmd.ExecuteNonQuery();

				cRetValue = sqlParReturn.Value.ToString();
			} // using cmd

			return cRetValue;
		} // func GetConfig

		/// <summary>
		/// Returns the first case-insensitive match, or null for a null array or no match.
		/// </summary>
		public static ServiceController FindService(ServiceController[] scs, string sServiceName)
		{
			if (scs != null)
			{
				foreach (ServiceController sc in scs)
				{
					if (String.Compare(sc.ServiceName, sServiceName, true) == 0)
						return sc;
				} // foreach
			} // if

			return null;
		} // func FindService
		
		/// <summary>
		/// Look up RegKey Value for a instance name.
		/// </summary>
		/// <remarks>Only for local services!</remarks>
		/// <param name="sInstanceName">Short instance name</param>
		/// <returns></returns>
		public static string LocalInstanceRegKey(string sInstanceName)
		{
			using (RegistryKey rk = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Microsoft SQL Server\\Instance Names\\SQL", false))
			{
				if (rk != null)
				{
					string sValue = (string)rk.GetValue(sInstanceName);
					if (sValue == null)
						return null;
					else
						return @"Software\Microsoft\Microsoft SQL Server\" + sValue;
				} // if
				else
					return null;
			} // using rk
		} // func LocalInstanceRegKey

		/// <summary>
		/// Every failure, including the ArgumentExceptions thrown inside, is caught by the outer
		/// catch, so the caller just gets null.
		/// </summary>
		public static Version LocalInstanceVersion(string sInstanceName)
		{
			Version rc = null;

			try
			{
				string sRegKey = LocalInstanceRegKey(sInstanceName);

				if (String.IsNullOrEmpty(sRegKey))
					throw new ArgumentException("RegistryKey für die Version konnte nicht gelesen werden.");

				using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(Path.Combine(sRegKey, "Setup"), false))
				{
					if (rk == null)
						throw new ArgumentException("RegistryKey für die Version konnte nicht gelesen werden.");

					try
					{
						rc = new Version((string)rk.GetValue("Version"));
					}
					catch(Exception e)
					{
						throw new ArgumentException("Version konnte nicht gelesen werden.", e);
					} // catch
				} // using rk
			}
			catch 
			{

			}

			return rc;
		} // func LocalInstanceVersion

		public static void SplitDataSourceName(string sDataSource, out string sMachineName, out string sName)
		{
			// A port after the machine name without a backslash means the default instance; for
			// example "srv,1433" gives the machine "srv" and the name "MSSQLServer".
			int iIndex = sDataSource.IndexOf('\\');
			// For example "srv\\INST,1500" gives the machine "srv" and the name "INST".
			if (iIndex >= 0)
			{
				sMachineName = sDataSource.Substring(0, iIndex);
				sName = sDataSource.Substring(iIndex + 1);

				// Der port wird ignoriert
				if ((iIndex = sName.IndexOf(',')) >= 0)
					sName = sName.Substring(0, iIndex);
			} // if
			else
			{
				sMachineName = sDataSource;
				if ((iIndex = sMachineName.IndexOf(',')) >= 0)
					sMachineName = sMachineName.Substring(0, iIndex);
				sName = "MSSQLServer";
			} // else
		} // proc SplitDataSourceName

		public static string NormalizeDataSource(string sDataSource)
		{
			// erhalte den Namen des Servers
			int iIndex = sDataSource.IndexOfAny(new char[] { '\\', ',' });
			string sMachineName = iIndex >= 0 ? sDataSource.Substring(0, iIndex) : sDataSource;

			// wandle den Namen des Servers um
			if (String.Compare(sMachineName, "(local)", StringComparison.InvariantCultureIgnoreCase) == 0 ||
				String.Compare(sMachineName, "localhost", StringComparison.InvariantCultureIgnoreCase) == 0 ||
				IsLocalIPAddress(sMachineName))
				sDataSource = Environment.MachineName + (iIndex >= 0 ? sDataSource.Substring(iIndex) : String.Empty);

			// kürze es auf den relevanten Installationsteil
			iIndex = sDataSource.IndexOf(',');
			if (iIndex >= 0)
				return sDataSource.Substring(0, iIndex);
			else
				return sDataSource;
		} // proc NormalizeDataSource

		/// <summary>
		/// Only literal IP addresses are checked, so host names return false. An address counts as
		/// local if it is the IPv4 loopback or one of the addresses DNS lists for this host.
		/// </summary>
		private static bool IsLocalIPAddress(string sMachineName)
		{
			IPAddress ipAddr;
			if (IPAddress.TryParse(sMachineName, out ipAddr))
			{
				if (ipAddr.Equals(IPAddress.Loopback))
					return true;

				foreach (IPAddress ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
					if (ip.Equals(ipAddr))
						return true;
				return false;
			}
			else
				return false;
		} // func IsLocalIPAddress

		/// <summary>
		/// Returns true if the server is in admin operation.
		/// </summary>
		/// <returns></returns>
		public bool IsInAdminOperation()
		{
			// Compares the value as an exact, case-sensitive "true".
			return GetConfig("InAdminOperation") == "true";
		} // func IsInAdminOperation

		/// <summary>
		/// Gibt den Status aller vorhandenen Datenbanken an zurück (ONLINE/EMERGENCY).
		/// </summary>
		/// <returns></returns>
		public DatabaseStateCollection GetDatabaseStates()
		{
			// Returns an empty collection when not connected, without trying to connect.
			DatabaseStateCollection r = new DatabaseStateCollection();

			if (IsConnected)
			{
				using (DbCommand cmd = Connection.CreateCommand("use master; select name, DATABASEPROPERTYEX (name, 'STATUS') AS 'Status' from sysdatabases"))
				using (DbDataReader dbr = cmd.ExecuteReader())
				{
					while (dbr.Read())
					{
						string sName = dbr.GetString(0);
						string sStatus = dbr.GetString(1);
						r.Add(sName, sStatus);
					} // while
				} // using cmd
			} // if

			return r;
		} // func GetDatabaseStates

		public List<string> GetDatabases()
		{
			List<string> rl = new List<string>();

			// Lists user databases only, leaving out the four system databases; the Connection
			// property may connect first.
			using (DbCommand cmd = Connection.CreateCommand("use master; select name from sysdatabases where name not in ('master', 'tempdb', 'model', 'msdb')"))
			using (DbDataReader dbr = cmd.ExecuteReader())
				while (dbr.Read())
				{
					string sName = dbr.GetString(0);
					rl.Add(sName);
				} // while

			return rl;
		} // func GetDatabases

		/// <summary>
		/// Liefert das Ende-Datum/Uhr-zeit des ersten erfolgreichen Backup.
		/// </summary>
		/// <returns>Datum/Uhrzeit oder null wenn noch nie Backupt wurde.</returns>
		public DateTime? GetLastBackupSuccess()
		{
			DateTime? dt = null;

			// Takes the most recently started backup of type 'B' that finished without an error,
			// and gives null if there is none.
			using (DbCommand cmd = Connection.CreateCommand("select top 1 Finish from Core.dbo.Backups where Type = 'B' and Finish is not null and Error is null order by Start desc"))
			using (DbDataReader dbr = cmd.ExecuteReader(CommandBehavior.SingleRow))
			{
				if (dbr.Read())
					dt = dbr.GetDateTime(0);
				else
					dt = null;
			}

			return dt;
		} // func GetLastBackupSuccess

		/// <summary>
		/// Prüft ob im Server Admin gerade eine Meldung ansteht.
		/// </summary>
		/// <returns></returns>
		public bool GetRollbackPending()
		{
			using (DbCommand cmd = Connection.CreateProcedure("Core.dbo.RollbackPending"))
			{
				// The procedure's return value is read as a boolean.
				DbParameter sqlParam = Connection.AddParameter(cmd, "@RETURN_VALUE", DbType.Boolean, 0, ParameterDirection.ReturnValue);
				cmd.ExecuteNonQuery();
				return (bool)sqlParam.Value;
			} // using cmd
		} // func GetRollbackPending
		
		/// <summary>
		/// Check if the VersionTable in MODUL-DB is corrupt
		/// </summary>
		/// <returns></returns>
		public bool IsModulVersionTableCorrupt()
		{
			try
			{
				// True when any row has an update start but no end; any error, such as a missing
				// module database, gives false.
				using (DbCommand cmd = Connection.CreateCommand("select count(*) from module.dbo.version where UpdateStart is not null and updateende is null;"))
				{
					object ret = cmd.ExecuteScalar();

					return Convert.ToInt32(ret) == 0 ? false : true;
				} // using cmd
				
			}
			catch (Exception)
			{
				return false;
			} // catch
		} // func IsModulVersionTableCorrupt

		/// <summary>
		/// Prüft ob die übergebene Datenbank nicht dropped sondern ONLINE ist.
		/// </summary>
		/// <param name="name">Name der Datenbank</param>
		/// <returns></returns>
		public bool ExistsDatabase(string name)
		{
			try
			{
				// True when sys.databases has a row of that name, whatever its state; errors give
				// false.
				using (DbCommand cmd = Connection.CreateCommand("select name from sys.databases where name = @databaseName"))
				{
					cmd.AddParameter("@databaseName", name);
					using (DbDataReader r = cmd.ExecuteReader())
						return r.Read();
				}// using cmd
			}
			catch (Exception)
			{
				return false;
			} // catch
		} // func ExistsDatabase

		#endregion

		#region -- Filestream-Einstellung ausgeben --

		/// <summary>
		/// Gibt die eingestellte Filestreaming-Einstellung zurueck
		/// </summary>
		/// <returns>0 wenn Filestreaming deaktiviert ist</returns>
		/// <returns>1 wenn Filestreaming aktiviert ist</returns>
		/// <returns>2 wenn Filestreaming, inklusive einer File-Freigabe, aktiviert ist</returns>
		/// <returns>-1 wenn ein Fehler auftrat</returns>
		public int GetFileStreamLevel()
		{
			// The namespaces are tried from ComputerManagement10 to 16 and the first positive
			// level wins. A level of 0 is not returned, so if the namespaces answer only 0 or
			// nothing, the result is -1.
			int level = GetFileStreamLevel(@"\\.\root\Microsoft\SqlServer\ComputerManagement10");
			if (level > 0)
				return level;

			level = GetFileStreamLevel(@"\\.\root\Microsoft\SqlServer\ComputerManagement11");
			if (level > 0)
				return level;

			level = GetFileStreamLevel(@"\\.\root\Microsoft\SqlServer\ComputerManagement12");
			if (level > 0)
				return level;

			level = GetFileStreamLevel(@"\\.\root\Microsoft\SqlServer\ComputerManagement13");
			if (level > 0)
				return level;

			level = GetFileStreamLevel(@"\\.\root\Microsoft\SqlServer\ComputerManagement14");
			if (level > 0)
				return level;

			level = GetFileStreamLevel(@"\\.\root\Microsoft\SqlServer\ComputerManagement15");
			if (level > 0)
				return level;

			level = GetFileStreamLevel(@"\\.\root\Microsoft\SqlServer\ComputerManagement16");
			if (level > 0)
				return level;

			return -1;
		} // func GetFileStreamLevel

		/// <summary>
		/// Reads AccessLevel from the first FileStreamSettings object for this instance. The
		/// provider architecture matches the bitness of Windows, and any failure or a missing
		/// object gives -1.
		/// </summary>
		private int GetFileStreamLevel(string path)
		{
			string wqlStatement =
				String.Format("SELECT * FROM FileStreamSettings WHERE InstanceName = '{0}'", EscapeWql(Name));

			ManagementScope scope;
			int arch;
			WqlObjectQuery wqlQuery;
			ManagementObjectSearcher searcher;
			ManagementObjectCollection instInfoCollection;

			try
			{
				scope = new ManagementScope(path);
				arch = Procs.Is64BitWindows ? 64 : 32;
				scope.Options.Context.Add("__ProviderArchitecture", arch);
				scope.Connect();
				wqlQuery = new WqlObjectQuery(wqlStatement);
				searcher = new ManagementObjectSearcher(scope, wqlQuery);
				instInfoCollection = searcher.Get();
				foreach (ManagementObject inst in instInfoCollection)
				{
					return Convert.ToInt32(inst["AccessLevel"]);
				}
			}
			catch
			{
			}
			return -1;
		} // func GetFileStreamLevel

		private static string EscapeWql(string value)
		{
			// Escapes backslashes and single quotes for the WQL string literal, so O'X becomes
			// O\'X.
			return value == null ? null : value.Replace("\\", "\\\\").Replace("'", "\\'");
		} // func EscapeWql

		#endregion

		#region -- Methode FilestreamInAktivieren --

		/// <summary>
		/// Sets level 1 through WMI and then through sp_configure with reconfigure; the SQL step
		/// runs whatever the WMI call returned. Errors go to the instance's own Log, not to the log
		/// that is passed in.
		/// </summary>
		public void ChangeFileStream(LogFile log, RaldaRix.Admin.UI.Task task)
		{
			try
			{
				log.WriteLine("EnableFileStreaming");

				using (task.CreateProgressBar("Schalte Filestream Access Level an..."))
				{
					EnableFileStream(log, 1);

					// setze den Wert der im Concurrent-Mode wirksam werden soll
					Connection.ExecuteNonQueryCommand("exec sp_configure filestream_access_level, 1;\n" +
						"reconfigure"
					);
				}
			}
			catch (Exception ex)
			{
				Log.PushColor(LogColor.Red).WriteLine(ex.GetMessageString()).PopColor();
			} // catch
		} // func ChangeFileStream

		#region methode: filestreaming aktivieren
		/// <summary>
		/// Methode zum Aktiveren bzw. Deaktivieren des Filestream Access Levels
		/// </summary>
		/// <param name="level">
		/// Integer-Wert zwischen 0-2
		/// Level 0 = deaktiviert Filestream
		/// Level 1 = aktiviert Filestream
		/// Level 2 = aktiviert Filestream sowie File Share
		/// </param>
		/// <returns>true wenn der Vorgang erfolgreich war</returns>
		/// <returns>false wenn der Vorgang fehlgeschlagen ist</returns>
		public bool EnableFileStream(LogFile log, int level)
		{
			// Uses the same namespace order as GetFileStreamLevel and stops at the first namespace
			// that reports success.
			if (EnableFileStream(log, @"\\.\root\Microsoft\SqlServer\ComputerManagement10", level))
				return true;

			if (EnableFileStream(log, @"\\.\root\Microsoft\SqlServer\ComputerManagement11", level))
				return true;

			if (EnableFileStream(log, @"\\.\root\Microsoft\SqlServer\ComputerManagement12", level))
				return true;

			if (EnableFileStream(log, @"\\.\root\Microsoft\SqlServer\ComputerManagement13", level))
				return true;

			if (EnableFileStream(log, @"\\.\root\Microsoft\SqlServer\ComputerManagement14", level))
				return true;

			if (EnableFileStream(log, @"\\.\root\Microsoft\SqlServer\ComputerManagement15", level))
				return true;

			if (EnableFileStream(log, @"\\.\root\Microsoft\SqlServer\ComputerManagement16", level))
				return true;

			return false;
		}
		#endregion

		#region methode: filestreaming de-/aktivieren
		/// <summary>
		/// Methode zum Aktiveren bzw. Deaktivieren des Filestream Access Levels
		/// </summary>
		/// <param name="path">path zur WMI</param>
		/// <param name="level">
		/// Integer-Wert zwischen 0-2
		/// Level 0 = deaktiviert Filestream
		/// Level 1 = aktiviert Filestream
		/// Level 2 = aktiviert Filestream sowie File Share
		/// </param>
		/// <returns>true wenn der Vorgang erfolgreich war</returns>
		/// <returns>false wenn der Vorgang fehlgeschlagen ist</returns>
		private bool EnableFileStream(LogFile log, string path, int level)
		{
			try
			{
				Log.WriteLine("LevelToSet: {0}", level);

				// For levels 0 and 1 the share named after the instance is removed first, and this
				// repeats for every namespace tried.
				if (level <= 1)
				{
					Log.WriteLine("Standardfreigabe entfernen");
					RemoveFileStreamShare(log);
				}

				ManagementScope scope = new ManagementScope(path);
				int arch = Procs.Is64BitWindows ? 64 : 32;
				scope.Options.Context.Add("__ProviderArchitecture", arch);
				scope.Connect();

				string wqlStatement =
					String.Format("SELECT * FROM FileStreamSettings WHERE InstanceName=\'{0}\'", EscapeWql(Name));

				// Stays empty, so a level above 1 also passes an empty share name.
				string shareName = String.Empty;

				WqlObjectQuery wqlQuery = new WqlObjectQuery(wqlStatement);
				ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, wqlQuery);
				ManagementObjectCollection instInfoCollection = searcher.Get();

				foreach (ManagementObject inst in instInfoCollection)
				{
					ManagementBaseObject instParam;
					ManagementBaseObject enableFilestreamResult;

					instParam = inst.GetMethodParameters("EnableFileStream");
					instParam["AccessLevel"] = level;

					if (level > 1)
						instParam["ShareName"] = shareName;

					enableFilestreamResult = inst.InvokeMethod("EnableFileStream", instParam, null);

					if (enableFilestreamResult != null)
					{
						UInt32 enableFilestreamReturnValue = (UInt32)enableFilestreamResult.GetPropertyValue("ReturnValue");
						Log.WriteLine("ReturnValue: {0}", enableFilestreamReturnValue);
						// A return value of 0 or this one other code counts as success.
						if (enableFilestreamReturnValue == 0 || enableFilestreamReturnValue == 0x80070BC3)
							return true;
					}

					// After a failed call it tries once more, with ShareName set to "" for levels
					// 0 and 1 and with the same parameters otherwise.
					if (level <= 1)
						instParam["ShareName"] = "";
					enableFilestreamResult = inst.InvokeMethod("EnableFileStream", instParam, null);

					if (enableFilestreamResult != null)
					{
						UInt32 enableFilestreamReturnValue = (UInt32)enableFilestreamResult.GetPropertyValue("ReturnValue");
						Log.WriteLine("ReturnValue: {0}", enableFilestreamReturnValue);
						if (enableFilestreamReturnValue == 0 || enableFilestreamReturnValue == 0x80070BC3)
							return true;
					}
				}
			}
			catch (Exception ex)
			{
				// Exceptions, such as a namespace missing for this server version, are logged and
				// give false, so the caller moves on to the next namespace.
				Log.WriteLine(ex.Message);
			}
			return false;
		} // func EnableFilestream 

		private void RemoveFileStreamShare(LogFile log)
		{
			try
			{
				// Failures are logged and ignored, so the level change still goes ahead.
				ShareFolder.RemoveShare(Name);
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.Message);
			} // catch

		}// func RemoveFileStreamShare
		#endregion

		#endregion

		#region -- class InstPasswordDialog -----------------------------------------------

		/// <summary>Wird verwendet um Benutzernamen und Passwort anzugeben um eine Verbindung zu einem Server herzustellen.</summary>
		private class InstPasswordDialog : IWizardShowDialog
		{
			ServerInstance oInstance;

			public InstPasswordDialog(ServerInstance oInstance)
			{
				this.oInstance = oInstance;
			} // ctor

			/// <summary>
			/// Starts with the instance's current login type. On OK it copies the login type and
			/// password into the instance and also stores the password when the user chose to keep
			/// it. Cancel changes nothing, and ConnectToDatabase then stops its loop.
			/// </summary>
			public DialogResult ShowDialog(IWin32Window oOwner)
			{
				using (InstPasswordWindow dlg = new InstPasswordWindow())
				{
					dlg.SetData(String.Format("Verbinden mit {0}", oInstance.DataSource));
					dlg.LoginType = oInstance.LoginType;
					
					if (dlg.ShowDialog(oOwner) == DialogResult.OK)
					{
						oInstance.LoginType = dlg.LoginType;
						oInstance.Password = dlg.Password;

						if (dlg.PersistPassword)
							oInstance.PersistPassword = oInstance.Password;

						return DialogResult.OK;
					}
					return DialogResult.Cancel;
				} // using dlg
			}// proc ShowDialog
		} // class InstPasswordDialog

		#endregion
	} // class ServerInstance

	#endregion
} // namespace RaldaRix.Admin.Instance
