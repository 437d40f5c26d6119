using System;
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;

namespace RaldaRix.Admin.Client
{
	#region -- class PortHolder -------------------------------------------------------

	/// <summary>
	/// Wählt einen freien Port auf 127.0.0.1 und trägt ihn als Wert port unter
	/// UpdateService.StateRegKey ein, wo das StartCenter ihn liest; Dispose trägt ihn aus.
	/// </summary>
	internal sealed class PortHolder : IDisposable
	{
		public PortHolder()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();

			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(UpdateService.StateRegKey))
				key.SetValue("port", Port, RegistryValueKind.DWord);
		} // ctor

		public void Dispose()
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(UpdateService.StateRegKey, true))
			{
				if (key != null)
					key.DeleteValue("port", false);
			}
		} // proc Dispose

		public int Port { get; private set; }
	} // class PortHolder

	#endregion
}
