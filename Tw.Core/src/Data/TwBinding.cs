	/*
	 * A Binding whose constructors, except the three-argument one, set NullValue to DBNull.Value.
	 * After the standard Format and Parse handling, it forwards each conversion to the data source
	 * when that source is a TwBindingSource. CreateDescriptor describes the binding as a call to
	 * the seven-argument constructor for designer serialization, and subclasses such as
	 * TwTextBoxBinding override it to add their own arguments.
	 */
	namespace RaldaRix.Core.Data
	{
		using System;
		using System.ComponentModel;
		using System.ComponentModel.Design.Serialization;
		using System.Windows.Forms;

		////////////////////////////////////////////////////////////////////////////
		/// <summary>Für erweiterte Bindings.</summary>
		[TypeConverter(typeof(TwBindingConverter))]
		public class TwBinding : System.Windows.Forms.Binding
		{
			/// <summary>
			/// Leaves NullValue at the base Binding default rather than DBNull.Value.
			/// </summary>
			public TwBinding(string sPropertyName, object oDataSource, string sDataMember)
				: base(sPropertyName, oDataSource, sDataMember)
			{
			} // ctor

			public TwBinding(string sPropertyName, object oDataSource, string sDataMember, bool lFormattingEnabled, DataSourceUpdateMode iDataSourceUpdateMode)
				: base(sPropertyName, oDataSource, sDataMember, lFormattingEnabled, iDataSourceUpdateMode, DBNull.Value)
			{
			} // ctor

			public TwBinding(string sPropertyName, object oDataSource, string sDataMember, bool lFormattingEnabled, DataSourceUpdateMode iDataSourceUpdateMode, string sFormatString)
				: base(sPropertyName, oDataSource, sDataMember, lFormattingEnabled, iDataSourceUpdateMode, DBNull.Value, sFormatString)
			{
			} // ctor

			public TwBinding(string sPropertyName, object oDataSource, string sDataMember, bool lFormattingEnabled, DataSourceUpdateMode iDataSourceUpdateMode, string sFormatString, IFormatProvider oFormatInfo)
				: base(sPropertyName, oDataSource, sDataMember, lFormattingEnabled, iDataSourceUpdateMode, DBNull.Value, sFormatString, oFormatInfo)
			{
			} // ctor

			protected internal virtual InstanceDescriptor CreateDescriptor()
			{
				object[] oArgs = new object[]
					{ 
						PropertyName,
						DataSource,
						BindingMemberInfo.BindingMember,
						FormattingEnabled,
						DataSourceUpdateMode,
						FormatString,
						FormatInfo
					};

				// The Type array must match the seven-parameter constructor, in the same order as
				// oArgs.
				return new InstanceDescriptor(GetType().GetConstructor(new Type[] { typeof(string), typeof(object), typeof(string), typeof(bool), typeof(DataSourceUpdateMode), typeof(string), typeof(IFormatProvider) }), oArgs, true);
			} // func CreateDescriptor

			protected override void OnFormat(ConvertEventArgs cevent)
			{
				// The base call runs first, so the value has already passed through the Format
				// handlers when the TwBindingSource sees the same event args.
				base.OnFormat(cevent);

				// Only a TwBindingSource data source is notified; any other source gets the plain
				// Binding behaviour.
				TwBindingSource oSource = DataSource as TwBindingSource;
				if (oSource != null)
					oSource.OnBindingFormat(new TwBindingConvertEventArgs(this, cevent));
			} // event OnFormat

			protected override void OnParse(ConvertEventArgs cevent)
			{
				// As in OnFormat, the standard Parse handling runs before the TwBindingSource is
				// notified.
				base.OnParse(cevent);

				TwBindingSource oSource = DataSource as TwBindingSource;
				if (oSource != null)
					oSource.OnBindingParse(new TwBindingConvertEventArgs(this, cevent));
			} // event OnParse
		} // class TwBinding
	} // namespace RaldaRix.Core.Data
