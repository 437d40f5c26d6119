/*
 * Runs module install and uninstall scripts for one instance: Run opens the database connection,
 * registers task types marked with ClientTaskAttribute, and turns each update item into one or two
 * steps. Each step parses its script line by line into a singly linked chain of TaskBase objects,
 * sums the points they report, then executes them in chain order, with all uninstall steps placed
 * before all install steps. Progress flows from a task through IUpdateStep.Step to RefreshStats,
 * which reports offset plus current points over the grand total to the host. Commits happen only
 * after every step has executed; any exception rolls back all steps and is rethrown wrapped.
 */
using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Collections.Generic;
using System.Data.SqlClient;
using RaldaRix.Core;
using RaldaRix.Core.Data;
using RaldaRix.Core.Stuff;
using RaldaRix.Admin.Client.Tasks;

namespace RaldaRix.Admin.Client
{
	#region -- class UpdateDomain -----------------------------------------------------

	/// <summary>Executes the install and uninstall scripts of modules.</summary>
	public class UpdateDomain : MarshalByRefObject, IUpdateDomain, IServiceProvider, IDisposable
	{
		#region -- class Step -----------------------------------------------------------

		/// <summary>
		/// One unit of work for one item: holds the head of a task chain and the progress counters,
		/// and is the service provider given to each task it creates, so tasks reach the step
		/// itself and, through it, the domain.
		/// </summary>
		private abstract class Step : IUpdateStep, IServiceProvider
		{
			private IUpdateDomain oOwner;
			private IUpdateItem oItem;
			private TaskBase taskFirst;
			private int iTotalPoints;
			private int iCurrentPoints;

			public Step(IUpdateDomain oOwner, IUpdateItem oItem)
			{
				this.oOwner = oOwner;
				this.oItem = oItem;
				// Shortcuts are cleared up front and only InstallStep.Execute sets them again from
				// shortcuts.xml, so a removal, or an install without that file, leaves them null.
				oItem.ShortCuts = null;
			} // ctor

			/// <summary>
			/// Returning false means there is no script; Run then leaves the step out.
			/// </summary>
			public abstract bool Prepare();

			/// <summary>
			/// Owner must be an UpdateDomain, since the parser is private there; after the chain is
			/// built, each task's Prepare result is added, so tasks reporting 2, 0 and 5 give 7
			/// total points.
			/// </summary>
			protected void ParseFile(Stream src)
			{
				// Disposing the reader also closes src.
				using (StreamReader sr = new StreamReader(src))
					taskFirst = ((UpdateDomain)Owner).Load(sr, this);

				ForEachTask(taskCur => iTotalPoints += taskCur.Prepare());
			} // proc ParseFile

			private void ForEachTask(Action<TaskBase> proc)
			{
				for (TaskBase taskCur = taskFirst; taskCur != null; taskCur = taskCur.Next)
					proc(taskCur);
			} // proc ForEachTask

			public virtual void Execute()
			{
				// A task that throws stops the chain here and the exception reaches Run's catch.
				ForEachTask(taskCur =>
				{
					taskCur.Execute();
					oOwner.RefreshStats();
				});
			} // proc Execute

			public virtual void Commit()
			{
				ForEachTask(taskCur => taskCur.Commit());
			} // proc Commit

			public virtual void Rollback()
			{
				ForEachTask(taskCur => taskCur.Rollback());
			} // proc Rollback

			/// <summary>
			/// The counter may run past TotalPoints; CurrentPoints caps what is reported.
			/// </summary>
			void IUpdateStep.Step()
			{
				iCurrentPoints++;
				Owner.RefreshStats();
			} // proc IUpdateStep.Step

			public virtual object GetService(Type serviceType)
			{
				if (serviceType == typeof(IUpdateStep))
					return this;
				return ((IServiceProvider)oOwner).GetService(serviceType);
			} // func GetService

			public IUpdateDomain Owner { get { return oOwner; } }
			public IUpdateItem Item { get { return oItem; } }
			/// <summary>
			/// With 7 prepared points and 9 ticks this reports 7, so progress never spills into the
			/// next step's share of the total.
			/// </summary>
			public int CurrentPoints { get { return iCurrentPoints <= iTotalPoints ? iCurrentPoints : iTotalPoints; } }
			public int TotalPoints { get { return iTotalPoints; } }
			/// <summary>
			/// Sum of TotalPoints of all steps ahead of this one, assigned by Run before any step
			/// executes.
			/// </summary>
			public int PointOffset { get; set; }
		} // class Step

