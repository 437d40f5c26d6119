// Part of the stand-ins for System.ServiceProcess, System.Management and sc.exe (each compiles this file): the store of
// the Windows service control manager. A service is its registry key HKLM\SYSTEM\CurrentControlSet\Services\<name>
// (ImagePath, DisplayName, Start, DependOnService), as on Windows. Its running state is the file
// <registry>/services/<name>.state beside the registry that Mono keeps (MONO_REGISTRY_PATH, else Mono's default folder
// `registry` beside the one of machine.config), so that every process sees what another changed. The file holds the
// name, the status (the values of ServiceControllerStatus) and the id of the service's process; it also keeps the case
// of the name, which Mono's registry loses (it keeps key names in lower case).
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace System.ServiceProcess
{
	internal sealed class ServiceState
	{
		public const int Stopped = 1, StartPending = 2, StopPending = 3, Running = 4, Paused = 7;

		public string Name;
		public int Status = Stopped;
		public int ProcessId;
	} // class ServiceState

	internal static class ServiceStore
	{
		public const string ServicesKey = @"SYSTEM\CurrentControlSet\Services";

		private static string StateFile(string name)
		{
			var store = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH")
				?? Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(RuntimeEnvironment.SystemConfigurationFile)), "registry");
			return Path.Combine(store, "services", name.ToLowerInvariant() + ".state");
		} // func StateFile

		public static RegistryKey OpenKey(string name, bool writable)
		{
			return Registry.LocalMachine.OpenSubKey(ServicesKey + "\\" + name, writable);
		} // func OpenKey

		/// <summary>The names of all services.</summary>
		public static string[] Names()
		{
			using (var k = Registry.LocalMachine.OpenSubKey(ServicesKey, false))
				return k == null ? new string[0] : Array.ConvertAll(k.GetSubKeyNames(), n => Read(n).Name);
		} // func Names

		/// <summary>The state of a service, null if there is none. A process that has ended leaves its service stopped.</summary>
		public static ServiceState Read(string name)
		{
			using (var k = OpenKey(name, false))
				if (k == null)
					return null;
			var s = new ServiceState { Name = name };
			var path = StateFile(name);
			if (File.Exists(path))
			{
				var lines = File.ReadAllLines(path);
				s.Name = lines[0];
				s.Status = Int32.Parse(lines[1]);
				s.ProcessId = Int32.Parse(lines[2]);
			}
			if (s.ProcessId != 0 && !IsAlive(s.ProcessId))
			{
				s.Status = ServiceState.Stopped;
				s.ProcessId = 0;
			}
			return s;
		} // func Read

		/// <summary>Is the process there and not a zombie (one that has ended but that its parent has not yet reaped)?</summary>
		private static bool IsAlive(int processId)
		{
			try
			{
				return !File.ReadAllText("/proc/" + processId + "/stat").Contains(") Z ");
			}
			catch (IOException)
			{
				return false;
			}
		} // func IsAlive

		/// <summary>Writes the state (a new file moved over the old one, so that a reader never sees half of it).</summary>
		public static void Write(ServiceState s)
		{
			var path = StateFile(s.Name);
			var tmp = path + "." + Process.GetCurrentProcess().Id;
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllLines(tmp, new[] { s.Name, s.Status.ToString(), s.ProcessId.ToString() });
			if (File.Exists(path))
				File.Replace(tmp, path, null);
			else
				File.Move(tmp, path);
		} // proc Write

		/// <summary>Registers a new service, stopped.</summary>
		public static void Create(string name, string imagePath, string displayName, int start, string[] dependOn, string objectName)
		{
			if (Read(name) != null)
				throw new Win32Exception(1073, "The specified service already exists.");
			using (var k = Registry.LocalMachine.CreateSubKey(ServicesKey + "\\" + name))
			{
				k.SetValue("Type", 16); // SERVICE_WIN32_OWN_PROCESS
				k.SetValue("ErrorControl", 1);
				k.SetValue("ImagePath", imagePath);
				k.SetValue("DisplayName", displayName ?? name);
				k.SetValue("Start", start);
				k.SetValue("ObjectName", objectName);
				if (dependOn != null && dependOn.Length > 0)
					k.SetValue("DependOnService", dependOn);
			}
			Write(new ServiceState { Name = name });
		} // proc Create

		public static void Delete(string name)
		{
			Registry.LocalMachine.DeleteSubKeyTree(ServicesKey + "\\" + name);
			File.Delete(StateFile(name));
		} // proc Delete
	} // class ServiceStore
}
