/*
 * Exception carrying the data source and, optionally, the module item with no available updates;
 * the module constructor leaves the message empty, while the message constructor leaves ModulItem
 * null.
 */
using System;

using RaldaRix.Admin.Instance;

namespace RaldaRix.Admin.Exceptions
{
	public class WizardNoUpdatesAvailableException : ApplicationException
	{
		public WizardNoUpdatesAvailableException(String dataSource, ModulItem modulItem)
				: base(String.Empty)
		{
			this.DataSource = dataSource;
			this.ModulItem = modulItem;
		} // ctor

		public WizardNoUpdatesAvailableException(String dataSource, String message)
				: base(message)
		{
			this.DataSource = dataSource;
			this.ModulItem = null;
		} // ctor

		public String DataSource { get; set; }
		public ModulItem ModulItem { get; set; }
	} // class WizardNoUpdatesAvailableException
}
