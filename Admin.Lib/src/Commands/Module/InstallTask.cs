/*
 * InstallTask and RemoveTask change one product on a data source, each doing its database work
 * inside the scope returned by ChangeDatabase. Install checks the license first, then lets an
 * optional Extender run before and after the script, registration and extra-data steps. Commit and
 * Rollback are passed on to that Extender. RemoveTask runs the drop script, and
 * UpdateExtenderAttribute ties an extender class to a product ID.
 */
using System;
using RaldaRix.Admin.UI;

namespace RaldaRix.Admin.Commands.Module
{
	#region -- class InstallTask --------------------------------------------------------

	/// <summary>Installiert ein Produkt aus seinem Paket: Skripte, Registrierung, Zusatzdaten.</summary>
	public class InstallTask : ModulTask, ITaskTransaktion
	{
		public InstallTask(string sDataSource, Guid guidProductID, LicenseManager lm)
			: base(sDataSource, guidProductID, lm)
		{
		} // ctor

		public IInstallExtender Extender { get; protected set; }

		/// <summary>
		/// With an Extender set, its first panel replaces the base one.
		/// </summary>
		public override WizardPanel FirstPanel { get { return Extender != null ? Extender.FirstPanel : base.FirstPanel; } }
		public override string Name { get { return GetName("Installiere"); } }

		public override void Execute()
		{
			// The check runs only when the local package has the property License set to true; any
			// result other than Approved aborts before the database is touched.
			if (PkgLocal.GetProperty<bool>("License", false) && lm.CheckProduct(PkgLocal, LicenseCheckMode.Install) != LicenseState.Approved)
				throw new WizardException("Lizenz für das Produkt '{0}' verweigert.", PkgLocal.Product);

			using (ChangeDatabase())
			{
				// The Extender's Execute runs before the script and its Finish after the extra
				// data is copied, both within the same ChangeDatabase scope.
				if (Extender != null)
					Extender.Execute();

				RunScript();
				RegisterModul();
				CopyExtraData();

				if (Extender != null)
					Extender.Finish();
			}
		} // proc Execute

		public void Commit()
		{
			// An Extender without ITaskTransaktion, or no Extender, makes Commit and Rollback do
			// nothing.
			ITaskTransaktion t = Extender as ITaskTransaktion;
			if (t != null)
				t.Commit();
		} // proc Commit

		public void Rollback()
		{
			ITaskTransaktion t = Extender as ITaskTransaktion;
			if (t != null)
				t.Rollback();
		} // proc Rollback
	} // class InstallTask

	#endregion

	#region -- class RemoveTask ---------------------------------------------------------

	/// <summary>Entfernt ein installiertes Produkt mit dem Deinstallationsskript seines Pakets.</summary>
	public class RemoveTask : ModulTask
	{
		public RemoveTask(string sDataSource, Guid guidProductID)
			: base(sDataSource, guidProductID)
		{
		} // ctor

		public override string Name { get { return GetName("Entferne"); } }

		public override void Init()
		{
			base.Init();
			// A product that is not installed makes the task fail already in Init, so Execute
			// never runs the drop script.
			if (!ModulInstalled())
				throw new WizardException("Produkt '{0}' ist nicht installiert.", PkgRemote.Name);
		} // proc Init

		public override void Execute()
		{
			using (ChangeDatabase())
				RunDropScript();
		} // proc Execute
	} // class RemoveTask

	#endregion

	#region -- class UpdateExtenderAttribute --------------------------------------------

	/// <summary>Kennzeichnet die Erweiterung (IUpdateExtender) der Aktualisierung eines Produkts.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class UpdateExtenderAttribute : Attribute
	{
		public UpdateExtenderAttribute(string productId)
		{
			// A string that is not in a Guid format throws FormatException when the attribute is
			// created.
			this.ProductID = new Guid(productId);
		} // ctor

		public Guid ProductID { get; private set; }
	} // class UpdateExtenderAttribute

	#endregion
}
