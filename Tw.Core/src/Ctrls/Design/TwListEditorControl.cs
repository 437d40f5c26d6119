using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace RaldaRix.Core.Ctrls.Design
{
	/// <summary>
	/// Bedienelement mit einer Liste, das mit dem Doppelklick auf einen 
	/// Eintrag den Design-Editor schließt.
	/// </summary>
	public class TwListEditorControl : TwListBox
	{
		private IWindowsFormsEditorService	oServ;

		public TwListEditorControl(object[] oItems, IWindowsFormsEditorService oServ)
			:this(oItems, oServ, 7)
		{
		} // ctor

		public TwListEditorControl(object[] oItems, IWindowsFormsEditorService oServ, int iMaxItems)
		{
			this.oServ = oServ;
			
			// Setzt den Rahmen zurück
			this.BorderStyle = BorderStyle.None;

			// Fügt die Items hinzu.
			if (oItems!=null)
				Items.AddRange(oItems);

			// Setzt die Höhe
			SetMaxItems(iMaxItems);
		} // ctor EditorControl

    public void SetMaxItems(int iMaxItems)
		{
			// Less than iMaxItems entries sets the height to fit them, but zero or one entry still
			// uses the full iMaxItems height.
			if (Items.Count > 1 && Items.Count < iMaxItems)
				Height = ItemHeight * Items.Count;
			else
				Height = ItemHeight * iMaxItems;
		} // proc SetMaxItems

		/// <summary>
		/// A single click already closes the drop-down after the base handling has run.
		/// </summary>
		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);
			oServ.CloseDropDown();
		} // proc OnMouseUp

		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			base.OnMouseDoubleClick(e);
			oServ.CloseDropDown();
		} // proc OnMouseDoubleClick
	} // class TwListEditorControl
}
