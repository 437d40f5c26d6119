using System;

namespace RaldaRix.Core.Stuff
{
	#region -- class AppStaticProcsAttribute ------------------------------------------

	/// <summary>Markiert eine Klasse, deren statische Methoden <c>ArgInit()</c>, <c>Init()</c>
	/// und <c>Done()</c> von AppEnv.Init und AppEnv.Done aufgerufen werden.</summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	public sealed class AppStaticProcsAttribute : Attribute
	{
	} // class AppStaticProcsAttribute

	#endregion
}
