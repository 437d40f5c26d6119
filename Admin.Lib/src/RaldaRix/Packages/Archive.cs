using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;
using RaldaRix.Core.Net;
using RaldaRix.Core.Stuff;

namespace RaldaRix.Packages
{
	#region -- enum ArchiveOpenFlag -----------------------------------------------------

	/// <summary>Wie ein Archiv geöffnet wird.</summary>
	[Flags]
	public enum ArchiveOpenFlag
	{
		None = 0,
		/// <summary>Nur lesen, Write ist nicht erlaubt.</summary>
		ReadOnly = 1,
		/// <summary>Neu anlegen, ein vorhandener Inhalt wird verworfen.</summary>
		Create = 2,
		/// <summary>Fehlt die Datei, ist das Archiv leer.</summary>
		Optional = 4,
		/// <summary>Die Quelle ist eine Web-Adresse ("Adresse|Proxy").</summary>
		Online = 8,
		/// <summary>Pakete, die über Update hinzukommen, müssen von einem der Zertifikate signiert sein.</summary>
		VerfiyCertificate = 16,
		/// <summary>Die Prüfsummen aller Dateien werden beim Öffnen geprüft, ein beschädigtes Archiv wird abgewiesen.</summary>
		ValidAndOpen = 32,
		/// <summary>Pakete ohne gültige Signatur werden bei Update übergangen statt abgewiesen.</summary>
		FilterSignature = 64
	} // enum ArchiveOpenFlag

	#endregion

	#region -- interface IArchiveNotifier -----------------------------------------------

	/// <summary>Zeigt den Fortschritt eines Archivs an (Dienst des IServiceProvider).</summary>
	public interface IArchiveNotifier
	{
		Archive.ProgressBar CreateProgressBar(string sName, string sActionText, long iTotalLength);
		void LogInformation(string sText);
		void LogWarning(string sText);
	} // interface IArchiveNotifier

	#endregion

	#region -- interface IPackage -------------------------------------------------------

	/// <summary>Ein Paket (Dienst eines Tasks, der ein Paket bearbeitet).</summary>
	public interface IPackage
	{
		string Name { get; }
		Guid ProductID { get; }
		Version Version { get; }
	} // interface IPackage

	#endregion

	#region -- class Archive ------------------------------------------------------------

	/// <summary>
	/// Paketarchiv im mix-Format: eine .mix-Datei, ein Verzeichnis (das Archiv liegt dort als
	/// Archive.mix) oder eine Web-Adresse. Das Manifest (backupinfo) beschreibt die Pakete, die
	/// Dateien stehen danach.
	/// </summary>
	public sealed class Archive : IDisposable
	{
		#region -- class ProgressBar --------------------------------------------------

		/// <summary>Fortschritt beim Lesen oder Schreiben, in Promille der Gesamtlänge.</summary>
		public class ProgressBar : IDisposable
		{
			private readonly string sActionText;
			private readonly long iTotalLength;
			private long iDone = 0;
			private bool lStarted = false;

			public ProgressBar(string sName, string sActionText, int iTotalLength)
			{
				this.Name = sName;
				this.sActionText = sActionText;
				this.iTotalLength = iTotalLength;
			} // ctor

			public void Dispose()
			{
				Dispose(true);
			} // proc Dispose

			protected virtual void Dispose(bool lDisposing) { }
			protected virtual void SetPosition(int iPosition) { }
			protected virtual void SetStatusText(string sText) { }

			/// <summary>Meldet iLength weitere Bytes als erledigt.</summary>
			public void Add(long iLength)
			{
				if (!lStarted)
				{
					lStarted = true;
					SetStatusText(sActionText);
				}
				iDone += iLength;
				SetPosition(iTotalLength <= 0 ? 1000 : (int)Math.Min(1000, iDone * 1000 / iTotalLength));
			} // proc Add

			public string Name { get; private set; }
		} // class ProgressBar

		#endregion

		private const string csMagic = "MIX1";
		private const string csArchiveFile = "Archive.mix";

		private readonly IServiceProvider sp;
		private readonly string sTarget;
		private readonly ArchiveOpenFlag flags;
		private readonly LoggerProxy log;
		private byte[] bOnlineData = null;
		private Dictionary<string, ArchiveItem> items = new Dictionary<string, ArchiveItem>(StringComparer.OrdinalIgnoreCase);
		private X509Certificate2[] certificates = new X509Certificate2[0];

