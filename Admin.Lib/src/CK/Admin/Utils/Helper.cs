using System;
using System.IO;
using RaldaRix.Core.Stuff;

namespace CK.Admin.Utils
{
	#region -- class Helper -------------------------------------------------------------

	public static class Helper
	{
		/// <summary>Schreibt den Stream (bis zum Ende) in die Datei, legt das Verzeichnis an und schließt den Stream.</summary>
		public static void CopyStreamToFile(Stream src, string sFileName)
		{
			using (src)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(sFileName)));
				using (FileStream dst = new FileStream(sFileName, FileMode.Create, FileAccess.Write))
					Procs.CopyStream(src, dst, 81920);
			}
		} // proc CopyStreamToFile

		/// <summary>Liegt der Pfad im Netz: ein UNC-Pfad (\\server\freigabe) oder auf einem verbundenen Netzlaufwerk.</summary>
		public static bool PathIsNetworkPath(string sPath)
		{
			if (sPath.StartsWith(@"\\"))
				return true;
			string sRoot = Path.GetPathRoot(sPath);
			return !String.IsNullOrEmpty(sRoot) && new DriveInfo(sRoot).DriveType == DriveType.Network;
		} // func PathIsNetworkPath
	} // class Helper

	#endregion

	#region -- class LanvoTroHelper -----------------------------------------------------

	/// <summary>Setup des Administrators (setup.msi im Setup-Verzeichnis, msiexec).</summary>
	public static class LanvoTroHelper
	{
		/// <summary>Verzeichnis, in das die Setup-Dateien kopiert werden.</summary>
		public static DirectoryInfo GetSetupDirectory()
		{
			return new DirectoryInfo(Path.Combine(Path.GetTempPath(), "lanvotro", "Setup"));
		} // func GetSetupDirectory

		public static string GetMsiExec()
		{
			return "msiexec";
		} // func GetMsiExec

		/// <summary>Befehlszeile für msiexec: setup.msi aus dem Setup-Verzeichnis, mit Zusatzparametern und der Befehlszeile, mit der der Administrator danach startet.</summary>
		public static string GetMsiUpdateCommandLine(string sAdditionalParameters, string sRestartArguments)
		{
			string s = String.Format("/i \"{0}\" /qb", Path.Combine(GetSetupDirectory().FullName, "setup.msi"));
			if (!String.IsNullOrEmpty(sAdditionalParameters))
				s += " " + sAdditionalParameters;
			if (!String.IsNullOrEmpty(sRestartArguments))
				s += " ADMINARGS=\"" + sRestartArguments.Trim().Replace("\"", "\"\"") + "\"";
			return s;
		} // func GetMsiUpdateCommandLine
	} // class LanvoTroHelper

	#endregion
}
