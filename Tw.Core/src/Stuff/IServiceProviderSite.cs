using System;

namespace RaldaRix.Core.Stuff
{
	#region -- interface IServiceProviderSite -----------------------------------------

	/// <summary>Steuerelement, das den Dienstanbieter seiner Umgebung übernimmt.</summary>
	public interface IServiceProviderSite
	{
		IServiceProvider ServiceProvider { set; }
	} // interface IServiceProviderSite

	#endregion
}
