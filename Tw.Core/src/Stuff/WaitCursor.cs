namespace RaldaRix.Core.Stuff
{
	#region -- class WaitCursor -------------------------------------------------------

	/// <summary>Sanduhr für die ganze Anwendung bis Dispose (der WaitCursor aus PU.Controls).</summary>
	public class WaitCursor : ZENVEVO.Controls.WaitCursor
	{
		public WaitCursor()
			: base(null)
		{
		} // ctor
	} // class WaitCursor

	#endregion
}
