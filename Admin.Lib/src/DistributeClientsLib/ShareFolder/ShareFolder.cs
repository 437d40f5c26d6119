using System;
using System.Management;

namespace DistributeClientsLib.ShareFolder
{
	#region -- class ShareFolder --------------------------------------------------------

	/// <summary>Freigaben von Verzeichnissen (WMI Win32_Share).</summary>
	public static class ShareFolder
	{
		/// <summary>Entfernt die Freigabe mit diesem Namen, falls es sie gibt.</summary>
		public static void RemoveShare(string sShareName)
		{
			using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\cimv2", "select * from Win32_Share where Name = '" + sShareName.Replace("\\", "\\\\").Replace("'", "\\'") + "'"))
			{
				foreach (ManagementObject share in searcher.Get())
				{
					uint r = (uint)share.InvokeMethod("Delete", null);
					if (r != 0)
						throw new InvalidOperationException(String.Format("Die Freigabe '{0}' konnte nicht entfernt werden (Fehler {1}).", sShareName, r));
				}
			}
		} // proc RemoveShare
	} // class ShareFolder

	#endregion
}
