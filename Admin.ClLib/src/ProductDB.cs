using System;
using System.Data;
using RaldaRix.Core.Data;
using Utils.Webservice;

namespace RaldaRix.Admin.Client
{
	#region -- class ProductDB --------------------------------------------------------

	/// <summary>Module der Produktverwaltung (Datenbank Module) einer Instanz.</summary>
	public static class ProductDB
	{
		/// <summary>Ablageort eines Moduls im Dateispeicher des Servers (z.B. Abschnitt setup).</summary>
		public static string ModulExtraPath(DBCon oCon, Guid guidModulID, string sSection)
		{
			return CoreDB.ModulExtraPath(oCon, guidModulID, sSection);
		} // func ModulExtraPath

		/// <summary>Die Module der Instanz (ID, Name, Version, ...), mit lActiveOnly nur die aktiven.</summary>
		public static DataTable ModulList(DBCon oCon, bool lActiveOnly)
		{
			return WebserviceHelper.ModulList(oCon, lActiveOnly);
		} // func ModulList
	} // class ProductDB

	#endregion
}
