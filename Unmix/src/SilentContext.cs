namespace RaldaRix.Unmix
{
	/// <summary>
	/// Keeps options and filter but writes nothing; on Exception it still exits with the code.
	/// </summary>
	internal class SilentContext : ContextBase
	{
		public SilentContext(ContextBase copy)
			: base(copy)
		{
		} // ctor
	} // class SilentContext
} // namespace RaldaRix.Unmix
