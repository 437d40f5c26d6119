// Builds the sample packages: each folder below this program's that holds a package.xml becomes
// <bin>/Data/<folder>.mix (Upgrade/MSSQL64: <bin>/Data/Upgrade/MSSQL64.mix) in the .mix format (README), the package signed with signing.pfx, whose
// certificate the admin program carries as its resource pkRaldaRix. An item's file is looked up
// in the package's folder, else in <bin> (the setup stand-in); .sql scripts are stored as UTF-16,
// as the admin program's ScriptFile reads them.
// MakePackages <sources> <bin>
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;

static class MakePackages
{
	static void Main(string[] args)
	{
		var cert = new X509Certificate2(Path.Combine(args[0], "signing.pfx"), "", X509KeyStorageFlags.Exportable);
		foreach (string dir in Directory.GetDirectories(args[0], "*", SearchOption.AllDirectories).Where(d => File.Exists(Path.Combine(d, "package.xml"))))
		{
			XElement pkg = XElement.Load(Path.Combine(dir, "package.xml"));
			var files = pkg.Elements("item").Select(x =>
			{
				string src = Path.Combine(dir, (string)x.Attribute("src") ?? (string)x.Attribute("file"));
				byte[] data = File.ReadAllBytes(File.Exists(src) ? src : Path.Combine(args[1], Path.GetFileName(src)));
				if (src.EndsWith(".sql"))
					data = Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes(Encoding.UTF8.GetString(data))).ToArray();
				x.SetAttributeValue("src", null);
				x.SetAttributeValue("id", (string)pkg.Attribute("name") + "\\" + (string)x.Attribute("file"));
				using (SHA1 sha = SHA1.Create())
					x.SetAttributeValue("checksum", String.Concat(sha.ComputeHash(data).Select(b => b.ToString("x2"))));
				return new { id = (string)x.Attribute("id"), data };
			}).ToList();
			using (RSA rsa = cert.GetRSAPrivateKey())
				pkg.SetAttributeValue("signature", Convert.ToBase64String(rsa.SignData(Encoding.UTF8.GetBytes(pkg.ToString(SaveOptions.DisableFormatting)), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)));

			XElement info = new XElement("backupinfo", new XElement("property", new XAttribute("name", "Created"), DateTime.Now.ToString("s")),
				new XElement("product", new XAttribute("id", (string)pkg.Attribute("id")), new XAttribute("name", (string)pkg.Attribute("name")), new XAttribute("version", (string)pkg.Attribute("version"))), pkg);
			string target = Path.Combine(args[1], "Data", dir.Substring(args[0].Length).Trim('/', '\\') + ".mix");
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			using (var w = new BinaryWriter(File.Create(target), Encoding.UTF8))
			{
				w.Write(Encoding.ASCII.GetBytes("MIX1"));
				w.Write(info.ToString(SaveOptions.DisableFormatting));
				w.Write(files.Count);
				foreach (var f in files)
				{
					w.Write(f.id);
					w.Write(DateTime.UtcNow.Ticks);
					w.Write((long)f.data.Length);
					w.Write(f.data);
				}
			}
			Console.WriteLine("{0}.mix: {1} {2}, {3} file(s)", Path.GetFileName(dir), pkg.Attribute("name").Value, pkg.Attribute("version").Value, files.Count);
		}
	} // proc Main
} // class MakePackages
