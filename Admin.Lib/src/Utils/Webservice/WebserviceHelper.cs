using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using RaldaRix.Admin;
using RaldaRix.Core;
using RaldaRix.Core.Data;
using RaldaRix.Core.Stuff;
using Onlinedienste.Update.v1.Client;

namespace Utils.Webservice
{
	#region -- class WebserviceHelper ---------------------------------------------------

	/// <summary>
	/// Zugang zum Update-Webservice: Adresse, Anmeldung und Proxy aus den Einstellungen
	/// (Update\WebserviceAddress, WebserviceUser, WebservicePassword, UseProxy, WebProxy,
	/// AnonymousProxy, ProxyUserName, ProxyPassword), Lizenz- und Moduldaten einer Instanz.
	/// </summary>
	public static class WebserviceHelper
	{
		private static bool? lHasInternetConnection = null;

		private static string GetValue(string sName) { return AppEnv.Data.Values.GetString("Update\\" + sName); }

		/// <summary>Setzt Adresse und Proxy des Webservice-Clients aus den Einstellungen.</summary>
		public static void SetClientBaseAddressAndProxy()
		{
			string sAddress = GetValue("WebserviceAddress");
			if (!String.IsNullOrEmpty(sAddress))
				Client.BaseAddress = new Uri(sAddress.EndsWith("/") ? sAddress : sAddress + "/");
			string sProxy = GetClientProxyAsString(false);
			Client.ProxyAddress = String.IsNullOrEmpty(sProxy) ? null : new Uri(sProxy.Contains("://") ? sProxy : "http://" + sProxy);
			Client.ProxyCredentials = AppEnv.Data.Values.GetBool("Update\\AnonymousProxy") ? null : new NetworkCredential(GetValue("ProxyUserName"), Strs.DecryptString(GetValue("ProxyPassword")));
			lHasInternetConnection = null;
		} // proc SetClientBaseAddressAndProxy

		/// <summary>Der eingestellte Proxy, mit lSystemProxy sonst der des Systems für die Webservice-Adresse; null ohne Proxy.</summary>
		public static string GetClientProxyAsString(bool lSystemProxy)
		{
			if (AppEnv.Data.Values.GetBool("Update\\UseProxy") && !String.IsNullOrEmpty(GetValue("WebProxy")))
				return GetValue("WebProxy");
			if (lSystemProxy && !String.IsNullOrEmpty(GetValue("WebserviceAddress")))
			{
				Uri uri = new Uri(GetValue("WebserviceAddress"));
				IWebProxy proxy = WebRequest.GetSystemWebProxy();
				if (proxy != null && !proxy.IsBypassed(uri))
					return proxy.GetProxy(uri).Authority;
			}
			return null;
		} // func GetClientProxyAsString

		/// <summary>Ist der Webservice erreichbar (wird einmal je Einstellung geprüft)? Sonst steht der Grund in ConnectionError.</summary>
		public static bool HasInternetConnection
		{
			get
			{
				if (!lHasInternetConnection.HasValue)
				{
					SetClientBaseAddressAndProxy();
					try
					{
						if (Client.BaseAddress == null)
							throw new WebException("Die Adresse des Webservice ist nicht eingestellt.");
						Client.ListProducts(WebserviceUser, WebservicePassword);
						ConnectionError = null;
						lHasInternetConnection = true;
					}
					catch (WebException e)
					{
						ConnectionError = ExtractExceptionResponses(e) ?? e.Message;
						lHasInternetConnection = false;
					}
				}
				return lHasInternetConnection.Value;
			}
		} // prop HasInternetConnection

		/// <summary>Die Antworten des Servers in der Exception und ihren inneren Exceptions; null ohne Antwort.</summary>
		public static string ExtractExceptionResponses(WebException e)
		{
			StringBuilder sb = new StringBuilder();
			for (Exception c = e; c != null; c = c.InnerException)
			{
				HttpWebResponse r = (c as WebException)?.Response as HttpWebResponse;
				if (r != null)
				{
					using (StreamReader sr = new StreamReader(r.GetResponseStream()))
						sb.AppendLine(String.Format("{0} ({1}): {2}", r.ResponseUri, (int)r.StatusCode, sr.ReadToEnd()));
				}
			}
			return sb.Length == 0 ? null : sb.ToString();
		} // func ExtractExceptionResponses

