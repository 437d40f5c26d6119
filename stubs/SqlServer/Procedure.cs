// Stand-in for the procedures of SQL Server and of the product's databases that the admin
// program's overview calls: the system procedures for extended properties and sp_configure, and
// Core.dbo.GetConfigStr, Core.dbo.RollbackPending, Module.dbo.ModulList, Module.dbo.CronDefList
// over the tables of their database (Core: Config(ID, Value), Backups; Module: Modul(ID, ParentID,
// Name, Beschreibung, Version, ScriptVersion, Datum, Icon, Active), CronDef(ID, Name, Active)).
using System;
using System.Collections.Generic;
using System.Data;

namespace SqlServerStandIn
{
	internal sealed partial class Procedure
	{
		public readonly string[] Parameters;
		public readonly Func<Batch, IDictionary<string, object>, object> Body;

		private Procedure(string[] parameters, Func<Batch, IDictionary<string, object>, object> body)
		{
			Parameters = parameters;
			Body = body;
		} // ctor

		/// <summary>System procedures (sp_*) are found in every database, the others in theirs.</summary>
		public static Procedure Find(string database, string name)
		{
			Procedure p;
			string key = name.StartsWith("sp_", StringComparison.OrdinalIgnoreCase) ? name : database + "." + name;
			return procedures.TryGetValue(key, out p) || moduleProcedures.TryGetValue(key, out p) ? p : null;
		} // func Find

		private static object First(DataTable t)
		{
			return t == null || t.Rows.Count == 0 ? DBNull.Value : t.Rows[0][0];
		} // func First

		/// <summary>Runs the T-SQL and fails with the error when it changed no row.</summary>
		private static object Change(Batch b, IDictionary<string, object> args, string tsql, int number, string message)
		{
			int before = b.Affected;
			b.Run(tsql, args);
			if (b.Affected == before)
				throw SqlServer.Error(number, message, args["@name"]);
			return 0;
		} // func Change

		private static object GetCurrVersion(Batch b, IDictionary<string, object> a)
		{
			a["@db"] = b.Database;
			return First(b.Query("select ifnull(max(v.ScriptVersion), 0) from Module.dbo.Version v join Module.dbo.Modul m on m.ID = v.ModulID where m.DatabaseName = @db and v.UpdateEnde is not null", a));
		} // func GetCurrVersion

