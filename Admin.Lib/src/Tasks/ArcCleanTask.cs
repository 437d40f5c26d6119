/*
 * Removes the named packages from the archive, or all of them when none are given, logging each
 * removal and warning on unknown names, then writes the archive once.
 */
using RaldaRix.Core.Stuff;

namespace RaldaRix.Admin.Tasks
{
	public class ArcCleanTask : ArcTask
	{
		public ArcCleanTask(string[] packages)
			: base(packages)
		{
		} // ctor

		public override string Name { get { return "Lösche Pakete..."; } }

		public override void Execute()
		{
			string[] loop = Packages == null ? Arc.Packages.GetAllNames() : Packages;

			foreach (string p in loop)
			{
				if (Arc.Packages.Exists(p))
				{
					Log.WriteLine("- Entferne Paket: {0}", p);
					Arc.Packages.Remove(p);
				}
				else
					Log.PushColor(LogColor.Warning).WriteLine("- Pakete '{0}' nicht gefunden", p);
			}

			Arc.Write();
		} // proc Execute
	} // class ArcCleanTask
}