		#endregion

		#region -- class InstallStep ----------------------------------------------------

		/// <summary>
		/// Reads install.cmd from the module's setup folder, collects uninstall lines from its
		/// tasks, and writes them together with the server's uninstall.cmd into a per-module .uns
		/// file in the base directory.
		/// </summary>
		private class InstallStep : Step, IInstallStep
		{
			private string sSetupPath;
			private List<string> oUnInsScript = new List<string>();

			public InstallStep(IUpdateDomain oOwner, IUpdateItem oItem)
				: base(oOwner, oItem)
			{
			} // ctor

			public override bool Prepare()
			{
				DBCon oCon = Owner.Connection;

				// A Modules\<guid> folder (GUID in D format, with hyphens) under the ExtrasPathUNC
				// setting wins; otherwise ProductDB.ModulExtraPath supplies the setup path.
				string sModulePath = Path.Combine(CoreDB.GetConfigStr(oCon, "ExtrasPathUNC"), "Modules\\" + Item.ModuleID.ToString("D"));
				if (Directory.Exists(sModulePath))
					sSetupPath = Path.Combine(sModulePath, "setup");
				else
					sSetupPath = ProductDB.ModulExtraPath(oCon, Item.ModuleID, "setup");

				string sInstallFile = Path.Combine(sSetupPath, "install.cmd");
				if (!CoreDB.FileExists(oCon, sInstallFile))
					return false;

				ParseFile(CoreDB.FileLoad(oCon, sInstallFile));
				return true;
			} // func Prepare

			public override void Execute()
			{
				DBCon oCon = Owner.Connection;

				// Shortcuts and the uninstall file are handled only after all tasks ran without
				// throwing.
				base.Execute();

				// read the shortcuts
				string sShortCutFile = Path.Combine(sSetupPath, "shortcuts.xml");
				if (CoreDB.FileExists(oCon, sShortCutFile))
				{
					using (Stream src = CoreDB.FileLoad(oCon, sShortCutFile))
					{
						Neo.Lib.Stuff.NeoXmlNode xRoot = Neo.Lib.Stuff.NeoXmlNode.FromStream(src);
						if (xRoot.Name == "shortcuts")
							Item.ShortCuts = ShortCutInfo.ReadShortCuts(null, xRoot);
					}
				}

				// write the uninstall script
				string sUninstallFile = Path.Combine(sSetupPath, "uninstall.cmd");
				bool lServerScript = CoreDB.FileExists(oCon, sUninstallFile);
				// Without a server script and without collected lines, no .uns file is written.
				if (lServerScript || oUnInsScript.Count > 0)
				{
					// File name is the ModuleID in N format (32 hex digits, no hyphens);
					// FileMode.Create replaces an earlier file.
					using (Stream dst = new FileStream(Path.Combine(Owner.BaseDirectory.FullName, Item.ModuleID.ToString("N") + ".uns"), FileMode.Create))
					using (StreamWriter sw = new StreamWriter(dst))
					{
						if (lServerScript)
						{
							sw.WriteLine("# Serverscript");
							// Flushed so the header lands in dst before raw bytes are copied
							// straight into the underlying stream, bypassing the writer.
							sw.Flush();
							using (Stream src = CoreDB.FileLoad(oCon, sUninstallFile))
							{
								byte[] bBuffer = new byte[4096];
								int iReaded;
								do
								{
									iReaded = src.Read(bBuffer, 0, 4096);
									if (iReaded > 0)
										dst.Write(bBuffer, 0, iReaded);
								} while (iReaded > 0);
							}
							// Starts the generated section on a fresh line even when the server
							// script lacks a trailing newline.
							sw.WriteLine();
						}

						sw.WriteLine("# Auto generated at install");
						// Newest line first: adding A then B writes B then A, so undo actions run
						// opposite to the install order.
						for (int i = oUnInsScript.Count - 1; i >= 0; i--)
							sw.WriteLine(oUnInsScript[i]);
					}
				}
			} // proc Execute

