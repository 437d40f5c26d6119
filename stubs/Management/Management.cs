// Stand-in for System.Management (WMI) with the framework's assembly identity (Mono's own throws
// NotImplementedException), with the classes and members that Admin.Lib calls: WQL queries (`SELECT <properties>|* FROM
// <class> [WHERE <property> = '<text>' [AND ...]]`) on this machine's two kinds of objects that the code asks for:
// - root\cimv2 Win32_Service (Name, DisplayName, State, StartMode, ProcessId) from the System.ServiceProcess stand-in's
//   store (ServiceStore.cs);
// - root\Microsoft\SqlServer\ComputerManagement<NN> FileStreamSettings (InstanceName, AccessLevel, ShareName; method
//   EnableFileStream(AccessLevel, ShareName)) for the SQL Server instances of major version NN registered where SQL
//   Server setup puts them (HKLM\SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL, <id>\Setup\Version), kept
//   where SQL Server keeps them, in the instance's key <id>\MSSQLServer\Filestream (EnableLevel, ShareName). A namespace
//   ComputerManagement<NN> exists when an instance of version NN does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using Microsoft.Win32;

[assembly: System.Reflection.AssemblyVersion("4.0.0.0")]

namespace System.Management
{
	#region -- options, scope, queries ------------------------------------------------

	public class ManagementException : SystemException
	{
		public ManagementException(string message)
			: base(message)
		{
		} // ctor
	} // class ManagementException

	public class ManagementNamedValueCollection : NameObjectCollectionBase
	{
		public void Add(string name, object value)
		{
			BaseAdd(name, value);
		} // proc Add
	} // class ManagementNamedValueCollection

	public abstract class ManagementOptions
	{
		public ManagementNamedValueCollection Context { get; set; } = new ManagementNamedValueCollection();
	} // class ManagementOptions

	public class ConnectionOptions : ManagementOptions
	{
	} // class ConnectionOptions

	public class InvokeMethodOptions : ManagementOptions
	{
	} // class InvokeMethodOptions

	public class ManagementScope
	{
		private readonly string server;
		internal readonly string Namespace;

		public ManagementScope()
			: this(@"\\.\root\cimv2")
		{
		} // ctor

		public ManagementScope(string path)
		{
			var m = Regex.Match(path, @"^(?:\\\\([^\\]+)\\)?(.+)$");
			server = m.Groups[1].Success ? m.Groups[1].Value : ".";
			Namespace = m.Groups[2].Value;
		} // ctor

		/// <summary>Only this machine answers; a namespace that has no objects here does not exist.</summary>
		public void Connect()
		{
			// Any server other than this machine fails here in this stub, as an unreachable RPC
			// server would, while the real ManagementScope connects to remote machines over DCOM.
			if (server != "." && String.Compare(server, Environment.MachineName, true) != 0 && String.Compare(server, "localhost", true) != 0)
				throw new COMException("The RPC server is unavailable. (Exception from HRESULT: 0x800706BA)", unchecked((int)0x800706BA));
			if (String.Compare(Namespace, @"root\cimv2", true) != 0 && !Wmi.SqlInstances(Namespace).Any())
				throw new ManagementException("Invalid namespace ");
		} // proc Connect

		public ConnectionOptions Options { get; set; } = new ConnectionOptions();
	} // class ManagementScope

	public abstract class ManagementQuery
	{
		public string QueryString { get; set; }
	} // class ManagementQuery

	public class ObjectQuery : ManagementQuery
	{
		public ObjectQuery(string query)
		{
			QueryString = query;
		} // ctor
	} // class ObjectQuery

	public class WqlObjectQuery : ObjectQuery
	{
		public WqlObjectQuery(string query)
			: base(query)
		{
		} // ctor
	} // class WqlObjectQuery

	public class SelectQuery : WqlObjectQuery
	{
		public SelectQuery(string queryOrClassName)
			: base(queryOrClassName.Contains(" ") ? queryOrClassName : "SELECT * FROM " + queryOrClassName)
		{
		} // ctor
	} // class SelectQuery

	#endregion

	#region -- objects ----------------------------------------------------------------

	public class ManagementBaseObject : Component
	{
		internal readonly Dictionary<string, object> Properties;

		internal ManagementBaseObject(Dictionary<string, object> properties)
		{
			Properties = new Dictionary<string, object>(properties, StringComparer.OrdinalIgnoreCase);
		} // ctor

