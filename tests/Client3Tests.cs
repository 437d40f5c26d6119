using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using RaldaRix.Admin.Client;
using RaldaRix.Admin.Client.Commands;
using RaldaRix.Core;
using RaldaRix.Core.Data;
using RaldaRix.Core.Stuff;
using Utils.Webservice;
using Xunit;

namespace Tests
{
	/// <summary>The client service with an instance of the SQL Server stand-in (Core, Module; Terminplaner 1.0 installed) connected
	/// as the StartCenter connects it: its periodic update search and report, and the StartCenter's expert mode.</summary>
	public class Client3ServiceTests : IDisposable
	{
		private static readonly string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", ".."));
		private readonly string dir = Path.Combine(Path.GetTempPath(), "cl3" + Guid.NewGuid().ToString("N"));
		private readonly UpdateService service;
		private readonly string instance;

		public Client3ServiceTests()
		{
			Environment.SetEnvironmentVariable("SQLSTANDIN_ROOT", Path.Combine(dir, "sql"));
			Instances.Run(Path.Combine(root, "bin"), dir, "SQLEXPR_GER.exe", "/Q /ACTION=Install /INSTANCENAME=\"CKTWHEALTH\" /SECURITYMODE=SQL /SAPWD=\"geheim\" /ADDCURRENTUSERASSQLADMIN /IACCEPTSQLSERVERLICENSETERMS");
			string ds = Environment.MachineName + "\\CKTWHEALTH";
			using (var con = new DBCon("Provider=System.Data.SqlClient;Data Source=" + ds + ";Pooling=false;Initial Catalog=master;Integrated Security=true", true))
			{
				foreach (string pkg in new[] { "Core", "Module" })
					foreach (string batch in Regex.Split(File.ReadAllText(Path.Combine(root, "samples", "packages", pkg, "all.sql")), @"^GO\s*$", RegexOptions.Multiline).Where(b => b.Trim().Length > 0))
						con.ExecuteNonQueryCommand(batch);
				con.ExecuteNonQueryCommand("insert into Module.dbo.Modul (ID, ParentID, Name, Version, ScriptVersion, Active) values ('E491CA78-9C3F-4CA0-9416-AE71CB4137B1', 'E491CA78-9C3F-4CA0-9416-AE71CB4137B1', 'Terminplaner', '1.0.0.0', 1, 1)");
				con.ExecuteNonQueryCommand("insert into Module.dbo.Version (Id, ModulID, Nummer, ScriptVersion, UpdateStart, UpdateEnde) values (1, 'E491CA78-9C3F-4CA0-9416-AE71CB4137B1', '1.0.0.0', 1, current_timestamp, current_timestamp)");
				con.ExecuteNonQueryCommand("exec Module.sys.sp_addextendedproperty 'Version', '1.1.0.0'");
			}

			AppEnv.Init("Client3Test" + Guid.NewGuid().ToString("N"), "1.0", new AppData(new AppDataFiles()));
			service = new UpdateService(new LogFile(Path.Combine(dir, "ClientSv.log")));
			service.RegisterCommunication();
			string old = Path.Combine(root, "tests", "Instances", "CKTWHEALTH"); // left by a run that broke off
			if (Directory.Exists(old))
				Directory.Delete(old, true);
			instance = service.Connect(new ConnectData(ConnectType.Integrated, ds, null));
		}

		public void Dispose()
		{
			service.Disconnect(instance);
			service.UnregisterCommunication();
			AppEnv.Done();
			Environment.SetEnvironmentVariable("SQLSTANDIN_ROOT", null);
			Instances.StopAndDelete(Path.Combine(root, "bin"), dir, "MSSQL$CKTWHEALTH");
		}

