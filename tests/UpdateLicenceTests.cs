/*
 * Integration tests of the online module update and of the licence panels against a database
 * server instance set up for each test. The constructor installs the instance with its root under
 * a per-test folder, runs the Core, Module and DistributeClients scripts and points the backup,
 * data and log paths into the same folder; Dispose stops the web service process and removes the
 * instance. Admin.exe and UpdateService.exe run as mono child processes whose registry, user data
 * and program data folders are redirected into the test folder. OnlineUpdate must run before the
 * Admin.exe run that should see the web source, since it writes the service address into the
 * user's settings.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using RaldaRix.Admin;
using RaldaRix.Admin.Commands;
using RaldaRix.Admin.Commands.Module;
using RaldaRix.Admin.Instance;
using RaldaRix.Admin.UI;
using RaldaRix.Core.Data;
using RaldaRix.Packages;
using Xunit;

namespace Tests
{
	/// <summary>The online update (`update ~` of bin/Admin.exe with "Online-Update" ticked, the update web service stand-in
	/// on a free loopback port of the test's own) and the licence panels, on an instance of the SQL Server stand-in with its
	/// system modules, in folders of the test's own.</summary>
	public class UpdateLicenceTests : IDisposable
	{
		/// <summary>
		/// Product id passed to the install command; the service's install log records it in lower
		/// case.
		/// </summary>
		private const string terminplaner = "E491CA78-9C3F-4CA0-9416-AE71CB4137B1";
		private static readonly string bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "bin"));
		private readonly string dir = Path.Combine(Path.GetTempPath(), "upl" + Guid.NewGuid().ToString("N"));
		private Process web;

		public UpdateLicenceTests()
		{
			// Set in the test process itself, so the setup program and every later child inherit
			// it.
			Environment.SetEnvironmentVariable("SQLSTANDIN_ROOT", Path.Combine(dir, "sql"));
			Run("SQLEXPR_GER.exe", "/Q /ACTION=Install /INSTANCENAME=CKTWHEALTH /SECURITYMODE=SQL /SAPWD=geheim /ADDCURRENTUSERASSQLADMIN /IACCEPTSQLSERVERLICENSETERMS");
			string root = Path.Combine(bin, "..", "samples", "packages");
			// The three package scripts are joined with GO lines into the first batch; each
			// following string is a batch of its own.
			Sql(String.Join("\nGO\n", new[] { "Core", "Module", "DistributeClients" }.Select(p => File.ReadAllText(Path.Combine(root, p, "all.sql")))),
				"exec sp_configure 'clr enabled', 1; reconfigure",
				"exec Core.dbo.ConfigSet 'BackupPath', '" + Path.Combine(dir, "backup") + "'",
				"exec Core.dbo.ConfigSet 'DataPath', '" + Directory.CreateDirectory(Path.Combine(dir, "db")).FullName + "'",
				"exec Core.dbo.ConfigSet 'LogPath', '" + Directory.CreateDirectory(Path.Combine(dir, "log")).FullName + "'");
		}

		public void Dispose()
		{
			if (web != null)
			{
				// The service is killed first, before the instance is removed.
				web.Kill();
				web.Dispose();
			}
			Environment.SetEnvironmentVariable("SQLSTANDIN_ROOT", null);
			Instances.StopAndDelete(bin, dir, "MSSQL$CKTWHEALTH");
		}

		private Process Start(string program, string args)
		{
			// The working directory is bin, so the programs find their neighbouring files there.
			var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(bin, program) + "\" " + args) { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = bin };
			psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(dir, "reg");
			// AppData.xml of the Admin program is written below this folder by OnlineUpdate, so
			// every child sees the same user settings.
			psi.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(dir, "home");
			psi.EnvironmentVariables["ProgramData"] = Path.Combine(dir, "data");
			psi.EnvironmentVariables["MONO_IOMAP"] = "all";
			return Process.Start(psi);
		}

		private void Run(string program, string args)
		{
			using (Process p = Start(program, args))
			{
				// Output is read asynchronously and discarded, so a full pipe cannot block the
				// child.
				p.BeginOutputReadLine();
				// 240000 ms is four minutes; a run that doesn't end in time is killed and fails
				// the test.
				bool done = p.WaitForExit(240000); // a failed job keeps its error page open
				if (!done)
					p.Kill();
				Assert.True(done, program + " " + args);
			}
		}

		private object Sql(params string[] batches)
		{
			using (DBCon con = Instances.Connect())
				return Instances.Sql(con, batches);
		}

		/// <summary>Starts the stand-in on a copy of bin/Web and ticks "Online-Update" with its address in the user's settings.</summary>
		private string OnlineUpdate(string sourcesEnd = "")
		{
			string folder = Path.Combine(dir, "web");
			// installs.log is left out, so the copy starts with no log of its own and the test can
			// read what the service records.
			foreach (string f in Directory.GetFiles(Path.Combine(bin, "Web"), "*", SearchOption.AllDirectories).Where(f => Path.GetFileName(f) != "installs.log"))
			{
				// Cuts off bin plus "/Web/" (5 characters): bin/Web/x/y.mix becomes x/y.mix under
				// the copy.
				string to = Path.Combine(folder, f.Substring(bin.Length + 5));
				Directory.CreateDirectory(Path.GetDirectoryName(to));
				File.Copy(f, to);
			}
			var free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			string address = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
			free.Stop();
			web = Start("UpdateService.exe", "\"" + folder + "\" " + address);
			web.StandardOutput.ReadLine(); // listening

			string file = Path.Combine(dir, "home", "RaldaRix", "Admin", "1.1", "AppData.xml");
			XDocument x = File.Exists(file) ? XDocument.Load(file) : new XDocument(new XElement("appdata"));
			// AddFirst puts the Update section ahead of any existing ones; sourcesEnd is appended
			// only to the list of sources.
			x.Root.AddFirst(new XElement("section", new XAttribute("name", "Update"),
				new XElement("value", new XAttribute("name", "WebAccess"), new XAttribute("type", "System.Boolean"), "True"),
				new XElement("value", new XAttribute("name", "WebSources"), address + sourcesEnd),
				new XElement("value", new XAttribute("name", "WebserviceAddress"), address)));
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			x.Save(file);
			return folder;
		}

		[Fact]
		public void UpdateTakesTheNewerModuleFromTheUpdateWebService()
		{
			// Installs version 1.0 from the local Data folder first, so the update has something
			// older to replace.
			Run("Admin.exe", "--quiet --command module ~ Install " + terminplaner + " --internal --nobackup --search \"" + Path.Combine(bin, "Data") + "\"");
			Assert.Equal("1.0.0.0", Sql("select Version from Module.dbo.Modul where Name = 'Terminplaner'"));

			string folder = OnlineUpdate();
			Run("Admin.exe", "--quiet --command update ~ --search \"" + Path.Combine(bin, "Data") + "\"");
			Assert.Equal("1.1.0.0", Sql("select Version from Module.dbo.Modul where Name = 'Terminplaner'"));
			// The install is checked on both sides: the database holds 1.1 and the service's log
			// records the success.
			Assert.Contains("CustomerProductVersionInstallSuccess {" + terminplaner.ToLowerInvariant() + "} 1.1.0.0", File.ReadAllText(Path.Combine(folder, "installs.log")));
		}

		[Fact]
		public void TheNewestPackageOfANameWinsOverAllSources()
		{
			OnlineUpdate(";"); // Terminplaner 1.1 on the web, 1.0 in the search folder; the list of sources ends in its separator
			Run("Admin.exe", "--quiet --command module ~ Install " + terminplaner + " --internal --nobackup --search \"" + Path.Combine(bin, "Data") + "\"");
			// The search folder holds only 1.0, so 1.1 can only have come from the web source.
			Assert.Equal("1.1.0.0", Sql("select Version from Module.dbo.Modul where Name = 'Terminplaner'"));
		}

		/// <summary>
		/// Provides what the licence code asks for: the connection for DBCon, itself for IWizard,
		/// and the package collecting task from FindTask for that type only, since the "as" cast
		/// gives null for any other; the remaining wizard members do nothing.
		/// </summary>
		private sealed class Host : IServiceProvider, IWizard
		{
			public DBCon Con;
			private readonly CollectPackagesTask collect = new CollectPackagesTask("~", false);

			public object GetService(Type t) { return t == typeof(DBCon) ? (object)Con : t == typeof(IWizard) ? this : null; }
			public T FindTask<T>() where T : Task { return collect as T; }
			public void InsertTask(Task oParent, Task oNewTask) { }
			public void ClearChilds(Task oTask) { }
			public void RemoveTask(Task oRemoveTask) { }
			public ServerInstance GetInstance(IServiceProvider sp, string sDataSource, ServerReadState iFlags, bool lEnsure) { return null; }
			public WizardMode Mode { get { return WizardMode.Quiet; } }
		} // class Host

		[Fact]
		public void AModuleThatNeedsALicenceIsNotLicensedAndAPastedKeyIsRefused()
		{
			var host = new Host();
			using (host.Con = Instances.Connect())
			using (Archive arc = Archive.Open(host, Path.Combine(bin, "Data", "Praxisstatistik.mix"), ArchiveOpenFlag.ReadOnly))
			{
				Package pkg = arc.Packages["Praxisstatistik", false];
				bool owner;
				LicenseManager lm = LicenseManager.GetLicenseManager(host, out owner);
				// the licence panel, as the module wizard asks for it after its product page
				WizardPanel panel = lm.GetNextWizard(typeof(ModulUpdateInstallPanel), new[] { pkg });

				Clipboard.SetText("KNR=12345;Key=ABCD-EFGH-IJKL-MNPR-STUV;Data=" + Convert.ToBase64String(new byte[300]));
				// Ctrl+V is sent through the panel's non-public ProcessDialogKey via reflection;
				// true means the panel handled the paste.
				Assert.True((bool)panel.GetType().GetMethod("ProcessDialogKey", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(panel, new object[] { Keys.Control | Keys.V }));
				int boxes = 0;
				// The Windows Forms timer fires on the UI thread while the message box of Accept
				// pumps messages, so its handler can count and close every open form.
				using (var timer = new Timer { Interval = 200 })
				{
					timer.Tick += (s, e) => { foreach (Form f in Application.OpenForms.Cast<Form>().ToArray()) { boxes++; f.Close(); } };
					timer.Start();
					Assert.False(panel.Accept()); // the box with the decoder's refusal
				}
				// Exactly one box must have appeared during Accept.
				Assert.Equal(1, boxes);

				WizardPanel info = panel.Next;
				// The following info panel keeps Next disabled, so the wizard cannot go on without
				// a licence.
				Assert.False(info.IsBtnEnabled(WizardButton.Next));
				// The list is read through its non-public field lvw, and its single row's second
				// column holds the state text.
				var lvw = (ListView)info.GetType().GetField("lvw", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(info);
				Assert.Equal("Nicht in Lizenz enthalten.", lvw.Items.Cast<ListViewItem>().Single().SubItems[1].Text);
				Assert.Equal(LicenseState.Denied, lm.CheckProduct(pkg, LicenseCheckMode.Install));
			}
		}
	}
}
