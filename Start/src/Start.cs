/*
 * Checks for administrator rights and for the registered administration program, installs the
 * bundled Admin\Setup.msi when it is newer than the installed product, then starts the program
 * with an update command aimed at the Data folder beside this executable and waits for it to exit.
 * msiexec is waited on before the program is launched, so an upgrade finishes first. Any exception
 * on the way ends the run in an ExceptionMessageBox shown through CkExceptionBox.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using Microsoft.Win32;
using System.Windows.Forms;
using Microsoft.SqlServer.MessageBox;

using Microsoft.Deployment.WindowsInstaller;

namespace Start
{
	#region -- class CkExceptionBox -----------------------------------------------------

	/// <summary>
	/// Thin wrapper that builds an ExceptionMessageBox from an exception or from message text and
	/// exposes only its text, caption and Show.
	/// </summary>
	public class CkExceptionBox
	{
		private ExceptionMessageBox Box {get; set;}
		/// <summary>
		/// Constructs the Error Messenger
		/// </summary>
		/// <param name="e"> The Exception</param>
		public CkExceptionBox(Exception e)
		{
			Box = new ExceptionMessageBox(e);
		}
		public CkExceptionBox(string message)
		{
			Box = new ExceptionMessageBox(message);
		}
		public CkExceptionBox(string message, string innerMessage)
		{
			// The second text becomes an inner exception, so the box shows it as a nested detail
			// line under the main message.
			Box = new ExceptionMessageBox(new Exception(message, new Exception(innerMessage)));
		}
		/// <summary>
		/// shows a messageBox with the message and caption equal to the Exception
		/// </summary>
		/// <param name="owner">The owner</param>
		public DialogResult Show(IWin32Window owner)
		{
			return Box.Show(owner);
		}
		public string Text
		{
			set
			{
				Box.Text = value;
			}
		}
		public string Title
		{
			set
			{
				Box.Caption = value;
			}
		}
	}
	#endregion

	static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			try
			{
				// check ob Administrator
				if (!IsAdministrator())
				{
					// The inner exception carries the follow-up hint, shown as a second line by
					// the message box.
					throw new Exception("Sie benötigen zum Start dieses Programms administrative Rechte.   ", new Exception("Starten Sie dieses Programm als Administrator."));
				}
				// With no argument, or with more than one, the search query stays "~".
				string query = "~";
				if (args.Length == 1)
				{
					query = args[0];
				}
				// check ob lanvotro installiert ist
				string lanvoTroFileName = GetLanvoTroFileName();
				// GetLanvoTroFileName returns an empty string when nothing usable is registered,
				// which fails this check.
				if (!File.Exists(lanvoTroFileName))
				{

					throw new Exception("Das Programm \"lanvotro Administrator\" wurde auf Ihrem Computer nicht gefunden.", new Exception("Sie können dieses Update nur an Ihrem Server installieren."));
				}
				// check if MSI von lanvotro Administrator aktuell
				string setupFileName = Path.Combine(Application.StartupPath, "Admin\\Setup.msi");
				InvokeSetup(setupFileName);

				//Start Administrator
				using (Process p = new Process())
				{
					p.StartInfo.FileName = lanvoTroFileName;
					// A customised resource is used as a format string in which {0} is the Data
					// folder path; the query is not passed in that case.
					if (!Properties.Resources.AdminCommand.Equals("{AdminCommandDefault}"))
					{
						p.StartInfo.Arguments = string.Format(Properties.Resources.AdminCommand, Path.Combine(Application.StartupPath, @"Data"));
					}
					else
					{
						// der query wird nicht zwischen Anführungszeichen gesetzt, der Ausdruck wird auf mehrere Argumente aufgeteilt und so kommen die einzelnen Wörter an
						p.StartInfo.Arguments = string.Format("--command update {1} --search \"{0}\"", Path.Combine(Application.StartupPath, @"Data"), query);
					}
					Console.WriteLine("p.StartInfo.FileName: {0}", p.StartInfo.FileName);
					Console.WriteLine("p.StartInfo.Arguments: {0}", p.StartInfo.Arguments);
					p.Start();
					p.WaitForExit();
				}
			}
			catch (Exception e)
			{
				// Shown without an owner window, since no form exists at this point.
				CkExceptionBox box = new CkExceptionBox(e);
				box.Show(null);
            }
        }
		/// <summary>
		/// Installs the MSI unless the installed version is at least the MSI's ProductVersion. A
		/// missing installed product, a missing ProductVersion or any exception during the
		/// comparison all lead to installation, e.g. installed 2.1 against setup 2.0 returns early,
		/// while 2.0 against 2.1 installs.
		/// </summary>
		private static void InvokeSetup(string setupFileName)
		{
			if (!File.Exists(setupFileName))
			{
				return;
			}
			try
			{
				Version installedVersion = GetInstalledVersion("lanvotro");
				if (installedVersion != null)
				{
					Version setupVersion = GetMsiVersion(setupFileName);
					if (setupVersion != null && installedVersion >= setupVersion)
					{
						return;
					}
				}
			}
			catch (Exception)
			{
				// noop
			}
			using (Process p = new Process())
			{
				p.StartInfo.FileName = @"msiexec";
				// /qb runs the install with a basic progress UI and no prompts.
				p.StartInfo.Arguments = string.Format("/i \"{0}\" /qb", setupFileName);
				p.Start();
				p.WaitForExit();
			}
		}
		public static bool IsAdministrator()
		{
			using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
			{
				WindowsPrincipal principal = new WindowsPrincipal(identity);
				return principal.IsInRole(WindowsBuiltInRole.Administrator);
			}
		}
		private static string GetLanvoTroFileName()
		{
			object value;
			// Reads the 64-bit view first and falls back to the Wow6432Node path used by 32-bit
			// installs.
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\RaldaRix\Admin.Server", false))
			{
				value = key == null ? null : key.GetValue("Location");
				if (value == null)
				{
					using (RegistryKey wow64Key = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\RaldaRix\Admin.Server", false))
					{
						value = wow64Key == null ? null : wow64Key.GetValue("Location");
					}
				}
			}
			// The stored Location is only returned if that file still exists.
			if (value != null && File.Exists((string)value))
				return (string)value;

			return string.Empty;
		}

		public static Version GetMsiVersion(string msi)
		{
			using (Database database = new Database(msi))
			{
				var property = database.ExecuteScalar("SELECT `Value` FROM `Property` WHERE `Property` = 'ProductVersion'") as string;

				// A null ProductVersion makes the Version constructor throw, which InvokeSetup
				// catches.
				return new Version(property);
			}
		}
		/// <summary>
		/// Returns the version of the first installed product whose advertised name, trimmed,
		/// matches case-insensitively, or null if none does.
		/// </summary>
		private static Version GetInstalledVersion(string productName)
		{
			if (!String.IsNullOrEmpty(productName))
			{
				foreach (ProductInstallation product in ProductInstallation.AllProducts)
				{
					if (product.AdvertisedProductName.Trim().Equals(productName, StringComparison.CurrentCultureIgnoreCase))
					{
						return product.ProductVersion;
					}
				}
			}
			return null;
		}
	}
}
