// Stand-in for msiexec, the Windows Installer program, for the one call that Start makes:
// `msiexec /i "<package>" /qb` records the package's product (ProductCode, ProductName and
// ProductVersion of its Property table) as installed, in the uninstall entry of the registry
// where ProductInstallation.AllProducts finds it. The admin program's setup call adds properties:
// ADDLOCAL=Cron installs the feature Cron, the cron service DorleNo_Cron (Admin.Cron.exe in the admin
// program's folder, the folder of this program), and ADMINARGS="<arguments>" starts the admin program
// of that folder with these arguments when the install is done. It installs nothing else (no program
// files): a product already installed at the package's version is left as it is and nothing is started.
using System;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;

static class Program
{
	static int Main(string[] args)
	{
		if (args.Length < 2 || !args[0].Equals("/i", StringComparison.OrdinalIgnoreCase))
		{
			Console.Error.WriteLine("msiexec /i <package> [/qb]");
			return 1639; // ERROR_INVALID_COMMAND_LINE
		}
		string code, name, version;
		using (var db = new Database(args[1]))
		{
			code = (string)db.ExecuteScalar("SELECT `Value` FROM `Property` WHERE `Property` = 'ProductCode'");
			name = (string)db.ExecuteScalar("SELECT `Value` FROM `Property` WHERE `Property` = 'ProductName'");
			version = (string)db.ExecuteScalar("SELECT `Value` FROM `Property` WHERE `Property` = 'ProductVersion'");
		}
		if (code == null || name == null || version == null)
		{
			Console.Error.WriteLine("{0}: ProductCode, ProductName or ProductVersion missing", args[1]);
			return 1620; // ERROR_INSTALL_PACKAGE_INVALID
		}
		using (var key = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + code))
		{
			if (version.Equals(key.GetValue("DisplayVersion")))
				return 0; // this version is installed already: nothing to install, nothing to start
			key.SetValue("DisplayName", name);
			key.SetValue("DisplayVersion", version);
			key.SetValue("WindowsInstaller", 1);
		}
		string features = Property(args, "ADDLOCAL"), restart = Property(args, "ADMINARGS");
		string folder = AppDomain.CurrentDomain.BaseDirectory;
		if (features != null && Array.IndexOf(features.Split(','), "Cron") >= 0 && System.ServiceProcess.ServiceStore.Read("DorleNo_Cron") == null)
			System.ServiceProcess.ServiceStore.Create("DorleNo_Cron", "\"" + System.IO.Path.Combine(folder, "Admin.Cron.exe") + "\"", "lanvotro Dienst für periodische Aufgaben", (int)System.ServiceProcess.ServiceStartMode.Automatic, null, "LocalSystem");
		if (restart != null)
			System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(System.IO.Path.Combine(folder, "Admin.exe"), restart.Replace("\\", "\\\\")) { UseShellExecute = false }); // Mono splits with shell rules: keep the backslashes (vm\INSTANCE)
		return 0;
	}

	/// <summary>Value of a property NAME=value among the arguments (quotes doubled inside, as msiexec reads them).</summary>
	static string Property(string[] args, string name)
	{
		string a = Array.Find(args, c => c.StartsWith(name + "=", StringComparison.OrdinalIgnoreCase));
		return a == null ? null : a.Substring(name.Length + 1).Replace("\"\"", "\"");
	}
}
