/*
 * Lists a backup's contents instead of extracting it. Unless the "proponly" option is set, it
 * sends the items sorted by lower-case id to the context and totals their sizes. It then sends the
 * summary properties followed by every named property element of the manifest, and finally the
 * product elements that carry both an id and a name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace RaldaRix.Unmix
{
	internal class DestinationList : DestinationBase
	{
		public override void Write(Context ctx, XElement backupInfo, ISourceItem[] items)
		{
			int		iTmp;
			// -1 means the totals were not computed, and the file count and size properties are
			// left out.
			long	iLengthOverall = -1;

			// Write additional info
			if (!ctx.GetOption("proponly", false))
			{
				ctx.WriteFiles(from cur in items orderby cur.Id.ToLower() select new UmixContextFileItem(cur));
				iLengthOverall = items.Sum(cur => cur.Size);
			}

			List<KeyValuePair<string, string>> properties = new List<KeyValuePair<string, string>>();

			if (iLengthOverall >= 0)
			{
				properties.Add(new KeyValuePair<string, string>("Dateien", items.Length.ToString("N0")));
				// For example 1536 bytes appear as the result of Program.FormatFileSize followed
				// by "(1,536)" in the current culture's grouping.
				properties.Add(new KeyValuePair<string, string>("Größe ungepackt", String.Format("{0} ({1:N0})", Program.FormatFileSize(iLengthOverall), iLengthOverall)));
			}

			// read additional properties
			properties.AddRange((from cur in (from cur in backupInfo.Elements("property") select new { cur = cur, attrName = cur.Attribute("name") })
													 where cur.attrName != null && !String.IsNullOrEmpty(cur.attrName.Value)
													 select new KeyValuePair<string, string>(cur.attrName.Value, cur.cur.Value)));

			ctx.WriteProperties(properties.ToArray());

			// read products
			ctx.WriteProducts((from cur in backupInfo.Elements("product")
												 let productId = cur.Attribute("id")
												 let name = cur.Attribute("name")
												 let hidden = cur.Attribute("hidden")
												 let license = cur.Attribute("license")
												 let version = cur.Attribute("version")
												 let scriptversion = cur.Attribute("scriptversion")
												 where productId != null && !String.IsNullOrEmpty(productId.Value) &&
															 name != null && !String.IsNullOrEmpty(name.Value)
												 select new UmixContextProductItem
												 (
													new Guid(productId.Value),
													name.Value,
													hidden != null && String.Compare(hidden.Value, Boolean.TrueString, true) == 0,
													license == null ? String.Empty : license.Value,
													version == null || String.IsNullOrEmpty(version.Value) ? new Version() : new Version(version.Value),
													scriptversion == null || !Int32.TryParse(scriptversion.Value, out iTmp) ? 0 : iTmp
												 )).ToArray());
		} // proc Write
	} // class DestinationList
} // namespace RaldaRix.Unmix
