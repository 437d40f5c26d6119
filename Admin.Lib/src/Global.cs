/*
 * Sets up the admin program's process-wide state. ArgInit registers the command-line switches, and
 * Init reads them, opens the package archive under a lock file, collects search paths, hooks
 * assembly resolution and loads each non-content "Adm.Plugin" archive item into the AppDomain. The
 * log file and the archive lock are static state: the log is created lazily, the lock is created
 * in Init, and Done releases both. CheckForNewVersion compares this assembly's file version with a
 * version from a package or from a database setting. It copies setup files from the archive or the
 * database into a setup directory, and on a newer version it starts msiexec and ends the program.
 */
namespace RaldaRix.Admin
{
	#region -- using ------------------------------------------------------------------

	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.SqlClient;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Management;
	using System.Reflection;
	using System.Security.Cryptography.X509Certificates;
	using System.Windows.Forms;
	using RaldaRix.Admin.Commands;
	using RaldaRix.Admin.Properties;
	using RaldaRix.Admin.UI;
	using RaldaRix.Core;
	using RaldaRix.Core.Data;
	using RaldaRix.Core.Stuff;
	using RaldaRix.Packages;

	#endregion
	/// <summary>
	/// Globale Programmhelferfunktionen
	/// </summary>
	[AppStaticProcs]
	public static class Global
	{
		#region -- class AdminLogFile -----------------------------------------------

		/// <summary>
		/// Log file for the admin tool; the base constructor gets the path from LogFileName plus
		/// two size values, 4 &lt;&lt; 20 (4,194,304) and 8 &lt;&lt; 20 (8,388,608), and lines are
		/// stamped with date and time.
		/// </summary>
		private sealed class AdminLogFile : LogFile
		{
			public AdminLogFile()
				: base(Global.LogFileName, 4 << 20, 8 << 20)
			{
				LineStyle = LogLineStyle.Date | LogLineStyle.Time;
			} // ctor

			protected override void OnTextWrite(string sText)
			{
				bool lPopColor = false;
				// Lines starting with "Run Script" are written in the Up color; the flag makes
				// finally pop only a color that was pushed, even when the base write throws.
				if (sText.StartsWith("Run Script"))
				{
					PushColor(LogColor.Up);
					lPopColor = true;
				}
				try
				{
					base.OnTextWrite(sText);
				}
				finally
				{
					if (lPopColor)
						PopColor();
				}
			} // proc OnTextWrite
		} // class AdminLogFile

		#endregion

		#region -- class ArchiveLock ------------------------------------------------

		/// <summary>
		/// Holds the archive open together with a stream on arc.mtx in the archive's parent
		/// directory. Opening an existing lock file with FileShare.None fails with an IOException
		/// while another process holds it, and that becomes the "already running" message. Also
		/// acts as the service provider handed to the archive.
		/// </summary>
		private class ArchiveLock : IServiceProvider, IDisposable
		{
			private Archive arc;
			private FileStream stmLock;

			public ArchiveLock()
			{
				DirectoryInfo di = new DirectoryInfo(Path.Combine(ArchivePath, ".."));
				if (!di.Exists)
					di.Create();

				FileInfo fi = new FileInfo(Path.Combine(di.FullName, "arc.mtx"));
				if (fi.Exists)
				{
					try
					{ stmLock = new FileStream(fi.FullName, FileMode.Open, FileAccess.Read, FileShare.None); }
					catch (IOException e)
					{
						throw new ApplicationException("Das Programm ivoris®\uFE0F Administrator wird bereits ausgeführt." + Environment.NewLine + "Es kann nur einmal gestartet werden.", e);
					}
				}
				else
					stmLock = fi.Create();

				// If opening with certificate verification fails, the error is logged and the
				// archive is reopened with FilterSignature | Create; an exception from this second
				// open reaches Init's handlers.
				try
				{ arc = Archive.Open(this, Global.ArchivePath, ArchiveOpenFlag.VerfiyCertificate | ArchiveOpenFlag.ValidAndOpen); }
				catch (Exception e)
				{
					Global.Log.PushColor(LogColor.Error).WriteLine("Archive beschädigt!").WriteLine().WriteLine(e.GetMessageString()).PopColor();
					arc = Archive.Open(this, Global.ArchivePath, ArchiveOpenFlag.FilterSignature | ArchiveOpenFlag.Create);
				}

				// Zertifikate hinterlegen
				arc.SetCertificates(
					new X509Certificate2(Resources.pkRaldaRix),
					new X509Certificate2(Resources.pkCK),
					new X509Certificate2(Resources.pkPU),
					new X509Certificate2(Resources.pkDMSnet),
					new X509Certificate2(Resources.pkRaldaRixLic)
				);
			} // ctor

