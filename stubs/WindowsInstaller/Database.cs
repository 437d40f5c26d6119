// Stand-in for Database of the Windows Installer classes (Microsoft.Deployment.WindowsInstaller.dll),
// with the members that Start and the msiexec stand-in call. A package here is a text file with
// one `Name=Value` line per row of its Property table, its only table.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Microsoft.Deployment.WindowsInstaller
{
	public class Database : IDisposable
	{
		private static readonly Regex propertyQuery = new Regex(@"^SELECT `Value` FROM `Property` WHERE `Property` = '([^']*)'$", RegexOptions.IgnoreCase);
		private readonly Dictionary<string, string> properties = new Dictionary<string, string>();

		public Database(string filePath)
		{
			foreach (var line in File.ReadAllLines(filePath))
			{
				if (line.Trim().Length == 0)
					continue;
				var i = line.IndexOf('=');
				if (i <= 0)
					throw new InvalidDataException("Not a Windows Installer package: " + filePath);
				properties[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
			}
		}

		/// <summary>Answers the one query form that is asked here: a value of the Property table; null when the row is missing.</summary>
		public object ExecuteScalar(string sql)
		{
			var m = propertyQuery.Match(sql.Trim());
			if (!m.Success)
				throw new NotSupportedException("Query not supported: " + sql);
			string value;
			return properties.TryGetValue(m.Groups[1].Value, out value) ? value : null;
		}

		public void Dispose()
		{
		}
	}
}