		private Archive(IServiceProvider sp, string sTarget, ArchiveOpenFlag flags)
		{
			this.sp = sp;
			this.sTarget = sTarget;
			this.flags = flags;
			this.log = new LoggerProxy(sp);
			this.Packages = new PackageCollection();

			if ((flags & ArchiveOpenFlag.Create) == 0)
				Load();
		} // ctor

		/// <summary>Öffnet ein Archiv.</summary>
		/// <param name="sp">Liefert IArchiveNotifier und ILogger.</param>
		/// <param name="sTarget">Datei, Verzeichnis oder (mit Online) Web-Adresse.</param>
		public static Archive Open(IServiceProvider sp, string sTarget, ArchiveOpenFlag flags)
		{
			return new Archive(sp, sTarget, flags);
		} // func Open

		public void Dispose()
		{
			bOnlineData = null;
			items.Clear();
			Packages.Clear();
		} // proc Dispose

		#region -- Read ---------------------------------------------------------------

		private bool IsOnline { get { return (flags & ArchiveOpenFlag.Online) != 0; } }

		/// <summary>Die Datei, in der das Archiv liegt.</summary>
		private string ContainerFile
		{
			get
			{
				if (sTarget.EndsWith("\\") || sTarget.EndsWith("/") || Directory.Exists(sTarget))
					return Path.Combine(sTarget, csArchiveFile);
				else
					return sTarget;
			}
		} // prop ContainerFile

		internal Stream OpenContainer()
		{
			if (IsOnline)
				return new MemoryStream(bOnlineData, false);
			else
				return new FileStream(ContainerFile, FileMode.Open, FileAccess.Read, FileShare.Read);
		} // func OpenContainer

		private void Load()
		{
			items.Clear();
			Packages.Clear();

			if (IsOnline)
			{
				using (ProxyWebClient wc = new ProxyWebClient(sTarget))
					ProxyWebClient.RetryLoop(() => bOnlineData = wc.DownloadData(wc.BaseAddress));
			}
			else if (!File.Exists(ContainerFile) && ((flags & ArchiveOpenFlag.Optional) != 0 || ContainerFile != sTarget))
				return; // leeres Archiv

			XElement xInfo;
			using (Stream src = OpenContainer())
			using (BinaryReader r = new BinaryReader(src, Encoding.UTF8))
			{
				if (Encoding.ASCII.GetString(r.ReadBytes(4)) != csMagic)
					throw new InvalidDataException(String.Format("'{0}' ist keine mix-Datei.", TargetName));
				xInfo = XElement.Parse(r.ReadString());

				int iCount = r.ReadInt32();
				while (iCount-- > 0)
				{
					string sId = r.ReadString();
					DateTime dtStamp = new DateTime(r.ReadInt64(), DateTimeKind.Utc);
					long iSize = r.ReadInt64();
					if (Path.IsPathRooted(sId) || sId.Split('\\', '/').Contains(".."))
						throw new InvalidDataException(String.Format("Ungültiger Name '{0}' in '{1}'.", sId, TargetName));
					items[sId] = new ArchiveItem(this, sId, dtStamp, src.Position, iSize);
					src.Seek(iSize, SeekOrigin.Current);
				}
			}

			foreach (XElement x in xInfo.Elements("package"))
				Packages.Add(new Package(this, x, items));

			if ((flags & ArchiveOpenFlag.ValidAndOpen) != 0 && !Validate(false))
				throw new InvalidDataException(String.Format("Das Archiv '{0}' ist beschädigt.", TargetName));
		} // proc Load

		#endregion

		#region -- Certificates/Validate ----------------------------------------------

		/// <summary>Hinterlegt die Zertifikate, gegen die die Signaturen der Pakete geprüft werden.</summary>
		public void SetCertificates(params X509Certificate2[] certificates)
		{
			this.certificates = certificates ?? new X509Certificate2[0];
		} // proc SetCertificates