			public override object GetService(Type serviceType)
			{
				// Only tasks from install scripts can obtain IInstallStep.
				if (serviceType == typeof(IInstallStep))
					return this;
				return base.GetService(serviceType);
			} // func GetService

			public void AddUninstall(string sLine)
			{
				oUnInsScript.Add(sLine);
			} // proc AddUninstall

			public string RemoteBase { get { return sSetupPath; } }
		} // class InstallStep

		#endregion

		#region -- class UninstallStep --------------------------------------------------

		private class UninstallStep : Step
		{
			public UninstallStep(IUpdateDomain oOwner, IUpdateItem oItem)
				: base(oOwner, oItem)
			{
			} // ctor

			public override bool Prepare()
			{
				if (String.IsNullOrEmpty(Item.UninstallScript))
					return false;

				// FileMode.Open throws when the script is gone; Prepare runs while Run builds
				// steps, before anything executes.
				using (Stream src = new FileStream(Item.UninstallScript, FileMode.Open))
					ParseFile(src);
				return true;
			} // func Prepare

			public override void Commit()
			{
				base.Commit();
				// Deleted only at commit, after all uninstall tasks ran; a failure keeps the script
				// for a later attempt.
				File.Delete(Item.UninstallScript);
			} // proc Commit
		} // class UninstallStep

		#endregion

		#region -- class LoadTask -------------------------------------------------------

		/// <summary>
		/// Handles an import line; it runs immediately while parsing and is never linked into the
		/// task chain.
		/// </summary>
		private class LoadTask : TaskBase
		{
			private string sDll;
			private Assembly oAsm;

			public LoadTask(IServiceProvider sp, string[] args)
				: base(sp)
			{
				// Exactly one argument; an import line without arguments gets null args and
				// throws.
				if (args == null || args.Length != 1)
					throw new ArgumentException("The import command requires one parameter.");
				sDll = args[0];
			} // ctor

			public override int Prepare()
			{
				return 0;
			} // func Prepare

			public override void Execute()
			{
				// A value without % or backslash is loaded as an assembly name, e.g. "MyTasks";
				// anything else, e.g. "%remote%\MyTasks.dll", is read as a file through
				// FileOpenRead and loaded from its bytes.
				if (sDll.IndexOf('%') == -1 && sDll.IndexOf('\\') == -1)
				{
					oAsm = Assembly.Load(sDll);
					return;
				}

				byte[] bAssembly;
				using (Stream src = FileOpenRead(sDll))
				{
					bAssembly = new byte[src.Length];
					src.Read(bAssembly, 0, bAssembly.Length);
				}
				oAsm = Assembly.Load(bAssembly);
			} // proc Execute

			public Assembly Asm { get { return oAsm; } }
		} // class LoadTask

		#endregion

		private IUpdateHost oHost;
		private LogFile oLog;
		private DBCon oCon;
		private DirectoryInfo diBase;
		private InstanceInfo oInst;
		private Step oCurrentStep;
		private int iSumTotalPoints;
		/// <summary>
		/// Maps script command names to task types; filled by FindTasks from this assembly and from
		/// imported ones.
		/// </summary>
		private Dictionary<string, Type> oTaskDefs = new Dictionary<string, Type>(Strs.IgnoreCaseEqualityComparer);

		#region -- Ctor/Dtor ------------------------------------------------------------

		public UpdateDomain()
		{
			AppEnv.Init("Admin.ClientUp", "1.0", new AppData(new AppDataFiles()));
		} // ctor

		public void Dispose()
		{
			Procs.FreeAndNil(ref oLog);
			Procs.FreeAndNil(ref oCon);
		} // proc Dispose

		/// <summary>
		/// A null lease keeps this remoted object alive until its domain ends, instead of expiring
		/// by lease.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		} // func InitializeLifetimeService

		#endregion

		#region -- Script parser --------------------------------------------------------

		/// <summary>
		/// A later registration of the same command replaces the earlier one with a warning, so an
		/// imported assembly can override a built-in task; oLog must already exist, which Run
		/// ensures.
		/// </summary>
		private void FindTasks(Assembly oAsm)
		{
			foreach (Type typeTask in oAsm.GetTypes())
			{
				ClientTaskAttribute attr = (ClientTaskAttribute)Attribute.GetCustomAttribute(typeTask, typeof(ClientTaskAttribute));
				if (attr == null)
					continue;

				if (oTaskDefs.ContainsKey(attr.Command))
					oLog.WriteLine("Warning: {0} command already attached.", attr.Command);
				oTaskDefs[attr.Command] = typeTask;
			}
		} // proc FindTasks