		public object GetPropertyValue(string propertyName)
		{
			object value;
			if (!Properties.TryGetValue(propertyName, out value))
				throw new ManagementException("Not found ");
			return value;
		} // func GetPropertyValue

		public object this[string propertyName]
		{
			get { return GetPropertyValue(propertyName); }
			set
			{
				GetPropertyValue(propertyName); // only the object's own properties
				Properties[propertyName] = value;
			}
		} // prop this
	} // class ManagementBaseObject

	public class ManagementObject : ManagementBaseObject
	{
		private readonly Dictionary<string, Func<ManagementBaseObject, uint>> methods;

		internal ManagementObject(Dictionary<string, object> properties, Dictionary<string, Func<ManagementBaseObject, uint>> methods)
			: base(properties)
		{
			this.methods = methods;
		} // ctor

		private Func<ManagementBaseObject, uint> Method(string methodName)
		{
			Func<ManagementBaseObject, uint> method;
			if (!methods.TryGetValue(methodName, out method))
				throw new ManagementException("Method not found ");
			return method;
		} // func Method

		public ManagementBaseObject GetMethodParameters(string methodName)
		{
			Method(methodName);
			return new ManagementBaseObject(Wmi.Parameters[methodName].ToDictionary(p => p, p => (object)null));
		} // func GetMethodParameters

