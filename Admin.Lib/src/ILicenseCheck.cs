using System;
using System.Windows.Forms;
using System.ServiceProcess;
using RaldaRix.Admin.Instance;
using RaldaRix.Packages;

namespace RaldaRix.Admin
{
    public enum LicenseState
    {
        Unknown,
        /// <summary>Produkt wird genutzt</summary>
        Approved,
        /// <summary>Prdoukt darf nicht betrieben werden</summary>
        Denied,
        /// <summary>Produkt darf nicht betrieben werden auf Grund einer Abfrage per Webservice</summary>
        Rejected,
        /// <summary>Es wurde versucht eine veraltete Lizenz eingegeben</summary>
        VersionCheckFailed,
        Licensed = Approved,
        LockedNeedsUpdate = Denied,
        PreBetaVersion = Rejected,
        BetaVersion = VersionCheckFailed,
        StandardVersion = Unknown
    } // enum LicenseState

    public enum LicenseCheckMode
    {
        Check,
        Install,
        Update,
        Silent
    } // enum LicenseCheckMode

    /// <summary>
    /// Checks a product package for the given mode and can register its licence.
    /// </summary>
    public interface ILicenseCheck
    {
        /// <summary>
        /// The result is one of the LicenseState values; Unknown is the first value and thus the
        /// default.
        /// </summary>
        LicenseState CheckProdukt(Package pkgProduct, LicenseCheckMode checkMode);
        void RegisterLicense(Package pkgProduct);
        /// <summary>
        /// Identifies this licence checker.
        /// </summary>
        Guid ID { get; }
    } // interface ILicenseCheck
} // namespace RaldaRix.Admin
