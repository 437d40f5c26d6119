using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using RaldaRix.Core.Data;
using RaldaRix.Core.Stuff;

namespace RaldaRix.Core
{
	#region -- class AppEnv -----------------------------------------------------------

	/// <summary>Umgebung der Anwendung: Name, Version, Verzeichnisse und Einstellungen.</summary>
	public static class AppEnv
	{
		private const string csCompanyName = "RaldaRix";

		private static readonly object lockEnv = new object();
		private static bool lInitCalled = false;
		private static string sAppName = null;
		private static string sVersion = null;
		private static AppData oData = null;
		private static Type[] staticProcs = null;

		#region -- Init/Done ----------------------------------------------------------

		/// <summary>Startet die Umgebung: lädt die Einstellungen (mit den Vorgaben
		/// <c>&lt;sAppName&gt;.defaults.xml</c> neben dem Programm), ruft <c>ArgInit()</c> aller
		/// Klassen mit <see cref="AppStaticProcsAttribute"/> auf, liest die Befehlszeile und ruft
		/// dann ihr <c>Init()</c> auf.</summary>
		public static void Init(string sAppName, string sVersion, AppData data)
		{
			if (String.IsNullOrEmpty(sAppName))
				throw new ArgumentNullException("sAppName");
			if (String.IsNullOrEmpty(sVersion))
				throw new ArgumentNullException("sVersion");
			if (data == null)
				throw new ArgumentNullException("data");

			lock (lockEnv)
			{
				if (lInitCalled)
					throw new InvalidOperationException("AppEnv.Init wurde schon aufgerufen.");

				AppEnv.sAppName = sAppName;
				AppEnv.sVersion = sVersion;

				data.Files.Load(Path.Combine(UserPathLocal.FullName, "AppData.xml"), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, sAppName + ".defaults.xml"), sVersion);
				oData = data;
				lInitCalled = true;

				staticProcs = CollectedType.CollectClasses(typeof(AppStaticProcsAttribute)).Select(c => c.Type).ToArray();
			}

			CallStaticProcs("ArgInit", staticProcs);
			ArgParser.Parse();
			CallStaticProcs("Init", staticProcs);
		} // proc Init

		/// <summary>Beendet die Umgebung: ruft <c>Done()</c> der Klassen in umgekehrter Reihenfolge
		/// auf und speichert die Einstellungen.</summary>
		public static void Done()
		{
			Type[] procs;
			AppData data;
			lock (lockEnv)
			{
				if (!lInitCalled)
					return;
				procs = staticProcs;
				data = oData;
			}

			try
			{
				CallStaticProcs("Done", procs.Reverse());
			}
			finally
			{
				lock (lockEnv)
				{
					try
					{
						data.Files.Dispose();
					}
					finally
					{
						lInitCalled = false;
						oData = null;
						staticProcs = null;
						sAppName = null;
						sVersion = null;
					}
				}
			}
		} // proc Done

		private static void CallStaticProcs(string sMethodName, IEnumerable<Type> types)
		{
			foreach (Type t in types)
			{
				MethodInfo mi = t.GetMethod(sMethodName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
				if (mi == null)
					continue;
				try
				{
					mi.Invoke(null, null);
				}
				catch (TargetInvocationException e)
				{
					ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				}
			}
		} // proc CallStaticProcs

		#endregion

		#region -- Paths --------------------------------------------------------------

		private static DirectoryInfo GetAppPath(Environment.SpecialFolder folder)
		{
			string sName, sVer;
			lock (lockEnv)
			{
				sName = sAppName;
				sVer = sVersion;
			}
			if (sName == null)
				throw new InvalidOperationException("AppEnv.Init wurde nicht aufgerufen.");

			// %ProgramData% ist unter Windows CommonApplicationData; Mono kennt dafür nur /usr/share
			string sRoot = folder == Environment.SpecialFolder.CommonApplicationData ? Environment.GetEnvironmentVariable("ProgramData") : null;
			DirectoryInfo di = new DirectoryInfo(Path.Combine(String.IsNullOrEmpty(sRoot) ? Environment.GetFolderPath(folder, Environment.SpecialFolderOption.DoNotVerify) : sRoot, csCompanyName, sName, sVer));
			if (!di.Exists)
				di.Create();
			return di;
		} // func GetAppPath

		/// <summary>Verzeichnis der Anwendung für alle Benutzer
		/// (<c>CommonApplicationData\RaldaRix\Name\Version</c>), wird bei Bedarf angelegt.</summary>
		public static DirectoryInfo CommonApplicationData { get { return GetAppPath(Environment.SpecialFolder.CommonApplicationData); } }
		/// <summary>Lokales Verzeichnis der Anwendung für den Benutzer
		/// (<c>LocalApplicationData\RaldaRix\Name\Version</c>), wird bei Bedarf angelegt.</summary>
		public static DirectoryInfo UserPathLocal { get { return GetAppPath(Environment.SpecialFolder.LocalApplicationData); } }

		#endregion

		/// <summary>Wurde Init aufgerufen (und noch nicht Done)?</summary>
		public static bool IsInitCalled { get { lock (lockEnv) return lInitCalled; } }
		/// <summary>Die Einstellungen, null ohne Init.</summary>
		public static AppData Data { get { lock (lockEnv) return oData; } }
	} // class AppEnv

	#endregion
}
