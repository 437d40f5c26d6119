using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Text;

using RaldaRix.Core.Stuff;

namespace RaldaRix.Core.Data
{
	#region -- class DBConExtra -------------------------------------------------------

	/// <summary>Extensions for commands and readers: parameters, columns by name, CSV export.</summary>
	public static class DBConExtra
	{
		#region -- Command ----------------------------------------------------------------

		/// <summary>Adds an input parameter; null is passed as DBNull.</summary>
		public static DbParameter AddParameter(this DbCommand cmd, string sName, object value)
		{
			DbParameter p = cmd.CreateParameter();
			p.ParameterName = sName;
			p.Value = value ?? DBNull.Value;
			cmd.Parameters.Add(p);
			return p;
		} // func AddParameter

		#endregion

		#region -- Reader -----------------------------------------------------------------

		/// <summary>Index of a column, compared case-insensitively; -1 or an exception if it is missing.</summary>
		public static int FindColumn(this IDataReader r, string sColumnName, bool lThrowException)
		{
			for (int i = 0; i < r.FieldCount; i++)
			{
				if (String.Compare(r.GetName(i), sColumnName, StringComparison.OrdinalIgnoreCase) == 0)
					return i;
			}
			if (lThrowException)
				throw new IndexOutOfRangeException(String.Format("Spalte '{0}' nicht gefunden.", sColumnName));
			return -1;
		} // func FindColumn

		public static string GetString(this IDataRecord r, string sColumnName)
		{
			int i = r.GetOrdinal(sColumnName);
			return r.IsDBNull(i) ? null : r.GetString(i);
		} // func GetString

		public static bool GetBoolean(this IDataRecord r, string sColumnName)
		{
			return r.GetBoolean(r.GetOrdinal(sColumnName));
		} // func GetBoolean

		#endregion

		#region -- ExportToCsv ------------------------------------------------------------

		/// <summary>Writes all records of the reader as CSV into the file (UTF-8, list separator of the current culture).</summary>
		/// <returns>Number of records written.</returns>
		public static int ExportToCsv(this IDataReader r, string sFileName, bool lHeader = true)
		{
			CultureInfo ci = CultureInfo.CurrentCulture;
			using (StreamWriter sw = new StreamWriter(sFileName, false, Encoding.UTF8))
				return ExportToCsv(r, sw, lHeader, ci, ci.TextInfo.ListSeparator[0]);
		} // func ExportToCsv

		/// <summary>Writes all records of the reader as CSV; only FieldCount, Read and GetValue are used (GetName for the header).</summary>
		/// <param name="ci">Culture for numbers and dates, null for the current culture.</param>
		/// <returns>Number of records written.</returns>
		public static int ExportToCsv(IDataReader r, TextWriter tw, bool lHeader, CultureInfo ci, char cSep)
		{
			if (ci == null)
				ci = CultureInfo.CurrentCulture;

			int iFields = r.FieldCount;
			if (lHeader)
			{
				for (int i = 0; i < iFields; i++)
					WriteCsvValue(tw, i, r.GetName(i), ci, cSep);
				tw.WriteLine();
			}

			int iRows = 0;
			while (r.Read())
			{
				for (int i = 0; i < iFields; i++)
					WriteCsvValue(tw, i, r.GetValue(i), ci, cSep);
				tw.WriteLine();
				iRows++;
			}
			return iRows;
		} // func ExportToCsv

		private static void WriteCsvValue(TextWriter tw, int iIndex, object value, CultureInfo ci, char cSep)
		{
			if (iIndex > 0)
				tw.Write(cSep);

			string s;
			if (value == null || value is DBNull)
				return;
			else if (value is byte[])
				s = "0x" + Procs.BytesToHex((byte[])value);
			else if (value is IFormattable)
				s = ((IFormattable)value).ToString(null, ci);
			else
				s = value.ToString();

			tw.Write(CsvField(s, cSep.ToString()));
		} // proc WriteCsvValue

		/// <summary>Quotes a CSV field that holds the separator, a quote or a line break.</summary>
		internal static string CsvField(string sValue, string sSep)
		{
			if (sValue.IndexOf(sSep, StringComparison.Ordinal) >= 0 || sValue.IndexOfAny(new char[] { '"', '\r', '\n' }) >= 0)
				return "\"" + sValue.Replace("\"", "\"\"") + "\"";
			return sValue;
		} // func CsvField

		#endregion
	} // class DBConExtra

	#endregion
}
