using System;
using System.Collections.Generic;
using System.Reflection;

namespace RaldaRix.Core.Stuff
{
	#region -- class CollectedType ----------------------------------------------------

	/// <summary>Eine Klasse aus den geladenen Assemblies mit ihrem Attribut.</summary>
	public sealed class CollectedType
	{
		private readonly Type type;
		private readonly Attribute attribute;

		private CollectedType(Type type, Attribute attribute)
		{
			this.type = type;
			this.attribute = attribute;
		} // ctor

		/// <summary>Nur eine Assembly, die die Assembly des Attributs ist oder sie referenziert,
		/// kann Klassen mit dem Attribut enthalten.</summary>
		private static bool CanUse(Assembly asm, Assembly asmAttribute)
		{
			if (asm == asmAttribute)
				return true;
			string sName = asmAttribute.GetName().Name;
			foreach (AssemblyName n in asm.GetReferencedAssemblies())
			{
				if (String.Compare(n.Name, sName, StringComparison.OrdinalIgnoreCase) == 0)
					return true;
			}
			return false;
		} // func CanUse

		/// <summary>Alle Klassen der geladenen Assemblies, die das Attribut direkt tragen.</summary>
		public static IEnumerable<CollectedType> CollectClasses(Type attributeType)
		{
			return CollectClasses(attributeType, null);
		} // func CollectClasses

		/// <summary>Alle Klassen der geladenen Assemblies, die das Attribut direkt tragen und von
		/// baseType abgeleitet sind (baseType null: beliebig).</summary>
		public static IEnumerable<CollectedType> CollectClasses(Type attributeType, Type baseType)
		{
			List<CollectedType> types = new List<CollectedType>();
			HashSet<Assembly> seen = new HashSet<Assembly>();
			foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (!seen.Add(asm) || asm.IsDynamic || !CanUse(asm, attributeType.Assembly))
					continue;

				Type[] asmTypes;
				try
				{
					asmTypes = asm.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					asmTypes = e.Types; // nur die ladbaren Typen
				}

				foreach (Type t in asmTypes)
				{
					if (t == null || !t.IsClass || (baseType != null && !baseType.IsAssignableFrom(t)))
						continue;
					Attribute attr = Attribute.GetCustomAttribute(t, attributeType, false);
					if (attr != null)
						types.Add(new CollectedType(t, attr));
				}
			}
			return types;
		} // func CollectClasses

		public Type Type { get { return type; } }
		public Attribute Attribute { get { return attribute; } }
	} // class CollectedType

	#endregion
}
