/*
 * Gathers installable package archives from local drives, configured folders, web catalogues and
 * an update webservice, then keeps only the newest package of each name for a wizard step. Init
 * must run first: it resolves the server instance named by DataSource, runs the collectors, and
 * then reduces the packages. Every collector appends the archives it opens to one shared list.
 * Callers then choose packages through UpdatePackage. Execute passes the packages whose Remove
 * property is set, plus the chosen ones, to the global archive, writes it and raises
 * PackagesUpdated. Dispose releases every collected archive.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;

using Microsoft.Win32;

using RaldaRix.Admin.UI;
using RaldaRix.Admin.Instance;

using RaldaRix.Core;
using RaldaRix.Core.Stuff;
using RaldaRix.Core.Data;
using RaldaRix.Core.Net;
using RaldaRix.Packages;

namespace RaldaRix.Admin.Commands
{
	#region CollectPackagesTask

	public class CollectPackagesTask : Task, ITaskInit, IDisposable
	{
		/// <summary>
		/// Backing delegate for PackagesUpdated; it stays null until someone subscribes, so Execute
		/// checks it before invoking.
		/// </summary>
		private EventHandler m_oPackagesUpdated = null;

		/// <summary>
		/// Instance stays null until Init; the lists start empty so that Dispose and the Find
		/// methods work even if Init never ran.
		/// </summary>
		public CollectPackagesTask(string dataSource, bool updateOnly)
		{
			DataSource = dataSource;
			UpdateOnly = updateOnly;
			this.Instance = null;
			this.AvailableArchives = new List<Archive>();
			this.AvailablePackages = new List<Package>();
			this.PackagesToUpdate = new List<Package>();
		}

		#region -- Properties -------------------------------------------------------------

		/// <summary>
		/// When true, the webservice release query is limited to core products instead of all
		/// customer products.
		/// </summary>
		public bool UpdateOnly { get; set; }

		/// <summary>
		/// Passed to Wizard.GetInstance in Init to pick the server instance whose connection the
		/// webservice collectors query.
		/// </summary>
		public String DataSource { get; set; }

		private ServerInstance Instance { get; set; }

		/// <summary>
		/// Every archive that opened successfully, from any source; this task owns them and
		/// disposes them in Dispose.
		/// </summary>
		private List<Archive> AvailableArchives { get; set; }
		/// <summary>
		/// Holds at most one package per name, the newest by CompareTo; Execute sets it to null,
		/// after which FindByName searches Global.Archive instead.
		/// </summary>
		private List<Package> AvailablePackages { get; set; }
		/// <summary>
		/// Packages chosen through UpdatePackage; Execute merges them into the install list.
		/// </summary>
		private List<Package> PackagesToUpdate { get; set; }

		public event EventHandler PackagesUpdated
		{
			add { this.m_oPackagesUpdated += value; }
			remove { this.m_oPackagesUpdated -= value; }
		} // event EventHandler PackagesUpdated

		/// <summary>
		/// Returns the live list rather than a copy, and null once Execute has run.
		/// </summary>
		public List<Package> Packages => AvailablePackages;

		public override string Name => "Installationsquellen überprüfen und laden";

		#endregion

		/// <summary>
		/// Disposes from the front and removes each entry, so a second call finds an empty list and
		/// does nothing.
		/// </summary>
		public void Dispose()
		{
			while (AvailableArchives.Count > 0)
			{
				AvailableArchives[0].Dispose();
				AvailableArchives.RemoveAt(0);
			}
		}

		/// <summary>
		/// Order matters: the collectors need Instance for their database queries, and
		/// SearchNewestPackages must come last because it reads the archives they added.
		/// </summary>
		public void Init() // wird beim Ausführen des Wizards ausgefuhert
		{
			this.Instance = Wizard.GetInstance(ServiceProvider, this.DataSource, ServerReadState.Connection | ServerReadState.OwnConnection, false);
			CollectLocal();
			CollectWeb();
			CollectWebservice();
			SearchNewestPackages();
			Global.CheckForNewVersion(this, false);
		}

		/// <summary>
		/// Local files from all three sources go into one list, where CollectPath drops repeated
		/// paths, before any of them is opened.
		/// </summary>
		private void CollectLocal()
		{
			List<FileInfo> mixFiles = new List<FileInfo>();
			CollectLocalDrives(mixFiles);
			CollectSearchPaths(mixFiles);
			CollectCommandlineSearchPaths(mixFiles);
			ValidateMixFiles(mixFiles);
		} // proc CollectLocal

		/// <summary>
		/// Certificates from the global archive are set on each archive before its packages are
		/// read and merged by name.
		/// </summary>
		private void SearchNewestPackages()
		{
			Log.WriteLine(Properties.Resources.SearchNewestPackages);
			foreach (Archive arc in AvailableArchives)
			{
				arc.SetCertificates(Global.Archive.Certificates);
				foreach (Package pkg in arc.Packages)
					AddPackageToList(pkg);
			}
			Log.WriteLine(Properties.Resources.ArchiveCount, AvailableArchives.Count);
			Log.WriteLine(Properties.Resources.PackageCount, AvailablePackages.Count);
		} // proc SearchNewestPackages

		#region -- CollectWeb ---------------------------------------------------------

		private void CollectWeb()
		{
			if (AppEnv.Data.Values.GetBool("Update\\WebAccess"))
			{
				Log.WriteLine("-- Internet - Dateisystem");
				string strProxy = null;

				strProxy = Utils.Webservice.WebserviceHelper.GetClientProxyAsString(false);
				if (!string.IsNullOrEmpty(strProxy))
					Log.WriteLine("-- Verwendung eines Proxy: " + strProxy);

				string[] sources = AppEnv.Data.Values.GetString("Update\\WebSources").Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
				using (ProgressBarProxy bar = CreateProgressBar("Suche Internetquellen..."))
				{
					// mit web repository arbeiten
					foreach (string sSource in sources)
					{
						// Each source must be an absolute URI, because its host is shown in the
						// progress status.
						Uri uri = new Uri(sSource);
						bar.StatusText = string.Format("Suche auf '{0}'...", uri.Host);

						// Proxy (Ticket #2439) hier auf true gesetzt damit der anWindowsProxy für alle setzen kann.
						CollectWebFileSystem(bar, sSource, Utils.Webservice.WebserviceHelper.GetClientProxyAsString(true));
					} // foreach sSource
				}
			} // if UpdateWeb
		} // proc CollectWeb

		private void CollectWebFileSystem(ProgressBarProxy progressBar, string source, string proxy)
		{
			if (String.IsNullOrEmpty(source))
				return;

			// A trailing slash lets the catalogue names and relative paths below be appended to
			// the source.
			if (source.StartsWith("http://"))
			{
				// own web format
				if (!source.EndsWith("/"))
					source += '/';

				string content = null;
				using (ProxyWebClient wc = new ProxyWebClient(ProxyWebClient.AppendProxy(source, proxy)))
				{
					// read the catalogue for archives
					try
					{
						// The "arcs" catalogue has one "path;name" entry per line, and empty lines
						// or lines starting with '#' are skipped. Each path is visited recursively
						// relative to the source.
						ProxyWebClient.RetryLoop(() =>
							{
								content = wc.DownloadString("arcs");
							});

						// create file list
						List<KeyValuePair<String, String>> arcPaths = new List<KeyValuePair<string, string>>();
						string sTmp = String.Empty;
						using (StringReader sr = new StringReader(content))
						{
							while ((sTmp = sr.ReadLine()) != null) // Data1=Online/Test/Data1.pmx;Data1
							{
								sTmp = sTmp.Trim();
								if (sTmp.Length > 0 && sTmp[0] != '#')
								{
									// A line without ';' makes arrTmp[1] throw
									// IndexOutOfRangeException, which the catch below handles the
									// same way as an unreachable catalogue.
									String[] arrTmp = sTmp.Split(';'); // 0=Data1=Online/Test/Data1.pmx 1=Data1
									arcPaths.Add(new KeyValuePair<string, string>(arrTmp[0], arrTmp[1]));
								}
							}
						}
						foreach (KeyValuePair<String, String> kv in arcPaths)
						{
							Log.WriteLine("Durchsuche Archiv {0}", kv.Value);
							CollectWebFileSystem(progressBar, source + kv.Key, proxy);
						}
					}
					catch (Exception e) when (e is WebException || e is IndexOutOfRangeException)
					{
						// Fallback listing: from the "content" file, only lines whose second field
						// equals Global.UseOnlineTag count, and only the first of them is used.
						// With tag X, the line "Data1.pmx;X" leads to source + "Data1.pmx".
						try
						{
							ProxyWebClient.RetryLoop(() =>
								{
									// Data1.pmx at least it is assumed that there is an archive ...
									content = wc.DownloadString("content");
								});

							// Create file list
							IEnumerable<string> contentList = Regex.Split(content, "\r\n").Select(l => new { l, split = l.Trim().Split(';') }).Where(a => a.l.Trim().Length > 0 && !a.l.Trim().StartsWith("#") && a.split[1] == Global.UseOnlineTag).Select(a => a.split[0]);
							if (contentList.Any())
							{
								// The recursive call applies the same catalogue handling to the
								// chosen archive path.
								string arcPath = ProxyWebClient.AppendProxy(source + contentList.First(), proxy);
								CollectWebFileSystem(progressBar, arcPath, proxy);
							}
						}
						catch (Exception) { } // ignore error
					}
				} // using wc

				// If there is no content of a web source there is a try to load the source as archive file.
				if (content == null)
				{
					CollectWebDirect(source.TrimEnd('/'), proxy); // the source without the '/' appended above
				}
			}
			else
			{
				CollectWebDirect(source, proxy);
			}
		} // proc CollectWebFileSystem

		/// <summary>
		/// Open failures are logged rather than thrown, so one unreachable archive does not stop
		/// the other sources.
		/// </summary>
		private void CollectWebDirect(String source, String proxy)
		{
			source = ProxyWebClient.AppendProxy(source, proxy);
			try
			{
				AvailableArchives.Add(Archive.Open(this, source, ArchiveOpenFlag.ReadOnly | ArchiveOpenFlag.Online));
			}
			catch (Exception e)
			{
				Log.WriteLine("Fehler beim Öffnen des Webarchivs {0} - {1}", source, e.Message);
				Log.WriteLine(e.GetMessageString());
			}
		} // proc CollectWebDirect

		#endregion

		#region -- CollectWebservice --------------------------------------------------

		#region -- CollectWebservice --------------------------------------------------

		/// <summary>
		/// Also gated by Update\WebAccess. It collects the module update, the optional distribution
		/// and database-server updates, per-product updates, and finally the release list chosen by
		/// UpdateOnly.
		/// </summary>
		private void CollectWebservice()
		{
			if (AppEnv.Data.Values.GetBool("Update\\WebAccess"))
			{
				Log.WriteLine("-- Internet - Webservice");

				if (Onlinedienste.Update.v1.Client.Client.ProxyAddress != null)
					Log.WriteLine("-- Verwendung eines Proxy: " + Onlinedienste.Update.v1.Client.Client.ProxyAddress.AbsoluteUri);

				// Without a connection it only logs the reason, and no webservice archives are
				// added.
				if (Utils.Webservice.WebserviceHelper.HasInternetConnection)
				{
					using (CreateProgressBar("Suche Internetquellen..."))
					{
						try
						{

							bool ivorisInstalled = Utils.Webservice.WebserviceHelper.ModulInstalled(this.Instance.Connection, CoreDB.guidIvoris.ToString("D"));

							bool distributeClientModulInstalled = Utils.Webservice.WebserviceHelper.ModulInstalled(this.Instance.Connection, CoreDB.guidDistributeClients.ToString("D"));

							String customerID = String.Empty;
							String licenseHolder = String.Empty;
							// Customer ID and license holder are read once from the module
							// identified by CoreDB.guidIvoris. If that module is absent they stay
							// empty, and CollectWebserviceProducts reads them per module instead.
							if (ivorisInstalled)
							{
								Utils.Webservice.WebserviceHelper.GetInstanceLicense(this.Instance.Connection, CoreDB.guidIvoris, ref customerID, ref licenseHolder);
							}

							CollectWebservicePU(this.Instance.Connection, customerID);
							if (distributeClientModulInstalled)
								CollectWebserviceForDC(this.Instance.Connection, customerID);
							CollectWebserviceForMSSQL(this.Instance.Connection, customerID);

							CollectWebserviceProducts(this.Instance.Connection, ivorisInstalled, customerID, licenseHolder);

							Onlinedienste.Update.v1.Model.GetUpdateResultCollection getReleaseCollection;
							// Both release queries use the customer ID gathered above, which may
							// be empty.
							if (UpdateOnly)
							{
								// Nur den die Kernkomponenten (Core-Produkte) laden.
								Log.WriteLine("Laden der Releaseversionen der Kernkomponenten");
								getReleaseCollection = Onlinedienste.Update.v1.Client.Client.GetCustomerCoreProductsReleases(customerID, Utils.Webservice.WebserviceHelper.WebserviceUser, Utils.Webservice.WebserviceHelper.WebservicePassword);
							}
							else
							{
								// Alle Produkte laden
								Log.WriteLine("Laden der Releaseversionen aller Produkte");
								getReleaseCollection = Onlinedienste.Update.v1.Client.Client.GetCustomerProductsReleases(customerID, Utils.Webservice.WebserviceHelper.WebserviceUser, Utils.Webservice.WebserviceHelper.WebservicePassword);
							}


							foreach (Onlinedienste.Update.v1.Model.GetUpdateResult item in getReleaseCollection)
							{
								// Problem mit dem proxy, darum auf Netzwerkproxy setzen (Windows und nicht LAN-Einstellungen)
								CollectWebDirect(item.DownloadAddress, Utils.Webservice.WebserviceHelper.GetClientProxyAsString(true));
							}
						}
						catch (Exception e)
						{
							// Any exception from the steps above lands here, including non-web
							// ones the helper collectors do not catch. It falls back to the core
							// release list, which needs no customer data.
							Log.WriteLine(e.ToString());
							CollectWebserviceForInstall();
						}
					} // using CreateProgressBar
				}
				else
				{
					Log.WriteLine("Keine Internetverbindung zum Webservice.");
					Log.WriteLine(Utils.Webservice.WebserviceHelper.ConnectionError);
				}

			}
		} // proc CollectWebservice


		/// <summary>
		/// Sends the version stored as the 'Version' extended property of the Module database. A
		/// WebException is logged and no archive is added; other exceptions reach
		/// CollectWebservice's handler.
		/// </summary>
		private void CollectWebservicePU(DBCon connection, string pvLizenzData)
		{
			Log.WriteLine(String.Format("Suche nach Update für: {0}", CoreDB.guidModule.ToString("B")));
			object versionFromDB = connection.ExecuteScalarCommand("select value from Module.sys.extended_properties where name = 'Version'");
			Onlinedienste.Update.v1.Model.GetUpdateResult updateResult = null;
			try
			{
				updateResult = Onlinedienste.Update.v1.Client.Client.GetManualUpdate(CoreDB.guidModule.ToString("B"), versionFromDB.ToString(), pvLizenzData, Utils.Webservice.WebserviceHelper.WebserviceUser, Utils.Webservice.WebserviceHelper.WebservicePassword);
			}
			catch (System.Net.WebException e)
			{
				// Text extracted from the server's error response is preferred, with the full
				// exception as the fallback.
				string strExceptionMessage = Utils.Webservice.WebserviceHelper.ExtractExceptionResponses(e);
				if (!string.IsNullOrEmpty(strExceptionMessage))
					Log.WriteLine(strExceptionMessage);
				else
					Log.WriteLine(e.ToString());
			}

			if (updateResult != null)
				CollectWebDirect(updateResult.DownloadAddress, Utils.Webservice.WebserviceHelper.GetClientProxyAsString(true));

		} // proc CollectWebservicePU





		/// <summary>
		/// Walks the active modules. Children of the CoreDB.guidIvoris module are skipped, because
		/// the request for that module includes its child products.
		/// </summary>
		private void CollectWebserviceProducts(DBCon connection, bool ivorisInstalled, string customerID, string licenseHolder)
		{
			DataTable modTable = Utils.Webservice.WebserviceHelper.ModulList(connection, true); /* 2. Parameter nur die aktiven Module holen */
			foreach (DataRow r in modTable.Rows)
			{
				string strID = new Guid(r["ID"].ToString()).ToString("B");
				string strParentID = new Guid(r["ParentID"].ToString()).ToString("B");
				string strVersion = r["Version"].ToString().Trim();

				// Fresh copies for every row keep a license read for one module from carrying over
				// to the next. A row whose ParentID is guidIvoris but whose ID differs is skipped,
				// while the row where ID and ParentID are both guidIvoris is processed.
				string strLicenseHolder = licenseHolder;
				string strCustomerID = customerID;
				/* Nur die Produkte verarbeiten, welche nicht untereinander abhängig sind */
				if (!strParentID.Equals(strID) && new Guid(strParentID) == CoreDB.guidIvoris)
					continue;

				// Each module's own license is looked up only when the guidIvoris module is
				// absent; otherwise the shared values are used.
				if (!ivorisInstalled)
					Utils.Webservice.WebserviceHelper.GetInstanceLicense(connection, new Guid(strID), ref strCustomerID, ref strLicenseHolder);
				
				Log.WriteLine("Suche nach Update für: " + strID);
				try
				{
					if (CoreDB.guidIvoris.Equals(new Guid(strID)))
					{
						Onlinedienste.Update.v1.Model.GetUpdateResultCollection results = Onlinedienste.Update.v1.Client.Client.GetManualUpdateWithChildProducts(strID, strVersion, strCustomerID, Utils.Webservice.WebserviceHelper.WebserviceUser, Utils.Webservice.WebserviceHelper.WebservicePassword);
						if(results != null)
							foreach (Onlinedienste.Update.v1.Model.GetUpdateResult result in results)
							{
								// Problem mit dem proxy, darum auf Netzwerkproxy setzen (Windows und nicht LAN-Einstellungen)
								CollectWebDirect(result.DownloadAddress, Utils.Webservice.WebserviceHelper.GetClientProxyAsString(true));
							}
					}
					else
					{
						Onlinedienste.Update.v1.Model.GetUpdateResult updateResult = Onlinedienste.Update.v1.Client.Client.GetManualUpdate(strID, strVersion, strCustomerID, Utils.Webservice.WebserviceHelper.WebserviceUser, Utils.Webservice.WebserviceHelper.WebservicePassword);
						if (updateResult != null)
							CollectWebDirect(updateResult.DownloadAddress, Utils.Webservice.WebserviceHelper.GetClientProxyAsString(true));
					}
				}
				// Ticket #2335
				catch (System.Net.WebException e)
				{
					// The error is logged and the loop goes on with the next module.
					string strExceptionMessage = Utils.Webservice.WebserviceHelper.ExtractExceptionResponses(e);
					if (!string.IsNullOrEmpty(strExceptionMessage))
						Log.WriteLine(strExceptionMessage);
					else
						Log.WriteLine(e.ToString());
				}
			}
		} // proc CollectWebserviceProducts

		/// <summary>
		/// Called only when the distribution module is installed. It follows the same pattern as
		/// CollectWebservicePU, but reads the version from the DistributeClients database and asks
		/// for the automated update.
		/// </summary>
		private void CollectWebserviceForDC(DBCon connection, string pvLizenzData)
		{
			Log.WriteLine("Suche nach Update für: {3DE74ADF-3B11-4A77-A0E0-1C2132DD7E35}");
			object versionFromDB = connection.ExecuteScalarCommand("select value from DistributeClients.sys.extended_properties where name = 'Version'");
			Onlinedienste.Update.v1.Model.GetUpdateResult updateResult = null;
			try
			{
				updateResult = Onlinedienste.Update.v1.Client.Client.GetAutomatedUpdate("{3DE74ADF-3B11-4A77-A0E0-1C2132DD7E35}", versionFromDB.ToString(), pvLizenzData, Utils.Webservice.WebserviceHelper.WebserviceUser, Utils.Webservice.WebserviceHelper.WebservicePassword);
			}
			catch (System.Net.WebException e)
			{
				string strExceptionMessage = Utils.Webservice.WebserviceHelper.ExtractExceptionResponses(e);
				if (!string.IsNullOrEmpty(strExceptionMessage))
					Log.WriteLine(strExceptionMessage);
				else
					Log.WriteLine(e.ToString());
			}

			if (updateResult != null)
				CollectWebDirect(updateResult.DownloadAddress, Utils.Webservice.WebserviceHelper.GetClientProxyAsString(true));

		} // proc CollectWebserviceForDC


		/// <summary>
		/// Reached only from CollectWebservice's catch. It asks for core product releases without
		/// any customer or license data.
		/// </summary>
		private void CollectWebserviceForInstall()
		{
			Log.WriteLine("Suche nach Paketen für Installation");
			// Updates für die Kernkomponenten auf den Webserver holen (Wenn keine Instanz/Datenbank gefunden wurde.
			try
			{
				Onlinedienste.Update.v1.Model.GetUpdateResultCollection getReleaseCollection = Onlinedienste.Update.v1.Client.Client.GetCoreProductsReleases(Utils.Webservice.WebserviceHelper.WebserviceUser, Utils.Webservice.WebserviceHelper.WebservicePassword);
				foreach (Onlinedienste.Update.v1.Model.GetUpdateResult item in getReleaseCollection)
				{
					CollectWebDirect(item.DownloadAddress, Utils.Webservice.WebserviceHelper.GetClientProxyAsString(true));
				}
			}
			catch (System.Net.WebException e)
			{
				string strExceptionMessage = Utils.Webservice.WebserviceHelper.ExtractExceptionResponses(e);
				if (!string.IsNullOrEmpty(strExceptionMessage))
					Log.WriteLine(strExceptionMessage);
				else
					Log.WriteLine(e.ToString());
			}
		} // proc CollectWebserviceForInstall

		/// <summary>
		/// The server's ProductVersion is sent as the version. A null or non-string result skips
		/// the request entirely.
		/// </summary>
		private void CollectWebserviceForMSSQL(DBCon connection, string pvLizenzData)
		{
			Log.WriteLine("Suche nach Update für: {00000000-0000-0000-0000-000000000000}");
			string versionFromMSSQL = connection.ExecuteScalarCommand("select SERVERPROPERTY('ProductVersion')") as string;
			if (!string.IsNullOrEmpty(versionFromMSSQL))
			{
				Onlinedienste.Update.v1.Model.GetUpdateResult updateResult = null;
				try
				{
					updateResult = Onlinedienste.Update.v1.Client.Client.GetAutomatedUpdate("{00000000-0000-0000-0000-000000000000}", versionFromMSSQL, pvLizenzData, Utils.Webservice.WebserviceHelper.WebserviceUser, Utils.Webservice.WebserviceHelper.WebservicePassword);
				}
				catch (System.Net.WebException e)
				{
					string strExceptionMessage = Utils.Webservice.WebserviceHelper.ExtractExceptionResponses(e);
					if (!string.IsNullOrEmpty(strExceptionMessage))
						Log.WriteLine(strExceptionMessage);
					else
						Log.WriteLine(e.ToString());
				}

				if (updateResult != null)
					CollectWebDirect(updateResult.DownloadAddress, Utils.Webservice.WebserviceHelper.GetClientProxyAsString(true));
			}
		} // proc CollectWebserviceForMSSQL

		#endregion

		#endregion

		/// <summary>
		/// Opens every collected file as an optional read-only archive. On success it records a
		/// validation stamp in the application data.
		/// </summary>
		private void ValidateMixFiles(List<FileInfo> mixFiles)
		{
			// With fewer than four files the bar gets -1 for both bounds and is never stepped;
			// with three files, for example, Step is not called.
			bool notShowProgressbarIfFewsFiles = mixFiles.Count < 4;
			using (ProgressBarProxy bar = CreateProgressBar("Suche Mix-Dateien...", notShowProgressbarIfFewsFiles ? -1 : 0, notShowProgressbarIfFewsFiles ? -1 : mixFiles.Count))
			{
				foreach (FileInfo fileInfo in mixFiles)
				{
					bar.StatusText = fileInfo.FullName + "...";
					Log.WriteLine("Open Archive: {0}", fileInfo.FullName);
					try
					{
						// Checked before opening, but only written after a successful open. A
						// stamp that is still current is not refreshed, so it ages out after eight
						// hours and is then rewritten.
						bool freshValidate = (!HasValidated(fileInfo));
						AvailableArchives.Add(Archive.Open(ServiceProvider, fileInfo.FullName, ArchiveOpenFlag.ReadOnly | ArchiveOpenFlag.Optional));
						if (freshValidate)
						{
							AddValidateStamp(fileInfo);
						}
					}
					catch (Exception e)
					{
						Log.PushColor(LogColor.Red).Write("   Fehler: ").WriteLine(e.Message).PopColor();
						// A failure on a CD-ROM drive aborts the wizard with a WizardException. On
						// other drives the file is logged and skipped.
						DriveInfo driveInfo = new DriveInfo(Path.GetPathRoot(fileInfo.FullName));
						if (driveInfo.DriveType == DriveType.CDRom)
						{
							throw new WizardException("Fehler beim Überprüfen der Datei \"{0}\": {1}\n\nBitte überprüfen Sie die angegebenen Quellen.", fileInfo.FullName, e.Message);
						}
					}
					if (!notShowProgressbarIfFewsFiles)
						bar.Step(1);
				}
			}
		} // proc ValidateMixFiles

		private void CollectCommandlineSearchPaths(List<FileInfo> mixFiles)
		{
			foreach (string path in Global.SearchPaths)
				CollectPath(path, mixFiles);
		} // proc CollectCommandlineSearchPaths

		private void CollectSearchPaths(List<FileInfo> mixFiles)
		{
			AppDataSectionDef def = AppEnv.Data.Sections["Update\\Path"].Def;
			foreach (AppDataSectionInstance s in AppEnv.Data.Sections["Update"].Sections)
			{
				// Only enabled, non-default subsections of Update whose definition is that of
				// Update\Path are searched, using their "value" as the folder.
				if (s.Def == def && !s.IsDefault && s.Values.GetBool("enabled"))
				{
					CollectPath(s.Values.GetString("value"), mixFiles);
					Log.WriteLine();
				}
			}
		} // proc CollectSearchPaths

		/// <summary>
		/// Only ready removable and CD-ROM drives are searched, in their root and in a Data folder
		/// below it.
		/// </summary>
		private void CollectLocalDrives(List<FileInfo> mixFiles)
		{
			foreach (DriveInfo di in DriveInfo.GetDrives())
				if (di.IsReady)
				{
					if (di.DriveType == DriveType.Removable || di.DriveType == DriveType.CDRom)
					{
						// Search for data
						CollectPath(di.RootDirectory.FullName, mixFiles);
						CollectPath(Path.Combine(di.RootDirectory.FullName, "Data"), mixFiles);
						Log.WriteLine();
					}
				}
		} // proc CollectLocalDrives

		/// <summary>
		/// Adds the *.mix files of the folder itself, not its subfolders. An unreadable or missing
		/// folder is logged and skipped.
		/// </summary>
		private void CollectPath(string path, List<FileInfo> mixFiles)
		{
			Log.PushColor(RaldaRix.Core.Stuff.LogColor.Cyan).WriteLine(path).PopColor();

			// Enumerate all mix files
			FileInfo[] files = null;
			try
			{
				DirectoryInfo di = new DirectoryInfo(path);
				files = di.GetFiles("*.mix", SearchOption.TopDirectoryOnly);
			}
			catch (Exception e)
			{
				Log.PushColor(RaldaRix.Core.Stuff.LogColor.Red).WriteLine("  " + e.Message).PopColor();
				return;
			}

			if (files.Length == 0)
			{
				Log.PushColor(RaldaRix.Core.Stuff.LogColor.Yellow).WriteLine("  Nichts gefunden...").PopColor();
				return;
			}

			// Add the file to the mixFiles list
			foreach (FileInfo file in files)
			{
				// Duplicates are detected by full path with a case-sensitive comparison, so the
				// same file found through two sources is opened once.
				if (!mixFiles.Exists(delegate (FileInfo fileInfo) { return String.Compare(file.FullName, fileInfo.FullName) == 0; }))
				{
					mixFiles.Add(file);
					Log.PushColor(RaldaRix.Core.Stuff.LogColor.Yellow).WriteLine("  " + file.FullName).PopColor();
				}
			}
		} // proc CollectPath

		/// <summary>
		/// Keeps the newer of two same-named packages. If p sorts below package by CompareTo, p is
		/// replaced; an equal or older package is ignored.
		/// </summary>
		private void AddPackageToList(Package package)
		{
			Package p = FindByName(package.Name);
			if (p == null || p.CompareTo(package) < 0)
			{
				if (p != null)
					this.AvailablePackages.Remove(p);
				this.AvailablePackages.Add(package);
			}
		} // proc AddPackageToList

		#region -- AvailableArchives
		/// <summary>
		/// Cache entries are subsections with numeric names, matched by Path without regard to
		/// case. A new entry is named one above the highest number, so entries "1" and "3" lead to
		/// "4"; entries with non-numeric names are ignored.
		/// </summary>
		private RaldaRix.Core.Data.AppDataSectionInstance GetValidateSectionFor(string fileName, bool canCreate)
		{
			RaldaRix.Core.Data.AppDataSectionInstance sectionMixes =
				RaldaRix.Core.AppEnv.Data.Sections["ValidateCache"];

			int iSectionCount = 0;
			foreach (RaldaRix.Core.Data.AppDataSectionInstance section in sectionMixes.Sections)
			{
				if (section.IsDefault)
					continue;
				int i;
				if (int.TryParse(section.Name, out i))
				{
					if (String.Compare((string)section.Values["Path"], fileName, true) == 0)
						return section;

					if (i > iSectionCount)
						iSectionCount = i;
				}
			} // foreach Section

			// Füge die Datei der Liste hinzu.
			if (canCreate)
			{
				RaldaRix.Core.Data.AppDataSectionInstance newSection = sectionMixes.Sections["mix"].Add((iSectionCount + 1).ToString());
				newSection.Values["Path"] = fileName;
				return newSection;
			}
			else
				return null;
		}

		/// <summary>
		/// A cached stamp counts only if size and last write time still match and it is at most
		/// eight hours old. A stamp nine hours old returns false.
		/// </summary>
		private bool HasValidated(FileInfo fileInfo)
		{
			RaldaRix.Core.Data.AppDataSectionInstance section = GetValidateSectionFor(fileInfo.FullName, false);

			// If not in list return false
			if (section == null)
				return false;

			// Wen die Datei abweicht oder die Prüfung verfallen ist (8 Stunden), gebe false zurück.
			if (
			 (fileInfo.Length != section.Values.GetInt64("Size")) ||
			 (fileInfo.LastWriteTimeUtc != (DateTime)section.Values["LastWrite"]) ||
			 (DateTime.UtcNow.Subtract((DateTime)section.Values["Stamp"]).TotalHours > 8d)
			 )
			{
				return false;
			}
			else
				return true;
		}

		/// <summary>
		/// Creates the cache entry if needed and overwrites its stamp, last write time and size,
		/// which HasValidated compares later.
		/// </summary>
		private void AddValidateStamp(FileInfo fileInfo)
		{
			RaldaRix.Core.Data.AppDataSectionInstance section = GetValidateSectionFor(fileInfo.FullName, true);

			section.Values["Stamp"] = DateTime.UtcNow;
			section.Values["LastWrite"] = fileInfo.LastWriteTimeUtc;
			section.Values["Size"] = fileInfo.Length;
		}
		#endregion

		#region -- Execute ------------------------------------------------------------

		/// <summary>
		/// Builds the install list from the packages whose Remove property is set, then adds the
		/// chosen packages not already in it.
		/// </summary>
		public override void Execute()
		{
			List<Package> packagesToInstall = new List<Package>();
			foreach (Package pkg in AvailablePackages)
				if (pkg.Remove)
					packagesToInstall.Add(pkg);
			foreach (Package pkg in PackagesToUpdate)
			{
				if (packagesToInstall.IndexOf(pkg) == -1)
					packagesToInstall.Add(pkg);
			}
			// After this, FindByName and FindByProductID rely on Global.Archive alone, and
			// UpdatePackage must no longer be called.
			AvailablePackages = null;
			PackagesToUpdate = null;

			// Löse Installation aus (Es darf aber noch nicht geschlossen werden)
			Global.Archive.Update(packagesToInstall.ToArray(), false, true);

			using (ProgressBarProxy bar = CreateProgressBar("Lade Dateien..."))
			{
				System.Threading.Thread.Sleep(1000);
				// The global archive is written while the progress bar is shown, and subscribers
				// are notified only after the write returns.
				Global.Archive.Write();
			}
			if (this.m_oPackagesUpdated != null)
				this.m_oPackagesUpdated(this, EventArgs.Empty);
		} // proc Execute

		#region -- FindByName, FindByProductId, UpdatePackage -------------------------

		/// <summary>
		/// Name comparison ignores case. Before Execute the collected packages are searched,
		/// afterwards the global archive.
		/// </summary>
		public Package FindByName(String sName)
		{
			if (AvailablePackages != null)
			{
				return AvailablePackages.Find(delegate (Package package)
				{
					return (String.Compare(sName, package.Name, true) == 0);
				});
			}
			else
				return Global.Archive.Packages[sName, false];
		} // proc FindByName

		/// <summary>
		/// Returns the highest version by CompareTo across the collected packages and the global
		/// archive together, or null if neither holds the product.
		/// </summary>
		public Package FindByProductID(Guid guidProductID)
		{
			Package rtn = null;

			if (this.AvailablePackages != null)
			{
				foreach (Package pkg in AvailablePackages)
				{
					if (pkg.ProductID == guidProductID)
					{
						if (rtn == null)
							rtn = pkg;
						else if (rtn.CompareTo(pkg) < 0)
							rtn = pkg;
					}
				}
			}

			foreach (Package pkg in Global.Archive.Packages)
			{
				if (pkg.ProductID == guidProductID)
				{
					if (rtn == null)
						rtn = pkg;
					else if (rtn.CompareTo(pkg) < 0)
						rtn = pkg;
				}
			}
			return rtn;
		} // proc FindByProductID

		/// <summary>
		/// Only packages from the collected list are accepted, and each is added once; anything
		/// else is ignored.
		/// </summary>
		public void UpdatePackage(Package oPkg)
		{
			if (PackagesToUpdate.IndexOf(oPkg) == -1)
			{
				if (AvailablePackages.IndexOf(oPkg) >= 0)
					PackagesToUpdate.Add(oPkg);
			}
		} // proc UpdatePackage

		#endregion

		#endregion
	} // class Task

	#endregion
}
