using System;

namespace RaldaRix.Admin
{
	#region -- class CommandAttribute ---------------------------------------------------

	/// <summary>Kennzeichnet einen Befehl, der über <c>--command Name</c> aufgerufen werden kann.</summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	public sealed class CommandAttribute : Attribute
	{
		public CommandAttribute(string sName)
		{
			this.Name = sName;
		} // ctor

		/// <summary>Name des Befehls.</summary>
		public string Name { get; private set; }
	} // class CommandAttribute

	#endregion

	#region -- class CommandParameterAttribute ------------------------------------------

	/// <summary>Kennzeichnet eine Eigenschaft als Parameter eines Befehls, Order bestimmt die Position.</summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public sealed class CommandParameterAttribute : Attribute
	{
		public CommandParameterAttribute(int iOrder)
		{
			this.Order = iOrder;
			this.Optional = true;
		} // ctor

		/// <summary>Position des Parameters.</summary>
		public int Order { get; private set; }
		/// <summary>Name des Parameters, ohne den der Eigenschaft.</summary>
		public string Name { get; set; }
		/// <summary>Darf der Parameter fehlen (Standard: ja).</summary>
		public bool Optional { get; set; }
	} // class CommandParameterAttribute

	#endregion
}
