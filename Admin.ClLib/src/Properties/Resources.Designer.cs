namespace RaldaRix.Admin.Client.Properties
{
	// Zeichenfolgen dieser Assembly (Resources.resx).
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	internal class Resources
	{
		private static global::System.Resources.ResourceManager resourceMan;
		private static global::System.Globalization.CultureInfo resourceCulture;

		internal static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (object.ReferenceEquals(resourceMan, null))
					resourceMan = new global::System.Resources.ResourceManager("RaldaRix.Admin.Client.Properties.Resources", typeof(Resources).Assembly);
				return resourceMan;
			}
		}

		internal static string rsUpdateFailed
		{
			get { return ResourceManager.GetString("rsUpdateFailed", resourceCulture); }
		}
	}
}