		private bool LookupTask(string sCmd, out Type typeTask)
		{
			return oTaskDefs.TryGetValue(sCmd, out typeTask);
		} // func LookupTask

		/// <summary>
		/// Blank lines and lines starting with # are skipped; the first space splits the command
		/// from its arguments, and a line without a space passes null args.
		/// </summary>
		private TaskBase Load(StreamReader sr, IServiceProvider sp)
		{
			TaskBase taskFirst = null;
			TaskBase taskLast = null;
			int iLine = 1;
			string sLine;

			while ((sLine = sr.ReadLine()) != null)
			{
				if (sLine.Length > 0 && sLine[0] != '#')
				{
					string sCmd;
					string[] args = null;

					int iPos = sLine.IndexOf(' ');
					if (iPos == -1)
						sCmd = sLine;
					else
					{
						sCmd = sLine.Substring(0, iPos);
						args = GetArguments(sLine.Substring(iPos + 1));
					}

					// Import is handled as soon as it is read, so its commands are known only to
					// lines after it.
					if (String.Compare(sCmd, "import", true) == 0)
					{
						LoadTask taskLoad = new LoadTask(sp, args);
						// An import whose line mentions %remote% is skipped when the task's
						// Install property is null.
						if (taskLoad.Install == null && sLine.Contains("%remote%"))
							continue;

						taskLoad.Execute();
						if (taskLoad.Asm != null)
							FindTasks(taskLoad.Asm);
					}
					else
					{
						Type typeTask;
						if (LookupTask(sCmd, out typeTask))
						{
							// Each task type needs a constructor taking (IServiceProvider,
							// string[]).
							ConstructorInfo ci = typeTask.GetConstructor(new Type[] { typeof(IServiceProvider), typeof(string[]) });
							if (ci == null)
								throw new Exception(String.Format("Can not find standard constructor for batch command '{0}' in line {1}.", sCmd, iLine));

							TaskBase taskCur = (TaskBase)ci.Invoke(new object[] { sp, args });
							if (taskFirst == null)
								taskFirst = taskCur;
							else
								taskLast.Next = taskCur;
							taskLast = taskCur;
						}
						else
							throw new Exception(String.Format("Unknown batch command '{0}' in line {1}.", sCmd, iLine));
					}
				}
				// Counts every line, skipped ones too, so error messages match file lines.
				iLine++;
			}

			return taskFirst;
		} // func Load

		/// <summary>
		/// Splits on spaces outside quotes; quotes group text and "" inside quotes gives a literal
		/// quote, so a "b c" "" x yields a, b c, an empty string and x, and "a""b" yields a"b.
		/// </summary>
		private string[] GetArguments(string sArgs)
		{
			List<string> args = new List<string>();
			StringBuilder sbCur = new StringBuilder();
			bool lInQuote = false;
			bool lQuoted = false;

			sArgs = sArgs.Trim();
			for (int i = 0; i < sArgs.Length; i++)
			{
				char c = sArgs[i];
				if (c == '"')
				{
					if (lInQuote && i + 1 < sArgs.Length && sArgs[i + 1] == '"')
					{
						sbCur.Append('"');
						i++;
					}
					else
					{
						lInQuote = !lInQuote;
						lQuoted = true;
					}
				}
				else if (!lInQuote && c == ' ')
				{
					if (lQuoted || sbCur.Length > 0)
					{
						args.Add(sbCur.ToString());
						lQuoted = false;
						sbCur = new StringBuilder();
					}
				}
				else
					sbCur.Append(c);
			}

			// Only length is checked here, so a trailing "" at the very end adds no empty
			// argument.
			if (sbCur.Length > 0)
				args.Add(sbCur.ToString());

			return args.ToArray();
		} // func GetArguments

		#endregion

		#region -- Run ------------------------------------------------------------------

