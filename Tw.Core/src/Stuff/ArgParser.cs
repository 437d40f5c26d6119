using System;
using System.Collections.Generic;
using System.Linq;

namespace RaldaRix.Core.Stuff
{
	#region -- class ArgumentValue ----------------------------------------------------

	/// <summary>Ein Parameter der Befehlszeile mit seinen Argumenten.</summary>
	public sealed class ArgumentValue
	{
		private readonly string sName;
		private readonly List<string> lstParams = new List<string>();

		internal ArgumentValue(string sName)
		{
			this.sName = sName;
		} // ctor

		public override string ToString()
		{
			return sName.Length == 0 ? String.Join(" ", lstParams) : "--" + sName + (lstParams.Count > 0 ? " " + String.Join(" ", lstParams) : String.Empty);
		} // func ToString

		/// <summary>Registrierter Name des Parameters (auch wenn Kurzform oder Alias angegeben
		/// wurde); leer für Argumente ohne Parameter.</summary>
		public string Name { get { return sName; } }
		/// <summary>Die Argumente des Parameters.</summary>
		public List<string> Params { get { return lstParams; } }
	} // class ArgumentValue

	#endregion

	#region -- class ArgParser --------------------------------------------------------

	/// <summary>Befehlszeilen-Parser. Parameter werden mit <c>--name</c>, <c>--alias</c> oder
	/// <c>-k</c> (Kurzform) angegeben, gefolgt von ihren Argumenten. Die Argumente eines
	/// Parameters enden beim nächsten Parameter oder wenn die Höchstzahl erreicht ist; weitere
	/// Argumente gelten als Argumente ohne Parameter (Name leer). Zu wenige Argumente sind ein
	/// Fehler. Nicht registrierte Parameter werden mit allen folgenden Argumenten übernommen.
	/// Lange Namen werden ohne Beachtung der Groß-/Kleinschreibung verglichen.</summary>
	public static class ArgParser
	{
		#region -- class ArgumentDef --------------------------------------------------

		private sealed class ArgumentDef
		{
			public string Name;
			public int MinArgs;
			public int MaxArgs;
			public char ShortName;
			public string Alias;

			public bool IsName(string sName)
			{
				return String.Compare(Name, sName, StringComparison.OrdinalIgnoreCase) == 0
					|| (Alias != null && String.Compare(Alias, sName, StringComparison.OrdinalIgnoreCase) == 0);
			} // func IsName
		} // class ArgumentDef

		#endregion

		private static readonly object lockParser = new object();
		private static readonly List<ArgumentDef> defs = new List<ArgumentDef>();
		private static readonly List<ArgumentValue> values = new List<ArgumentValue>();

		#region -- Add ----------------------------------------------------------------

		/// <summary>Registriert einen Parameter. Eine neue Registrierung desselben Namens ersetzt
		/// die alte.</summary>
		/// <param name="sName">Name für <c>--name</c>.</param>
		/// <param name="iMinArgs">Mindestanzahl der Argumente.</param>
		/// <param name="iMaxArgs">Höchstanzahl der Argumente, negativ für beliebig viele.</param>
		/// <param name="cShortName">Kurzform für <c>-k</c>, <c>'\0'</c> für keine.</param>
		/// <param name="sAlias">Weiterer Name für <c>--alias</c>.</param>
		public static void Add(string sName, int iMinArgs, int iMaxArgs, char cShortName = '\0', string sAlias = null)
		{
			if (String.IsNullOrEmpty(sName))
				throw new ArgumentNullException("sName");
			if (iMaxArgs < 0)
				iMaxArgs = Int32.MaxValue;
			if (iMinArgs < 0 || iMinArgs > iMaxArgs)
				throw new ArgumentException(String.Format("Ungültige Argumentanzahl ({0} bis {1}) für den Parameter '{2}'.", iMinArgs, iMaxArgs, sName));

			lock (lockParser)
			{
				defs.RemoveAll(d => d.IsName(sName));
				defs.Add(new ArgumentDef() { Name = sName, MinArgs = iMinArgs, MaxArgs = iMaxArgs, ShortName = cShortName, Alias = sAlias });
			}
		} // proc Add

		private static ArgumentDef FindDef(string sName)
		{
			return defs.FirstOrDefault(d => d.IsName(sName));
		} // func FindDef

		private static ArgumentDef FindDef(char cShortName)
		{
			return defs.FirstOrDefault(d => d.ShortName != '\0' && d.ShortName == cShortName);
		} // func FindDef

