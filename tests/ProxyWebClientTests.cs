/*
 * Checks ProxyWebClient against a one-shot proxy: a loopback TcpListener that records the request
 * line and answers with a fixed HTTP response. It also checks RetryLoop, which repeats the action
 * after ConnectFailure until it succeeds but throws a ProtocolError at once, after a single call.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using RaldaRix.Core.Net;
using Xunit;

namespace Tests
{
	public class ProxyWebClientTests
	{
		[Fact]
		public async Task DownloadsRelativeNamesThroughTheAttachedProxyAndRetriesTransportErrors()
		{
			// Port 0 lets the system choose a free port, which is read back from LocalEndpoint.
			var proxy = new TcpListener(IPAddress.Loopback, 0);
			proxy.Start();
			string proxyAddress = "127.0.0.1:" + ((IPEndPoint)proxy.LocalEndpoint).Port;
			Task<string> requestLine = Task.Run(() =>
			{
				using (TcpClient client = proxy.AcceptTcpClient())
				using (NetworkStream ns = client.GetStream())
				{
					// Through a proxy the request line carries the absolute URL, which the await
					// of requestLine compares.
					string line = new StreamReader(ns).ReadLine();
					byte[] answer = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 7\r\nConnection: close\r\n\r\nkatalog");
					ns.Write(answer, 0, answer.Length);
					return line;
				}
			});

			// Appending twice replaces the proxy instead of adding a second one.
			string address = ProxyWebClient.AppendProxy(ProxyWebClient.AppendProxy("http://updates.invalid/repo/", "http://other:1"), proxyAddress);
			// A null proxy removes the attached one and gives back the plain address.
			Assert.Equal("http://updates.invalid/repo/", ProxyWebClient.AppendProxy(address, null));
			using (var wc = new ProxyWebClient(address))
				Assert.Equal("katalog", wc.DownloadString("arcs"));
			Assert.Equal("GET http://updates.invalid/repo/arcs HTTP/1.1", await requestLine);
			proxy.Stop();

			int calls = 0;
			ProxyWebClient.RetryLoop(() => { if (++calls < 3) throw new WebException("weg", WebExceptionStatus.ConnectFailure); });
			Assert.Equal(3, calls);
			calls = 0;
			Assert.Throws<WebException>(() => ProxyWebClient.RetryLoop(() => { calls++; throw new WebException("404", WebExceptionStatus.ProtocolError); }));
			Assert.Equal(1, calls);
		}
	}
}