		/// <summary>Ist das Paket von einem der Zertifikate signiert?</summary>
		private bool IsSigned(Package pkg)
		{
			if (pkg.Signature == null)
				return false;
			byte[] bData = pkg.GetSignedData();
			foreach (X509Certificate2 cert in certificates)
			{
				using (RSA rsa = cert.GetRSAPublicKey())
				{
					if (rsa != null && rsa.VerifyData(bData, pkg.Signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
						return true;
				}
			}
			return false;
		} // func IsSigned

		/// <summary>Prüft alle Dateien gegen ihre Prüfsummen, mit lCertificates auch die Signaturen der Pakete.</summary>
		/// <returns><c>true</c>, wenn kein Fehler gefunden wurde; die Fehler stehen im Log.</returns>
		public bool Validate(bool lCertificates)
		{
			bool lValid = true;
			log.Info("Überprüfe Archiv {0}...", TargetName);
			foreach (Package pkg in Packages)
			{
				if (lCertificates && !IsSigned(pkg))
				{
					log.Warn("Paket {0}: keine gültige Signatur.", pkg.Name);
					lValid = false;
				}
				foreach (PackageItem pi in pkg.Items)
				{
					if (pi.Data == null)
					{
						log.Warn("Paket {0}: Datei {1} fehlt.", pkg.Name, pi.ID);
						lValid = false;
					}
					else if (!Procs.CompareBytes(ArchiveItem.ComputeCheckSum(pi.Data.ReadToArray()), pi.CheckSum)) // the file as it is now, not the cached sum
					{
						log.Warn("Paket {0}: Datei {1} ist beschädigt.", pkg.Name, pi.ID);
						lValid = false;
					}
				}
			}
			return lValid;
		} // func Validate

		#endregion

		#region -- Update/Write -------------------------------------------------------

		/// <summary>Übernimmt die Pakete aus einem anderen Archiv.</summary>
		public void Update(Archive arcSource, string[] packageNames, bool lWrite, bool lReplace)
		{
			Update(packageNames.Select(c => arcSource.Packages[c, true]).ToArray(), lWrite, lReplace);
		} // proc Update

		/// <summary>Übernimmt Pakete (aus anderen Archiven) in dieses Archiv.</summary>
		/// <param name="lWrite">Archiv danach schreiben.</param>
		/// <param name="lReplace">Ein vorhandenes Paket gleichen Namens wird ersetzt, sonst bleibt es.</param>
		public void Update(Package[] packages, bool lWrite, bool lReplace)
		{
			foreach (Package pkg in packages)
			{
				if ((flags & (ArchiveOpenFlag.VerfiyCertificate | ArchiveOpenFlag.FilterSignature)) != 0 && !IsSigned(pkg))
				{
					if ((flags & ArchiveOpenFlag.VerfiyCertificate) != 0)
						throw new InvalidDataException(String.Format("Das Paket '{0}' ist nicht gültig signiert.", pkg.Name));
					log.Warn("Paket {0} wird übergangen, es ist nicht gültig signiert.", pkg.Name);
					continue;
				}

				Package pkgOld = Packages[pkg.Name, false];
				if (pkgOld != null)
				{
					if (!lReplace)
						continue;
					Packages.Remove(pkgOld);
				}
				log.Info("Übernehme Paket {0} {1}", pkg.Name, pkg.Version);
				Packages.Add(new Package(this, pkg));
			}
			if (lWrite)
				Write();
		} // proc Update

		/// <summary>Schreibt das Archiv (über eine temporäre Datei) und liest es neu ein.</summary>
		public void Write()
		{
			if ((flags & ArchiveOpenFlag.ReadOnly) != 0 || IsOnline)
				throw new InvalidOperationException(String.Format("Das Archiv '{0}' ist schreibgeschützt.", TargetName));

			// Manifest, mit den Produktangaben, wie Unmix sie liest
			XElement xInfo = new XElement("backupinfo", new XElement("property", new XAttribute("name", "Created"), DateTime.Now.ToString("s")));
			foreach (Package pkg in Packages)
			{
				XElement xProduct = new XElement("product", new XAttribute("id", pkg.ProductID.ToString("D")), new XAttribute("name", pkg.Name));
				if (pkg.Hidden)
					xProduct.Add(new XAttribute("hidden", true));
				xProduct.Add(new XAttribute("version", pkg.Version.ToString()));
				xInfo.Add(xProduct);
			}
			foreach (Package pkg in Packages)
				xInfo.Add(pkg.Xml);

			// Dateien, jede nur einmal
			List<ArchiveItem> lstItems = new List<ArchiveItem>();
			foreach (ArchiveItem ai in Packages.SelectMany(p => p.Items).Select(i => i.Data))
				if (!lstItems.Any(c => String.Compare(c.ID, ai.ID, StringComparison.OrdinalIgnoreCase) == 0))
					lstItems.Add(ai);

			string sFile = ContainerFile;
			string sTemp = sFile + ".tmp";
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(sFile)));
			IArchiveNotifier notifier = sp.GetService<IArchiveNotifier>();
			long iTotal = lstItems.Sum(c => c.SizeUnpacked);
			using (ProgressBar bar = notifier == null ? new ProgressBar(TargetName, "Schreibe Archiv...", (int)iTotal) : notifier.CreateProgressBar(TargetName, "Schreibe Archiv...", iTotal))
			using (BinaryWriter w = new BinaryWriter(new FileStream(sTemp, FileMode.Create, FileAccess.Write), Encoding.UTF8))
			{
				w.Write(Encoding.ASCII.GetBytes(csMagic));
				w.Write(xInfo.ToString(SaveOptions.DisableFormatting));
				w.Write(lstItems.Count);
				foreach (ArchiveItem ai in lstItems)
				{
					byte[] bData = ai.ReadToArray(bar, true);
					w.Write(ai.ID);
					w.Write(ai.Stamp.Ticks);
					w.Write((long)bData.Length);
					w.Write(bData);
				}
			}
			if (File.Exists(sFile))
				File.Delete(sFile);
			File.Move(sTemp, sFile);

			Load();
		} // proc Write

