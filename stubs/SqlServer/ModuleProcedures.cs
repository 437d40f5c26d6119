// Stand-in for the procedures of the product's module management that the admin program's module
// jobs call: Module.dbo.UpdateStart/UpdateEnd (the update records in Module.dbo.Version),
// RegisterModul (Module.dbo.Modul), ModulExtraList (the files of a module in Module.dbo.ModulExtra,
// which ModulExtraPath records), ModulBefehlList/
// ModulBefehl (the module commands in Module.dbo.ModulBefehl).
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;

namespace SqlServerStandIn
{
	internal sealed partial class Procedure
	{
		private static readonly Dictionary<string, Procedure> moduleProcedures = new Dictionary<string, Procedure>(StringComparer.OrdinalIgnoreCase)
		{
			// a new update record; the last script version is that of the module's finished updates
			["Module.UpdateStart"] = new Procedure(new[] { "@guidModulID", "@sNumber", "@iID", "@iLastVersion" }, (b, a) =>
			{
				a["@iLastVersion"] = First(b.Query("select ifnull(max(ScriptVersion), 0) from Module.dbo.Version where ModulID = @guidModulID and UpdateEnde is not null", a));
				b.Run("insert into Module.dbo.Version (Id, ModulID, Nummer, UpdateStart) values ((select ifnull(max(Id), 0) + 1 from Module.dbo.Version), @guidModulID, @sNumber, current_timestamp)", a);
				a["@iID"] = First(b.Query("select max(Id) from Module.dbo.Version", a));
				return 0;
			}),
			["Module.UpdateEnd"] = new Procedure(new[] { "@iID", "@iNewVersion" }, (b, a) =>
			{
				b.Run("update Module.dbo.Version set ScriptVersion = @iNewVersion, UpdateEnde = current_timestamp where Id = @iID;" +
					"update Module.dbo.Modul set Version = (select Nummer from Module.dbo.Version where Id = @iID), ScriptVersion = @iNewVersion, Datum = current_timestamp where ID = (select ModulID from Module.dbo.Version where Id = @iID)", a);
				return 0;
			}),
			// the module with the version of its last finished update
			["Module.RegisterModul"] = new Procedure(new[] { "@guidID", "@guidParentID", "@sName", "@sBeschreibung", "@sDatabaseName", "@lHidden", "@bIcon" }, (b, a) =>
			{
				b.Run("delete from Module.dbo.Modul where ID = @guidID;" +
					"insert into Module.dbo.Modul (ID, ParentID, Name, Beschreibung, DatabaseName, Hidden, Icon, Version, ScriptVersion, Datum, Active) " +
					"select @guidID, @guidParentID, @sName, @sBeschreibung, @sDatabaseName, ifnull(@lHidden, 0), @bIcon, v.Nummer, v.ScriptVersion, current_timestamp, 1 " +
					"from (select 1) x left join Module.dbo.Version v on v.Id = (select max(Id) from Module.dbo.Version where ModulID = @guidID and UpdateEnde is not null)", a);
				return 0;
			}),
			["Module.ModulExtraList"] = new Procedure(new[] { "@guidModulID", "@sSection" }, (b, a) =>
			{
				b.Run("select Name, FullPath from Module.dbo.ModulExtra where ModulID = @guidModulID and (@sSection is null or Section = @sSection) order by Name", a);
				return 0;
			}),
			["Module.ModulBefehlList"] = new Procedure(new[] { "@guidModulID" }, (b, a) =>
			{
				b.Run("select Name, Titel, Beschreibung, Expert from Module.dbo.ModulBefehl where ModulID = @guidModulID order by Titel", a);
				return 0;
			}),
			["Module.ModulBefehl"] = new Procedure(new[] { "@guidModulID", "@sName" }, (b, a) =>
			{
				b.Run("select Name, Task, NeedCollect from Module.dbo.ModulBefehl where ModulID = @guidModulID and Name = @sName", a);
				return 0;
			}),
		};
	} // class Procedure
}
