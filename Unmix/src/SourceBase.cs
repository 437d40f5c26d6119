/*
 * Base for backup sources. It keeps the list of items a source exposes and an XML backupinfo
 * element that holds property and product entries. Derived classes fill both during Analyse
 * through the protected Add methods. Callers then enumerate items with List and read BackupInfo,
 * and Dispose releases every item that implements IDisposable. Create picks the concrete source
 * type from the form of the source string.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Runtime.CompilerServices;
using System.IO;

namespace RaldaRix.Unmix
{
	#region -- class SourceBase -------------------------------------------------------

	internal abstract class SourceBase : IDisposable
	{
		private List<ISourceItem> sourceItems = new List<ISourceItem>();
		private XElement backupInfo = null;

		protected SourceBase()
		{
		} // ctor

		#region -- Analyse ----------------------------------------------------------------

		public abstract void Analyse(Context ctx);

		#endregion

		#region -- Source functions -------------------------------------------------------

		public virtual void Dispose()
		{
			// dispose all items
			sourceItems.ForEach(cur =>
			{
				// Items that do not implement IDisposable are skipped. The list is emptied
				// afterwards, so List yields nothing after disposal.
				IDisposable itemDispose = cur as IDisposable;
				if (itemDispose != null)
					itemDispose.Dispose();
			});
			// clear list
			sourceItems.Clear();
		} // proc IDisposable.Dispose

		protected void AddSourceItem(ISourceItem item)
		{
			sourceItems.Add(item);
		} // proc AddSourceItem

		protected void AddSourceItems(ISourceItem[] items)
		{
			sourceItems.AddRange(items);
		} // proc AddSourceItems

		protected void AddProperty(string sPropertyName, string sPropertyValue)
		{
			// A property without a name is ignored; a null value is stored as an empty element.
			if (sPropertyName == null)
				return;

			XElement xProperty = new XElement("property");
			xProperty.Add(new XAttribute("name", sPropertyName));
			xProperty.Value = sPropertyValue ?? String.Empty;
			BackupInfo.Add(xProperty);
		} // proc AddProperty

		protected void AddProductInfo(Guid guidProductId, string sName, bool lInvisible, string sLizenz, Version version, int iScriptVersion)
		{
			XElement xProduct = new XElement("product");
			xProduct.Add(new XAttribute("id", guidProductId.ToString("D")));
			xProduct.Add(new XAttribute("name", sName));
			// The hidden, license and scriptversion attributes are added only when the flag is
			// true, the license is non-empty, or the script version is positive.
			if (lInvisible) xProduct.Add(new XAttribute("hidden", true));
			if (!String.IsNullOrEmpty(sLizenz)) xProduct.Add(new XAttribute("license", sLizenz));
			xProduct.Add(new XAttribute("version", version.ToString()));
			if (iScriptVersion > 0) xProduct.Add(new XAttribute("scriptversion", iScriptVersion));
			BackupInfo.Add(xProduct);
		} // proc AddProductInfo

		protected void AddBackupInfo(XElement backupInfo)
		{
			// A root element with any other name is ignored. An accepted element replaces whatever
			// BackupInfo held, including properties or products added earlier.
			if (backupInfo.Name == "backupinfo")
				this.backupInfo = backupInfo;
		} // proc AddBackupInfo

		protected void AddBackupInfo(ISourceItem item)
		{
			// A null stream is allowed by using; in that case nothing is added.
			using (Stream src = item.OpenStream())
				if (src != null)
					AddBackupInfo(src);
		} // proc AddBackupInfo

		protected void AddBackupInfo(Stream src)
		{
			using (StreamReader sr = new StreamReader(src))
			{
				AddBackupInfo(XElement.Load(sr));
			}
		} // proc AddBackupInfo

		#endregion

		#region -- List -------------------------------------------------------------------

		public IEnumerable<ISourceItem> List(string[] filter)
		{
			foreach (ISourceItem cur in sourceItems)
			{
				// A null filter yields every item. Otherwise an item matches when its Id equals
				// any filter entry, ignoring case. The list is read lazily, at enumeration time.
				if (filter == null || Array.Exists(filter, f => String.Compare(cur.Id, f, true) == 0))
					yield return cur;
			}
		}

		public XElement BackupInfo
		{
			get
			{
				// The element is created on first access, so AddProperty and AddProductInfo always
				// have something to append to.
				if (backupInfo == null)
					backupInfo = new XElement("backupinfo");
				return backupInfo;
			}
		} // prop BackupInfo

		#endregion

		#region -- Factory ---------------------------------------------------------------

		public static SourceBase Create(string sSource)
		{
			// Extensions are tested before the stdin and descriptionfile prefixes, so "stdin.mix"
			// opens as a mix backup. A string that matches nothing is treated as a directory.
			if (sSource.EndsWith(".mbak", StringComparison.OrdinalIgnoreCase) ||
				sSource.EndsWith(".mix", StringComparison.OrdinalIgnoreCase))
			{ // normales Mediobackup
				return new SourceMixBackup(sSource, false);
			}
			else if (sSource.EndsWith(".mbak.gz", StringComparison.OrdinalIgnoreCase))
			{ // gezipptes Mediobackup
				return new SourceMixBackup(sSource, true);
			}
			else if (sSource.EndsWith(".mbakz", StringComparison.OrdinalIgnoreCase))
			{ // Unmix ZipBackup
				return new SourceZipBackup(sSource);
			}
			else if (sSource.StartsWith("stdin", StringComparison.OrdinalIgnoreCase))
			{
				return new SourcePipe(SourcePipe.ParseEncoding(sSource, ExitCode.SourceInvalid));
			}
			else if (sSource.StartsWith("descriptionfile", StringComparison.OrdinalIgnoreCase))
			{
				return new RaldaRix.Unmix.Formats.DescriptionFileSource(sSource);
			}
			else
				// normales Verzeichnis
				return new SourceDirectory(sSource);
		} // func Create

		#endregion
	} // class SourceBase

	#endregion
} // namespace RaldaRix.Unmix
