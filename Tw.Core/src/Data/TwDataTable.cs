using System;
using System.Data;

namespace RaldaRix.Core.Data
{
	#region -- class TwDataTable ------------------------------------------------------

	/// <summary>DataTable that can write itself as CSV.</summary>
	public class TwDataTable : DataTable
	{
		public TwDataTable(string sTableName)
			: base(sTableName)
		{
		} // ctor

		/// <summary>Writes all rows as CSV (UTF-8, list separator of the current culture).</summary>
		/// <param name="lHeader">true: first line holds the column names.</param>
		public void WriteCsv(string sFileName, bool lHeader)
		{
			using (DataTableReader r = CreateDataReader())
				r.ExportToCsv(sFileName, lHeader);
		} // proc WriteCsv
	} // class TwDataTable

	#endregion
}
