using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using RaldaRix.Admin.Client;
using RaldaRix.Admin.Client.Commands;
using RaldaRix.Admin.Client.HelperClasses;
using RaldaRix.Core;
using RaldaRix.Core.Data;
using RaldaRix.Core.Stuff;
using ZENVEVO.Controls;
using Xunit;

namespace Tests
{
	/// <summary>Connecting an instance of the SQL Server stand-in (sa password only, no Windows login)
	/// through the StartCenter's AddInstance and the service over loopback.</summary>
	[Collection("AppEnv")]
	public class Client4ConnectTests : IDisposable
	{
		/// <summary>
		/// The folder two levels above the test binaries; bin and samples are found below it.
		/// </summary>
		private static readonly string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", ".."));
		/// <summary>
		/// A new temporary folder for each test object, holding the SQL data, the app data and the
		/// service log.
		/// </summary>
		private readonly string dir = Path.Combine(Path.GetTempPath(), "cl4" + Guid.NewGuid().ToString("N"));
		private readonly string ds = Environment.MachineName + "\\CLIENT4";
		private readonly string oldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
		private readonly UpdateService service;
		private readonly ClientWindow window;

		public Client4ConnectTests()
		{
			Environment.SetEnvironmentVariable("SQLSTANDIN_ROOT", Path.Combine(dir, "sql"));
			// App data goes under dir, so the exception box's log is read from there later.
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(dir, "home"));
			Instances.Run(Path.Combine(root, "bin"), dir, "SQLEXPR_GER.exe", "/Q /ACTION=Install /INSTANCENAME=\"CLIENT4\" /SECURITYMODE=SQL /SAPWD=\"geheim\" /IACCEPTSQLSERVERLICENSETERMS");
			using (var con = new DBCon("Provider=System.Data.SqlClient;Data Source=" + ds + ";Pooling=false;Initial Catalog=master;User ID=sa;Password=geheim", true))
				Instances.Sql(con, File.ReadAllText(Path.Combine(root, "samples", "packages", "Core", "all.sql")));

			AppEnv.Init("Client4Test" + Guid.NewGuid().ToString("N"), "1.0", new AppData(new AppDataFiles()));
			service = new UpdateService(new LogFile(Path.Combine(dir, "ClientSv.log")));
			service.RegisterCommunication();
			window = new ClientWindow();
			// the service object itself: over remoting Mono's SqlException loses its errors (Number 0), see README
			typeof(ClientWindow).GetProperty("UpdateService", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(window, service);
		}

		public void Dispose()
		{
			window.Dispose();
			// Disconnect only when the service reports instances, since the test may fail before
			// CLIENT4 was added.
			if (service.GetInstances() != null)
				service.Disconnect("CLIENT4");
			service.UnregisterCommunication();
			AppEnv.Done();
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldDataHome);
			Environment.SetEnvironmentVariable("SQLSTANDIN_ROOT", null);
			Instances.StopAndDelete(Path.Combine(root, "bin"), dir, "MSSQL$CLIENT4");
		}

		[Fact]
		public void WrongLoginsCycleTheLoginTypesAndAWrongAddPasswordEndsInTheMessage()
		{
			var seen = new List<ConnectType>();
			// This timer ticks on the UI thread while the modal connect dialog runs, so the
			// handler can fill the dialog in and accept it.
			using (var t = new Timer { Interval = 100 })
			{
				t.Tick += (s, e) =>
				{
					Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm")?.Close(); // not expected
					ConnectClientWindow dlg = Application.OpenForms.OfType<ConnectClientWindow>().FirstOrDefault(f => f.Visible);
					if (dlg == null)
						return;
					seen.Add(dlg.LoginType);
					TextBox[] texts = dlg.Controls.OfType<TextBox>().ToArray();
					texts[0].Text = ds;
					// On the third showing, whose type is Integrated, the type is set back to
					// Password and the right sa password is given, so the connection succeeds; the
					// two earlier showings get a wrong password.
					if (seen.Count == 3)
						dlg.LoginType = ConnectType.Password;
					texts[1].Text = seen.Count == 3 ? "geheim" : "falsch";
					((Button)dlg.AcceptButton).PerformClick();
				};
				t.Start();
				Assert.Equal("CLIENT4", window.AddInstance(ds)); // the first try is the Windows login
			}
			Assert.Equal(new[] { ConnectType.Password, ConnectType.StdPassword, ConnectType.Integrated }, seen.ToArray());
			// The added instance leaves a config.xml two folders above the service assembly.
			Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(typeof(UpdateService).Assembly.Location)), "Instances", "CLIENT4", "config.xml")));

			// --add <ds> Password <encrypted> as the admin program calls it: a wrong one ends in the box
			string log = Path.Combine(dir, "home", PUExceptionBox.Caption, PUExceptionBox.Caption + ".log");
			PUExceptionBox.MessageLevel level = PUExceptionBox.MessageLevelDefault;
			// WriteLog makes the box also write its text to the log that is read below; the old
			// level comes back in finally.
			PUExceptionBox.MessageLevelDefault = level | PUExceptionBox.MessageLevel.WriteLog;
			try
			{
				using (var t = new Timer { Interval = 100 })
				{
					// Closes the error box so that Execute can return.
					t.Tick += (s, e) => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm")?.Close();
					t.Start();
					new AddInstanceCommand(ds, "Password", Strs.EncryptString("falsch")).Execute(window);
				}
			}
			finally
			{
				PUExceptionBox.MessageLevelDefault = level;
			}
			string text = File.ReadAllText(log);
			Assert.Contains("Error: Die Installation konnte nicht verbunden werden.", text);
			Assert.Contains("Login failed for user 'sa'.", text);
		}
	}
}
