/*
 * Tests the static update web service client against LocalHttpServer, an HttpListener on a
 * loopback port that answers each request with the next queued status and JSON body and records
 * the path and body it received. A test points Client.BaseAddress at the server, queues one answer
 * per call in call order, makes the calls and then checks both the deserialized results and the
 * recorded requests. Because BaseAddress is static, every test sets it before its first call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Onlinedienste.Update.v1.Client;
using Xunit;

namespace Tests
{
	/// <summary>Answers each request with the next queued status and body and records what arrived.</summary>
	internal sealed class LocalHttpServer : IDisposable
	{
		private readonly HttpListener listener = new HttpListener();
		private readonly Thread thread;
		public readonly Queue<Tuple<int, string>> Answers = new Queue<Tuple<int, string>>();
		public readonly List<Tuple<string, string>> Requests = new List<Tuple<string, string>>();
		public readonly string Prefix;

		public LocalHttpServer()
		{
			// Binding port 0 lets the system pick a free loopback port; the listener is stopped
			// again so that HttpListener can take that port.
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			var port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			// HttpListener prefixes must end with '/', and the client paths are expected below
			// /svc/.
			Prefix = "http://127.0.0.1:" + port + "/svc/";
			listener.Prefixes.Add(Prefix);
			listener.Start();
			thread = new Thread(Serve) { IsBackground = true };
			thread.Start();
		}

		/// <summary>
		/// The loop ends when GetContext throws, which happens once Dispose closes the listener.
		/// </summary>
		private void Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext ctx;
				try { ctx = listener.GetContext(); }
				catch { return; }
				// The body is recorded before the answer is sent, so Requests lists the calls in
				// the order they were made.
				using (var r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
					lock (Requests)
						Requests.Add(Tuple.Create(ctx.Request.Url.AbsolutePath, r.ReadToEnd()));
				// Each request takes exactly one queued answer, so the queue must hold one answer
				// per expected call.
				var a = Answers.Dequeue();
				var data = Encoding.UTF8.GetBytes(a.Item2);
				ctx.Response.StatusCode = a.Item1;
				ctx.Response.ContentType = "application/json";
				ctx.Response.OutputStream.Write(data, 0, data.Length);
				// Closing the response sends it and lets the client's call return.
				ctx.Response.Close();
			}
		}

		public void Dispose()
		{
			listener.Close();
		}
	}

	public class UpdateClientTests
	{
		[Fact]
		public void CallsPostJsonToTheirPathAndReadTheAnswer()
		{
			using (var srv = new LocalHttpServer())
			{
				Client.BaseAddress = new Uri(srv.Prefix);
				srv.Answers.Enqueue(Tuple.Create(200, "[{\"ProductName\":\"Admin\",\"ProductGuid\":\"g1\",\"LatestReleaseVersion\":\"2.1\",\"CoreProduct\":true}]"));
				srv.Answers.Enqueue(Tuple.Create(200, "{\"UpdateProductVersion\":\"2.2\",\"DownloadAddress\":\"http://127.0.0.1/a.mix\"}"));
				srv.Answers.Enqueue(Tuple.Create(200, "[{\"UpdateProductVersion\":\"3.0\"},{\"UpdateProductVersion\":\"3.1\"}]"));
				srv.Answers.Enqueue(Tuple.Create(200, "true"));
				srv.Answers.Enqueue(Tuple.Create(200, "false"));

				var products = Client.ListProducts("user", "pw");
				var update = Client.GetAutomatedUpdate("g1", "2.1", "LIZ", "user", "pw");
				var releases = Client.GetCustomerProductsReleases("LIZ", "user", "pw");
				var begin = Client.CustomerProductVersionInstallBegin("g1", "2.2", "LIZ", "user", "pw");
				var info = Client.CustomerProductVersionUpdateInstallInformation("g1", "2.2", "LIZ", new DateTime(2026, 1, 2, 3, 4, 5), new DateTime(2026, 1, 2, 3, 9, 0), "user", "pw");

				Assert.Equal("Admin", products[0].ProductName);
				Assert.True(products[0].CoreProduct);
				Assert.Equal("2.2", update.UpdateProductVersion);
				Assert.Equal(new[] { "3.0", "3.1" }, new[] { releases[0].UpdateProductVersion, releases[1].UpdateProductVersion });
				Assert.True(begin);
				Assert.False(info);

				// Every call is a POST to /svc/api/Update/v1/ followed by the method's own name.
				Assert.Equal(new[] { "ListProducts", "GetAutomatedUpdate", "GetCustomerProductsReleases", "CustomerProductVersionInstallBegin", "CustomerProductVersionUpdateInstallInformation" },
					srv.Requests.ConvertAll(r => r.Item1.Substring("/svc/api/Update/v1/".Length)).ToArray());
				// The second request shows how arguments become JSON properties, e.g. the licence
				// argument is sent as LizenzData.
				var body = JObject.Parse(srv.Requests[1].Item2);
				Assert.Equal("g1", (string)body["ProductGuid"]);
				Assert.Equal("2.1", (string)body["CurrentProductVersion"]);
				Assert.Equal("LIZ", (string)body["LizenzData"]);
				Assert.Equal("user", (string)body["UserName"]);
				Assert.Equal("pw", (string)body["Password"]);
				body = JObject.Parse(srv.Requests[4].Item2);
				// The second DateTime argument is sent as InstallSuccess.
				Assert.Equal(new DateTime(2026, 1, 2, 3, 9, 0), (DateTime)body["InstallSuccess"]);
			}
		}

		[Fact]
		public void HttpErrorIsReportedAsWebExceptionNamingTheBaseAddress()
		{
			using (var srv = new LocalHttpServer())
			{
				Client.BaseAddress = new Uri(srv.Prefix);
				srv.Answers.Enqueue(Tuple.Create(500, "{}"));
				var ex = Assert.Throws<WebException>(() => Client.GetCoreProductsReleases("user", "pw"));
				// A 500 status becomes a WebException whose message names the base address, with
				// the lower-level WebException kept as its inner exception.
				Assert.Equal("Verbindungsfehler mit " + srv.Prefix, ex.Message);
				Assert.IsType<WebException>(ex.InnerException);
				Assert.Equal("/svc/api/Update/v1/GetCoreProductsReleases", srv.Requests[0].Item1);
			}
		}
	}
}
