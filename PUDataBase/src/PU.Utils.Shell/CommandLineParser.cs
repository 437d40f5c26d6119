using System;
using System.Collections.Specialized;

namespace PU.Utils.Shell
{
	#region -- class CommandLineParser ------------------------------------------------

	/// <summary>Liest die Parameter der Befehlszeile in der Form /name:wert (oder /name ohne Wert).</summary>
	public static class CommandLineParser
	{
		private static readonly StringDictionary parameters = new StringDictionary();

		public static void Init(string[] args)
		{
			parameters.Clear();
			foreach (string sArg in args)
			{
				if (sArg.Length < 2 || sArg[0] != '/')
					continue;

				int iPos = sArg.IndexOf(':');
				if (iPos == -1)
					parameters[sArg.Substring(1)] = String.Empty;
				else
					parameters[sArg.Substring(1, iPos - 1)] = sArg.Substring(iPos + 1);
			}
		} // proc Init

		/// <summary>Wert eines Parameters (Groß-/Kleinschreibung egal); null, wenn er fehlt.</summary>
		public static StringDictionary Parameters { get { return parameters; } }
	} // class CommandLineParser

	#endregion
}
