using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Tests
{
	/// <summary>The end of a test that made services with a registry of its own in dir/reg.</summary>
	internal static class Instances
	{
		/// <summary>Stops the services (setup starts the instance's) and deletes dir; a service writes its log when it stops.</summary>
		public static void StopAndDelete(string bin, string dir, params string[] services)
		{
			foreach (string name in services)
			{
				var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(bin, "sc.exe") + "\" stop " + name) { UseShellExecute = false, RedirectStandardOutput = true };
				psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(dir, "reg");
				using (var p = Process.Start(psi))
				{
					p.StandardOutput.ReadToEnd();
					p.WaitForExit();
				}
			}
			for (int i = 0; ; i++)
				try { Directory.Delete(dir, true); break; }
				catch (IOException) when (i < 40) { Thread.Sleep(250); }
		} // proc StopAndDelete
	} // class Instances
}
