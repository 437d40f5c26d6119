/*
 * Turns a numeric MAPI result code into an exception. The message pairs a text from a fixed table
 * with the code in brackets, and the raw code stays available to callers.
 */
using System;

namespace RaldaRix.Core.Stuff
{
	#region -- class MapiException ----------------------------------------------------

	/// <summary>MAPI Exception class</summary>
	public class MapiException : SystemException
	{
		int iErrorCode;

		/// <summary>
		/// Indexed directly by result code. Entry 0 is also the fallback text for any code outside
		/// the table.
		/// </summary>
		private static readonly String[] asErrors = new String[]
        {   
            "Unknown",
            "User abort",
            "General MAPI failure",   
            "MAPI login failure",   
            "Disk full",    
            "Insufficient memory",   
            "Access denied",    
            "-unknown-",   
            "Too many sessions",   
            "Too many files were specified",   
            "Too many recipients were specified",   
            "A specified attachment was not found",   
            "Attachment open failure",   
            "Attachment write failure",   
            "Unknown recipient",   
            "Bad recipient type",   
            "No messages",   
            "Invalid message",   
            "Text too large",   
            "Invalid session",   
            "Type not supported",   
            "A recipient was specified ambiguously",   
            "Message in use",   
            "Network failure",   
            "Invalid edit fields",   
            "Invalid recipients",   
            "Not supported" 
        };

		private static String GetMapiMessage(int iErrorCode)
		{
			// Codes below zero or past the last entry fall back to entry 0. For example, 3 gives
			// "MAPI login failure [3]", while -5 gives "Unknown [-5]" and 99 gives "Unknown [99]".
			return asErrors[iErrorCode >= 0 && iErrorCode < asErrors.Length ? iErrorCode : 0] + " [" + iErrorCode.ToString() + "]";
		} // func GetMapiMessage

		public MapiException(int iErrorCode)
			: base(GetMapiMessage(iErrorCode))
		{
			this.iErrorCode = iErrorCode;
		} // ctor


		/// <summary>
		/// Returns the code exactly as passed to the constructor, including codes that fell back to
		/// the generic text.
		/// </summary>
		public int ErrorCode { get { return iErrorCode; } }
	} // class MapiException

	#endregion
}
