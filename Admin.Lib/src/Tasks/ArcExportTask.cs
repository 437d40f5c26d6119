/*
 * Exports packages from the current archive into a newly created .mix archive file, after checking
 * that the target folder exists.
 */
using System;
using System.IO;
using RaldaRix.Admin.Exceptions;
using RaldaRix.Admin.Properties;
using RaldaRix.Admin.UI;
using RaldaRix.Packages;

namespace RaldaRix.Admin.Tasks
{
	public class ArcExportTask : ArcTask
	{
		public ArcExportTask(string fileName, string[] packages)
			: base(packages)
		{
			this.FileName = fileName;
			if (String.IsNullOrEmpty(FileName))
				throw new ArgumentNullException(Resources.DateinameNichtAngegeben);

			// Adds the extension unless it is already present in any letter case: "backup" becomes
			// "backup.mix", while "data.MIX" stays as it is.
			if (!FileName.EndsWith(".mix", StringComparison.OrdinalIgnoreCase))
				FileName += ".mix";
		} // ctor

		string FileName { get; set; }

		public override string Name { get { return "Exportiert Archivdaten..."; } }

		public override void Execute()
		{
			FileInfo f = new FileInfo(FileName);

			if (!f.Directory.Exists)
				throw new WizardException(Resources.VerzeichnisExistiertNicht);

			using (Archive arc = Archive.Open(ServiceProvider, f.FullName, ArchiveOpenFlag.Create)) // Archiv neu anlegen
			{
				// A null package list exports every package name in the current archive.
				arc.Update(Arc, Packages == null ? Arc.Packages.GetAllNames() : Packages, false, true);
				arc.Write();
			}
		} // proc Execute
	} // class ArcExportTask
}
