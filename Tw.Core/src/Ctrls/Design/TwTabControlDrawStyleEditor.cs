/*
 * Supplies the property-grid drop-down for TwTabControl.DrawStyle. It lists every name registered
 * in TwTabControl.PainterTypes in a TwListEditorControl and returns the entry selected when the
 * drop-down closes, so the value being edited is a painter name string.
 */
namespace RaldaRix.Core.Ctrls.Design
{
	using System;
	using System.ComponentModel;
	using System.Drawing.Design;
	using System.Windows.Forms.Design;

	////////////////////////////////////////////////////////////////////////////
	/// <summary>Auswahl der Darstellungsklasse für das TwTabControl</summary>
	public class TwTabControlDrawStyleEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.DropDown;
		} // func GetEditStyle

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider oProvider, object value)
		{
			string sValue = value as string;
			// A non-null value that is not a string is returned unchanged, so the list opens only
			// for a string or null.
			if (value != null && sValue == null)
				return value;

			IWindowsFormsEditorService oEdSvc = (IWindowsFormsEditorService)oProvider.GetService(typeof(IWindowsFormsEditorService));
			// Without the Windows Forms editor service no drop-down can be shown, so the value
			// stays as it was.
			if (oEdSvc == null)
				return value;

			TwListEditorControl oEditor = new TwListEditorControl(null, oEdSvc);
			foreach (string sKey in TwTabControl.PainterTypes.Keys)
			{
				oEditor.Items.Add(sKey);
			}
			oEditor.SelectedItem = sValue;
			// DropDownControl blocks until the drop-down closes, and the selection at that moment
			// becomes the new value.
			oEdSvc.DropDownControl(oEditor);
			return oEditor.SelectedItem;
		} // func EditValue

		public override bool IsDropDownResizable { get { return true; } }
	} // class TwTabControlDrawStyleEditor
} // namespace RaldaRix.Core.Ctrls.Design