		#endregion

		#region -- Parse --------------------------------------------------------------

		/// <summary>Liest die Befehlszeile des eigenen Prozesses (ohne den Programmnamen).</summary>
		public static void Parse()
		{
			Parse(Environment.GetCommandLineArgs().Skip(1).ToArray());
		} // proc Parse

		private static bool IsSwitch(string sArg)
		{
			// "-" und "--" allein sowie negative Zahlen sind Argumente
			return sArg.Length > 1 && sArg[0] == '-'
				&& !Char.IsDigit(sArg[1]) && !(sArg.Length == 2 && sArg[1] == '-');
		} // func IsSwitch

		private static void CheckArgs(ArgumentValue cur, ArgumentDef def)
		{
			if (def != null && cur.Params.Count < def.MinArgs)
				throw new ArgumentException(String.Format("Der Parameter '--{0}' erwartet mindestens {1} Argument(e), angegeben wurden {2}.", def.Name, def.MinArgs, cur.Params.Count));
		} // proc CheckArgs

		/// <summary>Liest die Argumente; die Werte eines vorherigen Aufrufs werden ersetzt.</summary>
		public static void Parse(string[] args)
		{
			List<ArgumentValue> parsed = new List<ArgumentValue>();
			lock (lockParser)
			{
				ArgumentValue cur = null;
				ArgumentDef curDef = null;
				foreach (string sArg in args)
				{
					if (sArg != null && IsSwitch(sArg))
					{
						if (cur != null)
							CheckArgs(cur, curDef);

						if (sArg[1] == '-')
						{
							string sName = sArg.Substring(2);
							curDef = FindDef(sName);
							cur = new ArgumentValue(curDef == null ? sName : curDef.Name);
						}
						else
						{
							string sName = sArg.Substring(1);
							// "-eq" sind die kurzen Schalter e und q, wenn kein Parameter so heißt
							if (sName.Length > 1 && FindDef(sName) == null && sName.All(c => FindDef(c) != null))
							{
								foreach (char c in sName.Substring(0, sName.Length - 1))
									parsed.Add(new ArgumentValue(FindDef(c).Name));
								sName = sName.Substring(sName.Length - 1);
							}
							curDef = sName.Length == 1 ? FindDef(sName[0]) : FindDef(sName);
							cur = new ArgumentValue(curDef == null ? sName : curDef.Name);
						}
						parsed.Add(cur);
					}
					else
					{
						// Argument des laufenden Parameters oder ohne Parameter
						bool lOwn = cur != null && (cur.Name.Length == 0 || curDef == null || cur.Params.Count < curDef.MaxArgs);
						if (!lOwn)
						{
							if (cur != null)
								CheckArgs(cur, curDef);
							cur = new ArgumentValue(String.Empty);
							curDef = null;
							parsed.Add(cur);
						}
						cur.Params.Add(sArg ?? String.Empty);
					}
				}
				if (cur != null)
					CheckArgs(cur, curDef);

				values.Clear();
				values.AddRange(parsed);
			}
		} // proc Parse

		#endregion

		#region -- Values -------------------------------------------------------------

		private static string GetDefName(string sName)
		{
			ArgumentDef def = FindDef(sName);
			return def == null ? sName : def.Name;
		} // func GetDefName

		/// <summary>Wurde der Parameter (Name oder Alias) angegeben?</summary>
		public static bool ExistsValue(string sName)
		{
			return GetValues(sName).Length > 0;
		} // func ExistsValue

		/// <summary>Alle Angaben des Parameters (Name oder Alias) in der Reihenfolge der
		/// Befehlszeile, eine je Vorkommen.</summary>
		public static ArgumentValue[] GetValues(string sName)
		{
			lock (lockParser)
			{
				string sDefName = GetDefName(sName);
				return values.Where(v => v.Name.Length > 0 && String.Compare(v.Name, sDefName, StringComparison.OrdinalIgnoreCase) == 0).ToArray();
			}
		} // func GetValues

		/// <summary>Alle gelesenen Angaben in der Reihenfolge der Befehlszeile, Argumente ohne
		/// Parameter mit leerem Namen.</summary>
		public static ArgumentValue[] Args
		{
			get
			{
				lock (lockParser)
					return values.ToArray();
			}
		} // prop Args

		#endregion
	} // class ArgParser

	#endregion
}
