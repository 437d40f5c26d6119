/*
 * Runs inside the admin client service as a remoting object on a loopback TCP channel, so local
 * clients can register database servers as "instances", list their shortcuts and keep their
 * modules current. Each instance is a folder holding a config.xml under the "Instances" directory
 * that RegisterCommunication derives, so that method must run before any instance method. Update
 * compares the database's module list with config.xml and runs install, update or remove entries
 * in a separate AppDomain. If the database asks for a newer admin version, Update instead copies a
 * setup package locally and starts it. A timer-driven query reports installed versions to the
 * update webservice and stores search results in WebserviceHelper.AvailableUpdates, which
 * GetShortCuts later turns into an update entry. LockConfig guards config.xml access, oUpdateLock
 * keeps the timer query and Update from running at the same time, and the Notifiers list is locked
 * for every client callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Diagnostics.Eventing;
using Microsoft.Win32;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Net.Sockets;
using System.Diagnostics.Eventing.Reader;
using System.Xml;
using System.ComponentModel;
using Neo.Lib.Stuff;
using RaldaRix.Core;
using RaldaRix.Core.Data;
using RaldaRix.Core.Stuff;
using System.IO.Compression;
using System.Net.NetworkInformation;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Security;
using System.Security.Policy;
using CK.Admin.Utils;
using Utils.Webservice;

namespace RaldaRix.Admin.Client
{
	/// <summary>
	/// Serverobjekt für Admin Client
	/// - Client Prüfung für automatische Updates
	/// </summary>
	internal class UpdateService : MarshalByRefObject, IUpdateService
	{
		/// <summary>
		/// Guards every read and write of an instance's config.xml and the directory scan in
		/// GetInstances. Monitor locks are reentrant, so LoadInstance can take it again while
		/// GetInstances, Update or Get/SetInstanceValue already hold it on the same thread.
		/// </summary>
		private object LockConfig = new object();
		/// <summary>
		/// Held by both the timer callback WebserviceQuery and Update, so reporting or searching
		/// never runs on a thread pool thread while a module update is running.
		/// </summary>
		private object oUpdateLock = new object();

		/// <summary>
		/// Leaves Version, BaseDirectory, Channel and PortHolder null. RegisterCommunication fills
		/// them, so GetInstances, Ping and the instance methods depend on it having run first.
		/// </summary>
		public UpdateService(ILogger logFile)
		{
			LogFile = logFile;
			State = ClientControlState.Idle;
			Notifiers = new List<IUpdateServiceNotify>();

			RemotingService = null;
			this.PortHolder = null;

			Version = null;
			BaseDirectory = null;
			// Created here and exposed read-only for callers that need a shared lock. No method in
			// this class takes it.
			LockExecute = new object();
			Channel = null;

			// update intervall
			WebserviceHelper.DailyRetries = WebserviceHelper.MaxDailyRetries;
		} // ctor

		#region -- Services ---------------------------------------------------------------

		private ILogger LogFile { get; set; }

		/// <summary>
		/// The value that Ping hands to clients whose version is current. StateLock objects are
		/// constructed with this instance around busy work such as Connect, Disconnect and module
		/// updates.
		/// </summary>
		public ClientControlState State { get; set; }

		public object LockExecute { get; private set; }

		/// <summary>
		/// A client's token from Attach is its index plus one. Detached or dead clients leave a
		/// null slot instead of being removed, so the tokens of other clients keep pointing at the
		/// same entry.
		/// </summary>
		private List<IUpdateServiceNotify> Notifiers { get; set; }
		/// <summary>
		/// Holds the ObjRef returned by RemotingServices.Marshal. UnregisterCommunication
		/// disconnects by the object itself, not by this reference.
		/// </summary>
		private ObjRef RemotingService { get; set; }
		private PortHolder PortHolder { get; set; }

		private Version Version { get; set; }
		private DirectoryInfo BaseDirectory { get; set; }
		private IChannel Channel { get; set; }

		#endregion

		#region -- InitializeLifetimeService ----------------------------------------------

		/// <summary>Blockt das Disconnect bei ewiger Laufzeit.</summary>
		public override object InitializeLifetimeService()
		{
			// A null lease means the remoting infrastructure never expires the marshalled
			// singleton, so clients can keep calling it however long they stay idle.
			return null;
		} // func InitializeLifetimeService

		#endregion

		#region -- Configfile Interface ---------------------------------------------------

		/// <remarks>GetConfigValue</remarks>
		public object GetConfigValue(string key)
		{
			// Returns boxed bools for the flag keys, strings for proxy address and user, the
			// decrypted password, and null for any other key. Callers test the result with "is
			// bool", so an unknown or non-bool value simply counts as switched off.
			switch (key)
			{
				case "SearchForCoreProductUpdates":
				case "AutomaticUpdateSearch":
				case "AutomaticUpdateReport":
				case "UseProxy":
				case "AnonymousProxy":
					return AppEnv.Data.Sections["Update"].Values.GetBool(key);
				case "WebProxy":
				case "ProxyUserName":
					return AppEnv.Data.Sections["Update"].Values.GetString(key);
				case "ProxyPassword":
					// A password that decrypts to null is returned as an empty string, so clients
					// never receive null for this key.
					string decrypt = Strs.DecryptString(AppEnv.Data.Sections["Update"].Values.GetString(key));
					if (decrypt == null)
						return string.Empty;
					else
						return decrypt;
				default:
					return null;
			}
		}

		/// <remarks>SetConfigValue</remarks>
		public void SetConfigValue(string key, Object value)
		{
			// Keys outside the listed ones change nothing, but the settings file is still saved
			// and the proxy reapplied.
			switch (key)
			{
				case "SearchForCoreProductUpdates":
				case "AutomaticUpdateSearch":
				case "AutomaticUpdateReport":
				case "UseProxy":
				case "WebProxy":
				case "AnonymousProxy":
				case "ProxyUserName":
					AppEnv.Data.Sections["Update"].Values[key] = value;
					break;
				case "ProxyPassword":
					// The password is stored encrypted and read back through Strs.DecryptString in
					// GetConfigValue. value must not be null here, because ToString is called on
					// it.
					AppEnv.Data.Sections["Update"].Values[key] = Strs.EncryptString(value.ToString());
					break;
			}

			// Saving first and then calling SetClientBaseAddressAndProxy makes the next webservice
			// call use the new address and proxy without restarting the service.
			AppEnv.Data.Files.Save();

			WebserviceHelper.SetClientBaseAddressAndProxy();
		}

		#endregion

		#region -- Instance Settings ---------------------------------------------------

		/// <summary>
		/// Only "Timeout" is supported; other keys return null. The value comes from the single
		/// connection node and defaults to "30" when that node has no timeout. Zero or several
		/// connection nodes yield an empty string.
		/// </summary>
		public object GetInstanceValue(InstanceInfo instance, string key)
		{
			switch (key)
			{
				case "Timeout":
					lock (LockConfig)
					{
						DirectoryInfo diBaseInstance = GetInstancePath(instance.Name);
						NeoXmlNode root;
						// LoadInstance takes LockConfig again, which is allowed because the lock
						// is reentrant for this thread.
						LoadInstance(diBaseInstance, out root);
						NeoXmlNode[] connections = root.Find("connection");
						if (connections.Count() == 1)
							return connections[0].GetNodeValueAsString("timeout", "30");
						else
							return string.Empty;
					}
				default:
					return null;
			}
		}

		/// <summary>
		/// The timeout is only written when exactly one connection node exists, but config.xml is
		/// saved either way. Other keys are ignored.
		/// </summary>
		public void SetInstanceValue(InstanceInfo instance, string key, Object value)
		{
			switch (key)
			{
				case "Timeout":
					lock (LockConfig)
					{
						DirectoryInfo diBaseInstance = GetInstancePath(instance.Name);
						NeoXmlNode root;
						LoadInstance(diBaseInstance, out root);
						NeoXmlNode[] connections = root.Find("connection");
						if (connections.Count() == 1)
							connections[0].SetNodeValueAsString("timeout", value.ToString());
						// The save stays inside LockConfig so no other thread reads a half-written
						// config.xml.
						root.SaveToFile(Path.Combine(diBaseInstance.FullName, "config.xml"));
					}
					break;
			}
		}

		#endregion

		#region -- Updateservice ---------------------------------------------------

		/// <summary>
		/// The first query runs after InitialDelay and then every LongIntervalTime. The timer is
		/// kept in WebserviceHelper so that WebserviceQuery can stop and reschedule it.
		/// </summary>
		public void RegisterWebserviceQuery()
		{
			WebserviceHelper.WebserviceQueryTimer = new Timer(WebserviceQuery, null, WebserviceHelper.InitialDelay, WebserviceHelper.LongIntervalTime);
			LogFile.LogMsg(LogMsgType.Information, $"Verzögern des ersten Starts der Updatesuche um {WebserviceHelper.InitialDelay.ToString()}");
		} // proc RegisterWebserviceQuery

		/// <summary>Regelmäßige Update Abfrage</summary>
		/// <param name="stateInfo"></param>
		private void WebserviceQuery(object stateInfo)
		{
			// 0. gibt es eine Internetverbindung?

			if (WebserviceHelper.HasInternetConnection)
			{
				// Without internet the callback never takes this lock, so only real report and
				// search runs wait for a running Update, and the other way round.
				lock (oUpdateLock)
				{
					// halte den Timer an, falls der Updateservice mal länger arbeiten sollte als das Warteintervall
					WebserviceHelper.WebserviceQueryTimer.Change(-1, -1);

					// 1. melde neue Updatezeiten an Server
					object oAutomaticUpdatesReport = GetConfigValue("AutomaticUpdateReport");
					// The report runs before the search. Each step only runs when its setting
					// holds a boxed true.
					if (oAutomaticUpdatesReport is bool)
						if ((bool)oAutomaticUpdatesReport)
						{
							LogFile.LogMsg(LogMsgType.Information, $"Melde aktuelle Versionen und Updatehistorie");
							ReportUpdateTimes();
						}

					// 2. suche auf Server neue Updates
					object oAutomaticUpdatesSearch = GetConfigValue("AutomaticUpdateSearch");
					if (oAutomaticUpdatesSearch is bool)
						if ((bool)oAutomaticUpdatesSearch)
						{
							LogFile.LogMsg(LogMsgType.Information, $"Suche nach Updates");
							// sammle in der UpdateSearch Dictionary neue mögliche Updates
							// die im Client Update Dialog genutzt werden, keine echten neuen Updates
							UpdateSearch();
							// Clients are told to refresh after the search, because
							// AddServiceInformation builds the update shortcut from the
							// AvailableUpdates data just collected.
							FireOnInstancesChanged();
						}

					// starte den Intervall wieder
					WebserviceHelper.WebserviceQueryTimer.Change(WebserviceHelper.LongIntervalTime, WebserviceHelper.LongIntervalTime);
				}
			}
			else
			{
				// Each offline tick uses up one retry and switches to the short interval. With a
				// count of 3, the first two offline ticks leave 2 and 1 and retry after
				// ShortIntervalTime. The third reaches 0 and takes the else branch.
				if (--WebserviceHelper.DailyRetries > 0)
				{
					WebserviceHelper.WebserviceQueryTimer.Change(WebserviceHelper.ShortIntervalTime, WebserviceHelper.ShortIntervalTime);
					LogFile.LogMsg(LogMsgType.Warning, $"Keine Internetverbindung zum Updateserver. Wiederholung in {WebserviceHelper.ShortIntervalTime.ToString()}");
					LogFile.LogMsg(LogMsgType.Warning, WebserviceHelper.ConnectionError);
				}
				else
				{
					// Once the retries are used up, the counter is restored and the timer falls
					// back to the long interval, so the next day starts with a full set of short
					// retries.
					WebserviceHelper.DailyRetries = WebserviceHelper.MaxDailyRetries;
					WebserviceHelper.WebserviceQueryTimer.Change(WebserviceHelper.LongIntervalTime, WebserviceHelper.LongIntervalTime);
					LogFile.LogMsg(LogMsgType.Warning, $"Keine Internetverbindung zum Updateserver. Wiederholung in {WebserviceHelper.LongIntervalTime.ToString()}");
					LogFile.LogMsg(LogMsgType.Warning, WebserviceHelper.ConnectionError);
				}
			}
		} // proc WebserviceQuery

		/// <summary>Mit dieser Methode wird dem Updateserver alle Einträge der Updatehistorie gemeldet werden</summary>
		private void ReportUpdateTimes()
		{
			// ZEILENINFORMATION + PRODUKTGUID + PRODUKTVERSION
			string sqlCommand = @"SELECT id, ModulID AS PRODUCTGUID, Nummer AS VERSION, UpdateStart AS INSTALLBEGIN, UpdateEnde AS INSTALLSUCCESS FROM Module.dbo.Version WHERE UpdateEnde IS NOT NULL AND (UpdateReported IS NULL OR UpdateReported = 0)";
			// For each instance, the loop reports three version markers (core module database,
			// distribution database, SQL Server) and then every finished but unreported row of
			// Module.dbo.Version. A success is written back to the database, so later runs only
			// send what changed. One try covers all instances, so an exception stops reporting for
			// the rest of this run and is only logged.
			try
			{
				foreach (InstanceInfo instance in GetInstances())
				{
					LogFile.LogMsg(LogMsgType.Information, "Melde neue Updatezeiten für " + instance.Name);

					using (DBCon db = CreateConnection(instance.ConData))
					{
						// Instances configured as test systems are skipped entirely, so none of
						// their versions are ever reported.
						if (CoreDB.GetConfigStr(db, "Testsystem").Equals("1"))
						{
							LogFile.LogMsg(LogMsgType.Information, "Testsysteme dürfen keine Versionen melden: " + instance.Name);
							continue;
						}

						// Without the UpdateReported column the row query below could not run, so
						// such databases are skipped.
						if (!WebserviceHelper.HasUpdateReportedColumn(db))
						{
							LogFile.LogMsg(LogMsgType.Information, "Spalte UpdateReported nicht vorhanden " + instance.Name);
							continue;
						}

						bool lHasIvoris = WebserviceHelper.ModulInstalled(db, CoreDB.guidIvoris.ToString("D"));
						// This id is the one reported and searched under as "Verteilung
						// Arbeitsstationen" further down. It is checked once per connection.
						bool lHasDistClients = WebserviceHelper.ModulInstalled(db, "3DE74ADF-3B11-4A77-A0E0-1C2132DD7E35");

						// hole einmal die Lizenzinformation für Suche nach Updates auf dem Server
						string sMatchcode = string.Empty;
						string sAssignment = string.Empty;
						DateTime dtNow = DateTime.Now;
						if (lHasIvoris)
							WebserviceHelper.GetInstanceLicense(db, CoreDB.guidIvoris, ref sMatchcode, ref sAssignment);
						object oPHVersion = db.ExecuteScalarCommand("select value from Module.sys.extended_properties where name = 'Version'");
						object oPHReportedVersion = db.ExecuteScalarCommand("select value from Module.sys.extended_properties where name = 'AdminReportedVersion'");
						// If the marker property is missing, it is created with '0' and read
						// again. Example: Version '5.1' against marker '0' differs, so 5.1 is
						// reported once and the marker becomes '5.1'.
						if (oPHReportedVersion == null)
						{
							db.ExecuteNonQueryCommand(@"if not exists (select * from Module.sys.extended_properties where name = 'AdminReportedVersion') exec Module.sys.sp_addextendedproperty 'AdminReportedVersion', '0'");
							oPHReportedVersion = db.ExecuteScalarCommand("select value from Module.sys.extended_properties where name = 'AdminReportedVersion'");
						}
						if (oPHVersion.ToString() != oPHReportedVersion.ToString())
						{
							// Marker reports carry the current time as both install start and
							// success time.
							if (Onlinedienste.Update.v1.Client.Client.CustomerProductVersionUpdateInstallInformation(CoreDB.guidModule.ToString("B"), oPHVersion.ToString(), sMatchcode, dtNow, dtNow, WebserviceHelper.WebserviceUser, WebserviceHelper.WebservicePassword))
							{
								LogFile.LogMsg(LogMsgType.Information, "Updatezeiten für lanvotro für Version " + oPHVersion.ToString() + " übertragen.");
								// The marker is only advanced after the webservice returns true,
								// so a failed report is sent again on the next cycle.
								using (DbCommand dbUpdate = db.CreateCommand("exec Module.sys.sp_updateextendedproperty 'AdminReportedVersion', @value"))
								{
									db.AddParameter(dbUpdate, "@value", oPHVersion.ToString());
									dbUpdate.ExecuteNonQuery();
								}
							}
						}

						if (lHasDistClients)
						{
							// Same marker pattern as for the core database, kept in the
							// DistributeClients database's own extended properties.
							object oDCVersion = db.ExecuteScalarCommand("select value from DistributeClients.sys.extended_properties where name = 'Version'");
							object oDCReportedVersion = db.ExecuteScalarCommand("select value from DistributeClients.sys.extended_properties where name = 'DistReportedVersion'");
							if (oDCReportedVersion == null)
							{
								db.ExecuteNonQueryCommand(@"if not exists (select * from DistributeClients.sys.extended_properties where name = 'DistReportedVersion') exec DistributeClients.sys.sp_addextendedproperty 'DistReportedVersion', '0'");
								oDCReportedVersion = db.ExecuteScalarCommand("select value from DistributeClients.sys.extended_properties where name = 'DistReportedVersion'");
							}
							if (oDCVersion.ToString() != oDCReportedVersion.ToString())
							{
								if (Onlinedienste.Update.v1.Client.Client.CustomerProductVersionUpdateInstallInformation("{3DE74ADF-3B11-4A77-A0E0-1C2132DD7E35}", oDCVersion.ToString(), sMatchcode, dtNow, dtNow, WebserviceHelper.WebserviceUser, WebserviceHelper.WebservicePassword))
								{
									LogFile.LogMsg(LogMsgType.Information, "Updatezeiten für Verteilung Arbeitsstationen für Version " + oDCVersion.ToString() + " übertragen.");
									using (DbCommand dbUpdate = db.CreateCommand("exec DistributeClients.sys.sp_updateextendedproperty 'DistReportedVersion', @value"))
									{
										db.AddParameter(dbUpdate, "@value", oDCVersion.ToString());
										dbUpdate.ExecuteNonQuery();
									}
								}
							}
						}


						// The SQL Server product version is tracked by a marker in master, so a
						// server upgrade is reported once under the fixed id passed below.
						object oMSSQLVersion = db.ExecuteScalarCommand("select SERVERPROPERTY('ProductVersion')");
						object oMSSQLReportedVersion = db.ExecuteScalarCommand("select value from master.sys.extended_properties where name = 'MssqlReportedVersion'");
						if (oMSSQLReportedVersion == null)
						{
							db.ExecuteNonQueryCommand(@"if not exists (select * from master.sys.extended_properties where name = 'MssqlReportedVersion') exec master.sys.sp_addextendedproperty 'MssqlReportedVersion', '0'");
							oMSSQLReportedVersion = db.ExecuteScalarCommand("select value from master.sys.extended_properties where name = 'MssqlReportedVersion'");
						}
						if (oMSSQLVersion.ToString() != oMSSQLReportedVersion.ToString())
						{
							if (Onlinedienste.Update.v1.Client.Client.CustomerProductVersionUpdateInstallInformation("{00000000-0000-0000-0000-000000000000}", oMSSQLVersion.ToString(), sMatchcode, dtNow, dtNow, WebserviceHelper.WebserviceUser, WebserviceHelper.WebservicePassword))
							{
								LogFile.LogMsg(LogMsgType.Information, "Updatezeiten für Microsoft SQL Server Express für Version " + oMSSQLVersion.ToString() + " übertragen.");
								using (DbCommand dbUpdate = db.CreateCommand("exec master.sys.sp_updateextendedproperty 'MssqlReportedVersion', @value"))
								{
									db.AddParameter(dbUpdate, "@value", oMSSQLVersion.ToString());
									dbUpdate.ExecuteNonQuery();
								}
							}
						}

						// All rows are loaded and the reader disposed before any per-row UPDATE
						// runs on the same connection.
						DataTable dtTable = new DataTable();
						using (DbCommand oRetrieveCli = db.CreateCommand(sqlCommand))
						{
							using (DbDataReader oRetrieveReader = oRetrieveCli.ExecuteReader())
							{
								// Daten aus dem Reader in die Tabelle laden
								dtTable.Load(oRetrieveReader);
							}
							foreach (DataRow current in dtTable.Rows)
							{
								int iId = current.Field<int>("id");
								// Parsing and reformatting as "B" puts the id into braces, so
								// every report sends the same format the marker reports use.
								string sGuid = new Guid(current["PRODUCTGUID"].ToString()).ToString("B");
								string sVersion = current["VERSION"].ToString().Trim();
								DateTime dtStart = current.Field<DateTime>("INSTALLBEGIN");
								DateTime dtSuccess = current.Field<DateTime>("INSTALLSUCCESS");

								// Per-row copies keep a license lookup for one row from changing
								// the values used for the next row.
								string sTMatchcode = sMatchcode;
								string sTAssignment = sAssignment;
								if (!lHasIvoris)
								{
									WebserviceHelper.GetInstanceLicense(db, new Guid(sGuid), ref sTMatchcode, ref sTAssignment);
								}
								if (Onlinedienste.Update.v1.Client.Client.CustomerProductVersionUpdateInstallInformation(sGuid, sVersion, sTMatchcode, dtStart, dtSuccess, WebserviceHelper.WebserviceUser, WebserviceHelper.WebservicePassword))
								{
									// Only rows the webservice accepted get UpdateReported = 1.
									// Rejected rows match the query again next time.
									using (DbCommand dBCommand = db.CreateCommand("UPDATE Module.dbo.Version SET UpdateReported = 1 WHERE id = @id"))
									{
										db.AddParameter(dBCommand, "@id", iId);
										dBCommand.ExecuteNonQuery();
									}
								}
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				LogFile.LogMsg(LogMsgType.Warning, e.ToString());
			}
		} // proc ReportUpdateTimes

		/// <summary>Lösche alle alten Updatesucheergebnisse</summary>
		private void ClearUpdateSearch()
		{
			// Empties the results for all instances, not just one. Connect, Disconnect and Update
			// call it so clients never see results from before a configuration change.
			WebserviceHelper.AvailableUpdates.Clear();
		} // proc ClearUpdateSearch

		/// <summary>Update Suche</summary>
		private void UpdateSearch()
		{
			// Results are stored per instance as product name to offered version, with null
			// meaning no update or a failed query. Only WebException is handled per product, so
			// other exceptions end the search for all remaining instances.
			ClearUpdateSearch();
			try
			{
				foreach (InstanceInfo instance in GetInstances())
				{
					LogFile.LogMsg(LogMsgType.Information, "Suche nach Updates für " + instance.Name);

					// Logs the proxy in use once per instance, which helps when the webservice
					// calls below fail.
					if (Onlinedienste.Update.v1.Client.Client.ProxyAddress != null)
						LogFile.LogMsg(LogMsgType.Information, "Verwendung eines Proxy: " + Onlinedienste.Update.v1.Client.Client.ProxyAddress.AbsoluteUri);

					if (!WebserviceHelper.AvailableUpdates.ContainsKey(instance.Name))
						WebserviceHelper.AvailableUpdates.Add(instance.Name, new Dictionary<string, string>());

					// The connection may block while the server is busy (see CreateConnection),
					// which delays the whole search.
					using (DBCon db = CreateConnection(instance.ConData))
					{
						bool lHasIvoris = WebserviceHelper.ModulInstalled(db, CoreDB.guidIvoris.ToString("D"));
						bool lHasDistClients = WebserviceHelper.ModulInstalled(db, "3DE74ADF-3B11-4A77-A0E0-1C2132DD7E35");

						string sMatchcode = string.Empty;
						string sAssignment = string.Empty;

						// The module table is read before the core search so the per-product loop
						// below can use it on the same connection.
						DataTable oTable = WebserviceHelper.ModulList(db, true);

						// hole einmal die Lizenzinformation für Suche nach Updates auf dem Server
						if (lHasIvoris)
						{
							WebserviceHelper.GetInstanceLicense(db, CoreDB.guidIvoris, ref sMatchcode, ref sAssignment);
						}

						// Suche nach Updates, dazu wird eine vorhandene Internetverbindung benötigt
						// abrufbar mit: Onlinedienste.Update.v1.Client.Client.IsInternetConnected(), 
						// aber das nimmt auch den Timeout der Methode in Anspruch, deswegen sollte das vorher schon geprüft worden sein.

						// 2.1. suche nach neuen Updates für lanvotro in Datenbank Module
						object oAutomaticUpdatesSearch = GetConfigValue("SearchForCoreProductUpdates");
						// Searching for the core product and the distribution product depends on a
						// separate setting, while the per-product loop below always runs.
						if (oAutomaticUpdatesSearch is bool)
							if ((bool)oAutomaticUpdatesSearch)
							{
								LogFile.LogMsg(LogMsgType.Information, $"Suche nach Updates für Produkt lanvotro in {instance.Name}");
								object oVersion = db.ExecuteScalarCommand("select value from Module.sys.extended_properties where name = 'Version'");
								Onlinedienste.Update.v1.Model.GetUpdateResult oResult = null;

								try
								{
									// A WebException only leaves this product without a result.
									// Its server response text is logged when it has any,
									// otherwise the full exception.
									oResult = Onlinedienste.Update.v1.Client.Client.GetAutomatedUpdate(CoreDB.guidModule.ToString("B"), oVersion.ToString(), sMatchcode, WebserviceHelper.WebserviceUser, WebserviceHelper.WebservicePassword);
								}
								catch (WebException e)
								{
									string message = WebserviceHelper.ExtractExceptionResponses(e);
									if (!string.IsNullOrEmpty(message))
										LogFile.LogMsg(LogMsgType.Warning, message);
									else
										LogFile.LogMsg(LogMsgType.Warning, e.ToString());
								}

								if (oResult != null)
									WebserviceHelper.AvailableUpdates[instance.Name].Add("lanvotro", oResult.UpdateProductVersion);
								else
									WebserviceHelper.AvailableUpdates[instance.Name].Add("lanvotro", null);

								if (lHasDistClients)
								{
									LogFile.LogMsg(LogMsgType.Information, $"Suche nach Updates für Produkt Verteilung Arbeitsstationen in {instance.Name}");
									object oDCVersion = db.ExecuteScalarCommand("select value from DistributeClients.sys.extended_properties where name = 'Version'");
									oResult = null;
									try
									{
										oResult = Onlinedienste.Update.v1.Client.Client.GetAutomatedUpdate("{3DE74ADF-3B11-4A77-A0E0-1C2132DD7E35}", oDCVersion.ToString(), sMatchcode, WebserviceHelper.WebserviceUser, WebserviceHelper.WebservicePassword);
									}
									catch (WebException e)
									{
										string message = WebserviceHelper.ExtractExceptionResponses(e);
										if (!string.IsNullOrEmpty(message))
											LogFile.LogMsg(LogMsgType.Warning, message);
										else
											LogFile.LogMsg(LogMsgType.Warning, e.ToString());
									}
									if (oResult != null)
										WebserviceHelper.AvailableUpdates[instance.Name].Add("Verteilung Arbeitsstationen", oResult.UpdateProductVersion);
									else
										WebserviceHelper.AvailableUpdates[instance.Name].Add("Verteilung Arbeitsstationen", null);
								}
							}

						// 2.2. suche nach neuen Updates für jedes Produkt in Datenbank Module
						foreach (DataRow dr in oTable.Rows)
						{
							string sName = dr["Name"].ToString();
							string sGuid = new Guid(dr["ID"].ToString()).ToString("B");
							string sParent = new Guid(dr["ParentID"].ToString()).ToString("B");
							string sVersion = dr["Version"].ToString().Trim();

							string sTmpMatchcode = sMatchcode;
							string sTmpAssignment = sAssignment;

							Onlinedienste.Update.v1.Model.GetUpdateResult oResult = null;

							// Rows whose ID equals ParentID are top-level products and are always
							// searched. Example: ID=A, ParentID=A is searched; ID=B,
							// ParentID=guidIvoris is skipped; ID=C, ParentID=A is searched.
							if (!sGuid.Equals(sParent))
							{
								if (CoreDB.guidIvoris.Equals(new Guid(sParent)))
								{
									continue;
								}
							}
							LogFile.LogMsg(LogMsgType.Information, $"Suche nach Updates für Produkt {sName} in {instance.Name}");

							// Without the CoreDB.guidIvoris module, each product is searched with
							// its own license data instead of the shared one.
							if (!lHasIvoris)
							{
								WebserviceHelper.GetInstanceLicense(db, new Guid(sGuid), ref sTmpMatchcode, ref sTmpAssignment);
							}

							try
							{
								oResult = Onlinedienste.Update.v1.Client.Client.GetAutomatedUpdate(sGuid, sVersion, sTmpMatchcode, WebserviceHelper.WebserviceUser, WebserviceHelper.WebservicePassword);
							}
							catch (WebException e)
							{
								string message = WebserviceHelper.ExtractExceptionResponses(e);
								if (!string.IsNullOrEmpty(message))
									LogFile.LogMsg(LogMsgType.Warning, message);
								else
									LogFile.LogMsg(LogMsgType.Warning, e.ToString());
							}
							// A found version replaces an existing entry of the same name. A null
							// is only added when the name is new, so an earlier result is not
							// erased by a later failed query.
							if (oResult != null)
							{
								if (!WebserviceHelper.AvailableUpdates[instance.Name].ContainsKey(sName))
									WebserviceHelper.AvailableUpdates[instance.Name].Add(sName, oResult.UpdateProductVersion);
								else
									WebserviceHelper.AvailableUpdates[instance.Name][sName] = oResult.UpdateProductVersion;
							}
							else
							{
								if (!WebserviceHelper.AvailableUpdates[instance.Name].ContainsKey(sName))
									WebserviceHelper.AvailableUpdates[instance.Name].Add(sName, null);
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				LogFile.LogMsg(LogMsgType.Warning, e.ToString());
			}
		} // proc UpdateSearch

		#endregion

		#region -- Communication ----------------------------------------------------------

		/// <summary>Registrieren des Clientupdaters in dieser AppDomain</summary>
		public void RegisterCommunication()
		{
			// Must run before the timer and before any instance call, since it sets Version,
			// BaseDirectory and the port used by clients.
			LogFile.LogMsg(LogMsgType.Information, "Registrieren der Kommunikation");

			// extract version info
			AssemblyFileVersionAttribute version = (AssemblyFileVersionAttribute)Attribute.GetCustomAttribute(typeof(ClientService).Assembly, typeof(AssemblyFileVersionAttribute));
			// The file version of ClientService's assembly is the service version. Ping compares
			// it with client versions and Update with the database's AdminVersion.
			Version = new Version(version.Version);

			// get base instance directory
			DirectoryInfo diExecute = new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
			// The Instances folder sits next to the folder of the running assembly. Example: an
			// assembly in ...\App\bin gives ...\App\Instances.
			BaseDirectory = new DirectoryInfo(Path.Combine(diExecute.Parent.FullName, "Instances"));

			// suche den nächsten freie Netzwerkport
			LogFile.LogMsg(LogMsgType.Information, "Suche nach freien Ports");
			// PortHolder keeps the chosen port until UnregisterCommunication disposes it.
			PortHolder = new PortHolder();

			#region -- TCP -> UNICODE --

			Dictionary<string, object> oDic = new Dictionary<string, object>();
			BinaryServerFormatterSinkProvider binarySink = new BinaryServerFormatterSinkProvider();
			// A Full filter level lets clients pass callback objects such as IUpdateServiceNotify
			// through Attach, which the default Low level refuses to deserialize.
			binarySink.TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Full;

			oDic["port"] = PortHolder.Port;
			// Binding to the loopback address keeps the channel reachable only from processes on
			// this machine.
			oDic["bindTo"] = IPAddress.Loopback.ToString();

			LogFile.LogMsg(LogMsgType.Information, "Registrieren des Channels: Port={0}; bindTo={1}", PortHolder.Port, IPAddress.Loopback);
			Channel = new TcpChannel(oDic, null, binarySink);
			ChannelServices.RegisterChannel(Channel, false);

			LogFile.LogMsg(LogMsgType.Information, "Registrieren des Objektes");
			// Publishes this instance under "UpdateService.rem" as the singleton for
			// IUpdateService. The registry update flag is then cleared, since Update sets it
			// before starting a setup.
			RemotingService = RemotingServices.Marshal(this, "UpdateService.rem", typeof(IUpdateService));
			SetUpdateState(false);

			#endregion
		} // proc RegisterCommunication

		/// <summary>
		/// Undoes RegisterCommunication in reverse order. The null checks make a second call, or a
		/// call after a failed registration, skip parts already released.
		/// </summary>
		public void UnregisterCommunication()
		{
			LogFile.LogMsg(LogMsgType.Information, "Deregistrieren des Objektes");
			RemotingServices.Disconnect(this);
			if (Channel != null)
			{
				ChannelServices.UnregisterChannel(Channel);
				Channel = null;
			}
			if (PortHolder != null)
			{
				PortHolder.Dispose();
				PortHolder = null;
			}
		} // proc UnregisterCommunication

		public ClientControlState Ping(Version oClientVersion)
		{
			if (oClientVersion >= Version)
				return State;
			else
				return ClientControlState.Restart;
		} // prpc Ping

		#region -- Notify -------------------------------------------------------------

		/// <summary>
		/// Reuses the first free slot before appending. Example: slots [A, null, C]; attaching D
		/// fills index 1 and returns 2. Attaching E next appends it and returns 4.
		/// </summary>
		public int Attach(IUpdateServiceNotify notifier)
		{
			LogFile.LogMsg(LogMsgType.Information, "Service: Attach");
			
			lock (Notifiers)
			{
				for (int i = 0; i < Notifiers.Count; i++)
					if (Notifiers[i] == null)
					{
						Notifiers[i] = notifier;
						return i + 1;
					}

				Notifiers.Add(notifier);
				return Notifiers.Count;
			}
		} // func Attach

		/// <summary>
		/// Tokens outside 1..Count are ignored. A freed token can be handed to the next Attach, so
		/// a client must not call Detach twice.
		/// </summary>
		public void Detach(int token)
		{
			try
			{
				lock (Notifiers)
				{
					// Only the slot is nulled; the list never shrinks, so other clients' tokens
					// stay valid.
					if (0 < token && token <= Notifiers.Count)
						Notifiers[token - 1] = null;
				}
				LogFile.LogMsg(LogMsgType.Information, "Service: Detach");
			}
			catch (Exception)
			{
				// hier gibt es nichts zu tun, der Client ist wohl tool
			}
		} // proc Detach

		/// <summary>
		/// Runs proc for each live client from last to first while holding the Notifiers lock, so
		/// Attach and Detach wait until all callbacks return. A SocketException frees the client's
		/// slot, while any other exception leaves the client registered.
		/// </summary>
		public void FireNotify(Action<IUpdateServiceNotify> proc)
		{
			lock (Notifiers)
			{
				for (int i = Notifiers.Count - 1; i >= 0; i--)
				{
					try
					{
						// Fehlerabsturz wenn der client denn Port nicht zurück melden kann
						if (Notifiers[i] != null)
							proc(Notifiers[i]);
					}
					catch (SocketException)
					{
						Notifiers[i] = null; //  raus (tool)
					}
					catch (Exception)
					{
						// bestimme eine andere Exception, um nach dem auftreten bei Offline den Service löschen. 				
					}
				}
			}
		} // proc FireNotify

		/// <summary>
		/// Asks every live client and combines the answers: Retry from any client wins, Cancel
		/// counts only if nobody asked for Retry. Example: Cancel then Retry gives Retry; Cancel
		/// alone gives Cancel; no clients gives None.
		/// </summary>
		public FileBlockedReturn FireBlockedFileState(int iWaitTime)
		{
			FileBlockedReturn res = FileBlockedReturn.None;

			lock (Notifiers)
			{
				for (int i = Notifiers.Count - 1; i >= 0; i--)
				{
					try
					{
						if (Notifiers[i] != null)
						{
							// Answers other than Cancel and Retry leave the combined result
							// unchanged.
							switch (Notifiers[i].OnFileBlockedState(iWaitTime))
							{
								case FileBlockedReturn.Cancel:
									{
										if (res == FileBlockedReturn.None)
											res = FileBlockedReturn.Cancel;
									}
									break;
								case FileBlockedReturn.Retry:
									res = FileBlockedReturn.Retry;
									break;
							}
						}
					}
					catch (SocketException)
					{
						Notifiers[i] = null; //  raus (tool)
					}
					catch (Exception)
					{
						// bestimme eine andere Exception, um nach dem auftreten bei Offline den Service löschen.
					}
				}
			}

			return res;
		} // proc FireBlockedFileState

		/// <param name="sStatusText"></param>
		public void FireOnStatusText(string sStatusText)
		{
			// Status texts go to every attached client through FireNotify, with the same handling
			// of dead clients.
			FireNotify(oCur => oCur.OnStatusText(sStatusText));
		} // proc FireOnStatusText

		private void FireOnInstancesChanged()
		{
			// Clients react by asking again for instances and shortcuts.
			FireNotify(oCur => oCur.OnInstancesChanged());
		} // proc FireOnInstancesChanged

		#endregion

		#endregion

		#region -- Update Stuff -------------------------------------------------------

		private DirectoryInfo GetInstancePath(string sInstanceName)
		{
			// The name is used as a folder name under BaseDirectory without checks, so it must
			// match the folder created by Connect.
			return new DirectoryInfo(Path.Combine(BaseDirectory.FullName, sInstanceName));
		} // func GetInstancePath

		private InstanceInfo LoadInstance(DirectoryInfo diInstance)
		{
			NeoXmlNode x;
			// Overload for callers that only need the InstanceInfo; the parsed XML is discarded.
			return LoadInstance(diInstance, out x);
		} // func LoadInstance

		/// <summary>
		/// Throws when config.xml is missing. GetInstances logs and skips such folders, and
		/// ExistsInstance turns the failure into false.
		/// </summary>
		private InstanceInfo LoadInstance(DirectoryInfo diInstance, out NeoXmlNode xml)
		{
			FileInfo fiConfig = new FileInfo(Path.Combine(diInstance.FullName, "config.xml"));
			if (!fiConfig.Exists)
				throw new Exception(string.Format(Properties.Resources.rseNoConfigFile, fiConfig.FullName));

			lock (LockConfig)
			{
				xml = NeoXmlNode.FromFile(fiConfig.FullName);
			}

			return new InstanceInfo(diInstance.Name, diInstance.FullName, xml);
		} // func LoadInstance

		private bool ExistsInstance(string sInstanceName)
		{
			try
			{
				// Any failure, including a folder without config.xml or an unreadable one, counts
				// as "not existing".
				return LoadInstance(GetInstancePath(sInstanceName)) != null;
			}
			catch (Exception)
			{
				return false;
			}
		} // func ExistsInstance

		/// <summary>
		/// Every connection opens master without pooling, so disposing a DBCon closes the physical
		/// connection, and queries elsewhere use three-part names such as
		/// Module.sys.extended_properties. MARS lets several commands be active on one connection.
		/// </summary>
		private string CreateConnectionString(ConnectData p)
		{
			string connection = $"Provider=System.Data.SqlClient;" +
				$"Data Source={p.DataSource};" +
				$"Application Name=Admin_Client;" +
				$"MultipleActiveResultSets=true;" +
				$"Pooling=false;" +
				$"Initial Catalog=master;";

			switch (p.Typ)
			{
				case ConnectType.Integrated:
					connection += "Integrated Security=true";
					break;
				// StdPassword signs in as sa with the encrypted password stored in the app
				// settings. Password signs in as sa with the password carried in ConnectData.
				case ConnectType.StdPassword:
					connection += "Integrated Security=false;" +
						"User ID=sa;" +
						$"Password={Strs.DecryptString(AppEnv.Data.Values.GetString("Constants\\Password"))}";
					break;
				case ConnectType.Password:
					connection += "Integrated Security=false;" +
						"User ID=sa;" +
						$"Password={p.Password}";
					break;
				default:
					// A ConnectType without a case here cannot produce a connection string.
					throw new ArgumentOutOfRangeException("Type");
			}

			return connection;
		} // func CreateConnectionString

		/// <summary>
		/// Retries until a usable connection exists. A busy server is retried every 3 seconds with
		/// no limit, error 904 every second with no limit, and a login timeout (-2) only until iTry
		/// reaches 10. Every other error is wrapped and thrown.
		/// </summary>
		private DBCon CreateConnection(ConnectData p)
		{
			int iTry = 0;

			LogFile.LogMsg(LogMsgType.Information, "Connect to {0} ({1})...", p.DataSource, p.Typ);

			StateLock oBusyState = null;
			DBCon con = null;
			while (true)
			{
				try
				{
					iTry++;
					con = new DBCon(CreateConnectionString(p), false);
					con.Connect();

					// While the database is marked busy, clients get a status text and the caller
					// waits. The StateLock spans the 3-second sleep and is freed in finally when
					// continue leaves the try.
					if (!CoreDB.CanConnect(con)) // ist dieaktuell an eine Instanz gebunden, die gerade Verwaltungsarbeiten unternehmen.
					{
						// Status sichern, da wir dem Client melden müssen, dass er warten soll
						oBusyState = new StateLock(this);
						FireNotify(oCur => oCur.OnStatusText(string.Format(Properties.Resources.rsServerBusy, p.DataSource)));

						// Freigeben und später wieder verbinden
						con.Dispose();
						Thread.Sleep(3000);
						continue;
					}

					return con;
				}
				catch (SqlException e)
				{
					// iTry counts every attempt, busy passes included. Example: three busy passes
					// followed by login timeouts throw on the seventh timeout, when iTry is 10.
					if (e.Number == 904) // Berechtigung für physikalischen Datenbank nicht gegeben
					{
						con.Dispose();
						Thread.Sleep(1000);
					}
					else if (e.Number == -2) // Fehler während der Anmeldung -2 Zeitüberschreitung bei Login
					{
						if (iTry >= 10)
							throw new Exception(string.Format(Properties.Resources.rsConnectionFailed, p.DataSource), e);
						con.Dispose();
						Thread.Sleep(1000);
					}
					else
						throw new Exception(string.Format(Properties.Resources.rsConnectionFailed, p.DataSource), e);
				}
				finally
				{
					// finally runs on every pass, also through continue and return, so a busy
					// state never outlives one attempt.
					if (oBusyState != null)
						Procs.FreeAndNil(ref oBusyState);
				}
			}
		} // func CreateConnection

		/// <summary>Liefert alle verfügbaren Instanzen</summary>
		/// <returns></returns>
		public InstanceInfo[] GetInstances()
		{
			// Returns null, not an empty array, when no instance could be loaded. Folders with a
			// missing or broken config.xml are logged through LogMsg and skipped.
			LogFile.LogMsg(LogMsgType.Information, "GetInstances: Begin");
			List<InstanceInfo> l = new List<InstanceInfo>();

			LogFile.LogMsg(LogMsgType.Information, "GetInstances: GetInstances for BaseDirectory: {0}", BaseDirectory.FullName);
			if (Directory.Exists(BaseDirectory.FullName))
			{
				lock (LockConfig)
				{
					foreach (DirectoryInfo di in BaseDirectory.GetDirectories())
					{
						LogFile.LogMsg(LogMsgType.Information, "GetInstances: Directory: {0}", di.Name);

						try
						{
							InstanceInfo ii = LoadInstance(di);

							LogFile.LogMsg(LogMsgType.Information, "GetInstances: Instance={0}", ii.Name);
							l.Add(ii);
						}
						catch (Exception e)
						{
							LogMsg(EventLogEntryType.Warning, string.Format(Properties.Resources.rseInstanceFailure, di.Name) + Environment.NewLine + Environment.NewLine + ExceptionStuff.GetMessageString(e));
						}
					}
				}
			}
			else
				LogFile.LogMsg(LogMsgType.Information, "GetInstances: BaseDirectory {0} does not exist", BaseDirectory);

			LogFile.LogMsg(LogMsgType.Information, "GetInstances: Return={0}", l.Count);

			if (l.Count == 0)
				return null;
			else
				return l.ToArray();
		} // func GetInstances

		/// <summary>Liefert alle verfügbaren Boards</summary>
		/// <returns></returns>
		public ShortCutInfo[] GetShortCuts(string sInstanceName, out Exception eLast)
		{
			// Throws when the instance's config.xml is missing. The last.err file is written by
			// UpdateModules after a failed update and is returned as eLast.
			LogFile.LogMsg(LogMsgType.Information, "GetShortCuts: Begin Instance={0}", sInstanceName);

			NeoXmlNode xml;
			var instancePath = GetInstancePath(sInstanceName);
			InstanceInfo instance = LoadInstance(instancePath, out xml);

			FileInfo fiLastError = new FileInfo(Path.Combine(instancePath.FullName, "last.err"));
			if (fiLastError.Exists)
				eLast = new Exception(File.ReadAllText(fiLastError.FullName));
			else
				eLast = null;

			List<ShortCutInfo> l = new List<ShortCutInfo>();

			// Service entries come first, followed by the shortcuts stored under each module node.
			AddServiceInformation(instance, l);

			foreach (NeoXmlNode xmlNode in xml.Find("module"))
				ShortCutInfo.ReadShortCuts(instancePath.FullName, xmlNode, l);

			// One connection evaluates every item that has a visibility query. A result of "0"
			// hides the item, "1" shows it, and anything else leaves Visible unchanged. Any
			// exception stops the remaining checks and is only logged at Debug level.
			IEnumerable<ShortCutInfo> conditionalItems = l.Where(i => !string.IsNullOrEmpty(i.VisibleSqlCommand));

			if (conditionalItems.Count() > 0)
			{
				try
				{
					using (DBCon con = CreateConnection(instance.ConData))
					{
						foreach (var item in conditionalItems)
						{
							using (DbCommand cmd = con.CreateCommand(item.VisibleSqlCommand))
							{
								object valueObject = cmd.ExecuteScalar();
								switch (valueObject.ToString())
								{
									case "0":
										item.Visible = false;
										break;
									case "1":
										item.Visible = true;
										break;
								}
								LogFile.LogMsg(LogMsgType.Debug, "Item: {0}, Visible: {1}, SqlCommand: {2}, Res: {3}", item.Name, item.Visible, item.VisibleSqlCommand, valueObject);
							}
						}
					}
				}
				catch (Exception e)
				{
					LogFile.LogMsg(LogMsgType.Debug, "Fehler beim Setzen der Sichtbarkeit der Einträge: {0}", e.ToString());
				}
			}

			LogFile.LogMsg(LogMsgType.Information, "GetShortCuts: Return={0}", l.Count);

			if (l.Count == 0)
				return null;
			else
				return l.ToArray();
		} // func GetShortCuts

		/// <summary>
		/// Collects service entries in separate try blocks, so a failing database does not suppress
		/// the update notice, the support program entry or the framework check.
		/// </summary>
		private void AddServiceInformation(InstanceInfo instance, List<ShortCutInfo> shortCuts)
		{
			try
			{
				using (DBCon connection = CreateConnection(instance.ConData))
				{
					AddInstanceColor(shortCuts, connection);

					// With a 7-day threshold for errors and a 4-day one for warnings: a last
					// backup 8 days ago gives an error, 5 days ago a warning, 2 days ago nothing.
					// No recorded backup is always an error.
					DateTime? lastBackup = CoreDB.GetLastBackupSuccess(connection);
					if (lastBackup != null)
					{
						DateTime? past = GetPastDays(7);
						if (lastBackup < past)
						{
							ShortCutInfo error = new ShortCutInfo(ShortCutType.ServiceException,
								"Error",
								string.Format(Properties.Resources.noBackupSince, lastBackup.Value.ToLongDateString()),
								Properties.Resources.checkBackup,
								Properties.Resources.serviceGroup);
							shortCuts.Add(error);
						}
						else
						{
							past = GetPastDays(4);
							if (lastBackup < past)
							{
								ShortCutInfo warning = new ShortCutInfo(ShortCutType.ServiceWarning,
									"Warning",
									string.Format(Properties.Resources.noBackupSince, lastBackup.Value.ToLongDateString()),
									Properties.Resources.checkBackup,
									Properties.Resources.serviceGroup);
								shortCuts.Add(warning);
							}
						}
					}
					else
					{
						ShortCutInfo error = new ShortCutInfo(ShortCutType.ServiceException,
							"Error",
							Properties.Resources.noBackup,
							Properties.Resources.checkBackup,
							Properties.Resources.serviceGroup);
						shortCuts.Add(error);
					}
				}
			}
			catch (Exception e)
			{
				LogFile.LogMsg(LogMsgType.Warning, e.ToString());
			}

			try
			{
				// The update entry only appears when automatic search is on and at least one
				// product of this instance has a non-null offered version. Param then carries just
				// those name and version pairs.
				object oAutomaticUpdatesSearch = GetConfigValue("AutomaticUpdateSearch");
				if (oAutomaticUpdatesSearch is bool)
					if ((bool)oAutomaticUpdatesSearch)
					{
						if (WebserviceHelper.AvailableUpdates.ContainsKey(instance.Name))
						{
							if (WebserviceHelper.AvailableUpdates[instance.Name].Values.Any((v) => v != null))
							{
								ShortCutInfo info = new ShortCutInfo(ShortCutType.ServiceUpdate,
									"Update",
									Properties.Resources.newUpdatesAvailable,
									Properties.Resources.checkUpdates,
									Properties.Resources.serviceGroup);

								info.Param = WebserviceHelper.AvailableUpdates[instance.Name].Where((kv) => kv.Value != null).ToList();
								shortCuts.Add(info);
							}
						}
					}
			}
			catch (Exception e)
			{
				LogFile.LogMsg(LogMsgType.Warning, e.ToString());
			}

			// Added for every instance, whether or not the database could be reached.
			ShortCutInfo oSC = new ShortCutInfo(ShortCutType.ServiceProgram, "Onlinesupport", "Onlinesupport", "Mit diesem Programm erhalten Sie Online-Unterstützung", "Werkzeuge");
			oSC.Command = "TeamViewerQS.exe";
			oSC.Icon = null;
			shortCuts.Add(oSC);

			try
			{
				// A failing check is only logged, so the entry list is returned either way.
				if (!Utils.Prerequisit.PrerequisitHelper.IsFramework40Installed())
				{
					ShortCutInfo warning = new ShortCutInfo(ShortCutType.ServiceWarning,
						"Warning",
						Properties.Resources.noFrameworkInstalled,
						Properties.Resources.noFrameworkInstalledDescription,
						Properties.Resources.serviceGroup);

					shortCuts.Add(warning);
				}
			}
			catch (Exception e)
			{
				LogFile.LogMsg(LogMsgType.Warning, e.ToString());
			}
		} // proc AddServiceInformation

		/// <summary>
		/// Carries the instance colour to clients as the Param of an invisible entry. Nothing is
		/// added when the setting is empty.
		/// </summary>
		private void AddInstanceColor(List<ShortCutInfo> shortCuts, DBCon connection)
		{
			string color = CoreDB.GetConfigStr(connection, "Color");
			if (string.IsNullOrEmpty(color))
				return;

			ShortCutInfo ss = new ShortCutInfo(ShortCutType.None,
				"InstanceColor", null, null, null);
			ss.Param = color;
			ss.Visible = false;
			shortCuts.Add(ss);
		} // proc AddInstanceColor

		/// <summary>
		/// Subtracts one extra hour. Example: GetPastDays(7) at noon gives 11:00 seven days
		/// earlier, so a backup taken at 11:30 that day is not yet too old.
		/// </summary>
		private DateTime? GetPastDays(int dayDiff)
		{
			return DateTime.Now.AddDays(-dayDiff).AddHours(-1);
		} // func GetPastDays

		/// <param name="oCon"></param>
		/// <param name="sInstanceName"></param>
		/// <param name="sDisplayName"></param>
		/// <param name="sConnectionPath"></param>
		private void GetClientParameters(DBCon oCon, out string sInstanceName, out string sDisplayName, out string sConnectionPath)
		{
			// Returns the server's @@SERVICENAME as instance name, with DisplayName defaulting to
			// that name and ConnectionPath to an empty string when NULL. InvalidOperationException
			// is thrown if no row comes back.
			using (DbCommand cmd = oCon.CreateCommand("select @@SERVICENAME, Core.dbo.GetConfigStr('DisplayName'), Core.dbo.GetConfigStr('ConnectionPath')"))
			{
				using (DbDataReader r = cmd.ExecuteReader(CommandBehavior.SingleRow))
				{
					if (r.Read())
					{
						sInstanceName = r.GetString(0).Trim();
						if (r.IsDBNull(1))
							sDisplayName = sInstanceName;
						else
							sDisplayName = r.GetString(1).Trim();
						if (r.IsDBNull(2))
							sConnectionPath = string.Empty;
						else
							sConnectionPath = r.GetString(2).Trim();
					}
					else
					{
						throw new InvalidOperationException();
					}
				}
			}
		} // proc GetClientParameters

		/// <summary>Ein neues Board eröffnen</summary>
		/// <param name="p"></param>
		/// <returns></returns>
		public string Connect(ConnectData p)
		{
			// Asks the server for its names, refuses a name that already has a loadable config,
			// creates the folders and writes a fresh config.xml. It then clears search results and
			// notifies clients. The folder is named after the server's service name, so two
			// servers with the same service name cannot both be added.
			LogFile.LogMsg(LogMsgType.Information, "Connect '{0}', {1}", p.DataSource, p.Typ);

			using (new StateLock(this))
			{
				FireOnStatusText(string.Format(Properties.Resources.rsConnecting, p.DataSource));

				using (DBCon db = CreateConnection(p))
				{
					string sInstanceName;
					string sDisplayName;
					string sConnectionPath;

					GetClientParameters(db, out sInstanceName, out sDisplayName, out sConnectionPath);

					// A folder without config.xml does not count as existing, so a leftover folder
					// is reused and its config overwritten.
					if (ExistsInstance(sInstanceName))
						throw new TwException(true, Properties.Resources.rseInstanceDuplicate);

					if (!BaseDirectory.Exists)
					{
						LogFile.LogMsg(LogMsgType.Information, "Anlegen des Verzeichnisses {0}", BaseDirectory);
						BaseDirectory.Create();
					}

					DirectoryInfo diBaseInstance = new DirectoryInfo(Path.Combine(BaseDirectory.FullName, sInstanceName));
					if (!diBaseInstance.Exists)
					{
						LogFile.LogMsg(LogMsgType.Information, "Anlegen des Verzeichnisses {0}", diBaseInstance);
						diBaseInstance.Create();
					}

					lock (LockConfig)
					{
						NeoXmlNode xmlConfig = NeoXmlNode.FromNew("instance");
						xmlConfig.SetNodeValueAsString("displayname", sDisplayName);

						NeoXmlNode xmlChild = xmlConfig.Add("connection", false);
						p.SaveToXml(xmlChild);
						xmlChild.SetNodeValueAsString("path", sConnectionPath);

						// The new config has no module nodes. The first Update call adds and
						// installs them.
						xmlConfig.SaveToFile(Path.Combine(diBaseInstance.FullName, "config.xml"));
					}

					ClearUpdateSearch();
					FireOnInstancesChanged();
					LogFile.LogMsg(LogMsgType.Information, "Connect Return={0}", sInstanceName);
					return sInstanceName;
				}
			}
		} // func Connect

		/// <param name="instanceInfo"></param>
		/// <returns></returns>
		public string Reconnect(InstanceInfo instanceInfo)
		{
			// Keeps extra settings across a disconnect and new connect. Child elements of the old
			// connection node that the new config lacks are appended again. Example: an old
			// timeout of 60 with no timeout in the new node is added back. Elements present in
			// both keep the new value, and duplicate element names in the old node make Add throw.
			Dictionary<string, string> connectionValues = new Dictionary<string, string>();

			string configPath = Path.Combine(Path.Combine(this.BaseDirectory.FullName, instanceInfo.Name), "config.xml");

			lock (LockConfig)
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(configPath);

				XmlNode connection = doc.SelectSingleNode("instance/connection");
				if (connection != null)
				{
					foreach (XmlNode node in connection.ChildNodes)
					{
						connectionValues.Add(node.Name, node.InnerText);
					}
				}
			}

			// Disconnect removes all modules and the instance folder before Connect writes a new
			// config with the same ConData.
			this.Disconnect(instanceInfo.Name);

			this.Connect(instanceInfo.ConData);

			lock (LockConfig)
			{
				XmlDocument doc = new XmlDocument();

				doc.Load(configPath);

				var connection = doc.SelectSingleNode("instance/connection");
				if (connection != null)
				{
					foreach (var addAttribut in connectionValues)
					{
						if (connection.SelectSingleNode(addAttribut.Key) == null)
						{
							var newNode = doc.CreateElement(addAttribut.Key);
							newNode.InnerText = addAttribut.Value;
							connection.AppendChild(newNode);
						}
					}
				}
				doc.Save(configPath);
			}

			return instanceInfo.Name;
		} // func Reconnect

		/// <summary>Schließe ein Board</summary>
		/// <param name="sInstance"></param>
		public void Disconnect(string sInstance)
		{
			// Builds a Remove entry for every module and runs them through UpdateModules without a
			// connection string. It then deletes config.xml and the folder. A folder that cannot
			// be deleted is left in place without error.
			LogFile.LogMsg(LogMsgType.Information, "DisconnectBegin '{0}'", sInstance);
			using (new StateLock(this))
			{
				FireOnStatusText(string.Format(Properties.Resources.rsDisconnecting, sInstance));

				// Instanz holen
				DirectoryInfo diBaseInstance = GetInstancePath(sInstance);
				NeoXmlNode xml;
				InstanceInfo ii = LoadInstance(diBaseInstance, out xml);

				// Updateliste aufbauen für zum löschen
				List<UpdateEntry> lst = new List<UpdateEntry>();
				foreach (NeoXmlNode x in xml.Find("module"))
					lst.Add(new UpdateEntry(UpdateType.Remove, x, new Version(), diBaseInstance));

				UpdateModules(lst, xml, null, ii);

				lock (LockConfig)
				{
					FileInfo fiCfgFile = new FileInfo(Path.Combine(diBaseInstance.FullName, "config.xml"));
					if (fiCfgFile.Exists)
						fiCfgFile.Delete();
				}

				try
				{
					diBaseInstance.Delete(true);
				}
				catch (Exception)
				{
					// Wen Verzeichnis nicht gelöscht werden kann, dann ist das schade
				}

				ClearUpdateSearch();
				FireOnInstancesChanged();
			}

			LogFile.LogMsg(LogMsgType.Information, "DisconnectEnd '{0}'", sInstance);
		} // proc Disconnect

		#region -- Instance Xml --

		/// <summary>
		/// Copies changed DisplayName and ConnectionPath from the database into config.xml in
		/// memory. lChanged is only ever set to true, so an earlier change is never lost.
		/// </summary>
		private void CheckClientParameters(NeoXmlNode xmlConfig, DBCon oCon, ref bool lChanged)
		{
			string sInstanceName;
			string sDisplayName;
			string sConnectionPath;

			GetClientParameters(oCon, out sInstanceName, out sDisplayName, out sConnectionPath);

			// Anzeigename
			if (String.Compare(sDisplayName, xmlConfig.GetNodeValueAsString("displayname", string.Empty)) != 0)
			{
				LogFile.LogMsg(LogMsgType.Information, "[{0}] DisplayName changed to '{1}'", sInstanceName, sDisplayName);
				xmlConfig.SetNodeValueAsString("displayname", sDisplayName);
				lChanged = true;
			}

			NeoXmlNode xmlChild = xmlConfig.Add("connection", false);

			// ConnectionPath
			string sXmlConnectionPath = xmlChild.GetNodeValueAsString("path", string.Empty);
			// A missing path reads as an empty string, so an empty ConnectionPath from the
			// database does not count as a change.
			if (String.Compare(sConnectionPath, sXmlConnectionPath == null ? string.Empty : sXmlConnectionPath) != 0)
			{
				LogFile.LogMsg(LogMsgType.Information, "[{0}] ConnectionPath changed to '{1}' from '{2}'", sInstanceName, sConnectionPath, sXmlConnectionPath);
				xmlChild.SetNodeValueAsString("path", sConnectionPath);
				lChanged = true;
			}
		} // proc CheckClientParameters

		/// <summary>
		/// Linear search. Nodes without a readable id match Guid.Empty, and the first match wins.
		/// </summary>
		private NeoXmlNode FindModuleNode(NeoXmlNode[] xmlModules, Guid guidID)
		{
			foreach (NeoXmlNode xmlModule in xmlModules)
				if (xmlModule.GetAttributeAsType<Guid>("id", Guid.Empty) == guidID)
					return xmlModule;
			return null;
		} // func FindModuleNode

		private Version ReadCurrentVersion(NeoXmlNode xmlModule)
		{
			try
			{
				return new Version(xmlModule.GetAttributeAsType<string>("version", "0.0.0.0"));
			}
			catch (FormatException)
			{
				return new Version();
			}
		} // func ReadCurrentVersion

		/// <summary>
		/// Three passes: modules from the database become Install or Update entries, the
		/// DistributeClients database is added as a module when present, and every config module
		/// not seen in either becomes a Remove entry.
		/// </summary>
		private void SearchForUpdateEntries(List<UpdateEntry> oUpts, NeoXmlNode xmlConfig, string sInstance, DBCon oCon, DirectoryInfo diBaseInstance)
		{
			LogFile.LogMsg(LogMsgType.Information, "[{0}] SearchForUpdateEntries", sInstance);

			List<Guid> lstFound = new List<Guid>();
			DataTable dt = ProductDB.ModulList(oCon, true);
			NeoXmlNode[] xmlModules = xmlConfig.Find("module");

			// insert or update entries
			foreach (DataRow dr in dt.Rows)
			{
				Guid guidID = (Guid)dr["ID"];
				Version version = new Version((string)dr["Version"]);
				NeoXmlNode xmlFound = FindModuleNode(xmlModules, guidID);
				if (xmlFound == null)
				{
					// new update
					xmlFound = xmlConfig.Add("module", true);
					xmlFound.SetAttributeAsType<Guid>("id", guidID);
					xmlFound.SetAttributeAsString("name", (string)dr["Name"]);

					LogFile.LogMsg(LogMsgType.Information, "[{0}] Install new Modul {1} ({2}, {3})", sInstance, (string)dr["Name"], guidID, version);
					oUpts.Add(new UpdateEntry(UpdateType.Install, xmlFound, version, diBaseInstance));
				}
				else
				{
					// check version
					if (ReadCurrentVersion(xmlFound) != version)
					{
						xmlFound.SetAttributeAsString("name", (string)dr["Name"]);

						LogFile.LogMsg(LogMsgType.Information, "[{0}] Update Modul {1} ({2}, {3})", sInstance, (string)dr["Name"], guidID, version);
						oUpts.Add(new UpdateEntry(UpdateType.Update, xmlFound, version, diBaseInstance));
					}
				}
				lstFound.Add(guidID);
			}

			// DistributeClients
			Guid guidDistId = CoreDB.guidDistributeClients;
			// The distribution module is only tracked while its database exists. Once that
			// database is dropped, the remove pass below picks the module up.
			if (CoreDB.ExistsDatabase(oCon, "DistributeClients"))
			{
				Version version = GetDistributeClientsVersion(oCon);

				NeoXmlNode xmlFound = FindModuleNode(xmlModules, guidDistId);
				if (xmlFound == null)
				{
					// new update
					xmlFound = xmlConfig.Add("module", true);
					xmlFound.SetAttributeAsType<Guid>("id", guidDistId);

					LogFile.LogMsg(LogMsgType.Information, "[{0}] Install new Modul {1} ({2}, {3})", sInstance, "Verteilung Arbeitsstationen", guidDistId, version);
					oUpts.Add(new UpdateEntry(UpdateType.Install, xmlFound, version, diBaseInstance));
				}
				else
				{
					// check version
					if (ReadCurrentVersion(xmlFound) != version)
					{
						LogFile.LogMsg(LogMsgType.Information, "[{0}] Update Modul {1} ({2}, {3})", sInstance, "Verteilung Arbeitsstationen", guidDistId, version);
						oUpts.Add(new UpdateEntry(UpdateType.Update, xmlFound, version, diBaseInstance));
					}
				}
				lstFound.Add(guidDistId);
			}


			// remove updates
			foreach (NeoXmlNode xmlModule in xmlModules)
			{
				Guid guidId = xmlModule.GetAttributeAsType<Guid>("id", Guid.Empty);
				// Example: config lists modules A, B and C, the database returns A and C, so only
				// B gets a Remove entry.
				if (lstFound.IndexOf(guidId) == -1)
				{
					LogFile.LogMsg(LogMsgType.Information, "[{0}] Remove Modul {1} ({2})", sInstance, xmlModule.GetAttributeAsString("name", ""), guidId);
					oUpts.Add(new UpdateEntry(UpdateType.Remove, xmlModule, new Version(), diBaseInstance));
				}
			}
		} // proc SearchForUpdateEntries

		/// <summary>
		/// Returns null when the property row is missing or any error occurs, so callers must not
		/// assume a version.
		/// </summary>
		private Version GetDistributeClientsVersion(DBCon oCon)
		{
			try
			{
				using (DbCommand dbCommand = oCon.CreateCommand("SELECT value FROM DistributeClients.sys.extended_properties where name = 'Version';"))
				{
					using (DbDataReader dbReader = dbCommand.ExecuteReader(CommandBehavior.SingleRow))
					{
						if (dbReader.Read())
						{
							return new Version(dbReader.GetString(0));
						}
					}
				}
			}
			catch (Exception)
			{
			}
			return null;
		} // func GetDistributeClientsVersion

		#endregion

		/// <summary>
		/// Runs the entries in a separate AppDomain with shadow copying, so assemblies loaded by
		/// the update are copied and unloaded with the domain instead of locking files under the
		/// instance folders. The cache folder is created before and deleted afterwards.
		/// </summary>
		private void UpdateModules(List<UpdateEntry> oUpdates, NeoXmlNode xmlConfig, string sConnectionString, InstanceInfo oInst)
		{
			LogFile.LogMsg(LogMsgType.Information, "[{0}] Initialize Update (ItemCount={1})", oInst.Name, oUpdates.Count);

			DirectoryInfo diTemp = new DirectoryInfo(Path.Combine(AppEnv.CommonApplicationData.FullName, "Cache"));
			if (!diTemp.Exists)
				diTemp.Create();

			AppDomainSetup oDomainSetup = new AppDomainSetup();
			oDomainSetup.ApplicationBase = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
			oDomainSetup.CachePath = BaseDirectory.FullName;
			oDomainSetup.ShadowCopyFiles = "true"; // kopiert die Dateien in den CachePath (muss gesetzt sein wegen Locking)

			AppDomain domain = AppDomain.CreateDomain("Admin.ClientSv.Updater", null, oDomainSetup);
			try
			{
				bool lUpdateError = false;

				UpdateDomain oUpdateDomain = (UpdateDomain)domain.CreateInstanceAndUnwrap(typeof(UpdateDomain).Assembly.FullName, typeof(UpdateDomain).FullName);
				try
				{
					// do update
					LogFile.LogMsg(LogMsgType.Information, "[{0}] Execute Update", oInst.Name);
					// UpdateHost gives the update code access to this service and the config XML.
					// It may fill in each entry's ShortCuts, which are written back below.
					oUpdateDomain.Run(new UpdateHost(this, xmlConfig), sConnectionString, oInst, oUpdates.Cast<IUpdateItem>().ToArray());
					try
					{
						File.Delete(Path.Combine(oInst.BaseDirectory, "last.err"));
					}
					catch (Exception)
					{
						// make sure that the old error is removed, it is now no error
					}
				}
				catch (Exception e)
				{
					lUpdateError = true;
					LogFile.LogMsg(LogMsgType.Debug, ExceptionStuff.GetMessageString(e));
					// A failed update is recorded in last.err, which GetShortCuts reports until a
					// later successful run deletes it.
					File.WriteAllText(Path.Combine(oInst.BaseDirectory, "last.err"), ExceptionStuff.GetMessageString(e));
				}
				finally
				{
					// The UpdateDomain object is released even after a failure, before the domain
					// itself is unloaded in the outer finally.
					oUpdateDomain.Dispose();
				}

				// do config
				LogFile.LogMsg(LogMsgType.Information, "[{0}] Update Config", oInst.Name);
				// Config changes are applied even after a failure: Remove entries delete their
				// nodes and the shortcuts of the others are rewritten. The version is only set on
				// success, so the next Update sees the old version and retries.
				foreach (UpdateEntry upt in oUpdates)
				{
					if (upt.Type == UpdateType.Remove)
						upt.Xml.Delete();
					else
					{
						NeoXmlNode xml = upt.Xml;
						if (!lUpdateError)
							xml.SetAttributeAsString("version", upt.NewVersion.ToString());
						xml.Remove("shortcut");
						if (upt.ShortCuts != null)
							ShortCutInfo.WriteShortCuts(xml, upt.ShortCuts);
					}
				}
			}
			finally
			{
				LogFile.LogMsg(LogMsgType.Information, "[{0}] Finalize Update", oInst.Name);
				// Lösche den Update Domain
				AppDomain.Unload(domain);
				// Lösche das Temp Directory
				diTemp.Delete();
			}
		} // proc UpdateModules

		/// <summary>Überprüft die Datenbank auf Änderungen</summary>
		public bool Update(string sInstance)
		{
			// Returns true only when a newer admin version was found and the setup was started.
			// Otherwise it syncs client parameters and modules and returns false.
			LogFile.LogMsg(LogMsgType.Information, "UpdateBegin for '{0}'", sInstance);
			lock (oUpdateLock)
			{
				List<UpdateEntry> oUpts = new List<UpdateEntry>();
				NeoXmlNode xmlConfig;
				bool lChanged = false;

				DirectoryInfo diBaseInstance = GetInstancePath(sInstance);
				// bestimme Konfig
				InstanceInfo oInst = LoadInstance(diBaseInstance, out xmlConfig);
				LogFile.LogMsg(LogMsgType.Information, "[{0}] Base={1}", sInstance, diBaseInstance.FullName);

				// verbinde zur Datenbank
				using (DBCon oCon = CreateConnection(oInst.ConData))
				{
					LogFile.LogMsg(LogMsgType.Information, "[{0}] Connected", sInstance);

					// teste der Version des Admins
					string sVersion = CoreDB.GetConfigStr(oCon, "AdminVersion");
					if (String.IsNullOrEmpty(sVersion))
						sVersion = "0.0.0.0"; // Dataset wurde bisher von keinem Admin verändert

					Version v = new Version(sVersion);
					if (Version < v)
					{
						LogFile.LogMsg(LogMsgType.Information, "[{0}] New Version '{1}' detected (old={2})", sInstance, v, Version);

						// Sets the registry update flag first (cleared again in
						// RegisterCommunication), then waits two seconds before fetching the
						// setup.
						SetUpdateState(true);
						Thread.Sleep(2000);

						// Suche setup.msi am Server, unter NEUEM UNC-Verzeichnis
						// gibt es das nicht, dann Suche am ALTEN Orte nach dem Setup
						const string sFileName = "setup.msi";
						string sExtrasPath = null;
						// The module folder below ExtrasPathUNC is preferred. Without it, the
						// setup location comes from ProductDB.ModulExtraPath and is read through
						// CoreDB.FileLoad.
						string sNewModulUNC = Path.Combine(CoreDB.GetConfigStr(oCon, "ExtrasPathUNC"), $"Modules\\{CoreDB.guidModule.ToString("D")}");
						if (Directory.Exists(sNewModulUNC))
						{
							LogFile.LogMsg(LogMsgType.Information, $"New junction directory exists: {sNewModulUNC}");
							sExtrasPath = Path.Combine(sNewModulUNC, "setup");
						}
						else
						{
							LogFile.LogMsg(LogMsgType.Information, $"Use old shared directory over FileLoad, new junction does not exists: {sNewModulUNC}");
							sExtrasPath = ProductDB.ModulExtraPath(oCon, CoreDB.guidModule, "setup");
						}
						// Lade Setup-Datei in das lokale Verzeichnis
						using (FileStream fs = new FileStream(Path.Combine(LanvoTroHelper.GetSetupDirectory().FullName, sFileName), FileMode.Create))
						using (Stream strm = CoreDB.FileLoad(oCon, Path.Combine(sExtrasPath, sFileName)))
							Procs.CopyStream(strm, fs, strm.Length, 4096);
						// Starte Update lokal
						ProcessStartInfo psi = new ProcessStartInfo(LanvoTroHelper.GetMsiExec(), LanvoTroHelper.GetMsiUpdateCommandLine(null, null));
						psi.UseShellExecute = true;
						psi.CreateNoWindow = true;
						LogFile.LogMsg(LogMsgType.Information, $"[{sInstance}] Setup loaded, Executing with \"{psi.FileName}\" {psi.Arguments}");
						// The installer is started without waiting for it, and Update returns true
						// at once.
						Process.Start(psi).Dispose();
						LogFile.LogMsg(LogMsgType.Information, $"[{sInstance}] Restart");
						return true;
					}
					else
					{
						// prüfe Clientparameter
						CheckClientParameters(xmlConfig, oCon, ref lChanged);

						// suche nach Updateinformation
						SearchForUpdateEntries(oUpts, xmlConfig, sInstance, oCon, diBaseInstance);
					}
				} // using oCon

				// update wirklich ausführen
				if (oUpts.Count > 0)
				{
					// Holds the busy state and LockConfig for the whole module run, so no other
					// thread reads or writes config files meanwhile.
					using (new StateLock(this))
					{
						lock (LockConfig)
						{
							FireOnStatusText(Properties.Resources.rsUpdating);
							UpdateModules(oUpts, xmlConfig, CreateConnectionString(oInst.ConData), oInst);
							lChanged = true;
						}
					} // using StateLock
				}

				// Speichere Aktualisierung
				if (lChanged)
				{
					// The config is saved only when client parameters changed or modules were
					// processed. Search results are cleared at the same time because installed
					// versions may now differ.
					lock (LockConfig)
					{
						xmlConfig.SaveToFile(Path.Combine(diBaseInstance.FullName, "config.xml"));

						ClearUpdateSearch();
						FireOnInstancesChanged();
					}
				}
				LogFile.LogMsg(LogMsgType.Information, "[{0}] UpdateEnd", sInstance);

				return false;
			}
		} // proc Update

		#endregion

		#region -- Update State Service ---------------------------------------------------

		/// <summary>
		/// Static helper that writes the DWORD "update" value under StateRegKey in HKLM. The key
		/// must already exist, since OpenSubKey returns null for a missing key.
		/// </summary>
		public static void SetUpdateState(bool lUpdate)
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(StateRegKey, true))
				key.SetValue("update", lUpdate ? 1 : 0, RegistryValueKind.DWord);
		} // proc SetUpdateState

		#endregion

		#region -- Static Reg LogMsg -------------------------------------------------------

		/// <summary>
		/// Registry path for the update flag written by SetUpdateState.
		/// </summary>
		public static string StateRegKey = @"Software\RaldaRix\Admin.Client\1.0";

		/// <summary>
		/// Maps event log types onto log levels: Information and SuccessAudit become Information
		/// and Warning stays Warning. Any other type, such as Error, is logged as Debug.
		/// </summary>
		public void LogMsg(EventLogEntryType fTyp, string sMessage)
		{
			LogMsgType t = LogMsgType.Debug;
			switch (fTyp)
			{
				case EventLogEntryType.Information:
				case EventLogEntryType.SuccessAudit:
					t = LogMsgType.Information;
					break;
				case EventLogEntryType.Warning:
					t = LogMsgType.Warning;
					break;
			}
			LogFile.LogMsg(t, sMessage);
		} // func LogMsg
		#endregion
	}
}
