/*
 * A combo box that selects items by key. SelectedKeyValue reads the Key of an IKeyValueItem entry,
 * or the item itself, and selects by key on write. Every selection index change raises
 * SelectedKeyValueChanged before the base event. When DrawStandardListBoxItemOnOwnerDraw is set,
 * OnDrawItem paints the item before DrawItem handlers run. WinForms calls OnDrawItem only in an
 * owner-draw DrawMode.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Drawing;

namespace RaldaRix.Core.Ctrls
{
	#region -- class TwComboBox -------------------------------------------------------

	// KeyValue-Unterstützung mit einem integrierten, aber einfach zu überschreibenden Werte-Renderer
	[ToolboxBitmap(typeof(TwComboBox), "Imgs.ComboBox.bmp")]
	public class TwComboBox : ComboBox
	{
		// Der Wert wurde evt. geändert
		private EventHandler evSelectedKeyValueChanged = null;
		private bool lDrawStandardListBoxItem = false;

		public event EventHandler SelectedKeyValueChanged
		{
			// Synchronized locks on the instance, so adding and removing handlers cannot
			// interleave.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { evSelectedKeyValueChanged += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { evSelectedKeyValueChanged -= value; }
		} // event SelectedKeyValueChanged

		public void DrawStandardListBoxItem(DrawItemEventArgs e)
		{
			// Index is -1, for example for the edit area with no selection; nothing is painted
			// then.
			if (e.Index < 0)
				return;

			bool lEditMode = ((e.State & DrawItemState.ComboBoxEdit) != 0);
			bool lSelectedMode = ((e.State & DrawItemState.Selected) == DrawItemState.Selected);

			// A disabled edit area gets the plain control colour instead of the background the
			// draw state selects.
			if (!Enabled && lEditMode) // Gibt es eine abweichende Editiermarkierung
				e.Graphics.FillRectangle(SystemBrushes.Control, e.Bounds);
			else
				e.DrawBackground();

			String sText = Items[e.Index].ToString();
			Rectangle r = e.Bounds;
			// The text is inset 2 px on both sides; list entries are shifted another 2 px right, 4
			// px in total.
			r.X += 2;
			r.Width -= 4;
			if (!lEditMode)
				r.X += 2;
			// Zeichne den Text
			TextFormatFlags f = TextFormatFlags.ExpandTabs | TextFormatFlags.NoPadding;
			if (!lEditMode)
				f |= TextFormatFlags.VerticalCenter;

			// Selected entries use HighlightText; all others use the control's ForeColor.
			TextRenderer.DrawText(e.Graphics,
					sText,
					e.Font,
					r,
					lSelectedMode ? SystemColors.HighlightText : ForeColor,
					f
			);
		} // proc DrawStandardListBoxItem

		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			if (DrawStandardListBoxItemOnOwnerDraw)
				DrawStandardListBoxItem(e);
			// The base call comes last, so DrawItem handlers paint over the standard rendering.
			base.OnDrawItem(e);
		} // proc OnDrawItem

		protected override void OnSelectedIndexChanged(EventArgs e)
		{
			// This also fires when the index is changed by the SelectedKeyValue setter.
			if (evSelectedKeyValueChanged != null)
				evSelectedKeyValueChanged(this, EventArgs.Empty);
			base.OnSelectedIndexChanged(e);
		} // proc OnSelectedIndexChanged

		public int IndexFromKey(object oValue)
		{
			return KeyValueItem.IndexFromKey(Items, oValue);
		} // func IndexFromKey

		#region -- Item-Eigenschaften ----------------------------------------------------

		[Browsable(false), Bindable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public object SelectedKeyValue
		{
			get
			{
				// Returns null while nothing is selected.
				if (SelectedIndex == -1)
					return null; // Es gibt noch keine Auswahl

				Object oItem = Items[SelectedIndex];

				// Kommt der Wert direkt aus der Schnittstelle
				if (oItem is IKeyValueItem)
					return ((IKeyValueItem)oItem).Key;

				// Items without the interface act as their own key.
				return oItem;
			}
			set
			{
				SelectedIndex = IndexFromKey(value);
				// Refresh repaints right away, so the edit area shows the new item.
				Refresh();
			}
		} // prop SelectedKeyValue

		[Browsable(false)]
		public string SelectedShortValue
		{
			get
			{
				// Returns an empty string, never null, when the item is not IKeyValueItem2 or has
				// no short value; otherwise returns the short value trimmed.
				IKeyValueItem2 kv2 = SelectedItem as IKeyValueItem2;
				if (kv2 != null && kv2.ShortValue != null)
					return kv2.ShortValue.Trim();
				else
					return "";
			}
		} // prop SelectedShortValue

		#endregion

		#region -- Standard Owner Items --------------------------------------------------

		[Browsable(true), Description("Sollen die Item-Standard gezeichnet werden."), DefaultValue(false)]
		public bool DrawStandardListBoxItemOnOwnerDraw
		{
			get { return lDrawStandardListBoxItem; }
			set { lDrawStandardListBoxItem = value; }
		} // prop DrawStandardListBoxItemOnOwnerDraw

		#endregion
	} // class TwComboBox

	#endregion
} // namespace RaldaRix.Core.Ctrls
