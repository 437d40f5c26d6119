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

		internal static string checkBackup
		{
			get { return ResourceManager.GetString("checkBackup", resourceCulture); }
		}

		internal static string checkUpdates
		{
			get { return ResourceManager.GetString("checkUpdates", resourceCulture); }
		}

		internal static string newUpdatesAvailable
		{
			get { return ResourceManager.GetString("newUpdatesAvailable", resourceCulture); }
		}

		internal static string noBackup
		{
			get { return ResourceManager.GetString("noBackup", resourceCulture); }
		}

		internal static string noBackupSince
		{
			get { return ResourceManager.GetString("noBackupSince", resourceCulture); }
		}

		internal static string noFrameworkInstalled
		{
			get { return ResourceManager.GetString("noFrameworkInstalled", resourceCulture); }
		}

		internal static string noFrameworkInstalledDescription
		{
			get { return ResourceManager.GetString("noFrameworkInstalledDescription", resourceCulture); }
		}

		internal static string rsConnecting
		{
			get { return ResourceManager.GetString("rsConnecting", resourceCulture); }
		}

		internal static string rsConnectionFailed
		{
			get { return ResourceManager.GetString("rsConnectionFailed", resourceCulture); }
		}

		internal static string rsDisconnecting
		{
			get { return ResourceManager.GetString("rsDisconnecting", resourceCulture); }
		}

		internal static string rsServerBusy
		{
			get { return ResourceManager.GetString("rsServerBusy", resourceCulture); }
		}

		internal static string rsUpdating
		{
			get { return ResourceManager.GetString("rsUpdating", resourceCulture); }
		}

		internal static string rseInstanceDuplicate
		{
			get { return ResourceManager.GetString("rseInstanceDuplicate", resourceCulture); }
		}

		internal static string rseInstanceFailure
		{
			get { return ResourceManager.GetString("rseInstanceFailure", resourceCulture); }
		}

		internal static string rseNoConfigFile
		{
			get { return ResourceManager.GetString("rseNoConfigFile", resourceCulture); }
		}

		internal static string serviceGroup
		{
			get { return ResourceManager.GetString("serviceGroup", resourceCulture); }
		}
	}
}
