using System;
using System.Net;
using System.Threading;

namespace RaldaRix.Core.Net
{
	#region -- class ProxyWebClient ---------------------------------------------------

	/// <summary>
	/// WebClient whose address may carry the proxy to use: "address|proxy" (see AppendProxy).
	/// The address becomes the BaseAddress, so relative names can be downloaded.
	/// </summary>
	public class ProxyWebClient : WebClient
	{
		private const char cProxySep = '|';
		private const int ciRetries = 3;

		public ProxyWebClient(string sAddress)
		{
			string sProxy;
			BaseAddress = SplitProxy(sAddress, out sProxy);
			if (!String.IsNullOrEmpty(sProxy))
			{
				Uri uriProxy = new Uri(sProxy.Contains("://") ? sProxy : "http://" + sProxy);
				Proxy = new WebProxy(uriProxy.Host, uriProxy.Port) { UseDefaultCredentials = true };
			}
		} // ctor

		private static string SplitProxy(string sAddress, out string sProxy)
		{
			int iPos = sAddress.IndexOf(cProxySep);
			if (iPos == -1)
			{
				sProxy = null;
				return sAddress;
			}
			sProxy = sAddress.Substring(iPos + 1);
			return sAddress.Substring(0, iPos);
		} // func SplitProxy

		/// <summary>Attaches the proxy to the address; a proxy already attached is replaced.</summary>
		/// <param name="sProxy">Proxy as "host:port" or "http://host:port"; null or empty for none.</param>
		public static string AppendProxy(string sAddress, string sProxy)
		{
			string sOldProxy;
			sAddress = SplitProxy(sAddress, out sOldProxy);
			return String.IsNullOrEmpty(sProxy) ? sAddress : sAddress + cProxySep + sProxy;
		} // func AppendProxy

		/// <summary>Runs the action up to three times while it fails with a transport error (not for a server answer such as 404).</summary>
		public static void RetryLoop(Action action)
		{
			for (int iTry = 1; ; iTry++)
			{
				try
				{
					action();
					return;
				}
				catch (WebException e) when (iTry < ciRetries && e.Status != WebExceptionStatus.ProtocolError)
				{
					Thread.Sleep(iTry * 500);
				}
			}
		} // proc RetryLoop
	} // class ProxyWebClient

	#endregion
}
