/*
 * An application exception that only passes its message to ApplicationException.
 */
using System;

namespace RaldaRix.Admin.Exceptions
{
	public class WizardFinishException : ApplicationException
	{
		public WizardFinishException(String message)
			: base(message)
		{
		}
	}
}
