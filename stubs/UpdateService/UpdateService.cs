// Stand-in for the update web service (api/Update/v1/..., the server of Onlinedienste.Update.v1.Client): a local
// HTTP server, bound to 127.0.0.1, that answers from a folder of files. GET returns the folder's
// files (the web file system: the "arcs" catalogue and the archives); POST api/Update/v1/<call>
// answers from catalogue.xml (the products: guid, name, core, noLicenseCheck, parent) and the
// releases, the .mix files below the folder (product id and version from their manifest). The
// instance holds no licence: a product that needs one is not delivered (403). Install reports are
// appended to installs.log in the folder.
// UpdateService [<folder> [<address>]]   (defaults: Web beside the program, http://127.0.0.1:8733/)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Onlinedienste.Update.v1.Model;

/// <summary>
/// Serves one request at a time in Main's loop. Answer sends a file for a GET only when the path
/// resolves to a file inside the folder, and passes the JSON body of an api/Update/v1 POST to Call.
/// Exceptions from a request come back as 403 for UnauthorizedAccessException and as 500 otherwise.
/// Call reads catalogue.xml and scans the .mix files again on every POST, so changes to the folder
/// take effect without a restart. An update is offered only when a product's newest release is
/// above CurrentProductVersion. Result builds the download link from the listening address and the
/// archive's path relative to the folder.
/// </summary>
static class UpdateService
{
	private static string folder;
	private static string address;

	private sealed class Release
	{
		public Guid Product;
		public Version Version;
		public string Path;
	} // class Release

	static int Main(string[] args)
	{
		folder = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Web"));
		address = args.Length > 1 ? args[1] : "http://127.0.0.1:8733/";
		if (!address.EndsWith("/"))
			address += "/";
		if (!new Uri(address).IsLoopback)
		{
			Console.Error.WriteLine("Der Ersatz des Update-Webservice nimmt nur eine Adresse auf 127.0.0.1 an.");
			return 1;
		}
		using (HttpListener listener = new HttpListener())
		{
			listener.Prefixes.Add(address);
			listener.Start();
			Console.WriteLine("Update-Webservice (Ersatz) auf {0}, Verzeichnis {1}", address, folder);
			while (true)
			{
				HttpListenerContext ctx = listener.GetContext();
				try
				{
					Answer(ctx);
				}
				catch (Exception e)
				{
					Send(ctx.Response, e is UnauthorizedAccessException ? 403 : 500, "text/plain", Encoding.UTF8.GetBytes(e.Message));
				}
				Console.WriteLine("{0} {1} -> {2}", ctx.Request.HttpMethod, ctx.Request.Url.AbsolutePath, ctx.Response.StatusCode);
			}
		}
	} // func Main

	private static void Send(HttpListenerResponse r, int status, string type, byte[] data)
	{
		r.StatusCode = status;
		r.ContentType = type;
		r.ContentLength64 = data.Length;
		r.OutputStream.Write(data, 0, data.Length);
		r.Close();
	} // proc Send

