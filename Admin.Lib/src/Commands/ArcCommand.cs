/*
 * Defines archive commands that turn positional arguments into wizard tasks. The export command
 * can collect and update packages before it exports them to a file, and the clean command deletes
 * packages. Both commands share the Packages array, and its order of 10 puts it last, so it takes
 * every trailing argument.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using RaldaRix.Admin.Exceptions;
using RaldaRix.Admin.Tasks;
using RaldaRix.Admin.UI;

namespace RaldaRix.Admin.Commands
{
	#region -- class ArcExportCommand ---------------------------------------------------

	[Description("Exportiert die angegebenen Pakete aus dem lokalen Archiv.")]
	[CommandAttribute("arcexp")]
	public class ArcExportCommand : ArcCommand
	{
		public ArcExportCommand()
		{
		}

		public ArcExportCommand(String dataSource)
			: base()
		{
			this.DataSource = dataSource;
		}

		/// <summary>
		/// Sorted by order, the export arguments read file name, update flag, data source, then
		/// packages; for example "a.mix true srv p1 p2" gives two packages.
		/// </summary>
		[CommandParameter(3), Description("Datenbankinstanz, aus deren Quellen aktualisiert wird.")]
		public String DataSource { get; set; }

		[CommandParameter(1, Optional = false), Description("Mix-Datei, in die die Pakete exportiert werden sollen.")]
		public String FileName { get; set; }

		/// <summary>
		/// The Boolean type converter reads this flag from text such as "true".
		/// </summary>
		[CommandParameter(2, Optional = false), Description("Sollen die Pakete vorher aktualisiert werden?")]
		public Boolean Update { get; set; }

		/// <summary>
		/// With Update, packages are collected and updated before the export, in that order, inside
		/// one wizard run.
		/// </summary>
		public override void Run()
		{
			List<Task> commands = new List<Task>();
			if (Update)
			{
				commands.Add(new CollectPackagesTask(DataSource, false));
				commands.Add(new ArcUpdateTask(Packages));
			}
			commands.Add(new ArcExportTask(FileName, Packages));
			Wizard.Run(commands.ToArray());
		} // proc Run
	} // class ArcExportCommand

	#endregion

	#region -- class ArcCleanCommand ----------------------------------------------------

	[Description("Löscht die angegebenen Pakete aus dem lokalen Archiv.")]
	[CommandAttribute("arccls")]
	public class ArcCleanCommand : ArcCommand
	{
		/// <summary>
		/// Packages is the only parameter here, so every argument becomes a package name.
		/// </summary>
		public override void Run()
		{
			Wizard.Run(new ArcCleanTask(Packages));
		} // proc Run
	} // class ArcCleanCommand

	#endregion

	#region -- class ArcCommand ---------------------------------------------------------

	public abstract class ArcCommand : Command
	{
		public ArcCommand()
			: base()
		{
			// Packages stays null when the arguments end before its position.
			Packages = null;
		} // ctor

		/// <summary>Eine Liste von Paketnamen.</summary>
		[CommandParameter(10), Description("Eine Liste von Paketnamen.")]
		public String[] Packages { get; set; }
	} // class ArcCommand

	#endregion
}
