using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.Remoting;
using RaldaRix.Admin.Commands.Instance;
using RaldaRix.Admin.Commands.Module;
using RaldaRix.Packages;

namespace RaldaRix.Admin.Commands
{
	#region -- class Install --------------------------------------------------------

	[CommandAttribute("install")]
	[Description("Führt eine komplette Serverseitige Installation durch.")]
	public class Install : Command, IServiceProvider
	{
		private string sInstanceName;
		private bool lUseLocalSystem;

		/// <summary>
		/// Runs the check, then installs modules from a mix file if one was found, else opens the
		/// overview. An empty path from the check means nothing is left to do.
		/// </summary>
		public override void Run()
		{
			var oCheckCommand = new CheckCommand(this.sInstanceName);
			oCheckCommand.UseLocalSystem = this.lUseLocalSystem;
			//If there is a local product mix file previously installed, than skip the 
			//installation step.
			var hasProductMixFile = HasAvailableProductMixFile();
			// Without a usable mix file the check is asked to do its own install step; with one,
			// that step is skipped and the mix file is used instead.
			var sDataSource = oCheckCommand.Check(!hasProductMixFile);
			if (String.IsNullOrEmpty(sDataSource))  // Alles ok
			{
				return;
			}

			if (hasProductMixFile)
			{
				new ModulCommand(sDataSource, true).Run();
				return;
			}

			new OverviewCommand().Run();
		}

		#region -- HasLocalProductMixFile -----------------------------------------------

		/// <summary>
		/// Searches on the current paths for a product mix file. This could be a 
		/// local mix file in an update or may be a product mix file on the install
		/// medianow
		/// </summary>
		/// <returns>true, if we found at least one product mix file, which is not
		/// the lanvotro Product mix</returns>
		private bool HasAvailableProductMixFile()
		{
			// Configured search paths are tried before removable media, and the first hit stops
			// the search.
			foreach (string searchPath in Global.SearchPaths)
			{
				if (HasAvailableProductMixFileInPath(searchPath))
				{
					return true;
				}
			}


			//Search directoy CD and removable drives for mix Files
			foreach (var drive in DriveInfo.GetDrives())
			{
				// Drives that are not ready, such as an empty CD drive, are skipped so their
				// properties are never read.
				if (drive.IsReady)
				{
					if (drive.DriveType == DriveType.Removable || drive.DriveType == DriveType.CDRom)
					{
						if (HasAvailableProductMixFileInPath(drive.RootDirectory.FullName))
						{
							return true;
						}
						//It is possible, that we have a mount point.
						if (HasAvailableProductMixFileInPath(Path.Combine(drive.RootDirectory.FullName, "Data")))
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// True as soon as any top-level mix file in the path holds a package whose product is not
		/// in the list below. Missing folders, unreadable archives and any other error count as no
		/// match.
		/// </summary>
		private bool HasAvailableProductMixFileInPath(String searchPath)
		{
			try
			{
				if (Directory.Exists(searchPath))
				{
					var availableMixFiles = Directory.GetFiles(searchPath, "*.mix", SearchOption.TopDirectoryOnly);

					foreach (var availableMixFile in availableMixFiles)
					{
						using (var mixFile = Archive.Open(this, availableMixFile, ArchiveOpenFlag.ReadOnly))
						{
							foreach (var package in mixFile.Packages)
							{
								// Upper case matches the case labels, whatever casing
								// Guid.ToString returns.
								var productID = package.ProductID.ToString().ToUpper();
								switch (productID)
								{
									case "C5795E08-364A-4291-A8F7-BC04A0EEB6A7":  //vwDIG UNI
									case "5E9D3E1C-ABDA-4A3A-A878-395C4BF8BFA4":  //vwDIG AGR
									case "00000000-0000-0000-0000-000000000000":  //ALT-VW
									case "3DE74ADF-3B11-4A77-A0E0-1C2132DD7E35":  //VW
										// Packages of these products alone do not make a mix file
										// count; the next package is checked.
										break;
									default:
										return true;
								}
							}
						}
					}

				}
			}
			catch (Exception)
			{
				//Error while searching for Mix files
			}
			return false;
		}
		#endregion

		#region -- Properties -----------------------------------------------------------

		/// <summary>In welchem SQL-Server instance soll sie gesucht werden, (\\.\tw \\.\tw1)</summary>
		[Description("Gibt den zu verwendenden Instanznamen an")]
		[CommandParameter(1, Name = "Instanz")]
		public string InstanceName { get { return this.sInstanceName; } set { this.sInstanceName = value; } }

		/// <summary>If true the system account is used for the service.</summary>
		[Description("Bei der Einrichtung des Dienstes das lokale Systemkonto verwenden.")]
		[CommandParameter(2)]
		public bool UseLocalSystem { get { return this.lUseLocalSystem; } set { this.lUseLocalSystem = value; } }

		#endregion

		/// <summary>
		/// Passed as the service provider when opening archives; it offers no services.
		/// </summary>
		public object GetService(Type serviceType)
		{
			return null;
		}
	} // class Install

	#endregion
}