		[Fact]
		public void PeriodicSearchReportsInstalledVersionsAndShowsTheNewUpdate()
		{
			// the update web service stand-in on a free loopback port, with Terminplaner 1.1 in its folder (a copy of bin/Web)
			string web = Path.Combine(dir, "web");
			foreach (string f in Directory.GetFiles(Path.Combine(root, "bin", "Web"), "*", SearchOption.AllDirectories))
			{
				string t = Path.Combine(web, f.Substring(Path.Combine(root, "bin", "Web").Length + 1));
				Directory.CreateDirectory(Path.GetDirectoryName(t));
				File.Copy(f, t);
			}
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(root, "bin", "UpdateService.exe") + "\" \"" + web + "\" http://127.0.0.1:" + port + "/") { UseShellExecute = false, RedirectStandardOutput = true };
			using (Process web1 = Process.Start(psi))
				try
				{
					web1.StandardOutput.ReadLine(); // listening
					AppEnv.Data.Values["Update\\WebserviceAddress"] = "http://127.0.0.1:" + port + "/";
					AppEnv.Data.Values["Update\\InitialDelay"] = 1;
					service.SetConfigValue("AutomaticUpdateReport", true);
					service.SetConfigValue("AutomaticUpdateSearch", true);
					service.RegisterWebserviceQuery();
					ShortCutInfo update = null;
					for (int i = 0; i < 120 && update == null; i++)
					{
						Thread.Sleep(500);
						Exception e;
						update = service.GetShortCuts(instance, out e).FirstOrDefault(s => s.Type == ShortCutType.ServiceUpdate);
					}
					WebserviceHelper.WebserviceQueryTimer.Dispose();

					Assert.NotNull(update);
					Assert.Contains(new KeyValuePair<string, string>("Terminplaner", "1.1.0.0"), (List<KeyValuePair<string, string>>)update.Param);
					string log = File.ReadAllText(Path.Combine(web, "installs.log"));
					Assert.Contains("{5e9d3e1c-abda-4a3a-a878-395c4bf8bfa4} 1.1.0.0", log); // the Module database's version
					Assert.Contains("{e491ca78-9c3f-4ca0-9416-ae71cb4137b1} 1.0.0.0", log); // the installed module's update
				}
				finally
				{
					web1.Kill();
				}
		}

		[Fact]
		public void ExpertModeAddsThePUDataBaseShortcut()
		{
			string old;
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\RaldaRix\Admin.Client"))
			{
				old = key.GetValue("Location") as string;
				key.SetValue("Location", typeof(ClientWindow).Assembly.Location);
			}
			try
			{
				using (var w = new ClientWindow())
				{
					typeof(ClientWindow).GetProperty("UpdateService", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(w, service);
					InstanceInfo info = service.GetInstances().Single();
					Func<ShortCutInfo> pudb = () => w.Controls.Find("shortcutListView", true).OfType<ListView>().Single().Items.Cast<ListViewItem>().Select(i => (ShortCutInfo)i.Tag).FirstOrDefault(s => s.Name == "PUDataBase");
					w.SelectInstance(info, true);
					Assert.Null(pudb());

					w.IsExpertMode = true;
					w.SelectInstance(info, true);
					Assert.Equal("\"" + Path.Combine(Path.GetDirectoryName(typeof(ClientWindow).Assembly.Location), "PUDataBase.exe") + "\" /instance:\"" + info.ConData.DataSource + "\"  /username:\"sa\"", pudb().Command);
					Assert.Equal("Experte", pudb().Group);
				}
			}
			finally
			{
				using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\RaldaRix\Admin.Client"))
					if (old == null)
						key.DeleteValue("Location");
					else
						key.SetValue("Location", old);
			}
		}
	}

	/// <summary>The command line jobs --min and --close on the StartCenter window (--show's ShowApp makes the native window,
	/// which under Mono outlives a test's window: tried under Xvfb, README).</summary>
	public class Client3WindowTests
	{
		[Fact]
		public void MinAndCloseCommandsWorkOnTheWindow()
		{
			AppEnv.Init("Client3Test" + Guid.NewGuid().ToString("N"), "1.0", new AppData(new AppDataFiles()));
			try
			{
				using (var w = new ClientWindow())
				{
					new MinCommand().Execute(w);
					Assert.Equal(FormWindowState.Minimized, w.WindowState);
				}
				var w2 = new ClientWindow();
				new CloseCommand().Execute(w2);
				Assert.True(w2.IsDisposed);
			}
			finally
			{
				AppEnv.Done();
			}
		}
	}
}
