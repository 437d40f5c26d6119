using System;
using System.ComponentModel;
using RaldaRix.Core.Properties;

namespace RaldaRix.Core.Attributes
{
	#region -- class TwCategoryAttribute ------------------------------------------------

	/// <summary>Category whose name may be a key of the Tw.Core resources; a name that is no
	/// key stays as it is (or gets the framework's text for the standard categories).</summary>
	[AttributeUsage(AttributeTargets.All)]
	public class TwCategoryAttribute : CategoryAttribute
	{
		public TwCategoryAttribute(string sCategory)
			: base(sCategory)
		{
		} // ctor

		protected override string GetLocalizedString(string value)
		{
			return Resources.ResourceManager.GetString(value) ?? base.GetLocalizedString(value);
		} // func GetLocalizedString
	} // class TwCategoryAttribute

	#endregion
}
