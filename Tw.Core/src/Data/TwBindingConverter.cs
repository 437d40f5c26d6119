/*
 * Lets designer code serialization describe a value as an InstanceDescriptor, which the value
 * itself supplies.
 */
using System;
using System.Data.Common;
using System.Windows.Forms;
using System.Drawing.Design;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.Reflection;

namespace RaldaRix.Core.Data
{
	/// <summary>Object-Converter für die Eigenschaft TwBinding</summary>	
	public class TwBindingConverter : TypeConverter
	{		
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{			
			if(destinationType==typeof(InstanceDescriptor)) return true;
			return base.CanConvertTo (context, destinationType);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{			
			if(destinationType==typeof(InstanceDescriptor))
			{
				// Finds a non-public, parameterless instance method named CreateDescriptor on the
				// value's runtime type and returns its result. If there is no such method, it
				// returns null and does not fall back to the base converter.
				MethodInfo mi=value.GetType().GetMethod("CreateDescriptor",BindingFlags.Instance  | BindingFlags.NonPublic,null,new Type[]{},null);
				
				if(mi==null) return null;
				return mi.Invoke(value,null);
			}

			return base.ConvertTo(context, culture, value, destinationType);
		} // func ConvertTo	
	} // class TwBindingConverter		
} // namespace RaldaRix.Core.Data