			/// <summary>
			/// Releases the archive before the lock stream, so the lock is still held while the
			/// archive is freed.
			/// </summary>
			private void Dispose(bool lDisposing)
			{
				if (lDisposing)
				{
					Procs.FreeAndNil(ref arc);
					Procs.FreeAndNil(ref stmLock);
				}
			} // proc Dispose

			public void Dispose()
			{
				Dispose(true);
			} // proc Dispose

			/// <summary>
			/// Requests for ILogger get Global.Log; any other type goes to the current wizard if
			/// there is one, otherwise null.
			/// </summary>
			public object GetService(Type serviceType)
			{
				if (serviceType == typeof(ILogger))
					return Global.Log;
				else
				{
					IServiceProvider w = Wizard.CurrentWizard;
					if (w != null)
						return w.GetService(serviceType);
					else
						return null;
				}
			} // func GetService

			public Archive Arc { get { return arc; } }
		} // class ArchiveLock

		#endregion

		#region -- abstract class SetupItem -----------------------------------------
		
		/// <summary>
		/// One file to place in the setup directory: CopySetupDirectory uses Name as the target
		/// file name, Size for the progress total and CopyTo to write the content.
		/// </summary>
		private abstract class SetupItem
		{
			public abstract void CopyTo(RaldaRix.Packages.Archive.ProgressBar progressBar, Stream dst);
			public abstract string Name { get; }
			public abstract long Size { get; }
		}

		#endregion

		#region -- class DbSetupItem ------------------------------------------------

		private class DbSetupItem : SetupItem
		{
			private DBCon oCon;
			private string sFileName;
			private long iSize;

			public DbSetupItem(DBCon oCon, string sFileName, long iSize)
			{
				this.oCon = oCon;
				this.sFileName = sFileName;
				this.iSize = iSize;
			} // ctor

			/// <summary>
			/// Loads the stored file from the database and copies it in 4096-byte blocks;
			/// progressBar is not used here.
			/// </summary>
			public override void CopyTo(RaldaRix.Packages.Archive.ProgressBar progressBar, Stream dst)
			{
				using (Stream stream = CoreDB.FileLoad(oCon, sFileName))
					Procs.CopyStream(stream, dst, stream.Length, 4096);
			} // proc CopyTo

			public override string Name
			{
				get
				{
					return Path.GetFileName(sFileName);
				}
			} // prop Name

			public override long Size { get { return iSize; } }
		} // class DbSetupItem

		#endregion

		#region -- class ArcSetupItem -----------------------------------------------

		private class ArcSetupItem : SetupItem
		{
			private PackageItem oItem;

			public ArcSetupItem(PackageItem oItem)
			{
				this.oItem = oItem;
			} // ctor

			public override void CopyTo(RaldaRix.Packages.Archive.ProgressBar progressBar, Stream dst)
			{
				// Reads the whole item into memory, passing the progress bar to the read, then
				// writes it in one call.
				byte[] r = oItem.Data.ReadToArray(progressBar, true);
				dst.Write(r, 0, r.Length);
			} // proc CopyTo

			public override string Name
			{
				get
				{
					return Path.GetFileName(oItem.FileName);
				}
			} // prop Name

			/// <summary>
			/// Reports the unpacked size, which is what CopyTo writes.
			/// </summary>
			public override long Size { get { return oItem.Data.SizeUnpacked; } }
		} // class ArcSetupItem

		#endregion

		#region -- Arguments --------------------------------------------------------

		/// <summary>
		/// Registers the switch names that Init queries; "search" is registered with 1, -1 where
		/// every other switch uses 0, 0, and some switches also get a one-letter alias.
		/// </summary>
		public static void ArgInit()
		{
			ArgParser.Add("expert", 0, 0, 'e');
			ArgParser.Add("quiet", 0, 0, 'q');
			ArgParser.Add("usebeta", 0, 0, 'b');
			ArgParser.Add("usetest", 0, 0);
			ArgParser.Add("search", 1, -1);
			ArgParser.Add("internal", 0, 0, 'i');
			ArgParser.Add("installNoLicenseCheck", 0, 0);
			ArgParser.Add("nobackup", 0, 0);
		} // proc ArgInit

