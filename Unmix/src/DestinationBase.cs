using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace RaldaRix.Unmix
{
	internal abstract class DestinationBase
	{
		public abstract void Write(Context ctx, XElement backupInfo, ISourceItem[] items);

		/// <summary>Writes the manifest as UTF-8 XML into dst and leaves dst open.</summary>
		protected static void WriteBackupInfo(XElement backupInfo, Stream dst)
		{
			using (XmlWriter xml = XmlWriter.Create(dst, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true, CloseOutput = false }))
				backupInfo.Save(xml);
		} // proc WriteBackupInfo
	} // class DestinationBase
} // namespace RaldaRix.Unmix
