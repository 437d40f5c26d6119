// Stand-in for ProductInstallation of the Windows Installer classes (Microsoft.Deployment.WindowsInstaller.dll),
// with the members that Start calls. The installed products are read from the registry, from the
// uninstall entries that an install writes (the msiexec stand-in writes them, flagged WindowsInstaller=1).
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Microsoft.Deployment.WindowsInstaller
{
	public class ProductInstallation
	{
		private const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";

		private ProductInstallation(string name, string version)
		{
			AdvertisedProductName = name;
			Version v;
			ProductVersion = Version.TryParse(version, out v) ? v : null;
		}

		public string AdvertisedProductName { get; }
		public Version ProductVersion { get; }

		public static IEnumerable<ProductInstallation> AllProducts
		{
			get
			{
				using (var uninstall = Registry.LocalMachine.OpenSubKey(UninstallKey, false))
				{
					if (uninstall == null)
						yield break;
					foreach (var code in uninstall.GetSubKeyNames())
						using (var key = uninstall.OpenSubKey(code, false))
						{
							if (key != null && Equals(key.GetValue("WindowsInstaller"), 1))
								yield return new ProductInstallation((string)key.GetValue("DisplayName") ?? "", (string)key.GetValue("DisplayVersion"));
						}
				}
			}
		}
	}
}
