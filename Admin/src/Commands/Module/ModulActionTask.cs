/*
 * Runs a module command stored in the instance database. ModulActionTask reads the command's task
 * description, resolves the named task class from a loaded assembly, from an assembly stored in
 * the database, or from a type name, and inserts an instance of that class into the running
 * wizard. All of this happens in Init; Execute is empty, so the real work is done by the tasks
 * that Init inserts. ModulActionCommand, registered as "modaction", runs a backup task before
 * ModulActionTask and passes the data source, module id, command name and extra parameters through
 * unchanged.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using RaldaRix.Admin.Instance;
using RaldaRix.Admin.UI;
using RaldaRix.Core;
using RaldaRix.Core.Data;
using RaldaRix.Core.Stuff;

namespace RaldaRix.Admin.Commands.Module
{
	public class ModulActionTask : Task, ITaskInit
	{
		string sDataSource;
		Guid guidModulID;
		string sCommand;
		string[] sParams;

		public ModulActionTask(string sDataSource, Guid guidModulID, string sCommand, string[] sParams)
		{
			this.sDataSource = sDataSource;
			this.guidModulID = guidModulID;
			this.sCommand = sCommand;
			this.sParams = sParams;
		} // ctor

		public void Init()
		{
			var oBaseDB = Wizard.GetInstance(ServiceProvider, sDataSource, ServerReadState.Form, true);

			string sTask = null;
			// Lade den Befehl aus der als DataSource angegebenen Datenbank
			using (var cmd = oBaseDB.Connection.CreateProcedure("Module.dbo.ModulBefehl"))
			{
				oBaseDB.Connection.AddParameter(cmd, "@guidModulID", System.Data.DbType.Guid, 0, System.Data.ParameterDirection.Input, guidModulID);
				oBaseDB.Connection.AddParameter(cmd, "@sName", System.Data.DbType.String, 20, System.Data.ParameterDirection.Input, sCommand);
				using (var r = cmd.ExecuteReader(System.Data.CommandBehavior.SingleRow))
				{
					// Only the first matching row is used. With no row, Init throws an
					// ArgumentException that names the command.
					if (r.Read())
					{
						// When the command record asks for it, a package collection task is
						// inserted relative to this task before the command's own task class is
						// resolved.
						if (r.GetBoolean("NeedCollect"))
							Wizard.InsertTask(this, new CollectPackagesTask(sDataSource, false));
						sTask = r.GetString("Task");
					}
					else
						throw new ArgumentException(String.Format("Befehl '{0}' nicht gefunden.", sCommand));
				}
			}

			// Task strings have the form 'Class, Assembly', optionally followed by '|lib1,lib2'.
			// Without a comma after the first character, the whole string goes to Type.GetType.
			// Example 'N.T, X.dll|A.dll,B.dll': the class is 'N.T' and the libs are 'A.dll,B.dll';
			// the assembly part 'X.dll|A.dll,B.dll' is shortened by 11+1 characters to 'X.dll'.
			int iSep = sTask.IndexOf(',');
			Type t = null;
			if (iSep > 0) // have to load the assembly
			{
				string sClassLibs = sTask.Contains("|") ? sTask.Substring(sTask.IndexOf('|') + 1) : null;
				string sClassName = sTask.Substring(0, iSep).Trim();
				string sAssemblyName = sTask.Substring(iSep + 1).Trim();
				if (!String.IsNullOrEmpty(sClassLibs))
					sAssemblyName = sAssemblyName.Substring(0, sAssemblyName.Length - sClassLibs.Length - 1);

				// A plain file name ending in .dll, with no further comma, is looked up among the
				// loaded assemblies and otherwise loaded from the database. Anything else, such as
				// a full assembly name with version parts, goes to Assembly.Load.
				iSep = sAssemblyName.IndexOf(',');
				Assembly asmClass;
				if (iSep == -1 && sAssemblyName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
				{
					asmClass = Procs.FindLoadedAssembly(Path.GetFileName(sAssemblyName));
					if (asmClass == null)
						asmClass = LoadAsmFromDB(oBaseDB.Connection, sAssemblyName);
				}
				else // load default assembly
					asmClass = Assembly.Load(sAssemblyName);

				// load class libs
				if (!String.IsNullOrEmpty(sClassLibs))
				{
					// Each class library is resolved the same way before the class type is looked
					// up. Empty entries from doubled commas are skipped.
					foreach (string c in sClassLibs.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
					{
						Assembly asmClassLib = Procs.FindLoadedAssembly(Path.GetFileName(c));
						if (asmClassLib == null)
							asmClassLib = LoadAsmFromDB(oBaseDB.Connection, c);
					}
				}

				// With throwOnError set to true, a missing class raises an exception instead of
				// leaving t null.
				t = asmClass.GetType(sClassName, true);
			}
			else // class type is lib
				t = Type.GetType(sTask, true);

			// The task class must offer a public constructor (string, Guid, string[]). It receives
			// the data source, module id and parameters this task was built with.
			var ci = t.GetConstructor(new Type[] { typeof(string), typeof(Guid), typeof(string[]) });
			if (ci == null)
				throw new TwException(false, "Kein passender Konstruktor gefunden.");
			Wizard.InsertTask(this, (Task)ci.Invoke(new object[] { sDataSource, guidModulID, sParams }));
		} // proc Init

		private Assembly LoadAsmFromDB(DBCon oCon, string sAssemblyFile)
		{
			// This check uses the name without extension, while callers check the file name with
			// extension, so an already loaded assembly is reused under either form.
			Assembly ret = Procs.FindLoadedAssembly(Path.GetFileNameWithoutExtension(sAssemblyFile));
			if (ret != null)
				return ret;

			string sPath;
			using (var cmd = oCon.CreateProcedure("Module.dbo.ModulExtraPath"))
			{
				oCon.AddParameter(cmd, "@guidModulID", System.Data.DbType.Guid, 0, System.Data.ParameterDirection.Input, guidModulID);
				oCon.AddParameter(cmd, "@sSection", System.Data.DbType.String, 20, System.Data.ParameterDirection.Input, "tasks");
				oCon.AddParameter(cmd, "@sName", System.Data.DbType.String, 256, System.Data.ParameterDirection.Input, sAssemblyFile);
				var parm = oCon.AddParameter(cmd, "@sFullPath", System.Data.DbType.String, 1024, System.Data.ParameterDirection.InputOutput, null);
				cmd.ExecuteNonQuery();
				sPath = (string)parm.Value;
			}

			using (var cmd = oCon.CreateProcedure("Core.dbo.FileLoad"))
			{
				oCon.AddParameter(cmd, "@sFileName", System.Data.DbType.String, 1024, System.Data.ParameterDirection.Input, sPath);
				using (var ms = new MemoryStream())
				{
					using (var r = cmd.ExecuteReader())
					{
						// Each row carries a byte count in column 0 and a chunk in column 1. The
						// chunks are appended in row order, and the joined buffer is loaded as one
						// assembly.
						while (r.Read())
							ms.Write((byte[])r.GetValue(1), 0, r.GetInt32(0));
						return Assembly.Load(ms.ToArray());
					}
				} // using ms
			} // using cmd
		} // func LoadAsmFromDB

		public override void Execute()
		{
		} // proc Execute

		public override string Name { get { return "Befehl aus Instanz laden"; } }
	} // class ModulActionTask

  [Description("Führt einen Datenbankbefehl aus.")]
  [CommandAttribute("modaction")]
  public class ModulActionCommand : CommandForInstance
  {
    private Guid guidModulID;
    private string sCommand;
    private string[] sParams;

    /// <summary>
    /// Leaves all fields at their defaults; the values then come in through the ModulID, Command
    /// and Parameter properties.
    /// </summary>
    public ModulActionCommand()
    {
    } // ctor

    public ModulActionCommand(string sDataSource, Guid guidModulID, string sCommand, string[] sParams)
      : base(sDataSource)
    {
      this.guidModulID = guidModulID;
      this.sCommand = sCommand;
      this.sParams = sParams;
    } // ctor

    public override void Run()
    {
      // The backup task is listed first, ahead of the task that loads and inserts the module
      // command.
      Wizard.Run(
        new Backup.SecureBackupTask(DataSource),
        new ModulActionTask(DataSource, guidModulID, sCommand, sParams)
      );
    } // proc Run

    /// <summary>
    /// Parameters 1001 and 1002 are required. Parameter 1003 is optional and may stay null, in
    /// which case null is passed on to the task constructor.
    /// </summary>
    [Description("Modul, welches den Command beinhält.")]
    [CommandParameter(1001, Optional = false)]
    public Guid ModulID { get { return guidModulID; } set { guidModulID = value; } }
    
    [Description("Befehle der asugeführt werden soll.")]
    [CommandParameter(1002, Optional = false)]
    public string Command { get { return sCommand; } set { sCommand = value;} }

    [Description("Zusätzliche Parameter")]
    [CommandParameter(1003)]
    public string[] Parameter { get { return sParams; } set { sParams = value; } }
  }
}