		private static readonly Dictionary<string, Procedure> procedures = new Dictionary<string, Procedure>(StringComparer.OrdinalIgnoreCase)
		{
			// the database's own properties (Module.sys.sp_addextendedproperty runs in Module)
			["sp_addextendedproperty"] = new Procedure(new[] { "@name", "@value" }, (b, a) =>
			{
				if (Convert.ToInt32(First(b.Query("select count(*) from [" + b.Database + "].sys.extended_properties where class = 0 and name = @name", a))) > 0)
					throw SqlServer.Error(15233, "Property cannot be added. Property '{0}' already exists.", a["@name"]);
				b.Run("insert into [" + b.Database + "].sys.extended_properties (class, major_id, minor_id, name, value) values (0, 0, 0, @name, @value)", a);
				return 0;
			}),
			["sp_updateextendedproperty"] = new Procedure(new[] { "@name", "@value" }, (b, a) =>
				Change(b, a, "update [" + b.Database + "].sys.extended_properties set value = @value where class = 0 and name = @name", 15217, "Property cannot be updated or deleted. Property '{0}' does not exist.")),
			["sp_dropextendedproperty"] = new Procedure(new[] { "@name" }, (b, a) =>
				Change(b, a, "delete from [" + b.Database + "].sys.extended_properties where class = 0 and name = @name", 15217, "Property cannot be updated or deleted. Property '{0}' does not exist.")),
			// like SQL Server, the name is matched with like, so 'filestream_access_level' finds 'filestream access level'
			["sp_configure"] = new Procedure(new[] { "@name", "@value" }, (b, a) =>
				Change(b, a, "update sys.configurations set value = @value where name like '%' || @name || '%'", 15123, "The configuration option '{0}' does not exist, or it may be an advanced option.")),

			["Core.GetConfigStr"] = new Procedure(new[] { "@sID" }, (b, a) => First(b.Query("select Value from Core.dbo.Config where ID = @sID", a))),
			["Core.ConfigSet"] = new Procedure(new[] { "@sID", "@sValue" }, (b, a) =>
			{
				b.Run("delete from Core.dbo.Config where ID = @sID; insert into Core.dbo.Config (ID, Value) values (@sID, @sValue)", a);
				return 0;
			}),
			["Core.RollbackPending"] = new Procedure(new string[0], (b, a) =>
				Convert.ToInt32(First(b.Query("select count(*) from Core.dbo.Config where ID = 'RollbackPending' and Value = 'true'", a))) > 0),
			// the modules as a tree: each one followed by its children (ParentID of the roots is the empty guid or their own);
			// hidden roots (the system modules, which the admin program shows apart) are left out
			["Module.ModulList"] = new Procedure(new[] { "@lOnlyActive" }, (b, a) =>
			{
				b.Run("with recursive tree (ID, Path) as (" +
					"select ID, Name from Module.dbo.Modul where (ParentID = '00000000-0000-0000-0000-000000000000' or ParentID = ID) and Hidden = 0 " +
					"union all select m.ID, tree.Path || '/' || m.Name from Module.dbo.Modul m join tree on m.ParentID = tree.ID and m.ID <> m.ParentID) " +
					"select m.ID, m.ParentID, m.Name, m.Beschreibung, m.DatabaseName, m.Hidden, m.Version, m.ScriptVersion, m.Datum, m.Icon from tree join Module.dbo.Modul m on m.ID = tree.ID " +
					"where ifnull(@lOnlyActive, 0) = 0 or m.Active = 1 order by tree.Path", a);
				return 0;
			}),
			["Module.ModulInstalled"] = new Procedure(new[] { "@guidID" }, (b, a) =>
				Convert.ToInt32(First(b.Query("select count(*) from Module.dbo.Modul where ID = @guidID", a))) > 0),
			["Module.ModulExtraClear"] = new Procedure(new[] { "@guidModulID" }, (b, a) =>
			{
				b.Run("delete from Module.dbo.ModulExtra where ModulID = @guidModulID", a);
				return 0;
			}),
			// the file of a product's extra data: <DataPath of Core>\<product>\<section>\<name>, kept in ModulExtra
			["Module.ModulExtraPath"] = new Procedure(new[] { "@guidModulID", "@sSection", "@sName", "@sFullPath" }, (b, a) =>
			{
				a["@sFullPath"] = System.IO.Path.Combine(Convert.ToString(First(b.Query("select Value from Core.dbo.Config where ID = 'DataPath'", a))),
					new Guid(Convert.ToString(a["@guidModulID"])).ToString("D").ToUpperInvariant(), Convert.ToString(a["@sSection"]), Convert.ToString(a["@sName"]));
				if (String.IsNullOrEmpty(Convert.ToString(a["@sName"]))) // without a name: the section's folder, no file to record
					return 0;
				b.Run("delete from Module.dbo.ModulExtra where ModulID = @guidModulID and Section = @sSection and Name = @sName; " +
					"insert into Module.dbo.ModulExtra (ModulID, Section, Name, FullPath) values (@guidModulID, @sSection, @sName, @sFullPath)", a);
				return 0;
			}),
			// the script version of the product whose database this is, as its updates recorded it
			["Module.GetCurrVersion"] = new Procedure(new string[0], GetCurrVersion),
			["DistributeClients.GetCurrVersion"] = new Procedure(new string[0], GetCurrVersion),
			["Module.CronDefList"] = new Procedure(new string[0], (b, a) =>
			{
				b.Run("select ID, Name, Active from Module.dbo.CronDef order by Name", a);
				return 0;
			}),
		};
	} // class Procedure
}
