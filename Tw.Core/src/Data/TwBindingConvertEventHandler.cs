using System;

namespace RaldaRix.Core.Data
{
	/// <summary>Handler of TwBindingSource.BindingFormat and BindingParse.</summary>
	public delegate void TwBindingConvertEventHandler(object sender, TwBindingConvertEventArgs e);
} // namespace RaldaRix.Core.Data
