/*
 * Marks a property, overrides included, with a single Type given at construction and read through
 * BindingType.
 */
using System;

namespace RaldaRix.Core.Data
{
	[AttributeUsage(AttributeTargets.Property,AllowMultiple=false,Inherited=true)]
  public class TwBindableAttribute : Attribute
  {
		private Type oBindingType;

		public TwBindableAttribute(Type oBindingType)
    {
			this.oBindingType=oBindingType;
    } // ctor

		public Type BindingType
		{
			get { return oBindingType; }
		}
  }
}
