/*
 * A named label that CommandView items can carry as their group.
 */
using System;

namespace RaldaRix.Admin.Commands
{
	public class CommandGroup
	{
		public CommandGroup(String name)
		{
			this.Name = name;
		}

		public String Name { get; set; }
	}
}
