/*
 * Builds a WizardPanel from an array of packages, and answers with a bool whether a given Type is
 * its own.
 */
using System;
using RaldaRix.Packages;
using System.Windows.Forms;

namespace RaldaRix.Admin
{
    public interface ILicenseBuy
    {
        RaldaRix.Admin.UI.WizardPanel CreatePanel(Package[] oNeedLicense);
        bool IsMyPanel(Type typeFrom);
    } // interface ILicenseBuy
} // namespace RaldaRix.Admin
