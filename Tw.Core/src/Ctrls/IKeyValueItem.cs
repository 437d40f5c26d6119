using System;

namespace RaldaRix.Core.Ctrls
{
	#region -- interface IKeyValueItem ------------------------------------------------

	/// <summary>List entry with a key and a display value (TwComboBox, TwListBox).</summary>
	public interface IKeyValueItem
	{
		/// <summary>Key that SelectedKeyValue returns and searches for.</summary>
		object Key { get; }
		/// <summary>Text of the entry.</summary>
		string Value { get; }
	} // interface IKeyValueItem

	#endregion

	#region -- interface IKeyValueItem2 -----------------------------------------------

	/// <summary>List entry that also has a short text (SelectedShortValue).</summary>
	public interface IKeyValueItem2 : IKeyValueItem
	{
		string ShortValue { get; }
	} // interface IKeyValueItem2

	#endregion
} // namespace RaldaRix.Core.Ctrls
