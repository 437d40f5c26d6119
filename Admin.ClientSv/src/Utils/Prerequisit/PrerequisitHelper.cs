using System;
using Microsoft.Win32;

namespace Utils.Prerequisit
{
	#region -- class PrerequisitHelper ------------------------------------------------

	/// <summary>Voraussetzungen der Programme auf diesem Rechner.</summary>
	public static class PrerequisitHelper
	{
		/// <summary>Ist das .NET Framework 4 (Full) installiert (Eintrag seines Setups in HKLM)?</summary>
		public static bool IsFramework40Installed()
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", false))
				return key != null && Convert.ToInt32(key.GetValue("Install", 0)) == 1;
		} // func IsFramework40Installed
	} // class PrerequisitHelper

	#endregion
}
