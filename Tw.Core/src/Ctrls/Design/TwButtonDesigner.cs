using System;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;

namespace RaldaRix.Core.Ctrls.Design
{
	/// <summary>
	/// Adds smart-tag shortcuts to TwButton in the form designer.
	/// </summary>
	public class TwButtonDesigner : ControlDesigner
	{
		private class TwButtonActionList : DesignerActionList
		{
			// Das Control, auf das sich die Aktionen beziehen.
			private TwButton oCtrl;

			public TwButtonActionList(TwButton oCtrl)
				: base(oCtrl)
			{
				this.oCtrl = oCtrl;
			} // ctor

			/// <summary>
			/// Changes go through property descriptors so the designer records them, which supports
			/// undo and serialization. A missing property throws instead of silently doing nothing.
			/// </summary>
			private PropertyDescriptor GetProperty(string sName)
			{
				PropertyDescriptor oPropDescriptor = TypeDescriptor.GetProperties(oCtrl)[sName];
				if (oPropDescriptor == null)
					throw new ArgumentException("Eigenschaft nicht gefunden.", sName);

				return oPropDescriptor;
			} // func GetProperty

			public string Text
			{
				get { return oCtrl.Text; }
				set { GetProperty("Text").SetValue(oCtrl, value); }
			} // prop Text

			public DialogResult DialogResult
			{
				get { return oCtrl.DialogResult; }
				set { GetProperty("DialogResult").SetValue(oCtrl, value); }
			} // prop DialogResult

			// macht einen aus dem Button einen Ok-Button
			public void MakeOkButton()
			{
				GetProperty("DialogResult").SetValue(oCtrl, DialogResult.OK);
				GetProperty("Text").SetValue(oCtrl, "OK");
				Form f = oCtrl.FindForm();
				if (f != null)
				{
					TypeDescriptor.GetProperties(f)["AcceptButton"].SetValue(f, oCtrl);
					if (Object.Equals(f.CancelButton, oCtrl)) // Was der User vieleicht nicht wollte
						TypeDescriptor.GetProperties(f)["CancelButton"].SetValue(f, null);
				}
			} // proc MakeOkButton

			// Macht aus dem Button einen Abbruch-Button
			public void MakeCancelButton()
			{
				GetProperty("DialogResult").SetValue(oCtrl, DialogResult.Cancel);
				GetProperty("Text").SetValue(oCtrl, "Abbrechen");
				// War der Button bisher der Ok-Button, dann wird dieser auf null gesetzt
				Form f = oCtrl.FindForm();
				if (f != null)
				{
					TypeDescriptor.GetProperties(f)["CancelButton"].SetValue(f, oCtrl);
					if (Object.Equals(f.AcceptButton, oCtrl)) // Was der User vieleicht nicht wollte
						TypeDescriptor.GetProperties(f)["AcceptButton"].SetValue(f, null);
				}
			} // proc MakeCancelButton

			/// <summary>
			/// Item order sets the display order. Method items go under the "Standard Layouts"
			/// header, and property items go under "Darstellung".
			/// </summary>
			public override DesignerActionItemCollection GetSortedActionItems()
			{
				return new DesignerActionItemCollection() {
				 new DesignerActionHeaderItem("Standard Layouts"),
				 new DesignerActionHeaderItem("Darstellung"),
				 new DesignerActionMethodItem(this,"MakeOkButton","Als Ok Button","Standard Layouts",false),
				 new DesignerActionMethodItem(this,"MakeCancelButton","Als Cancel Button","Standard Layouts",false),
				 new DesignerActionPropertyItem("Text","Text","Darstellung"),
				 new DesignerActionPropertyItem("DialogResult","DialogResult","Darstellung"),
				 new DesignerActionTextItem(String.Format("Positon: {0}",oCtrl.Bounds),"Information")
			  };
			} // func GetSortedActionItems
		} // class TwButtonActionList

		#region -- Properties ------------------------------------------------------------

		public override DesignerActionListCollection ActionLists
		{
			get
			{
				// A new list is built on each request, so the position text shows the current
				// bounds.
				return new DesignerActionListCollection(new DesignerActionList[] {  new TwButtonActionList(this.Control) });
			}
		} // prop ActionLists

		public new TwButton Control { get { return base.Control as TwButton; } } // prop Control

		#endregion
	} // class TwButtonDesigner
} // namespace RaldaRix.Core.Ctrls.Design
