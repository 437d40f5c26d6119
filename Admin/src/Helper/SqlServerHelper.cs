/*
 * Installs or upgrades a SQL Server instance by running its setup program with command lines built
 * here. UnpackSetupArchiv copies a package's archive into a temp folder and extracts it into its
 * SQL subfolder. InstallSQLServer and UpgradeSQLServer then run SQL\setup.exe from that same
 * folder, so unpacking must come first and use the same temp path. Every run goes through
 * StartProcess, which logs the command with the password masked and streams redirected output to
 * the log and the progress bar. A nonzero exit code becomes a WizardException whose text comes
 * from TranslateSqlServerErrorCode.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.IO;
using System.Net;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;

using RaldaRix.Core;
using RaldaRix.Core.Stuff;
using RaldaRix.Packages;
using RaldaRix.Admin.UI;

namespace RaldaRix.Admin.Helper
{
	internal class SqlServerHelper
	{
		/// <summary>
		/// Maps a setup exit code to a localized message, most of them prefixed with the general
		/// cannot-install text. Codes not listed return an empty string, which callers treat as an
		/// unknown error.
		/// </summary>
		public static String TranslateSqlServerErrorCode(uint dwExitCode)
		{
			String sErrorCodeMsg = Properties.Resources.CannotInstallSQLServer;

			// This check runs before the table, so any code whose low 16 bits equal 3010 (0x0BC2)
			// means restart required, whatever the high bits hold.
			if ((dwExitCode & 0xFFFF) == 3010)
				return Properties.Resources.RestartRequired;

			switch (dwExitCode)
			{
				case 0x0084C408: return sErrorCodeMsg + Properties.Resources.NoDotNetFramework;
				case 0x84C40010: return Properties.Resources.NoWindowsInstaller;
				case 0x84BE0007: return sErrorCodeMsg + Properties.Resources.NoRights;
				case 0x84BE0003: return sErrorCodeMsg + Properties.Resources.NoWMIService;
				case 0x84BE01FF: return sErrorCodeMsg + Properties.Resources.NoRegistryKeys;
				case 0x84BE0009: return sErrorCodeMsg + Properties.Resources.TooLongPaths;
				case 0x84BE020D: return sErrorCodeMsg + Properties.Resources.SqlSevenInstalled;
				case 0x84BE0004: return sErrorCodeMsg + Properties.Resources.PerformanceindikatorenNotConsistend;
				case 0x84BE01FA: return sErrorCodeMsg + Properties.Resources.SQLCTPInstalled;
				case 0x84BE0201: return sErrorCodeMsg + Properties.Resources.SQLOnDomainController;
				case 0x84BE0213: return sErrorCodeMsg + Properties.Resources.SystemArchitecture;
				case 0x84BE0249: return sErrorCodeMsg + Properties.Resources.FATFileSystem;
				case 0x84B30001: return sErrorCodeMsg + Properties.Resources.XMLParser;
				case 0x84BE0EC2: return sErrorCodeMsg + Properties.Resources.RestartBeforeInstall;
				case 0x84B40000: return sErrorCodeMsg + Properties.Resources.DomainControllerError;
				case 0x84BE0001: return sErrorCodeMsg + Properties.Resources.WrongSystemRequirements;
				case 0x84C40034: return sErrorCodeMsg + Properties.Resources.WrongSystemRequirements;
				case 0x84C4000E: return sErrorCodeMsg + Properties.Resources.WrongLanguageSettingsForUpgrade;
			}
			return String.Empty;
		} // func TranslateSqlServerErrorCode

		/// <summary>Entpackt die SQL-Installationsdateien</summary>
		/// <param name="tempPath"></param>
		/// <param name="oItem"></param>
		/// <param name="log"></param>
		public static void UnpackSetupArchiv(string tempPath, PackageItem oItem, LogFile log)
		{
			// speicher auf der Festplatte
			String sSetupTemp = Path.Combine(tempPath, oItem.FileName);
			// The packed data is copied to disk with a 1 MiB buffer, and the using blocks close
			// the file before it is executed below.
			log.WriteLine("Kopiere Datei: {0}", sSetupTemp);
			using (Stream source = oItem.Data.OpenRead())
			using (Stream destination = new FileStream(sSetupTemp, FileMode.Create))
			{
				Procs.CopyStream(source, destination, oItem.Data.SizeUnpacked, 1024 * 1024);
			}

			// Entpacke Datei
			String sSetupPath = Path.Combine(tempPath, "SQL");
			log.WriteLine("Entpacke Datei: {0} --> {1}", sSetupTemp, sSetupPath);
			// Runs without output redirection or a progress bar, so only the exit code is checked.
			// The result lands in tempPath\SQL, where the install and upgrade methods look for
			// setup.exe.
			var iRet = StartProcess(new ProcessStartInfo {FileName = sSetupTemp, Arguments = "/q /x:\"" + sSetupPath + "\""}, null, log);

			if (iRet != 0) // Return Code 0 ist in der SQLSERVER Doku angegeben
			{
				throw new WizardException("Fehler beim Entpacken der Dateien.\nFehler: {0}", iRet);
			}
		} // proc UnpackSetupArchiv

		/// <summary>
		/// Runs the process to completion and returns its exit code; the caller's info decides
		/// whether output is read.
		/// </summary>
		public static int StartProcess(ProcessStartInfo info, ProgressBarProxy progressBarProxy, LogFile log)
		{
			int iRet = -1;
			String sLine;

			using (Process p = new Process())
			{
				string args = info.Arguments;
				if(!string.IsNullOrEmpty(args))
				{
					// Only the logged copy of the arguments is masked: the text after the first
					// "PWD=", up to the next " /" or the end, becomes *****. For example,
					// /SAPWD="x" /SQLSVCACCOUNT=... is logged as /SAPWD=***** /SQLSVCACCOUNT=....
					// The process itself still receives info.Arguments unchanged.
					int iPos = args.IndexOf("PWD=");
					if (iPos >= 0)
					{
						iPos += 4;
						int iEnd = args.IndexOf(" /", iPos);
						if (iEnd == -1)
							iEnd = args.Length;
						args = args.Substring(0, iPos) + "*****" + args.Substring(iEnd);
					}
				}

				p.StartInfo = info;
				log.WriteLine("Starte:    {0}", p.StartInfo.FileName);
				log.WriteLine("Parameter: {0}", args);
				p.Start();
				if (p.StartInfo.RedirectStandardOutput)
				{
					try
					{
						log.PushColor(LogColor.TYPE_METHOD);

						// Output is read to the end before WaitForExit so the child cannot block
						// on a full output pipe. The finally block pops the log color even if
						// reading throws.
						while ((sLine = p.StandardOutput.ReadLine()) != null)
						{
							// This exact line is dropped entirely. Lines starting with "--" are
							// logged but do not replace the status text.
							if (sLine != "Sco: Attempting to replace property in string")
							{
								log.WriteLine(sLine);

								if (progressBarProxy != null && !sLine.StartsWith("--"))
									progressBarProxy.StatusText = sLine;
							}
						}
					}
					finally
					{
						log.PopColor();
					}
				}

				p.WaitForExit();
				iRet = p.ExitCode;
				log.WriteLine("Rückgabewert: {0}", iRet);
				p.Close();
			}

			return iRet;
		} // proc StartProcess

		public static void InstallSQLServer(ProgressBarProxy progressBarProxy, LogFile log, bool lUseLocalSystem, string instanceName,
			string installDir, string sharedDir, string dataDir, string tempDir)
		{
            // A machine found to be a domain controller always gets LocalSystem; otherwise the
            // service runs as NetworkService.
            if (!lUseLocalSystem)
				lUseLocalSystem = IsDomainController();

			SecurityIdentifier SID = new SecurityIdentifier(lUseLocalSystem ? WellKnownSidType.LocalSystemSid : WellKnownSidType.NetworkServiceSid, null); // machine related sid
			// Translating the well-known SID yields the account name as this Windows installation
			// spells it, which is then passed quoted to /SQLSVCACCOUNT.
			NTAccount acc = (NTAccount)SID.Translate(typeof(NTAccount));

			StringBuilder sb = new StringBuilder("/Q ");
			sb.Append("/INDICATEPROGRESS=True ");
			sb.Append("/ACTION=Install ");
			sb.Append("/FEATURES=SQL ");
			sb.Append("/INSTANCENAME=").Append(QuoteArgument(instanceName)).Append(' ');
			sb.AppendFormat("/BROWSERSVCStartupType=\"Automatic\" ");
			sb.Append("/SECURITYMODE=SQL ");
			// The sa password is read encrypted from application settings, then decrypted and
			// quoted here.
			sb.Append("/SAPWD=").Append(QuoteArgument(Strs.DecryptString(AppEnv.Data.Values.GetString("CreateInstance\\Password")))).Append(' ');
			sb.Append("/SQLSVCACCOUNT=\"").Append(acc.Value).Append("\" ");
			sb.Append("/SQLSVCStartuptype=\"Automatic\" ");
			sb.Append("/ADDCURRENTUSERASSQLADMIN ");
			sb.Append("/IACCEPTSQLSERVERLICENSETERMS ");
			sb.Append("/UpdateEnabled=True ");

			// Each optional directory is added only when given. One trailing backslash is removed
			// because a backslash before the closing quote would escape that quote.
			if (!String.IsNullOrEmpty(installDir))
				sb.Append("/INSTANCEDIR=\"").Append(ExcludeTrailingBackslash(installDir)).Append("\" ");

			if (!String.IsNullOrEmpty(sharedDir))
				sb.Append("/INSTALLSHAREDDIR=\"").Append(ExcludeTrailingBackslash(sharedDir)).Append("\" ");

			if (!String.IsNullOrEmpty(dataDir))
				sb.Append("/INSTALLSQLDATADIR=\"").Append(ExcludeTrailingBackslash(dataDir)).Append("\" ");

			// The OEM code page matches console output, so setup messages keep their characters in
			// the log and the status bar.
			int iRet = StartProcess(new ProcessStartInfo(Path.Combine(tempDir, @"SQL\setup.exe"), sb.ToString()) {
				RedirectStandardOutput = true,
				StandardOutputEncoding = Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.OEMCodePage),
				UseShellExecute = false,
				CreateNoWindow = true,
			}, progressBarProxy, log);

			if (iRet != 0) // Return Code 0 ist in der SQLSERVER Doku angegeben
			{
				String sLogText = TranslateSqlServerErrorCode((uint) iRet);
				// Unlisted codes get a generic message that shows the code as eight hex digits.
				if (String.IsNullOrEmpty(sLogText))
					throw new WizardException("Installation des SQL-Servers ist fehlgeschlagen.\nFehler: 0x{0:X8} - Unbekannter Fehler. Weitere Informationen in der MSDN.", (uint)iRet);
				throw new WizardException("{0} (0x{1:X8})", sLogText, iRet);
			}
		} // proc InstallSQLServer

		private static bool IsDomainController(IPHostEntry ipMachine, Domain domain)
		{
			IPHostEntry ipDomainController;

			// Compares host names resolved through DNS, so a controller counts as this machine
			// when both resolve to the same name.
			foreach (DomainController dc in domain.DomainControllers)
			{
				ipDomainController = Dns.GetHostEntry(dc.IPAddress);
				if (ipMachine.HostName == ipDomainController.HostName)
					return true;
			}

			return false;
		} // func IsDomainController

		/// <summary>
		/// Checks the computer's own domain first, then every domain in the forest. A machine
		/// outside any domain raises ActiveDirectoryObjectNotFoundException and counts as not a
		/// controller. Any other failure counts as a controller, which makes InstallSQLServer use
		/// LocalSystem.
		/// </summary>
		private static bool IsDomainController()
		{
			try
			{
				var ipMachine = Dns.GetHostEntry(Environment.MachineName);
				using (var domain = Domain.GetComputerDomain())
				{
					if (IsDomainController(ipMachine, domain))
						return true;
				}

				using (Forest forest = Forest.GetCurrentForest())
				{
					foreach (Domain domain in forest.Domains)
					{
						if (IsDomainController(ipMachine, domain))
							return true;
					}
				}

				return false;
			}
			catch (ActiveDirectoryObjectNotFoundException)
			{
				return false;
			}
			catch (Exception)
			{
				return true;
			}
		} // func IsDomainController

		private static String ExcludeTrailingBackslash(String sDirectory)
		{
			if (sDirectory.EndsWith("\\"))
				return sDirectory.Substring(0, sDirectory.Length - 1);

			return sDirectory;
		} // func ExcludeTrailingBackslash

		private static String QuoteArgument(String sValue)
		{
			// Applies Windows command-line quoting: backslashes before a quote are doubled and the
			// quote is escaped, then trailing backslashes are doubled so the closing quote
			// survives. ab"c gives "ab\"c", dir\ gives "dir\\", and null gives "".
			var sEscaped = Regex.Replace(sValue ?? String.Empty, @"(\\*)""", @"$1$1\""");
			return "\"" + Regex.Replace(sEscaped, @"(\\+)$", "$1$1") + "\"";
		} // func QuoteArgument

		public static void UpgradeSQLServer(ProgressBarProxy bar, LogFile log, string instanceName, string tempDir)
		{
			StringBuilder sb = new StringBuilder("/Q ");
			sb.Append("/INDICATEPROGRESS=True ");
			sb.Append("/ACTION=Upgrade ");
			// The instance name is passed as both the name and the ID, so an upgrade only matches
			// an instance whose ID equals its name.
			sb.AppendFormat("/INSTANCENAME={0} ", QuoteArgument(instanceName));
			sb.AppendFormat("/INSTANCEID={0} ", QuoteArgument(instanceName));
			sb.Append("/IACCEPTSQLSERVERLICENSETERMS ");
			sb.Append("/UpdateEnabled=True ");

			int iRet = StartProcess(new ProcessStartInfo(Path.Combine(tempDir, @"SQL\setup.exe"), sb.ToString()) {
				RedirectStandardOutput = true,
				StandardOutputEncoding = Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.OEMCodePage),
				UseShellExecute = false,
				CreateNoWindow = true,
			}, bar, log);

			if (iRet != 0) // Return Code 0 ist in der SQLSERVER Doku angegeben
			{
				String sLogText = TranslateSqlServerErrorCode((uint) iRet);
				if (String.IsNullOrEmpty(sLogText))
					throw new WizardException("Installation des SQL-Servers ist fehlgeschlagen.\nFehler: 0x{0:X8} - Unbekannter Fehler. Weitere Informationen in der MSDN.", (uint)iRet);

				throw new WizardException("{0} (0x{1:X8})", sLogText, iRet);
			}
		} // proc UpgradeSQLServer
	} // class SqlServerHelper
}
