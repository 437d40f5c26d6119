using System;
using System.ComponentModel;
using RaldaRix.Core.Properties;

namespace RaldaRix.Core.Attributes
{
	#region -- class TwDescriptionAttribute ---------------------------------------------

	/// <summary>Description whose text may be a key of the Tw.Core resources (e.g.
	/// "dscTextBoxInputTyp"); a text that is no key is shown as it is.</summary>
	[AttributeUsage(AttributeTargets.All)]
	public class TwDescriptionAttribute : DescriptionAttribute
	{
		private bool lLocalized = false;

		public TwDescriptionAttribute(string sDescription)
			: base(sDescription)
		{
		} // ctor

		public override string Description
		{
			get
			{
				if (!lLocalized)
				{
					DescriptionValue = Resources.ResourceManager.GetString(DescriptionValue) ?? DescriptionValue;
					lLocalized = true;
				}
				return DescriptionValue;
			}
		} // prop Description
	} // class TwDescriptionAttribute

	#endregion
}