		public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options)
		{
			// The options, including their Context, are ignored in this stub, while the real
			// InvokeMethod passes them on with the method call.
			return new ManagementBaseObject(new Dictionary<string, object> { { "ReturnValue", Method(methodName)(inParameters) } });
		} // func InvokeMethod
	} // class ManagementObject

	public class ManagementObjectCollection : IEnumerable
	{
		public sealed class ManagementObjectEnumerator : IEnumerator, IDisposable
		{
			private readonly IEnumerator<ManagementBaseObject> items;

			internal ManagementObjectEnumerator(IEnumerable<ManagementBaseObject> items)
			{
				this.items = items.GetEnumerator();
			} // ctor

			public bool MoveNext() => items.MoveNext();
			public void Reset() => items.Reset();
			public void Dispose() => items.Dispose();

			public ManagementBaseObject Current => items.Current;
			object IEnumerator.Current => Current;
		} // class ManagementObjectEnumerator

		private readonly List<ManagementBaseObject> items;

		internal ManagementObjectCollection(List<ManagementBaseObject> items)
		{
			this.items = items;
		} // ctor

		public ManagementObjectEnumerator GetEnumerator() => new ManagementObjectEnumerator(items);
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	} // class ManagementObjectCollection

	public class ManagementObjectSearcher : Component
	{
		private readonly ManagementScope scope;
		private readonly ObjectQuery query;

		public ManagementObjectSearcher(ObjectQuery query)
			: this(new ManagementScope(), query)
		{
		} // ctor

		public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
		{
			this.scope = scope;
			this.query = query;
		} // ctor

		public ManagementObjectCollection Get()
		{
			scope.Connect();
			// This stub accepts only SELECT with conditions of the form property = 'text' joined
			// by AND, matched as case-insensitive strings. OR, LIKE, comparison operators and
			// unquoted numbers all give Invalid query here, while real WQL supports them.
			var m = Regex.Match(query.QueryString, @"^\s*select\s+(.+?)\s+from\s+(\w+)(?:\s+where\s+(.+?))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			if (!m.Success)
				throw new ManagementException("Invalid query ");
			var conditions = m.Groups[3].Success ? Regex.Split(m.Groups[3].Value, @"\s+and\s+", RegexOptions.IgnoreCase).Select(c => Regex.Match(c, @"^\s*(\w+)\s*=\s*'((?:[^'\\]|\\.)*)'\s*$")).ToArray() : new Match[0];
			if (conditions.Any(c => !c.Success))
				throw new ManagementException("Invalid query ");
			var select = m.Groups[1].Value.Trim() == "*" ? null : m.Groups[1].Value.Split(',').Select(p => p.Trim()).ToArray();

			var items = new List<ManagementBaseObject>();
			foreach (var o in Wmi.Objects(scope.Namespace, m.Groups[2].Value))
			{
				if (conditions.All(c => String.Equals(Convert.ToString(o.GetPropertyValue(c.Groups[1].Value)), Regex.Unescape(c.Groups[2].Value), StringComparison.OrdinalIgnoreCase)))
				{
					if (select != null)
						foreach (var p in o.Properties.Keys.Except(select, StringComparer.OrdinalIgnoreCase).ToArray())
							o.Properties.Remove(p);
					items.Add(o);
				}
			}
			return new ManagementObjectCollection(items);
		} // func Get
	} // class ManagementObjectSearcher

	#endregion

	#region -- class Wmi --------------------------------------------------------------

	/// <summary>The objects of this machine.</summary>
	internal static class Wmi
	{
		private const string SqlServerKey = @"SOFTWARE\Microsoft\Microsoft SQL Server";

		public static readonly Dictionary<string, string[]> Parameters = new Dictionary<string, string[]> { { "EnableFileStream", new[] { "AccessLevel", "ShareName" } } };

		private static readonly string[] startModes = { "Boot", "System", "Auto", "Manual", "Disabled" };
		private static readonly string[] states = { "Unknown", "Stopped", "Start Pending", "Stop Pending", "Running", "Continue Pending", "Pause Pending", "Paused" };

		public static IEnumerable<ManagementObject> Objects(string ns, string className)
		{
			if (String.Compare(className, "Win32_Service", true) == 0 && String.Compare(ns, @"root\cimv2", true) == 0)
			{
				foreach (var name in ServiceStore.Names())
				{
					var s = ServiceStore.Read(name);
					using (var k = ServiceStore.OpenKey(name, false))
						yield return new ManagementObject(new Dictionary<string, object>
						{
							{ "Name", s.Name },
							{ "DisplayName", k.GetValue("DisplayName") ?? s.Name },
							{ "State", states[s.Status] },
							{ "StartMode", startModes[Convert.ToInt32(k.GetValue("Start", 3))] },
							{ "ProcessId", (uint)s.ProcessId }
						}, new Dictionary<string, Func<ManagementBaseObject, uint>>());
				}
			}
			else if (String.Compare(className, "FileStreamSettings", true) == 0)
			{
				foreach (var inst in SqlInstances(ns))
					using (var k = Registry.LocalMachine.OpenSubKey(SqlServerKey + "\\" + inst.Value + @"\MSSQLServer\Filestream", false))
					{
						var name = inst.Key;
						var id = inst.Value;
						yield return new ManagementObject(new Dictionary<string, object>
						{
							{ "InstanceName", name },
							{ "AccessLevel", Convert.ToUInt32(k?.GetValue("EnableLevel") ?? 0) },
							{ "ShareName", k?.GetValue("ShareName") ?? "" }
						}, new Dictionary<string, Func<ManagementBaseObject, uint>> { { "EnableFileStream", p => EnableFileStream(name, id, p) } });
					}
			}
			else
				throw new ManagementException("Invalid class ");
		} // func Objects

		/// <summary>Sets the FILESTREAM level (0 off, 1 T-SQL, 2 and Win32 streaming through the share, 3 and remote clients).</summary>
		private static uint EnableFileStream(string name, string id, ManagementBaseObject parameters)
		{
			var level = Convert.ToInt32(parameters["AccessLevel"]);
			if (level < 0 || level > 3)
				return 0x80070057; // E_INVALIDARG
			using (var k = Registry.LocalMachine.CreateSubKey(SqlServerKey + "\\" + id + @"\MSSQLServer\Filestream"))
			{
				k.SetValue("EnableLevel", level);
				k.SetValue("ShareName", level < 2 ? "" : String.IsNullOrEmpty((string)parameters["ShareName"]) ? name : (string)parameters["ShareName"]);
			}
			return 0;
		} // func EnableFileStream

		/// <summary>The instances (name, registry id) that the namespace root\Microsoft\SqlServer\ComputerManagement&lt;NN&gt; manages.</summary>
		public static IEnumerable<KeyValuePair<string, string>> SqlInstances(string ns)
		{
			var m = Regex.Match(ns, @"^root\\Microsoft\\SqlServer\\ComputerManagement(\d+)$", RegexOptions.IgnoreCase);
			using (var names = Registry.LocalMachine.OpenSubKey(SqlServerKey + @"\Instance Names\SQL", false))
			{
				if (!m.Success || names == null)
					yield break;
				foreach (var name in names.GetValueNames())
				{
					var id = (string)names.GetValue(name);
					Version version;
					using (var setup = Registry.LocalMachine.OpenSubKey(SqlServerKey + "\\" + id + @"\Setup", false))
						if (setup != null && Version.TryParse(setup.GetValue("Version") as string, out version) && version.Major.ToString() == m.Groups[1].Value)
							yield return new KeyValuePair<string, string>(name, id);
				}
			}
		} // func SqlInstances
	} // class Wmi

	#endregion
}
