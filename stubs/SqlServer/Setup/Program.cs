// Stand-in for SQL Server Express setup, both the package SQLEXPR_GER.EXE and the SQL\setup.exe it
// unpacks, with the arguments that the admin program passes (Admin's Helper/SqlServerHelper.cs):
//   /q /x:"<folder>"                        unpacks: copies itself to <folder>\setup.exe
//   /Q /ACTION=Install /INSTANCENAME="<name>" /SECURITYMODE=SQL /SAPWD="<password>" /SQLSVCACCOUNT="<account>"
//      /SQLSVCStartuptype="Automatic" [/ADDCURRENTUSERASSQLADMIN] /IACCEPTSQLSERVERLICENSETERMS ...
//                                           creates the instance of the SQL Server stand-in: its folder with
//                                           master, tempdb, model and msdb, the registry keys under
//                                           HKLM\Software\Microsoft\Microsoft SQL Server and the service
//                                           HKLM\SYSTEM\CurrentControlSet\Services\MSSQL$<name> (sqlservr.exe,
//                                           found beside this program or on the PATH), started with the sc.exe beside it; the service SQLBrowser
//   /Q /ACTION=Upgrade /INSTANCENAME="<name>" /INSTANCEID="<name>" /IACCEPTSQLSERVERLICENSETERMS ...
//                                           raises the instance to this setup's version
// Exit codes as setup's: 0 done, 0x84BE0007 no administrative rights, 0x84B40001 request refused (named
// on the output).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using Microsoft.Win32;
using SqlServerStandIn;

#if LATER
[assembly: AssemblyVersion("15.0.2000.5")]
#else
[assembly: AssemblyVersion("14.0.1000.169")]
#endif

static class Program
{
	const string sqlKey = @"Software\Microsoft\Microsoft SQL Server";