		#endregion

		/// <summary>Art der Quelle: "web" oder "file".</summary>
		public string TypeName { get { return IsOnline ? "web" : "file"; } }
		/// <summary>Quelle ohne Proxy-Angabe.</summary>
		public string TargetName { get { return sTarget.Split('|')[0]; } }

		public PackageCollection Packages { get; private set; }
		public X509Certificate2[] Certificates { get { return certificates; } }
		public ICollection<ArchiveItem> Files { get { return items.Values; } }
		/// <summary>Größe der Archivdatei.</summary>
		public long FileSizeTotal { get { return IsOnline ? bOnlineData.LongLength : File.Exists(ContainerFile) ? new FileInfo(ContainerFile).Length : 0; } }
		/// <summary>Summe der Dateigrößen.</summary>
		public long FileSizeTotalUnpacked { get { return items.Values.Sum(c => c.SizeUnpacked); } }
	} // class Archive

	#endregion

	#region -- class ArchiveItem --------------------------------------------------------

	/// <summary>Eine Datei im Archiv.</summary>
	public sealed class ArchiveItem
	{
		private readonly Archive arc;
		private readonly long iOffset;
		private byte[] bCheckSum = null;

		internal ArchiveItem(Archive arc, string sId, DateTime dtStamp, long iOffset, long iSize)
		{
			this.arc = arc;
			this.ID = sId;
			this.Stamp = dtStamp;
			this.iOffset = iOffset;
			this.SizeUnpacked = iSize;
		} // ctor

		public byte[] ReadToArray()
		{
			return ReadToArray(null, false);
		} // func ReadToArray

		/// <summary>Liest den Inhalt.</summary>
		/// <param name="bar">Fortschritt oder null.</param>
		/// <param name="lVerify">Inhalt gegen die Prüfsumme des Manifests prüfen.</param>
		public byte[] ReadToArray(Archive.ProgressBar bar, bool lVerify)
		{
			byte[] bData = new byte[SizeUnpacked];
			using (Stream src = arc.OpenContainer())
			{
				src.Seek(iOffset, SeekOrigin.Begin);
				int iPos = 0;
				while (iPos < bData.Length)
				{
					int iRead = src.Read(bData, iPos, Math.Min(bData.Length - iPos, 65536));
					if (iRead <= 0)
						throw new EndOfStreamException(String.Format("Datei {0} ist unvollständig.", ID));
					iPos += iRead;
					if (bar != null)
						bar.Add(iRead);
				}
			}
			if (lVerify && ExpectedCheckSum != null && !Procs.CompareBytes(ComputeCheckSum(bData), ExpectedCheckSum))
				throw new InvalidDataException(String.Format("Datei {0} ist beschädigt.", ID));
			return bData;
		} // func ReadToArray

		public Stream OpenRead()
		{
			return new MemoryStream(ReadToArray(), false);
		} // func OpenRead

		internal static byte[] ComputeCheckSum(byte[] bData)
		{
			using (SHA1 sha = SHA1.Create())
				return sha.ComputeHash(bData);
		} // func ComputeCheckSum

		public string ID { get; private set; }
		public DateTime Stamp { get; private set; }
		public long SizeUnpacked { get; private set; }
		/// <summary>Prüfsumme (SHA1) des Inhalts.</summary>
		public byte[] CheckSum { get { return bCheckSum ?? (bCheckSum = ComputeCheckSum(ReadToArray())); } }
		/// <summary>Prüfsumme, die das Manifest für diese Datei angibt.</summary>
		internal byte[] ExpectedCheckSum { get; set; }
	} // class ArchiveItem

	#endregion
}
