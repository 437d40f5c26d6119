// Stand-in for msiexec, the Windows Installer program, for the one call that 002_Start makes:
// `msiexec /i "<package>" /qb` records the package's product (ProductCode, ProductName and
// ProductVersion of its Property table) as installed, in the uninstall entry of the registry
// where ProductInstallation.AllProducts finds it. It installs nothing else.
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
			key.SetValue("DisplayName", name);
			key.SetValue("DisplayVersion", version);
			key.SetValue("WindowsInstaller", 1);
		}
		return 0;
	}
}