	private static void Answer(HttpListenerContext ctx)
	{
		string path = Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath).TrimStart('/');
		if (ctx.Request.HttpMethod == "GET")
		{
			string file = Path.GetFullPath(Path.Combine(folder, path));
			if (file.StartsWith(folder + Path.DirectorySeparatorChar) && File.Exists(file))
				Send(ctx.Response, 200, "application/octet-stream", File.ReadAllBytes(file));
			else
				Send(ctx.Response, 404, "text/plain", Encoding.UTF8.GetBytes("Nicht gefunden: " + path));
			return;
		}
		if (!path.StartsWith("api/Update/v1/"))
			throw new ArgumentException("Unbekannte Adresse: " + path);
		JObject p;
		using (StreamReader sr = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
			p = JObject.Parse(sr.ReadToEnd());
		object result = Call(path.Substring(14), p);
		Send(ctx.Response, 200, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result)));
	} // proc Answer

	private static object Call(string name, JObject p)
	{
		XElement[] products = XElement.Load(Path.Combine(folder, "catalogue.xml")).Elements("product").ToArray();
		List<Release> releases = Releases();
		Func<XElement, Guid> id = x => new Guid((string)x.Attribute("guid"));
		Func<Guid, Release> newest = g => releases.Where(r => r.Product == g).OrderByDescending(r => r.Version).FirstOrDefault();
		Func<IEnumerable<XElement>, GetUpdateResultCollection> list = xs =>
		{
			var c = new GetUpdateResultCollection();
			foreach (Release r in xs.Where(x => (bool?)x.Attribute("noLicenseCheck") == true).Select(x => newest(id(x))).Where(r => r != null))
				c.Add(Result(r));
			return c;
		};
		switch (name)
		{
			case "ListProducts":
				var lp = new ListProductResultCollection();
				foreach (XElement x in products)
					lp.Add(new ListProductResult((string)x.Attribute("name"), id(x).ToString("B"), newest(id(x))?.Version.ToString(), (bool?)x.Attribute("noLicenseCheck") == true, address, (bool?)x.Attribute("core") == true));
				return lp;
			case "GetAutomatedUpdate":
			case "GetManualUpdate":
			case "GetManualUpdateWithChildProducts":
				Guid g = new Guid((string)p["ProductGuid"]);
				Version current = new Version((string)p["CurrentProductVersion"]);
				XElement product = products.FirstOrDefault(x => id(x) == g);
				if (product != null && (bool?)product.Attribute("noLicenseCheck") != true)
					throw new UnauthorizedAccessException(String.Format("Keine Lizenz für das Produkt {0} ({1}).", (string)product.Attribute("name"), g.ToString("B")));
				Func<Guid, GetUpdateResult> update = pg => { Release r = newest(pg); return r != null && r.Version > current ? Result(r) : null; };
				if (name != "GetManualUpdateWithChildProducts")
					return update(g);
				var children = new GetUpdateResultCollection();
				foreach (GetUpdateResult r in new[] { g }.Concat(products.Where(x => (string)x.Attribute("parent") != null && new Guid((string)x.Attribute("parent")) == g).Select(id)).Select(update).Where(r => r != null))
					children.Add(r);
				return children;
			case "GetCoreProductsReleases":
			case "GetCustomerCoreProductsReleases":
				return list(products.Where(x => (bool?)x.Attribute("core") == true));
			case "GetProductsReleases":
			case "GetCustomerProductsReleases":
				return list(products);
			case "CustomerProductVersionInstallBegin":
			case "CustomerProductVersionInstallSuccess":
			case "CustomerProductVersionUpdateInstallInformation":
				File.AppendAllText(Path.Combine(folder, "installs.log"), String.Format("{0:s} {1} {2} {3}{4}", DateTime.Now, name, p["ProductGuid"], p["ProductVersion"], Environment.NewLine));
				return true;
			default:
				throw new ArgumentException("Unbekannter Aufruf: " + name);
		}
	} // func Call

	private static GetUpdateResult Result(Release r)
	{
		return new GetUpdateResult(r.Version.ToString(), File.GetLastWriteTime(r.Path), address + r.Path.Substring(folder.Length + 1).Replace(Path.DirectorySeparatorChar, '/'));
	} // func Result

	/// <summary>The products of every .mix file below the folder, read from its manifest (README: the .mix format).</summary>
	private static List<Release> Releases()
	{
		var releases = new List<Release>();
		foreach (string file in Directory.GetFiles(folder, "*.mix", SearchOption.AllDirectories))
			using (BinaryReader r = new BinaryReader(File.OpenRead(file), Encoding.UTF8))
			{
				if (Encoding.ASCII.GetString(r.ReadBytes(4)) != "MIX1")
					continue;
				foreach (XElement x in XElement.Parse(r.ReadString()).Elements("product"))
					releases.Add(new Release { Product = new Guid((string)x.Attribute("id")), Version = new Version((string)x.Attribute("version")), Path = file });
			}
		return releases;
	} // func Releases
}