	static int Main(string[] args)
	{
		var opt = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		foreach (string a in args)
		{
			int i = a.IndexOfAny(new char[] { '=', ':' });
			opt[(i < 0 ? a : a.Substring(0, i)).TrimStart('/')] = i < 0 ? "" : a.Substring(i + 1).Trim('"');
		}
		string version = typeof(Program).Assembly.GetName().Version.ToString();
		string value;
		try
		{
			if (opt.TryGetValue("x", out value))
			{
				Directory.CreateDirectory(value);
				File.Copy(typeof(Program).Assembly.Location, Path.Combine(value, "setup.exe"), true);
				return 0;
			}
			if (!new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator))
				return Fail(0x84BE0007, "Setup needs administrative rights.");
			if (!opt.ContainsKey("IACCEPTSQLSERVERLICENSETERMS"))
				return Fail(0x84B40001, "The license terms were not accepted (/IACCEPTSQLSERVERLICENSETERMS).");
			string name = opt.TryGetValue("INSTANCENAME", out value) && value.Length > 0 ? value.ToUpperInvariant() : "MSSQLSERVER";
			opt.TryGetValue("ACTION", out value);
			if (String.Compare(value, "Install", true) == 0)
				return Install(name, version, opt);
			else if (String.Compare(value, "Upgrade", true) == 0)
				return Upgrade(name, version);
			return Fail(0x84B40001, "Unknown action: " + value);
		}
		catch (Exception e)
		{
			return Fail(0x84B40001, e.Message);
		}
	} // func Main

	static int Fail(uint code, string message)
	{
		Console.WriteLine(message);
		return unchecked((int)code);
	} // func Fail

	static int Install(string name, string version, Dictionary<string, string> opt)
	{
		string id = "MSSQL" + version.Split('.')[0] + "." + name;
		string folder = SqlServer.InstanceFolder(Environment.MachineName + "\\" + name);
		string value;
		using (RegistryKey names = Registry.LocalMachine.OpenSubKey(sqlKey + @"\Instance Names\SQL"))
			if ((names != null && names.GetValue(name) != null) || Directory.Exists(folder))
				return Fail(0x84B40001, "The instance name '" + name + "' is already in use.");
		string binRoot = Array.Find((AppDomain.CurrentDomain.BaseDirectory + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH")).Split(Path.PathSeparator), d => d.Length > 0 && File.Exists(Path.Combine(d, "sqlservr.exe")));
		if (binRoot == null)
			return Fail(0x84B40001, "sqlservr.exe is neither beside setup nor on the PATH.");

		Console.WriteLine("Installing instance {0} ({1}) in {2}", name, version, folder);
		SqlServer.CreateInstance(folder, name, version, opt.TryGetValue("SAPWD", out value) ? value : "",
			opt.ContainsKey("ADDCURRENTUSERASSQLADMIN") ? Environment.UserDomainName + "\\" + Environment.UserName : null);

		using (RegistryKey k = Registry.LocalMachine.CreateSubKey(sqlKey + @"\Instance Names\SQL"))
			k.SetValue(name, id);
		using (RegistryKey k = Registry.LocalMachine.CreateSubKey(sqlKey + "\\" + id))
			k.SetValue(null, name);
		using (RegistryKey k = Registry.LocalMachine.CreateSubKey(sqlKey + "\\" + id + @"\Setup"))
		{
			k.SetValue("Version", version);
			k.SetValue("PatchLevel", version);
			k.SetValue("Edition", "Express Edition");
			k.SetValue("SQLPath", folder);
			k.SetValue("SQLDataRoot", folder);
			k.SetValue("SQLBinRoot", Path.GetFullPath(binRoot));
		}
		// Express comes with TCP/IP off and a dynamic port
		using (RegistryKey k = Registry.LocalMachine.CreateSubKey(sqlKey + "\\" + id + @"\MSSQLServer\SuperSocketNetLib\Tcp"))
			k.SetValue("Enabled", 0, RegistryValueKind.DWord);
		using (RegistryKey k = Registry.LocalMachine.CreateSubKey(sqlKey + "\\" + id + @"\MSSQLServer\SuperSocketNetLib\Tcp\IPAll"))
		{
			k.SetValue("TcpPort", "");
			k.SetValue("TcpDynamicPorts", "0");
		}
		using (RegistryKey k = Registry.LocalMachine.CreateSubKey(sqlKey + "\\" + id + @"\MSSQLServer\Filestream"))
			k.SetValue("EnableLevel", 0, RegistryValueKind.DWord);

		string service = name == "MSSQLSERVER" ? name : "MSSQL$" + name;
		using (RegistryKey k = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\" + service))
		{
			k.SetValue("ImagePath", "\"" + Path.Combine(Path.GetFullPath(binRoot), "sqlservr.exe") + "\" -s" + name);
			k.SetValue("DisplayName", "SQL Server (" + name + ")");
			k.SetValue("Start", opt.TryGetValue("SQLSVCStartuptype", out value) && String.Compare(value, "Automatic", true) == 0 ? 2 : 3, RegistryValueKind.DWord);
			k.SetValue("Type", 16, RegistryValueKind.DWord);
			k.SetValue("ObjectName", opt.TryGetValue("SQLSVCACCOUNT", out value) ? value : "LocalSystem");
		}
		// the SQL Server browser, shared by the instances, and the start of the new instance, through the service
		// control program beside sqlservr.exe
		Sc(binRoot, "create SQLBrowser binPath= \"" + Path.Combine(Path.GetFullPath(binRoot), "sqlbrowser.exe") + "\" DisplayName= \"SQL Server-Browser\" start= " +
			(opt.TryGetValue("BROWSERSVCStartupType", out value) && String.Compare(value, "Automatic", true) == 0 ? "auto" : "demand"));
		Sc(binRoot, "start \"" + service + "\"");
		Console.WriteLine("Setup completed: service {0}", service);
		return 0;
	} // func Install

	static void Sc(string binRoot, string arguments)
	{
		using (var sc = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Path.Combine(binRoot, "sc.exe"), arguments) { UseShellExecute = false }))
			sc.WaitForExit();
	} // proc Sc

	static int Upgrade(string name, string version)
	{
		string id;
		using (RegistryKey names = Registry.LocalMachine.OpenSubKey(sqlKey + @"\Instance Names\SQL"))
			id = names == null ? null : names.GetValue(name) as string;
		if (id == null)
			return Fail(0x84B40001, "The instance '" + name + "' is not installed.");
		using (RegistryKey k = Registry.LocalMachine.CreateSubKey(sqlKey + "\\" + id + @"\Setup"))
		{
			if (new Version((string)k.GetValue("Version")) >= new Version(version))
				return Fail(0x84B40001, "The instance '" + name + "' already has version " + k.GetValue("Version") + ".");
			Console.WriteLine("Upgrading instance {0} to {1}", name, version);
			using (var master = SqlServer.OpenFile(Path.Combine(SqlServer.InstanceFolder(Environment.MachineName + "\\" + name), "master.db")))
				SqlServer.SetVersion(master, version);
			k.SetValue("Version", version);
			k.SetValue("PatchLevel", version);
		}
		return 0;
	} // func Upgrade
} // class Program
