/*
 * Updates an installed product module as a wizard task that can take part in a transaction. Init
 * throws a WizardException when the module is not installed, and only after that check looks up an
 * IUpdateExtender from the remote package's "tasks" items. Execute checks the license when the
 * package asks for it, then, inside ChangeDatabase, runs the extender's Execute, the script,
 * module registration, the extra data and the extender's Finish. Commit and Rollback are passed on
 * to the extender only when it implements ITaskTransaktion.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using RaldaRix.Admin.Commands.Module;
using RaldaRix.Admin.UI;
using RaldaRix.Admin.Instance;
using RaldaRix.Core;
using RaldaRix.Core.Stuff;
using RaldaRix.Packages;
using RaldaRix.Admin.Interfaces;

namespace RaldaRix.Admin.Tasks
{
	public class UpdateTask : ModulTask, ITaskTransaktion
	{
		public UpdateTask(string sDataSource, Guid guidProductID) : base(sDataSource, guidProductID) { Extender = null; }
		public UpdateTask(string sDataSource, Guid guidProductID, LicenseManager lm) : base(sDataSource, guidProductID, lm) { Extender = null; }

		public IUpdateExtender Extender { get; private set; }

		public override WizardPanel FirstPanel { get { return Extender != null ? Extender.FirstPanel : base.FirstPanel; } }
		public override string Name { get { return GetName("Aktualisiere"); } }

		private void FindExtender()
		{
			foreach (PackageItem pi in PkgRemote.Items.Where(p => p.Type == "tasks"))
			{
				Assembly.Load(pi.Data.ReadToArray());
				IEnumerable<CollectedType> collectedTypes = CollectedType.CollectClasses(typeof(UpdateExtenderAttribute));
				foreach (CollectedType ct in collectedTypes)
				{
					// The first UpdateExtenderAttribute type for this ProductID with a constructor
					// taking UpdateTask wins; matching types without such a constructor are
					// logged.
					if (((UpdateExtenderAttribute)ct.Attribute).ProductID == ProductID)
					{
						var ci = ct.Type.GetConstructor(new Type[] { typeof(UpdateTask) });
						if (ci != null)
						{
							Extender = (IUpdateExtender)ci.Invoke(new object[] { this });
							return;
						}
						else
						{
							Log.WriteLine("Kein gültiger Konstruktor für den UpdateExtender: {0}", ct.Type.FullName);
						}
					}
				}
			}
		}

		public override void Init()
		{
			base.Init();

			// Prüfe ob das Modul eingeknpielt ist
			if (ModulInstalled() == false)
				throw new WizardException("Produkt '{0}' ist nicht installiert.", PkgRemote.Name);
			
			FindExtender();
			if (Extender != null)
				Extender.Init();
		}

		public override void Execute()
		{
			// The license check runs before any database change. A package without the License
			// property skips the check, and any state other than Approved aborts with a
			// WizardException.
			if ((bool)PkgLocal.GetProperty<bool>("License", false))
			{
				if (lm.CheckProduct(PkgLocal, LicenseCheckMode.Update) != LicenseState.Approved)
				{
					throw new WizardException("Lizenz für das Produkt '{0}' verweigert.", PkgLocal.Product);
				}
			}

			using (ChangeDatabase())
			{
				if (Extender != null)
					Extender.Execute();

				RunScript();

				RegisterModul();

				// Extra data is copied for every package here, without checking the Database
				// property.
				CopyExtraData();

				if (Extender != null)
					Extender.Finish();
			}
		}

		public void Commit()
		{
			// Without a transactional extender, Commit and Rollback do nothing.
			var tExtender = Extender as ITaskTransaktion;
			if (tExtender != null)
				tExtender.Commit();
		}

		public void Rollback()
		{
			var tExtender = Extender as ITaskTransaktion;
			if (tExtender != null)
				tExtender.Rollback();
		}
	} // class UpdateTask
} // namespace RaldaRix.Admin.Tasks