		/// <summary>Ist das Modul (Guid als Text) in der Instanz installiert?</summary>
		public static bool ModulInstalled(DBCon con, string sModulID)
		{
			return CoreDB.ModulInstalled(con, new Guid(sModulID));
		} // func ModulInstalled

		/// <summary>Lizenz des Produkts in der Instanz: Kundennummer und Lizenznehmer, unverändert ohne Lizenz.</summary>
		public static void GetInstanceLicense(DBCon con, Guid guidProductID, ref string sCustomerID, ref string sLicenseHolder)
		{
			string sHolder;
			if (!CoreDB.ExistsDatabase(con, "Module") || CoreDB.LicenseInformation(con, guidProductID, out sHolder) == null) // ohne Modulverwaltung (Installation der Systemmodule) keine Lizenz
				return;
			// Lizenznehmer wie TwLicense.MakeLicenseText ihn schreibt: "Name (Kundennummer)"
			int iPos = sHolder.LastIndexOf(" (");
			sLicenseHolder = iPos < 0 ? sHolder : sHolder.Substring(0, iPos);
			sCustomerID = iPos < 0 ? sCustomerID : sHolder.Substring(iPos + 2).TrimEnd(')');
		} // proc GetInstanceLicense

		/// <summary>Die Module der Instanz (Module.dbo.ModulList), mit lActiveOnly nur die aktiven.</summary>
		public static DataTable ModulList(DBCon con, bool lActiveOnly)
		{
			using (DbCommand cmd = con.CreateCommand("exec Module.dbo.ModulList @bActive"))
			{
				con.AddParameter(cmd, "@bActive", lActiveOnly);
				DataTable dt = new DataTable();
				using (DbDataReader r = cmd.ExecuteReader())
					dt.Load(r);
				return dt;
			}
		} // func ModulList

		/// <summary>Hat Module.dbo.Version die Spalte UpdateReported (gemeldete Updates)?</summary>
		public static bool HasUpdateReportedColumn(DBCon con)
		{
			using (DbCommand cmd = con.CreateCommand("select top 0 * from Module.dbo.Version"))
			using (DbDataReader r = cmd.ExecuteReader())
			{
				for (int i = 0; i < r.FieldCount; i++)
					if (String.Compare(r.GetName(i), "UpdateReported", true) == 0)
						return true;
				return false;
			}
		} // func HasUpdateReportedColumn

		// -- regelmäßige Updatesuche des Client-Dienstes --
		/// <summary>Verzögerung der ersten Suche nach dem Start (Einstellung Update\InitialDelay in Sekunden, sonst 5 Minuten).</summary>
		public static TimeSpan InitialDelay { get { int i = AppEnv.Data.Values.GetInt32("Update\\InitialDelay"); return TimeSpan.FromSeconds(i > 0 ? i : 300); } }
		/// <summary>Abstand der Suchen.</summary>
		public static readonly TimeSpan LongIntervalTime = TimeSpan.FromDays(1);
		/// <summary>Abstand der Wiederholungen ohne Verbindung zum Webservice.</summary>
		public static readonly TimeSpan ShortIntervalTime = TimeSpan.FromHours(1);
		/// <summary>Wiederholungen ohne Verbindung, bevor wieder LongIntervalTime gilt.</summary>
		public const int MaxDailyRetries = 12;
		public static int DailyRetries { get; set; }
		public static Timer WebserviceQueryTimer { get; set; }
		/// <summary>Gefundene Updates: Instanz → Produkt → neue Version (null ohne Update).</summary>
		public static readonly Dictionary<string, Dictionary<string, string>> AvailableUpdates = new Dictionary<string, Dictionary<string, string>>();

		public static string WebserviceUser { get { return GetValue("WebserviceUser"); } }
		public static string WebservicePassword { get { return Strs.DecryptString(GetValue("WebservicePassword")); } }
		/// <summary>Grund, warum der Webservice nicht erreichbar ist.</summary>
		public static string ConnectionError { get; private set; }
	} // class WebserviceHelper

	#endregion
}