		/// <summary>
		/// With steps of 4 and 6 points (total 10) and the second step at 3 points, this reports
		/// (4+3)/10 = 0.7; nothing is sent with no current step or zero total.
		/// </summary>
		public void RefreshStats()
		{
			if (oCurrentStep != null && iSumTotalPoints > 0)
				oHost.OnProgress(((float)oCurrentStep.PointOffset + (float)oCurrentStep.CurrentPoints) / iSumTotalPoints);
		} // proc RefreshStats

		public void Run(IUpdateHost oHost, string sConnectionString, InstanceInfo oInst, IUpdateItem[] oItems)
		{
			Exception eConnect = null;
			List<Step> steps = new List<Step>();

			this.oHost = oHost;
			this.oInst = oInst;
			diBase = new DirectoryInfo(oInst.BaseDirectory);
			oLog = new LogFile(Path.Combine(AppEnv.CommonApplicationData.FullName, "Update.log"));

			// open the connection
			try
			{
				if (String.IsNullOrEmpty(sConnectionString))
					throw new ArgumentException("No connection string provided.");
				// Argument and SQL errors are kept in eConnect, so removals can still run without
				// a database; Install and Update items rethrow that error.
				oCon = new DBCon(sConnectionString, true);
			}
			catch (ArgumentException e)
			{
				eConnect = e;
				oCon = null;
			}
			catch (SqlException e)
			{
				eConnect = e;
				oCon = null;
			}

			if (oCon != null && !CoreDB.CanConnect(oCon))
				throw new ArgumentException("Connection failed (reason CanConnect).");

			// Built-in tasks are registered before any script imports, which may then override
			// them.
			FindTasks(GetType().Assembly);

			// build the steps, uninstall steps first
			int iUninstallIndex = 0;
			foreach (IUpdateItem item in oItems)
			{
				Step step;
				switch (item.Type)
				{
					case UpdateType.Install:
						if (oCon == null)
							throw eConnect;
						step = new InstallStep(this, item);
						if (step.Prepare())
							steps.Add(step);
						break;
					case UpdateType.Remove:
						step = new UninstallStep(this, item);
						if (step.Prepare())
							steps.Insert(iUninstallIndex++, step);
						break;
					case UpdateType.Update:
						if (oCon == null)
							throw eConnect;
						step = new UninstallStep(this, item);
						if (step.Prepare())
							steps.Insert(iUninstallIndex++, step);
						step = new InstallStep(this, item);
						if (step.Prepare())
							steps.Add(step);
						break;
				}
			}

			steps.ForEach(oCur =>
			{
				oCur.PointOffset = iSumTotalPoints;
				iSumTotalPoints += oCur.TotalPoints;
			});

			try
			{
				steps.ForEach(oCur =>
				{
					oLog.Clear();
					oLog.WriteLine("==> {0} for {1} ({2})", oCur is InstallStep ? "Install" : "Uninstall", oCur.Item.Name, oCur.Item.ModuleID);
					oLog.WriteLine();

					oCurrentStep = oCur;
					RefreshStats();
					oCur.Execute();
				});
				oCurrentStep = null;
				// -1 is reported once every step has executed, before the commits.
				oHost.OnProgress(-1f);

				steps.ForEach(oCur => oCur.Commit());
			}
			catch (Exception e)
			{
				// Every step is rolled back, including ones that never executed, and rollback
				// errors are swallowed so one failure does not stop the others.
				steps.ForEach(oCur =>
				{
					try
					{
						oCur.Rollback();
					}
					catch (Exception)
					{
					}
				});
				throw new TwException(false, e, Properties.Resources.rsUpdateFailed);
			}
		} // proc Run

		#endregion

		/// <summary>
		/// Services are only set after Run assigns them; IConfig and IUpdateHost both resolve to
		/// the host object.
		/// </summary>
		public object GetService(Type serviceType)
		{
			if (serviceType == typeof(IUpdateDomain))
				return this;
			else if (serviceType == typeof(IConfig))
				return oHost;
			else if (serviceType == typeof(IUpdateHost))
				return oHost;
			else if (serviceType == typeof(ILogger))
				return oLog;
			else if (serviceType == typeof(InstanceInfo))
				return oInst;
			else
				return null;
		} // func GetService

		public DBCon Connection { get { return oCon; } }
		public DirectoryInfo BaseDirectory { get { return diBase; } }
	} // class UpdateDomain

	#endregion
}
