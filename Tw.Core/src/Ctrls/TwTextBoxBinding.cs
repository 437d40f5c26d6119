	/*
	 * A TwBinding for text boxes that formats and parses values according to the bound TwTextBox's
	 * input type (text, integer or float). It can trim text and copy a DataTable column's
	 * MaxLength onto the TextBox. While the control has focus, formatting keeps the user's own
	 * text if it parses back to the same value; on leaving, the value is read again so the normal
	 * formatting returns. Enter, Leave and DataBindings handlers are hooked in OnBindingComplete
	 * and unhooked when this binding is removed from the control's collection.
	 */
	namespace RaldaRix.Core.Ctrls
	{
		using System;
		using System.Data;
		using System.Windows.Forms;
		using System.ComponentModel;
		using System.ComponentModel.Design.Serialization;

		using RaldaRix.Core.Data;

		////////////////////////////////////////////////////////////////////////////
		/// <summary>Binding für Textfelder</summary>
		public class TwTextBoxBinding : TwBinding
		{
			#region -- Ctor -------------------------------------------------------------

			/// <summary>
			/// Formatting is enabled and the source is updated on every property change, with no
			/// format string or provider.
			/// </summary>
			public TwTextBoxBinding(string sPropertyName, object oDataSource, string sDataMember)
				: base(sPropertyName, oDataSource, sDataMember, true, DataSourceUpdateMode.OnPropertyChanged)
			{
			} // ctor

			public TwTextBoxBinding(string sPropertyName, object oDataSource, string sDataMember, bool lFormattingEnabled, DataSourceUpdateMode iDataSourceUpdateMode, string sFormatString, IFormatProvider oFormatInfo)
				: base(sPropertyName, oDataSource, sDataMember, lFormattingEnabled, iDataSourceUpdateMode, sFormatString, oFormatInfo)
			{
			} // ctor

			public TwTextBoxBinding(string sPropertyName, object oDataSource, string sDataMember, bool lFormattingEnabled, DataSourceUpdateMode iDataSourceUpdateMode, string sFormatString, IFormatProvider oFormatInfo, bool lSyncMaxLength)
				: base(sPropertyName, oDataSource, sDataMember, lFormattingEnabled, iDataSourceUpdateMode, sFormatString, oFormatInfo)
			{
				this.lSyncMaxLength = lSyncMaxLength;
			} // ctor

			public TwTextBoxBinding(string sPropertyName, object oDataSource, string sDataMember, bool lFormattingEnabled, DataSourceUpdateMode iDataSourceUpdateMode, string sFormatString, IFormatProvider oFormatInfo, bool lSyncMaxLength, bool lAutoTrimText)
				: this(sPropertyName, oDataSource, sDataMember, lFormattingEnabled, iDataSourceUpdateMode, sFormatString, oFormatInfo, lSyncMaxLength)
			{
				this.lAutoTrimText = lAutoTrimText;
			} // ctor
			
			protected internal override InstanceDescriptor CreateDescriptor()
			{
				object[] oArgs = new object[]
					{ 
						PropertyName,
						DataSource,
						BindingMemberInfo.BindingMember,
						FormattingEnabled,
						DataSourceUpdateMode,
						FormatString,
						FormatInfo,
						lSyncMaxLength,
						lAutoTrimText
					};

				// The Type array and oArgs must both follow the nine-parameter constructor in
				// order, or GetConstructor finds no match.
				return new InstanceDescriptor(GetType().GetConstructor(new Type[] { typeof(string), typeof(object), typeof(string), typeof(bool), typeof(DataSourceUpdateMode), typeof(string), typeof(IFormatProvider), typeof(bool), typeof(bool) }), oArgs, true);
			} // func CreateDescriptor

			#endregion

			#region -- Max-Length -------------------------------------------------------

			private void RefreshMaxLength()
			{
				// Control and the current row are only available while the binding is active.
				if (!IsBinding)
					return;

				TextBox oTextBox = Control as TextBox;
				if (oTextBox != null)
				{
					// The data source may be a CurrencyManager itself or a provider of one, such
					// as a BindingSource.
					CurrencyManager oCurrency = DataSource as CurrencyManager;
					if (oCurrency == null)
					{
						ICurrencyManagerProvider oCurrencyMgrProvider = DataSource as ICurrencyManagerProvider;
						if (oCurrencyMgrProvider != null)
							oCurrency = oCurrencyMgrProvider.CurrencyManager;
					}

					// Position -1 means there is no current row, so no column can be looked up.
					if (oCurrency != null && oCurrency.Position != -1)
					{
						DataRowView oRowView = oCurrency.Current as DataRowView;
						if (oRowView != null)
						{
							// BindingField is the column name, and the DataColumnCollection
							// indexer returns null for an unknown name.
							DataColumn oColumn = oRowView.Row.Table.Columns[BindingMemberInfo.BindingField];
							if (oColumn != null)
							{
								// Zero or -1 (unlimited) leaves the TextBox limit unchanged; for
								// example, a column with MaxLength 40 limits input to 40
								// characters.
								if (oColumn.MaxLength > 0)
									oTextBox.MaxLength = oColumn.MaxLength;
							}
						}
					}
				}

				// Once this line is reached, OnBindingComplete no longer repeats the lookup, even
				// if no length was found.
				lSyncMaxLengthDone = true;
			} // proc RefreshMaxLength

			#endregion

			#region -- TextBox-Anpassung ------------------------------------------------

			private EventHandler evEnter = null;
			private EventHandler evLeave = null;

			/// <summary>
			/// Holds the control the handlers were added to, so DataBindings_CollectionChanged
			/// removes them from that same control.
			/// </summary>
			private System.Windows.Forms.Control oControl = null;
			/// <summary>
			/// True between the control's Enter and Leave; OnFormat reads it to keep the user's
			/// text.
			/// </summary>
			private bool lControlFocused = false;

			private CollectionChangeEventHandler evCollectionChanged = null;

			protected override void OnBindingComplete(BindingCompleteEventArgs e)
			{
				// With DataSourceUpdateMode.Never no handlers are hooked, so lControlFocused stays
				// false and OnFormat always formats the value normally.
				if (DataSourceUpdateMode != DataSourceUpdateMode.Never)
				{
					oControl = Control;
					// Binding completion can occur many times, and the null checks keep each
					// handler from being added twice.
					if (evEnter == null)
						Control.Enter += evEnter = new EventHandler(Control_Enter);
					if (evLeave == null)
						Control.Leave += evLeave = new EventHandler(Control_Leave);
					if (evCollectionChanged == null)
						Control.DataBindings.CollectionChanged += evCollectionChanged = new CollectionChangeEventHandler(DataBindings_CollectionChanged);
				}
				if (lSyncMaxLength && !lSyncMaxLengthDone)
					RefreshMaxLength();
				base.OnBindingComplete(e);
			} // proc OnBindingComplete

			protected override void OnFormat(ConvertEventArgs cevent)
			{
				// While the user is editing, the user's text is parsed back with OnParse (which
				// also raises Parse and notifies a TwBindingSource). If the result equals the
				// source value, the text stays as typed; for example, "007" in an Integer box
				// parses to 7, which matches 7, so "007" is not replaced.
				if (BindingManagerBase.Position != -1 && lControlFocused) // Nachgeführt?
				{
					// Text aus Text generieren um den Text umzuformatieren
					if (cevent.Value != null)
					{
						ConvertEventArgs e = new ConvertEventArgs(Control.Text, cevent.Value.GetType()); // Text umgewandelt
						OnParse(e); // Wert aus Text
						// A parsed value of null is compared safely and does not match.
						if (Equals(e.Value, cevent.Value)) // Wurde Wert umgewandelt, dann passt es
							cevent.Value = Control.Text;
					}
				}
				else
				{
					// Outside editing, text boxes show DBNull as empty text and drop trailing
					// blanks, so "abc  " is shown as "abc".
					if (InputTyp == TwTextBoxInputType.Text)
					{
						if (cevent.Value is DBNull)
							cevent.Value = "";
						else if (cevent.Value is string)
							cevent.Value = ((string)cevent.Value).TrimEnd();
					}
				}
				base.OnFormat(cevent);
			} // event OnFormat

			protected override void OnParse(ConvertEventArgs cevent)
			{
				#region -- Wert von String in Objekt umwandeln --
				// The entered text is converted by input type, and anything unparsable or empty
				// becomes NullValue, which every constructor of this class sets to DBNull.Value
				// through TwBinding.
				switch (InputTyp)
				{
					case TwTextBoxInputType.Float: // Gleitkomma
						double dValue;
						// TryParse uses the current culture; "abc" or "" in a Float box gives
						// NullValue.
						if (cevent.Value != null && Double.TryParse(cevent.Value.ToString(), out dValue))
							cevent.Value = dValue;
						else
							cevent.Value = NullValue;
						break;
					case TwTextBoxInputType.Integer: // Ganzzahlig
						int iValue;
						if (cevent.Value != null && Int32.TryParse(cevent.Value.ToString(), out iValue))
							cevent.Value = iValue;
						else
							cevent.Value = NullValue;
						break;
					case TwTextBoxInputType.Text: // Text-Eingabe
						if (cevent.Value == null)
							cevent.Value = NullValue;
						else
						{
							string sValue = cevent.Value.ToString();
							// AutoTrimText trims both ends; otherwise only trailing blanks are
							// removed. A result like "   " becomes NullValue.
							if (lAutoTrimText)
								sValue = sValue.Trim(); // Alle Leerzeichen entfernen
							else
								sValue = sValue.TrimEnd();
							if (sValue.Length == 0)
								cevent.Value = NullValue;
							else
								cevent.Value = sValue;
						}
						break;
				}
				#endregion

				// Umwandlung
				TypeCode iCode = Convert.GetTypeCode(cevent.Value);
				// Only simple values (not null, DBNull or object types) whose type differs from
				// the target are converted; for example, an int 5 bound to a decimal column
				// becomes 5m. Convert.ChangeType throws for a value it cannot convert.
				if (iCode != TypeCode.Empty && iCode != TypeCode.Object && cevent.DesiredType != typeof(DBNull) && cevent.Value.GetType() != cevent.DesiredType && !Convert.IsDBNull(cevent.Value))
					cevent.Value = Convert.ChangeType(cevent.Value, cevent.DesiredType);

				base.OnParse(cevent);
			} // event OnParse

			private void Control_Enter(object sender, EventArgs e)
			{
				lControlFocused = true;
			} // event Control_Enter

			private void Control_Leave(object sender, EventArgs e)
			{
				lControlFocused = false;
				// With lControlFocused now false, ReadValue formats the source value afresh, so
				// the display takes its normal form.
				if (BindingManagerBase != null && BindingManagerBase.Position != -1)
					ReadValue();
			} // event Control_Leave

			private void DataBindings_CollectionChanged(object sender, CollectionChangeEventArgs e)
			{
				if (oControl != null)
				{
					// Only the removal of this binding unhooks the handlers; other changes to the
					// collection leave them in place.
					if (e.Action == CollectionChangeAction.Remove && e.Element == this)
					{
						oControl.Enter -= evEnter;
						oControl.Leave -= evLeave;
						oControl.DataBindings.CollectionChanged -= evCollectionChanged;
						oControl = null;
						lControlFocused = false;
					}
				}

				// Any change to the collection also stops the MaxLength lookup in
				// OnBindingComplete.
				lSyncMaxLengthDone = true;
			} // event DataBindings_CollectionChanged

			#endregion

			#region -- Eigenschaften ----------------------------------------------------

			private TwTextBoxInputType InputTyp
			{
				get
				{
					TwTextBox oBox = Control as TwTextBox;
					// Controls other than TwTextBox are treated as plain text input.
					return oBox == null ? TwTextBoxInputType.Text : oBox.InputTyp;
				} // get
			} // prop InputTyp

			private bool lSyncMaxLength = false;
			private bool lSyncMaxLengthDone = false;
			private bool lAutoTrimText = false;

			/// <summary>Soll der Wert für MaxLength auf die Zeichenkette angepasst werden (Standard: false).</summary>
			[Category("Daten")]
			[Browsable(true)]
			[DefaultValue(false)]
			[Description("Soll der Wert für MaxLength mit der Zeichenkettenlänge abgeglichen werden.")]
			public bool SyncMaxLength
			{
				get { return lSyncMaxLength; }
				set { lSyncMaxLength = value; }
			} // prop SyncMaxLength

			[Category("Daten")]
			[Browsable(true)]
			[DefaultValue(false)]
			[Description("Sollen die führenden und folgenden Leerzeichen automatisch abgeschnitten werden.")]
			public bool AutoTrimText
			{
				get { return lAutoTrimText; }
				set { lAutoTrimText = value; }
			} // prop AutoTrimText

			#endregion
		} // class TwTextBoxBinding
	} // namespace RaldaRix.Core.Ctrls
