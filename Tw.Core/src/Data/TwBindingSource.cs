/*
 * Binding source that adds Format and Parse events carrying a TwBinding, commits the edit after a
 * successful write back to the data source, and finds DataRowViews. BeginSecurePosition and
 * EndSecurePosition form a pair: the first hooks the currency manager so that it remembers the row
 * on a list reset and returns to it on the next position change, and the second unhooks those
 * handlers.
 */
using System;
using System.Windows.Forms;
using RaldaRix.Core.Stuff;
using RaldaRix.Core.Data;
using System.ComponentModel;
using System.Windows.Forms.Design;
using System.Data;
using System.Runtime.CompilerServices;

namespace RaldaRix.Core.Data
{
	#region -- class TwBindingSource ----------------------------------------------------------

	[Designer("RaldaRix.Core.Data.Design.TwBindingSourceDesigner, Tw.GUI.Design, Version=1.0.0.0, Culture=neutral, PublicKeyToken=5189eafb0ea8c555")]
	public class TwBindingSource : BindingSource
	{
		private int iCachedPosition = -1;

		private TwBindingConvertEventHandler evBindingFormat = null;
		private TwBindingConvertEventHandler evBindingParse = null;
		private ListChangedEventHandler evListChanged = null;
		private EventHandler evPositionChanged = null;

		// public Events

		public event TwBindingConvertEventHandler BindingFormat
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { evBindingFormat += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { evBindingFormat -= value; }
		}

		public event TwBindingConvertEventHandler BindingParse
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { evBindingParse += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { evBindingParse -= value; }
		}

		public void BeginSecurePosition()
		{
			CurrencyManager.ListChanged += evListChanged =
				delegate(object sender, ListChangedEventArgs e)
				{
					CurrencyManager cm = (CurrencyManager)sender;
					// Only positions above 0 are remembered. The first row is never cached,
					// because iCachedPosition > 0 also serves as the test for whether anything is
					// remembered.
					if (e.ListChangedType == ListChangedType.Reset && cm.Position > 0)
						iCachedPosition = cm.Position;
				};

			CurrencyManager.PositionChanged += evPositionChanged = 
				delegate(object sender, EventArgs e)
				{
					if (iCachedPosition > 0)
					{
						CurrencyManager cm = (CurrencyManager)sender;
						// The remembered row is restored once and only if it still exists; e.g.
						// with 5 remembered and 4 rows left, no restore happens and the cache is
						// kept.
						if (cm.Position != iCachedPosition && iCachedPosition < cm.Count)
						{
							cm.Position = iCachedPosition;
							iCachedPosition = -1;
						}
					}
				};
		}

		public void EndSecurePosition()
		{
			if (evListChanged != null)
			{
				CurrencyManager.ListChanged -= evListChanged;
				CurrencyManager.PositionChanged -= evPositionChanged;
				evListChanged = null;
				evPositionChanged = null;
			}
		}

		protected override void OnBindingComplete(BindingCompleteEventArgs e)
		{
			// Once a control value has been written into the source without error, ending the edit
			// commits the row straight away.
			if (e.BindingCompleteContext == BindingCompleteContext.DataSourceUpdate && e.Exception == null)
				e.Binding.BindingManagerBase.EndCurrentEdit();
			base.OnBindingComplete(e);
		}

		protected internal virtual void OnBindingParse(TwBindingConvertEventArgs e)
		{
			if (evBindingParse != null)
				evBindingParse(this, e);
		}

		protected internal virtual void OnBindingFormat(TwBindingConvertEventArgs e)
		{
			if (evBindingFormat != null)
				evBindingFormat(this, e);
		}
		
		public DataRowView GetDataRowView(DataRow row)
		{
			// Scans every item and compares row references. Returns null if no item wraps the row
			// or if the items are not DataRowViews.
			for (int i = 0; i < this.Count; i++)
			{
				DataRowView dwv = GetDataRowView(i);
				if (dwv != null && dwv.Row == row)
					return dwv;
			}
			return null;
		}

		public DataRowView GetDataRowView(int iIndex)
		{
			return this[iIndex] as DataRowView;
		}

		public void RemoveCurrent(DataGridView grd)
		{
			if (Current == null)
				return;
			base.RemoveCurrent();
			// After the removal the grid can have a current row with no row selected; selecting
			// that row keeps a row highlighted.
			if (grd.CurrentRow != null && grd.SelectedRows.Count == 0)
				grd.CurrentRow.Selected = true;
		}

		[Browsable(false)]
		public DataRowView CurrentDataRowView
		{
			get
			{
				// Also null when DataMember is empty, so a source with no DataMember gives null
				// here even if Current is a DataRowView.
				if (Position == -1 || String.IsNullOrEmpty(DataMember))
					return null;
				if (IsBindingSuspended)
					return null;
				return Current as DataRowView;
			}
		}
	}

	#endregion

	#region -- class TwBindingConvertEventArgs ------------------------------------------------

	public class TwBindingConvertEventArgs
	{
		private TwBinding oBinding;
		private ConvertEventArgs e;

		public TwBindingConvertEventArgs(TwBinding oBinding, ConvertEventArgs e)
		{
			this.oBinding = oBinding;
			this.e = e;
		}

		#region -- Properties -------------------------------------------------------------

		public TwBinding Binding
		{
			get { return oBinding; }
		}

		public Type DesiredType
		{
			get { return e.DesiredType; }
		}

		public object Value
		{
			get { return e.Value; }
			// Writes through to the wrapped ConvertEventArgs, so a value a handler sets reaches
			// whoever raised the conversion.
			set { e.Value = value; }
		}

		#endregion
	}

	#endregion
}
