/*
 * Updates packages through the wizard's CollectPackagesTask inside Init; Execute is empty, so the
 * work happens only when Init is called.
 */
using System;
using RaldaRix.Admin.Commands;
using RaldaRix.Admin.Properties;
using RaldaRix.Admin.UI;
using RaldaRix.Packages;

namespace RaldaRix.Admin.Tasks
{
	public class ArcUpdateTask : ArcTask, ITaskInit
	{
		public ArcUpdateTask(string[] packages)
			: base(packages)
		{
		} // ctor

		public override string Name { get { return "Lädt Pakete in das lokale Archiv..."; } }

		public void Init()
		{
			CollectPackagesTask task = Wizard.FindTask<CollectPackagesTask>();
			if (task == null)
				throw new ArgumentNullException(Resources.CollectPackagesTaskIsNeeded);

			// ermittle die zu aktualisierenden Pakete
			string[] packages = null;
			if (Packages == null)
			{
				// With no package list given, every package the collect task gathered is taken.
				packages = new string[task.Packages.Count];
				for (int i = 0; i < packages.Length; i++)
					packages[i] = task.Packages[i].Name;
			}
			else
				packages = Packages;

			// aktualisiere die Pakete im Archiv
			foreach (var p in packages)
			{
				Package package = task.FindByName(p);
				// Names the collect task does not know are skipped without a message.
				if (package != null)
					task.UpdatePackage(package);
			}
		} // proc Init

		public override void Execute()
		{
		} // proc Execute
	} // class ArcUpdateTask
}
