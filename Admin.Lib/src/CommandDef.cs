/*
 * CommandDef describes a command type through reflection: its name, its Description attribute, and
 * its public properties marked with CommandParameter, sorted by Order into positional parameters.
 * CreateCommand turns a positional string array into a new command instance, converting each
 * argument through TypeConverter. CreateArgument works the other way, writing " --command name"
 * followed by quoted values so a command can be rebuilt from a command line. CommandParameterDef
 * wraps one property and supplies its order, name, optionality and the element type used for
 * conversion.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;

namespace RaldaRix.Admin
{
	#region -- class CommandDef ---------------------------------------------------------

	internal sealed class CommandDef
	{
		private Type oCmdType;

		private String sName;
		private String sDescription;
		private CommandParameterDef[] oParams;

		public CommandDef(Type oCmdType, CommandAttribute oAttr)
		{
			this.oCmdType = oCmdType;

			// Name des Befehls
			this.sName = oAttr.Name;

			// Beschreibung des Commands
			DescriptionAttribute oAttrDescr = (DescriptionAttribute)Attribute.GetCustomAttribute(oCmdType, typeof(DescriptionAttribute));
			this.sDescription = oAttrDescr == null ? "" : oAttrDescr.Description;

			// Parameter des Befehls suchen
			List<CommandParameterDef> lstParams = new List<CommandParameterDef>();
			foreach (PropertyInfo pi in oCmdType.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty))
			{
				CommandParameterAttribute oAttrParam = (CommandParameterAttribute)Attribute.GetCustomAttribute(pi, typeof(CommandParameterAttribute));
				if (oAttrParam != null)
					lstParams.Add(new CommandParameterDef(pi, oAttrParam));
			}
			// Sorting uses CommandParameterDef.CompareTo, so argument positions follow ascending
			// Order. For example, orders 10, 20 and 1000 map to sArgs[0], sArgs[1] and sArgs[2].
			lstParams.Sort();
			oParams = lstParams.ToArray();
		} // ctor

		/// <summary>
		/// The converter is looked up for PropertyType, which is the element type for arrays and
		/// the underlying type for Nullable. So an int[] or int? parameter converts each string as
		/// int. If no string conversion exists, this throws ArgumentException; errors from the
		/// converter itself propagate.
		/// </summary>
		private Object ConvertArg(CommandParameterDef oParam, String sArg)
		{
			// ermittle den Konverter
			TypeConverter cvt = TypeDescriptor.GetConverter(oParam.PropertyType);
			if (cvt.CanConvertFrom(typeof(String)))
				return cvt.ConvertFrom(sArg);
			else
				throw new ArgumentException(String.Format("Parameter '{0}' konnte nicht in '{1}' konvertiert werden.", oParam.Name, oParam.PropertyType.Name));
		} // func ConvertArg

		/// <summary>
		/// The command type needs a parameterless constructor. As a trace, take parameters A
		/// (String) and B (int[], last) with arguments "x", "1", "2", "". A becomes "x". B starts a
		/// list holding 1, the extra "2" is appended, and the empty string is skipped, so B becomes
		/// int[] {1, 2}.
		/// </summary>
		public Command CreateCommand(String[] sArgs)
		{
			ConstructorInfo ci = oCmdType.GetConstructor(new Type[0]);
			Command cmd = (Command)ci.Invoke(null);

			// Counts the arguments consumed, for the optional check below. When sArgs is null it
			// stays 0, so every non-optional parameter then throws.
			int iArgCount = 0;

			if (sArgs != null)
			{
				List<Object> lstParams = null;											// Parameter für den Array
				CommandParameterDef oArrayParam = null;							// Parameter für den Array

				for (iArgCount = 0; iArgCount < sArgs.Length; iArgCount++)
				{
					if (iArgCount < oParams.Length) // Bekannt für das Kommando
					{
						CommandParameterDef oParam = oParams[iArgCount];
						// Only an array that is the last parameter collects all remaining
						// arguments.
						if (iArgCount == oParams.Length - 1 && oParam.IsArray) // Letzter Paramenter ist ein Array
						{
							lstParams = new List<Object>();
							if (!String.IsNullOrEmpty(sArgs[iArgCount]))
								lstParams.Add(ConvertArg(oParam, sArgs[iArgCount]));

							oArrayParam = oParam;
						}
						else // ein Parameter
						{
							// setze ihn auf Default
							if (String.IsNullOrEmpty(sArgs[iArgCount]))
							{
								// An empty argument sets a String property to null. Properties of
								// other types keep whatever value the constructor gave them.
								if (oParam.PropertyType == typeof(String))
									oParam.SetValue(cmd, null);
							}
							else if (oParam.IsArray)
							{
								// An array parameter that is not last receives a one-element
								// array.
								Array oSingle = Array.CreateInstance(oParam.PropertyType, 1);
								oSingle.SetValue(ConvertArg(oParam, sArgs[iArgCount]), 0);
								oParam.SetValue(cmd, oSingle);
							}
							else
								oParam.SetValue(cmd, ConvertArg(oParam, sArgs[iArgCount]));
							oParam = null;
						}
					}
					else
					{
						// Arguments beyond the declared parameters are accepted only when the last
						// parameter is an array.
						if (oArrayParam == null)
							throw new ArgumentException("Zu viele Paramter");

						if (!String.IsNullOrEmpty(sArgs[iArgCount]))
							lstParams.Add(ConvertArg(oArrayParam, sArgs[iArgCount]));
					} // if
				} // for

				if(oArrayParam != null)
				{
					// The array is created with the element type so the property setter receives,
					// for example, an int[] rather than an object[].
					Array oValue = Array.CreateInstance(oArrayParam.PropertyType, lstParams.Count);
					for(int i = 0;i < lstParams.Count;i++)
						oValue.SetValue(lstParams[i], i);

					oArrayParam.SetValue(cmd, oValue);
				}
			} // if

			// prüfe ob alle Parameter eingetragen sind
			for (int i = iArgCount; i < oParams.Length; i++)
			{
				// Every parameter after the last supplied argument must be optional. A trailing
				// array that was reached counts as supplied, even when it is empty.
				if (!oParams[i].Optional)
					throw new ArgumentException(String.Format("Parameter '{0}' ist nicht optional.", oParams[i].Name));
			} // for

			return cmd;
		} // func CreateCommand

		/// <summary>
		/// Values are written in parameter order, for example ` --command name x "a b" ""`. A null
		/// value is written as "", and each array element becomes its own argument.
		/// </summary>
		public void CreateArgument(Command oCmd, StringBuilder sb)
		{
            sb.Append(" --command ").Append(Name);
			foreach (CommandParameterDef oParam in oParams)
			{
				object oValue = oParam.GetValue(oCmd);
				
				if (oValue != null)
				{
					if (oValue.GetType().IsArray)
					{
						Object[] oArray = (object[])oValue;
						foreach (Object o in oArray)
							CreateArgumentParameter(sb, o);
					}
					else
						CreateArgumentParameter(sb, oValue);
				}
				else
					CreateArgumentParameter(sb, "");
			}
		} // proc CreateArgument

		/// <summary>
		/// An empty value becomes "". A value containing a space or a quote is wrapped in quotes
		/// with inner quotes doubled, so `a"b` becomes `"a""b"`. Any other value is written bare.
		/// </summary>
		private static void CreateArgumentParameter(StringBuilder sb, Object oParameter)
		{
			string sParameter = oParameter.ToString();
			if (String.IsNullOrEmpty(sParameter))
				sb.Append(" \"\"");
			else if (sParameter.IndexOfAny(new char[] { ' ', '\"' }) >= 0)
				sb.Append(" \"").Append(sParameter.Replace("\"", "\"\"")).Append('"');
			else
				sb.Append(' ').Append(sParameter);
		} // proc CreateArgumentParameter

		// -- Properties ----------------------------------------------------

		public String Name { get { return sName; } }
		public String Description { get { return sDescription; } }

		public CommandParameterDef[] Params { get { return oParams; } }

	} // class CommandDef

	#endregion

	#region -- class CommandParameterDef ------------------------------------------------

	internal class CommandParameterDef : IComparable
	{
		private PropertyInfo pi;

		private int iOrder;
		private bool lOptional;
		private String sName;
		private String sDescription;

		public CommandParameterDef(PropertyInfo pi, CommandParameterAttribute oAttr)
		{
			this.pi = pi;

			this.iOrder = oAttr.Order;

			// Parametername ist der Variablenname
			if (String.IsNullOrEmpty(oAttr.Name))
				sName = pi.Name;
			else
				sName = oAttr.Name;
			lOptional = oAttr.Optional;

			// Beschreibung
			DescriptionAttribute oAttrDescr = (DescriptionAttribute)Attribute.GetCustomAttribute(pi, typeof(DescriptionAttribute));
			sDescription = oAttrDescr == null ? "" : oAttrDescr.Description;
		} // ctor

		/// <summary>
		/// A smaller Order sorts first, for example 10 against 1000 gives -990. A
		/// non-CommandParameterDef argument makes this instance compare as smaller.
		/// </summary>
		public int CompareTo(object obj)
		{
			CommandParameterDef oParam = obj as CommandParameterDef;
			if (oParam == null)
				return -1;

			return iOrder - oParam.iOrder;
		} // func CompareTo

		public void SetValue(Command oCmd, object oValue)
		{
			pi.SetValue(oCmd, oValue, null);
		} // proc SetValue

		public object GetValue(Command oCmd)
		{
			return pi.GetValue(oCmd, null);
		} // func GetValue

		// -- Properties ----------------------------------------------------

		/// <summary>Sortierreihenfolge.</summary>
		public int Order { get { return iOrder; } }
		/// <summary>
		/// Gives the element type used for conversion and array creation: int[] yields int, int?
		/// yields int, and any other type is returned unchanged.
		/// </summary>
		public Type PropertyType
		{
			get
			{
				if (pi.PropertyType.IsArray)
					return pi.PropertyType.GetElementType();
				else if (pi.PropertyType.IsGenericType && pi.PropertyType.Name == "Nullable`1")
					return Nullable.GetUnderlyingType(pi.PropertyType);
				else
					return pi.PropertyType;
			}
		} // prop PropertyType

		/// <summary>Parameter hat mehre Arguments.</summary>
		public bool IsArray { get { return pi.PropertyType.IsArray; } }
		/// <summary>Parametername.</summary>
		public String Name { get { return sName; } }
		/// <summary>Ist dieser Parameter optional.</summary>
		public bool Optional { get { return lOptional; } }

		/// <summary>Beschreibung</summary>
		public String Description { get { return sDescription; } }
	} // class CommandParameterDef

	#endregion
}
