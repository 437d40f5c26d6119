/*
 * CommandLoop is a static command registry plus a FIFO queue of commands waiting to run. The
 * registry is built lazily by scanning classes that carry CommandAttribute and derive from
 * Command, and it is keyed by name without regard to case. Commands are enqueued either as
 * instances or as a name with string arguments, and Run dequeues and runs them until the queue is
 * empty. PrepareRestart serializes the current and queued commands together with global options
 * into a command line. Restart launches the entry assembly with that line and then throws
 * WizardCancelException to end the current run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

using RaldaRix.Admin.UI;
using RaldaRix.Core.Stuff;

namespace RaldaRix.Admin
{
	#region -- class CommandLoop --------------------------------------------------------
	
	/// <summary>Schleife, um alle Aktionen abzuarbeiten.</summary>
	public static class CommandLoop
	{
		/// <summary>
		/// Stays null until CollectCommands runs. FindCommand and the enumerator read it without
		/// checking for null.
		/// </summary>
		private static Dictionary<string, CommandDef> lstAvailCmds = null;

		/// <summary>
		/// Every access to the queue locks on the queue object itself.
		/// </summary>
		private static Queue<Command> lstCmds = new Queue<Command>();
		/// <summary>
		/// Holds the last dequeued command and stays set after that command finishes.
		/// </summary>
		private static Command cmdCurrent = null;

		#region -- Create command prototyps ---------------------------------------

		private static void CollectCommands()
		{
			lstAvailCmds = new Dictionary<String, CommandDef>(Strs.IgnoreCaseEqualityComparer);
			foreach (CollectedType oCmd in CollectedType.CollectClasses(typeof(CommandAttribute), typeof(Command)))
				RegisterCommand(new CommandDef(oCmd.Type, (CommandAttribute)oCmd.Attribute));
		} // proc CollectCommands

		private static void RegisterCommand(CommandDef oCmd)
		{
			// A duplicate name, compared without regard to case, throws and stops collection.
			if (lstAvailCmds.ContainsKey(oCmd.Name))
				throw new ArgumentException("Befehlsname ist schon vergeben.");
			lstAvailCmds.Add(oCmd.Name, oCmd);
		} // proc RegisterCommand

		internal static CommandDef FindCommand(String sCmd)
		{
			CommandDef cmd;
			if (lstAvailCmds.TryGetValue(sCmd, out cmd))
				return cmd;
			else
				throw new ArgumentException("Befehl unbekannt.");
		} // func FindCommand

		#endregion

		public static void AddCommand(Command oCmd)
		{
			lock (lstCmds)
			{
				lstCmds.Enqueue(oCmd);
			}
		} // proc AddCommand

		internal static void AddCommand(CommandDef oCmd, String[] sParams)
		{
			lock (lstCmds)
			{
				// The command is built before it is enqueued, so a conversion or argument error
				// leaves the queue unchanged.
				lstCmds.Enqueue(oCmd.CreateCommand(sParams));
			}
		} // func AddCommand

		/// <summary>
		/// Builds the registry on first use, then resolves the name, throwing for unknown commands.
		/// </summary>
		public static void AddCommand(String sCmd, params String[] sParams)
		{
			if (lstAvailCmds == null)
				CollectCommands();

			AddCommand(FindCommand(sCmd), sParams);
		} // proc AddCommand

		#region -- Queue tools ----------------------------------------------------------

		private static Command DequeueCmd()
		{
			Command result;
			lock (lstCmds)
			{
				// Queue.Dequeue throws InvalidOperationException when the queue is empty, so
				// callers check QueueCount first.
				result = lstCmds.Dequeue();
			}
			return result;
		} // func DequeueCmd

		private static int QueueCount 
		{ 
			get 
			{
				int i;
				lock (lstCmds)
				{
					i = lstCmds.Count;
				}
				return i;
			} 
		} // prop QueueCount

		/// <summary>Ist in der Queue kein Element vorhanden</summary>
		public static bool IsEmpty 
		{ 
			get 
			{
				bool l;
				lock (lstCmds)
				{
					l = lstCmds.Count == 0;
				}
				return l;
			} 
		} // prop IsEmpty

		#endregion

		/// <summary>Arbeitet alle Jobs der Queue ab.</summary>
		public static void Run()
		{
			// The count is re-read on every pass, so commands enqueued by a running command are
			// also run in the same loop.
			while (QueueCount > 0)
			{
				cmdCurrent = DequeueCmd();
				cmdCurrent.Run();
			} // while
		} // func Run

		#region -- Relaunch -------------------------------------------------------------

		private static void CommandToArgument(Command cmd, StringBuilder sb)
		{
			CommandAttribute oAttr = (CommandAttribute)Attribute.GetCustomAttribute(cmd.GetType(), typeof(CommandAttribute));
			if (oAttr == null)
				throw new ArgumentNullException("Command hat keine Definition.");

			// A command named "ugradesqlserv" is left out of the restart command line.
			if (oAttr.Name.Equals("ugradesqlserv"))
				return;
				
			CommandDef oCommand = FindCommand(oAttr.Name);
			oCommand.CreateArgument(cmd, sb);
		} // prov CommandToArgument

		/// <summary>Baut eine neues Kommandozeile mit den restlichen Funktionen.</summary>
		public static string PrepareRestart(bool lIncludeCurrent)
		{
			// Drains the queue. For example, with expert and quiet mode set and one queued
			// command, the result looks like " --command name arg -eq".
			StringBuilder sb = new StringBuilder();

			if (lIncludeCurrent && cmdCurrent != null)
				CommandToArgument(cmdCurrent, sb);

			while (QueueCount > 0)
				CommandToArgument(DequeueCmd(), sb);

			// Optionen
			String sOptions = "";
			if (Global.IsExpertMode)
				sOptions += 'e';
			if (Global.IsQuietMode)
				sOptions += 'q';
			if (Global.IsIntern)
				sOptions += 'i';
			if (Global.UseOnlineTag == "beta")
				sOptions += 'b';
			if (sOptions.Length > 0)
				sb.Append(" -").Append(sOptions);

			//Last Server
			if (Global.UseOnlineTag == "test")
				sb.Append(" --usetest");

			//Suchpfade
			if (Global.SearchPaths != null && Global.SearchPaths.Length > 0)
			{
				sb.Append(" --search ");
				String sSinglePath;
				foreach (String sPath in Global.SearchPaths)
				{
					sSinglePath = sPath;
					// A trailing backslash is removed because, under Windows command-line parsing,
					// a backslash directly before the closing quote would escape that quote. For
					// example, "C:\Data\" becomes "C:\Data".
					if (sSinglePath.EndsWith("\\"))
						sSinglePath = sSinglePath.Substring(0, sSinglePath.Length - 1);
					
					sb.Append('"').Append(sSinglePath).Append("\" ");
				}
			}
			return sb.ToString();
		} // func PrepareRestart

		/// <summary>Exit the current process.</summary>
		public static void Exit()
		{
			// Exit works by throwing, so the process only ends if some caller catches
			// WizardCancelException and stops.
			throw new WizardCancelException("");
		} // proc Exit

		/// <summary>Startet die Anwendung neu.</summary>
		public static void Restart(bool lIncludeCurrent)
		{
			// The new process is started before Exit throws, so both processes exist briefly.
			ProcessStartInfo si = new ProcessStartInfo(Assembly.GetEntryAssembly().Location, PrepareRestart(lIncludeCurrent));
			Process.Start(si);
			Exit();
		} // proc Restart

		#endregion

		#region -- Command Collector ----------------------------------------------------

		/// <summary>
		/// Builds the registry on first access, and each enumeration reads the live dictionary
		/// values.
		/// </summary>
		internal static IEnumerable<CommandDef> Commands { get { if (lstAvailCmds == null) CollectCommands(); return new EnumCommandDef(); } }

		private class EnumCommandDef : IEnumerable<CommandDef>
		{
			public IEnumerator<CommandDef> GetEnumerator()
			{
				foreach (CommandDef oDef in lstAvailCmds.Values)
					yield return oDef;
			} // func GetEnumerator

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			} // func System.Collections.IEnumerable.GetEnumerator
		} // class EnumCommandDef

		#endregion
	} // class CommandLoop

	#endregion
}
