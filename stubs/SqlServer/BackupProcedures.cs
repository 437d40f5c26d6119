// Stand-in for the backup and file procedures of the product's Core database and for the cron job
// procedures of its Module database (written in C# here, as the server side of the product is
// missing), and for procedures that the project creates itself with `create procedure` (kept in the
// database's sys.procedures, run by exec; `return n` ends them with that value).
// A backup is the file <BackupPath>\<name><BackupType> (Core.dbo.Config; type .mbakz by default, or
// .mbak, .mbak.gz) in the container format that Unmix reads: the manifest <backupinfo> with the
// properties Name, Description, Created, MachineName, AdminVersion and the products of
// Module.dbo.Modul, and the SQLite file of every user database as item "<database>.db". A restore
// writes those files back; Core.dbo.Backups logs each backup ('B') and restore ('R') and keeps its
// rows across a restore.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace SqlServerStandIn
{
	internal sealed partial class Procedure
	{
		private static readonly string[] backupTypes = { ".mbakz", ".mbak.gz", ".mbak" };

		#region -- Procedures of the project (create procedure) --

		/// <summary>Ends a procedure of the project with its return value.</summary>
		internal sealed class Return : Exception
		{
			public readonly object Value;
			public Return(object value) { Value = value; }
		} // class Return

		internal static void Create(Batch b, string name, string[] parameters, string body)
		{
			var a = new Dictionary<string, object> { ["@name"] = name, ["@parameters"] = String.Join(",", parameters), ["@definition"] = body };
			if (Convert.ToInt32(First(b.Query("select count(*) from sys.procedures where name = @name", a))) > 0)
				throw SqlServer.Error(2714, "There is already an object named '{0}' in the database.", name);
			// This stub keeps the parameter list and body as columns of sys.procedures. In SQL
			// Server that catalog view has neither column, and a procedure's text is in
			// sys.sql_modules.
			b.Run("insert into sys.procedures (name, parameters, definition) values (@name, @parameters, @definition)", a);
		} // proc Create

		internal static void Drop(Batch b, string name)
		{
			Change(b, new Dictionary<string, object> { ["@name"] = name }, "delete from sys.procedures where name = @name", 3701, "Cannot drop the procedure '{0}', because it does not exist or you do not have permission.");
		} // proc Drop

		internal static Procedure Stored(Batch b, string db, string name)
		{
			DataTable t = b.Query("select parameters, definition from [" + db.Replace("]", "]]") + "].sys.procedures where name = @name", new Dictionary<string, object> { ["@name"] = name });
			if (t == null || t.Rows.Count == 0)
				return null;
			string body = (string)t.Rows[0][1];
			return new Procedure(((string)t.Rows[0][0]).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries), (bb, a) =>
			{
				try { bb.Run(body, a); }
				catch (Return r) { return r.Value; }
				return 0;
			});
		} // func Stored

		#endregion

		#region -- Backup files --

		private static string Config(Batch b, IDictionary<string, object> a, string id)
		{
			a["@sConfigID"] = id;
			return First(b.Query("select Value from Core.dbo.Config where ID = @sConfigID", a)) as string;
		} // func Config

		/// <summary>The backup of this name in the backup folder, in the configured format first.</summary>
		private static string BackupFile(Batch b, IDictionary<string, object> a, string name)
		{
			string folder = Config(b, a, "BackupPath"), type = Config(b, a, "BackupType");
			string file = backupTypes.OrderBy(t => t != type).Select(t => Path.Combine(folder, name + t)).FirstOrDefault(File.Exists);
			if (file == null)
				throw SqlServer.Error(3201, "Cannot open backup device '{0}'. Operating system error 2(The system cannot find the file specified.).", Path.Combine(folder, name));
			return file;
		} // func BackupFile

		private static void WriteBackup(string file, XElement info, List<Tuple<string, DateTime, byte[]>> items)
		{
			using (Stream s = File.Create(file))
				if (file.EndsWith(".mbakz", StringComparison.OrdinalIgnoreCase))
					using (var zip = new ZipArchive(s, ZipArchiveMode.Create))
					{
						using (var w = new StreamWriter(zip.CreateEntry(".backupinfo.xml").Open()))
							w.Write(info.ToString());
						foreach (var i in items)
						{
							ZipArchiveEntry e = zip.CreateEntry(i.Item1);
							e.LastWriteTime = i.Item2.ToLocalTime();
							using (Stream es = e.Open())
								es.Write(i.Item3, 0, i.Item3.Length);
						}
					}
				else
					using (var w = new BinaryWriter(file.EndsWith(".gz", StringComparison.OrdinalIgnoreCase) ? new GZipStream(s, CompressionMode.Compress) : s))
					{
						w.Write(Encoding.ASCII.GetBytes("MIX1"));
						w.Write(info.ToString());
						w.Write(items.Count);
						foreach (var i in items)
						{
							w.Write(i.Item1);
							w.Write(i.Item2.Ticks);
							w.Write((long)i.Item3.Length);
							w.Write(i.Item3);
						}
					}
		} // proc WriteBackup

		/// <summary>Reads the manifest, and the items when a list is given.</summary>
		private static XElement ReadBackup(string file, List<Tuple<string, byte[]>> items)
		{
			using (Stream s = File.OpenRead(file))
			{
				if (file.EndsWith(".mbakz", StringComparison.OrdinalIgnoreCase))
					using (var zip = new ZipArchive(s, ZipArchiveMode.Read))
					{
						foreach (ZipArchiveEntry e in zip.Entries.Where(e => items != null && e.Name.Length > 0 && e.FullName != ".backupinfo.xml"))
							using (var r = new BinaryReader(e.Open()))
								items.Add(Tuple.Create(e.FullName, r.ReadBytes((int)e.Length)));
						using (Stream info = zip.GetEntry(".backupinfo.xml").Open())
							return XElement.Load(info);
					}
				using (var r = new BinaryReader(file.EndsWith(".gz", StringComparison.OrdinalIgnoreCase) ? new GZipStream(s, CompressionMode.Decompress) : s))
				{
					if (Encoding.ASCII.GetString(r.ReadBytes(4)) != "MIX1")
						throw SqlServer.Error(3241, "The media family on device '{0}' is incorrectly formed. SQL Server cannot process this media family.", file);
					XElement info = XElement.Parse(r.ReadString());
					for (int n = items == null ? 0 : r.ReadInt32(); n > 0; n--)
					{
						string id = r.ReadString();
						r.ReadInt64();
						items.Add(Tuple.Create(id, r.ReadBytes((int)r.ReadInt64())));
					}
					return info;
				}
			}
		} // func ReadBackup

		private static XElement Property(string name, object value)
		{
			return value == null || value is DBNull ? null : new XElement("property", new XAttribute("name", name), value);
		} // func Property

		/// <summary>Runs a backup or restore and logs it in Core.dbo.Backups, with its error.</summary>
		private static object Logged(Batch b, IDictionary<string, object> a, string type, Action action)
		{
			a["@dtStart"] = DateTime.Now;
			a["@cType"] = type;
			a["@sError"] = DBNull.Value;
			if (!a.ContainsKey("@sDescription"))
				a["@sDescription"] = DBNull.Value;
			try
			{
				action();
			}
			catch (Exception e)
			{
				a["@sError"] = e.Message;
				throw;
			}
			finally
			{
				a["@dtFinish"] = DateTime.Now;
				b.Run("insert into Core.dbo.Backups (Name, Type, Description, Start, Finish, Error) values (@sName, @cType, @sDescription, @dtStart, @dtFinish, @sError)", a);
			}
			return 0;
		} // func Logged

		private static void BackupSystem(Batch b, IDictionary<string, object> a)
		{
			var info = new XElement("backupinfo", Property("Name", a["@sName"]), Property("Description", a["@sDescription"]), Property("Created", DateTime.Now.ToString("s")),
				Property("MachineName", Environment.MachineName), Property("AdminVersion", Config(b, a, "AdminVersion")));
			if (!(First(b.Query("select db_id('Module')", a)) is DBNull))
				foreach (DataRow r in b.Query("select ID, Name, Hidden, Version, ScriptVersion from Module.dbo.Modul order by Name", a).Rows)
					info.Add(new XElement("product", new XAttribute("id", r["ID"]), new XAttribute("name", r["Name"]), Convert.ToBoolean(r["Hidden"]) ? new XAttribute("hidden", true) : null,
						new XAttribute("version", r["Version"] as string ?? "0.0.0.0"), r["ScriptVersion"] is DBNull ? null : new XAttribute("scriptversion", r["ScriptVersion"])));

			var items = new List<Tuple<string, DateTime, byte[]>>();
			foreach (DataRow r in b.Query("select name, filename from sysdatabases where name not in ('master', 'tempdb', 'model', 'msdb') order by name", a).Rows)
				using (var fs = new FileStream((string)r[1], FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
					items.Add(Tuple.Create((string)r[0] + ".db", File.GetLastWriteTimeUtc((string)r[1]), new BinaryReader(fs).ReadBytes((int)fs.Length)));

			string folder = Config(b, a, "BackupPath");
			if (String.IsNullOrEmpty(folder))
				throw SqlServer.Error(50000, "Das Backupverzeichnis (Core-Einstellung BackupPath) ist nicht gesetzt.");
			Directory.CreateDirectory(folder);
			WriteBackup(Path.Combine(folder, a["@sName"] + (Config(b, a, "BackupType") ?? backupTypes[0])), info, items);
		} // proc BackupSystem

		private static void RestoreSystem(Batch b, IDictionary<string, object> a)
		{
			var items = new List<Tuple<string, byte[]>>();
			ReadBackup(BackupFile(b, a, (string)a["@sName"]), items);
			DataTable log = b.Query("select Name, Type, Description, Start, Finish, Error from Core.dbo.Backups", a);
			foreach (var i in items)
			{
				a["@db"] = Path.GetFileNameWithoutExtension(i.Item1);
				if (First(b.Query("select db_id(@db)", a)) is DBNull)
					b.Run("create database [" + ((string)a["@db"]).Replace("]", "]]") + "]", a);
				File.WriteAllBytes((string)First(b.Query("select filename from sysdatabases where name = @db", a)), i.Item2);
			}
			b.Run("delete from Core.dbo.Backups", a);
			foreach (DataRow r in log.Rows)
				b.Run("insert into Core.dbo.Backups (Name, Type, Description, Start, Finish, Error) values (@lName, @lType, @lDescription, @lStart, @lFinish, @lError)",
					log.Columns.Cast<DataColumn>().ToDictionary(c => "@l" + c.ColumnName, c => r[c]));
		} // proc RestoreSystem

		/// <summary>The backups in the backup folder, with their manifest's properties.</summary>
		private static void BackupList(Batch b, IDictionary<string, object> a)
		{
			var t = new DataTable();
			foreach (string c in new[] { "Name", "Description", "MachineName", "AdminVersion" })
				t.Columns.Add(c, typeof(string));
			t.Columns.Add("Created", typeof(DateTime));
			t.Columns.Add("Size", typeof(long));
			t.Columns.Add("Packed", typeof(bool));
			string folder = Config(b, a, "BackupPath");
			if (Directory.Exists(folder))
				foreach (var f in new DirectoryInfo(folder).GetFiles().Select(f => new { File = f, Type = backupTypes.FirstOrDefault(x => f.Name.EndsWith(x, StringComparison.OrdinalIgnoreCase)) }).Where(f => f.Type != null))
				{
					var p = ReadBackup(f.File.FullName, null).Elements("property").ToDictionary(x => (string)x.Attribute("name"), x => x.Value);
					string s;
					t.Rows.Add(f.File.Name.Substring(0, f.File.Name.Length - f.Type.Length), p.TryGetValue("Description", out s) ? s : null, p.TryGetValue("MachineName", out s) ? s : null,
						p.TryGetValue("AdminVersion", out s) ? s : null, p.TryGetValue("Created", out s) ? DateTime.Parse(s) : f.File.LastWriteTime, f.File.Length, f.Type != ".mbak");
				}
			t.DefaultView.Sort = "Created desc";
			b.Tables.Add(t.DefaultView.ToTable());
		} // proc BackupList

		private static object FileLoad(Batch b, IDictionary<string, object> a)
		{
			var t = new DataTable();
			t.Columns.Add("Length", typeof(int));
			t.Columns.Add("Data", typeof(byte[]));
			using (FileStream fs = File.OpenRead((string)a["@sFileName"]))
			{
				var buf = new byte[4096];
				for (int n; (n = fs.Read(buf, 0, buf.Length)) > 0;)
					t.Rows.Add(n, buf.Take(n).ToArray());
			}
			b.Tables.Add(t);
			return 0;
		} // func FileLoad

		private static object DirectoryList(Batch b, IDictionary<string, object> a)
		{
			var t = new DataTable();
			t.Columns.Add("File", typeof(string));
			t.Columns.Add("Size", typeof(long));
			string dir = (string)a["@sDirectoryPath"];
			foreach (var f in new DirectoryInfo(dir).GetFiles("*", Convert.ToBoolean(a["@lRecursive"] is DBNull ? false : a["@lRecursive"]) ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
				t.Rows.Add(f.FullName.Substring(Path.GetFullPath(dir).TrimEnd(Path.DirectorySeparatorChar).Length + 1), f.Length);
			b.Tables.Add(t);
			return 0;
		} // func DirectoryList

		#endregion

		static Procedure()
		{
			procedures["Core.BackupSystem"] = new Procedure(new[] { "@sName", "@sDescription" }, (b, a) => Logged(b, a, "B", () => BackupSystem(b, a)));
			procedures["Core.RestoreSystem"] = new Procedure(new[] { "@sName" }, (b, a) => Logged(b, a, "R", () => RestoreSystem(b, a)));
			procedures["Core.BackupList"] = new Procedure(new string[0], (b, a) => { BackupList(b, a); return 0; });
			procedures["Core.FileLength"] = new Procedure(new[] { "@sFileName" }, (b, a) => new FileInfo((string)a["@sFileName"]).Length);
			procedures["Core.FileExists"] = new Procedure(new[] { "@sFileName" }, (b, a) => File.Exists((string)a["@sFileName"]));
			procedures["Core.FileDelete"] = new Procedure(new[] { "@sFileName" }, (b, a) => { File.Delete((string)a["@sFileName"]); return 0; });
			procedures["Core.FileLoad"] = new Procedure(new[] { "@sFileName" }, FileLoad);
			procedures["Core.FileStoreBegin"] = new Procedure(new[] { "@sFileName" }, (b, a) => { File.WriteAllBytes((string)a["@sFileName"], new byte[0]); return 0; });
			procedures["Core.FileStore"] = new Procedure(new[] { "@sFileName", "@bData", "@iLength" }, (b, a) =>
			{
				using (var fs = new FileStream((string)a["@sFileName"], FileMode.Append))
					fs.Write((byte[])a["@bData"], 0, Convert.ToInt32(a["@iLength"]));
				return 0;
			});
			procedures["Core.FileStoreEnd"] = new Procedure(new[] { "@sFileName", "@lCancel" }, (b, a) =>
			{
				if (Convert.ToBoolean(a["@lCancel"]))
					File.Delete((string)a["@sFileName"]);
				return 0;
			});
			procedures["Core.DirectoryList"] = new Procedure(new[] { "@sDirectoryPath", "@lRecursive" }, DirectoryList);
			// the product's programs may log in unless an admin operation runs or waits for its rollback
			procedures["Core.CanConnect"] = new Procedure(new string[0], (b, a) =>
				Config(b, a, "InAdminOperation") != "true" && !Convert.ToBoolean(procedures["Core.RollbackPending"].Body(b, a)));
			procedures["Module.CronDefGet"] = new Procedure(new[] { "@guidID" }, (b, a) =>
			{
				b.Run("select Name, Description, Barrier from Module.dbo.CronDef where ID = @guidID", a);
				return 0;
			});
			// the next run: from the barrier on; without one the job is off
			procedures["Module.CronUpdate"] = new Procedure(new[] { "@guidID", "@dtBarrier" }, (b, a) =>
				Change(b, new Dictionary<string, object>(a) { ["@name"] = a["@guidID"] }, "update Module.dbo.CronDef set Barrier = @dtBarrier, Active = case when @dtBarrier is null then 0 else 1 end where ID = @guidID", 50000, "Cron-Job {0} ist nicht registriert."));
		} // cctor
	} // class Procedure
}
