using System;
using System.Collections.Generic;
using System.Linq;
using RaldaRix.Admin.UI;
using RaldaRix.Core.Stuff;
using RaldaRix.Packages;

namespace RaldaRix.Admin
{
	#region -- class LicenseManager -----------------------------------------------------

	/// <summary>
	/// Fasst die Lizenzsysteme zusammen: jede Klasse der geladenen Assemblies, die ILicenseCheck
	/// oder ILicenseBuy umsetzt (z.B. TwLicenseSystem), mit einem Konstruktor (IServiceProvider).
	/// </summary>
	public sealed class LicenseManager : IDisposable
	{
		private readonly List<object> systems = new List<object>();

		private LicenseManager(IServiceProvider sp)
		{
			foreach (Type t in AppDomain.CurrentDomain.GetAssemblies().Where(a => a == GetType().Assembly || a.GetReferencedAssemblies().Any(n => n.Name == GetType().Assembly.GetName().Name)).SelectMany(a => a.GetTypes()))
			{
				if (t.IsClass && !t.IsAbstract && (typeof(ILicenseCheck).IsAssignableFrom(t) || typeof(ILicenseBuy).IsAssignableFrom(t)))
					systems.Add(Activator.CreateInstance(t, sp));
			}
		} // ctor

		public void Dispose()
		{
			foreach (IDisposable d in systems.OfType<IDisposable>())
				d.Dispose();
			systems.Clear();
		} // proc Dispose

		/// <summary>Liefert den LicenseManager des Dienstanbieters oder erzeugt einen neuen.</summary>
		/// <param name="lOwner"><c>true</c>, wenn der Aufrufer den neuen Manager freigeben muss.</param>
		public static LicenseManager GetLicenseManager(IServiceProvider sp, out bool lOwner)
		{
			LicenseManager lm = sp.GetService<LicenseManager>();
			lOwner = lm == null;
			return lm ?? new LicenseManager(sp);
		} // func GetLicenseManager

		/// <summary>Ein Lizenzsystem, das das Produkt freigibt, genügt; sonst gilt die Antwort des letzten, das es kennt.</summary>
		public LicenseState CheckProduct(Package pkg, LicenseCheckMode mode)
		{
			LicenseState state = LicenseState.Unknown;
			foreach (ILicenseCheck c in systems.OfType<ILicenseCheck>())
			{
				LicenseState s = c.CheckProdukt(pkg, mode);
				if (s == LicenseState.Approved)
					return s;
				if (s != LicenseState.Unknown)
					state = s;
			}
			return state;
		} // func CheckProduct

		public void RegisterLicense(Package pkg)
		{
			foreach (ILicenseCheck c in systems.OfType<ILicenseCheck>())
				c.RegisterLicense(pkg);
		} // proc RegisterLicense

		/// <summary>Erste Seite des Lizenzsystems nach dem, dem typeFrom gehört; null, wenn keines mehr folgt.</summary>
		public WizardPanel GetNextWizard(Type typeFrom, Package[] needLicense)
		{
			List<ILicenseBuy> buy = systems.OfType<ILicenseBuy>().ToList();
			int i = buy.FindIndex(c => c.IsMyPanel(typeFrom)) + 1;
			return i < buy.Count ? buy[i].CreatePanel(needLicense) : null;
		} // func GetNextWizard
	} // class LicenseManager

	#endregion
}