		#endregion

		#region -- Properties -------------------------------------------------------

		public static bool IsExpertMode { get { return lExpertMode; } set { lExpertMode = value; } }
		public static bool IsQuietMode { get { return lQuiet; } }
		public static string UseOnlineTag { get { return sUseOnlineTag; } }
		public static bool IsIntern { get { return lIntern; } }
		/// <summary>
		/// Ends in a directory separator; ArchiveLock combines it with ".." to place the lock file
		/// in the parent directory.
		/// </summary>
		public static string ArchivePath { get { return Path.Combine(AppEnv.CommonApplicationData.FullName, @"Data\Arc\"); } }

		/// <summary>
		/// Reads through oArc, so it fails until Init has created the lock and again after Done.
		/// </summary>
		public static Archive Archive { get { return oArc.Arc; } }
		public static string[] SearchPaths { get { return asSearchPaths; } }

		public static string LogFileName 
		{
			get 
			{
				if (sLogFileName == null)
					sLogFileName = Path.Combine(AppEnv.UserPathLocal.FullName, "Admin.log");
				return sLogFileName;
			}
		} // prop LogFileName

		public static LogFile Log
		{
			get
			{
				if (logFile == null)
					logFile = new AdminLogFile();
				return logFile;
			}
		} // prop Log

		#endregion

		public static void Init()
		{
			lExpertMode = ArgParser.ExistsValue("expert");
			lQuiet = ArgParser.ExistsValue("quiet");

			// If both usebeta and usetest are given, "test" wins because it is checked second;
			// with neither, the tag stays "release".
			if (ArgParser.ExistsValue("usebeta"))
				sUseOnlineTag = "beta";
			if (ArgParser.ExistsValue("usetest"))
				sUseOnlineTag = "test";

			lIntern = ArgParser.ExistsValue("internal");

			// Öffne das Archiv
			try
			{
				// Lade das Archiv
				oArc = new ArchiveLock();

				// Suchpfade
				List<string> searchPaths = new List<string>();
				// Each "search" occurrence may carry several parameters; all are trimmed and
				// flattened into one array.
				foreach (ArgumentValue arg in ArgParser.GetValues("search"))
				{
					foreach (string sParam in arg.Params)
						searchPaths.Add(sParam.Trim());
				}
				asSearchPaths = searchPaths.ToArray();

				// Registered before the plugin assemblies are loaded from byte arrays, so their
				// references can be resolved against assemblies already in the domain.
				AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

				// Extract shared admin component from the arc
				foreach (Package cur in Archive.Packages)
				{
					foreach (PackageItem cur2 in cur.Items)
					{
						// Type is compared case-insensitively; a .pdb item with the same ID is
						// loaded alongside when present, otherwise the image is loaded without
						// symbols.
						if (!cur2.Content && String.Compare(cur2.Type, "Adm.Plugin", true)==0)
						{
							PackageItem pdb = cur.Items.Find(Path.ChangeExtension(cur2.ID, ".pdb"));
							byte[] pdbImg = pdb == null ? null : pdb.Data.ReadToArray();
							byte[] imgData = cur2.Data.ReadToArray();
							System.Reflection.Assembly.Load(imgData, pdbImg);
						}
					}
				}
			}
			catch(ApplicationException e)
			{
				// ApplicationException, such as the lock's "already running" error, shows only its
				// message and exits with code 2; any other exception shows the full exception and
				// exits with 1.
				ZENVEVO.Controls.PUExceptionBox.Show(e.Message);
				Environment.Exit(2); // Anwendung kann nicht gestartet werden
			}
			catch (Exception e)
			{
				ZENVEVO.Controls.PUExceptionBox.Show(e);
				Environment.Exit(1); // Generischer Fehler
			}
		} // proc Init

		/// <summary>
		/// The log is released before the archive; a later access to Log creates a new log file.
		/// </summary>
		public static void Done()
		{
			Procs.FreeAndNil(ref logFile);
			Procs.FreeAndNil(ref oArc);
		} // proc Done

		private static bool IsNewAdminVersion(string versionToCompare, out Version currentVersion)
		{
			AssemblyFileVersionAttribute afvAttribute = (AssemblyFileVersionAttribute)Attribute.GetCustomAttribute(typeof(Global).Assembly, typeof(AssemblyFileVersionAttribute));
			currentVersion = new Version(afvAttribute.Version);
			return (currentVersion < new Version(versionToCompare));
		} //proc IsNewAdminVersion

		/// <summary>
		/// Deletes any existing setup directory recursively, then writes all items flat into it by
		/// file name; sp is not used.
		/// </summary>
		private static void CopySetupDirectory(IServiceProvider sp, List<SetupItem> oItems)
		{
			// Altes Verzeichnis löschen
			DirectoryInfo diSetup = CK.Admin.Utils.LanvoTroHelper.GetSetupDirectory();
			if(diSetup.Exists)
				diSetup.Delete(true);

			// Berechne die Gesamtgröße der Dateien
			int iSize = oItems.Sum(oCur => (int)oCur.Size);

			// Kopiere die CAB-Dateien
			using (RaldaRix.Packages.Archive.ProgressBar progressBar = new RaldaRix.Packages.Archive.ProgressBar("", "Lade Administrator Setup...", iSize))
			{
				// Copy-Routine
				System.Action<SetupItem> copyItem = (SetupItem oCur) => {
					// Create truncates an existing file, so two items with the same Name leave
					// only the later one.
					FileInfo fi = new FileInfo(Path.Combine(diSetup.FullName, oCur.Name));
					if (!fi.Directory.Exists) fi.Directory.Create();
					using (FileStream dst = fi.Create())
					{
						oCur.CopyTo(progressBar, dst);
					}
				};

				oItems.ForEach(copyItem);
			}
		} // proc CopySetupDirectory

		public static void CheckForNewVersion(CollectPackagesTask oTask, bool lForceCopy)
		{
			// Without the module package the method only logs and returns; nothing is copied or
			// installed.
			Package pkgModule=oTask.FindByProductID(CoreDB.guidModule); // Lanvotro modul
			if (pkgModule == null)
			{
				oTask.Log.WriteLine("Keine lanvotro Mix-Dateien vorhanden.");
				return;
			}

			Version oldVersion = new Version();
			// oldVersion receives this assembly's version; the package version is the candidate.
			bool lNewVersion = IsNewAdminVersion(pkgModule.Version.ToString(), out oldVersion);
			oTask.Log.WriteLine("Alte lanvotro-Version: {0}", oldVersion);
			oTask.Log.WriteLine("Neue lanvotro-Version: {0}", pkgModule.Version.ToString());
			oTask.Log.WriteLine("Neue Version installieren: {0}", lNewVersion);

			// Kopiere die Setup-Daten
			if (lForceCopy || lNewVersion)
			{
				// Erstelle die Setup-Informationen
				List<SetupItem> items = new List<SetupItem>(from a in pkgModule.Items where a.Content && a.Type=="setup" select (SetupItem)new ArcSetupItem(a));
				// Only items marked as content with Type exactly "setup" (case-sensitive here) are
				// copied.
				CopySetupDirectory(oTask.ServiceProvider, items);
			}

			// AskAndInvokeSetup starts the setup and ends the program.
			if (lNewVersion)
				AskAndInvokeSetup(pkgModule.Version.ToString());
		} // proc CheckForNewVersion

		public static void CheckForNewVersion(IServiceProvider sp, DBCon oCon, bool lForceCopy)
		{
			try
			{
				string sSoftware = CoreDB.GetConfigStr(oCon, "AdminVersion");
				if (String.IsNullOrEmpty(sSoftware))
					sSoftware="0.0.0.0";

				// Lade die neuste Version
				Version oldVersion = new Version();
				bool lNewVersion = IsNewAdminVersion(sSoftware, out oldVersion);

				// Kopiere die Setup-Daten
				if (lForceCopy || lNewVersion)
				{
					// Erstelle die Setup-Informationen
					List<SetupItem> items = new List<SetupItem>();
					// Each row of the directory listing supplies the "File" and "Size" columns.
					string sSearchPath=CoreDB.ModulExtraPath(oCon, CoreDB.guidModule, "setup");
					foreach (DataRow cur in CoreDB.DirectoryList(oCon, sSearchPath).Rows)
						items.Add(new DbSetupItem(oCon, Path.Combine(sSearchPath, (string)cur["File"]), (long)cur["Size"]));
					CopySetupDirectory(sp, items);
				}

				if (lNewVersion)
					AskAndInvokeSetup(sSoftware);
			}
			catch (SqlException e)
			{
				// SQL errors are wrapped and rethrown when copying was forced, otherwise only
				// logged; other exception types pass through unchanged.
				if (lForceCopy)
					throw new Exception("Kopieren der Setup-Dateien fehlgeschlagen.", e);
				else
					Log.PushColor(LogColor.Error).WriteLine(e.GetMessageString()).PopColor();
			}
		} // proc CheckForNewVersion

		/// <summary>
		/// versionString is not used; setup starts without additional parameters.
		/// </summary>
		private static void AskAndInvokeSetup(string versionString)
		{
			InvokeSetup(null);
		} // proc AskAndInvokeSetup

		/// <summary>
		/// Builds the msiexec arguments from sAdditionalParameters and
		/// CommandLoop.PrepareRestart(true), starts it through the shell, then calls
		/// CommandLoop.Exit.
		/// </summary>
		public static void InvokeSetup(string sAdditionalParameters)
		{
			ProcessStartInfo pi = new ProcessStartInfo(CK.Admin.Utils.LanvoTroHelper.GetMsiExec());
			pi.Arguments = CK.Admin.Utils.LanvoTroHelper.GetMsiUpdateCommandLine(sAdditionalParameters, CommandLoop.PrepareRestart(true));
			pi.UseShellExecute = true;

			Log.WriteLine("Setup: {0} {1}", pi.FileName, pi.Arguments);

			// Starte das msi
			Process.Start(pi);

			// Schließe dieses Programm
			CommandLoop.Exit();
		} // proc InvokeSetup

		private static bool lExpertMode = false;
		private static bool lQuiet = false;
		/// <summary>
		/// Stays "release" unless Init finds usebeta or usetest.
		/// </summary>
		private static string sUseOnlineTag = "release";
		private static bool lIntern = false;
		private static AdminLogFile logFile = null;

		private static ArchiveLock oArc = null;

		private static List<string> lstResolveDirs = new List<string>();
		private static string[] asSearchPaths = null;
		private static string sLogFileName = null;

		#region -- Assembly Resolution ----------------------------------------------

		/// <summary>
		/// Returns an already loaded assembly with the exact full name first; otherwise the last
		/// one found with the same simple name, ignoring version; then &lt;Name&gt;.dll from
		/// lstResolveDirs; null lets the load fail normally.
		/// </summary>
		private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
		{
			AssemblyName requested = new AssemblyName(args.Name);
			Assembly tempAssem = null;
			foreach (Assembly assem in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (assem.FullName == requested.FullName)
					return assem;

				if (assem.GetName().Name == requested.Name)
					tempAssem = assem;
			}

			if (tempAssem!=null)
				return tempAssem;

			// Versuch es über die angegebenen Ressource-Pfade
			foreach (string sDir in lstResolveDirs)
			{
				string sPath=Path.Combine(sDir, requested.Name + ".dll");
				if (File.Exists(sPath))
					return Assembly.LoadFile(sPath);
			}

			return null;
		} // func CurrentDomain_AssemblyResolve

		#endregion

		#region -- Instanz Multiinstallation ----------------------------------------

		/// <summary>
		/// Checks three control sets and returns true on the first one with pending renames;
		/// registry errors count as none pending.
		/// </summary>
		public static bool HasPendingRenameOperations()
		{
			try
			{
				if (HasPendingRenameOperations("CurrentControlSet"))
					return true;
				
				if (HasPendingRenameOperations("CurrentControlSet001"))
					return true;
				
				if (HasPendingRenameOperations("CurrentControlSet002"))
					return true;
			}
			catch (Exception)
			{
			}
			return false;
		} // func HasPendingRenameOperations

		private static bool HasPendingRenameOperations(string set)
		{
			try
			{
				// A present PendingFileRenameOperations value means Windows has file renames
				// queued for the next restart.
				using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(String.Format(@"SYSTEM\{0}\Control\Session Manager", set), false))
					if (key != null && key.GetValue("PendingFileRenameOperations") != null)
						return true;
			}
			catch (Exception)
			{
			}
			return false;
		} // func HasPendingRenameOperations

		#endregion

		public const string StdInstanceName = "CKTWHEALTH";
	} // class Global
}
