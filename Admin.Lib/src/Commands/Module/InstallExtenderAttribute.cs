/*
 * Marks a class with the product ID it extends, given as a Guid or as a Guid string that the
 * constructor parses.
 */
using System;
using RaldaRix.Core.Stuff;

namespace RaldaRix.Admin.Commands.Module
{
	[AttributeUsage(AttributeTargets.Class)]
	public class InstallExtenderAttribute : Attribute
	{
		public InstallExtenderAttribute(string productId)
		{
			this.ProductID = new Guid(productId);
		} // ctor

		public InstallExtenderAttribute(Guid productId)
		{
			this.ProductID = productId;
		} // ctor

		public Guid ProductID { get; private set; }

	} // class InstallExtenderAttribute
} // namespace
