/*
 * Commands are built on an abstract Command base. At construction, each command finds its
 * CommandDef by looking up its CommandAttribute name in CommandLoop's registry, and takes its Name
 * and Description from that definition. CommandForInstance adds a required DataSource parameter.
 * CommandView describes a displayable item: text, colour, image, group, parent and an IAction.
 * When that action is triggered, it puts a command on CommandLoop's queue, either as a ready
 * instance or as a name with string arguments.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using RaldaRix.Admin.Commands;
using RaldaRix.Admin.UI;

namespace RaldaRix.Admin
{
	#region -- class Command ------------------------------------------------------------

	public abstract class Command
	{
		private CommandDef oCmd;

		/// <summary>
		/// With no CommandAttribute on the runtime type, oCmd stays null and Name and Description
		/// return "". Otherwise FindCommand reads CommandLoop's registry, which is only filled once
		/// AddCommand(String, ...) or CommandLoop.Commands has run. FindCommand throws
		/// ArgumentException for an unregistered name.
		/// </summary>
		public Command()
		{
			CommandAttribute oAttr = (CommandAttribute)Attribute.GetCustomAttribute(GetType(), typeof(CommandAttribute));
			if (oAttr == null)
				oCmd = null;
			else
				oCmd = CommandLoop.FindCommand(oAttr.Name);
		} // ctor

		/// <summary>
		/// CommandLoop.Run calls this after taking the command off the queue. An exception thrown
		/// here ends that loop and leaves the remaining commands queued.
		/// </summary>
		public abstract void Run();

		// -- Properties ----------------------------------------------------

		/// <summary>Name</summary>
		public virtual String Name { get { return oCmd == null ? "" : oCmd.Name; } }
		/// <summary>Description</summary>
		public virtual String Description { get { return oCmd == null ? "" : oCmd.Description; } }
	} // class Command

	#endregion

	#region -- class CommandForInstance -------------------------------------------------

	public abstract class CommandForInstance : Command
	{
		private String sDataSource;

		public CommandForInstance()
		{
		} // ctor

		/// <summary>
		/// This constructor stores the value as given, so "~" is not expanded here as it is in the
		/// DataSource setter.
		/// </summary>
		public CommandForInstance(String sDataSource)
		{
			this.sDataSource = sDataSource;
		} // ctor

		/// <summary>
		/// Order 1000 puts this parameter after any lower-ordered parameters when CommandDef sorts
		/// them. Because it is not optional, CreateCommand throws if the argument list ends before
		/// reaching it.
		/// </summary>
		[CommandParameter(1000, Optional = false), Description("Datenbankinstanz")]
		public String DataSource
		{
			set
			{
				// "~" expands to the local machine name plus the standard instance name. For
				// example, on machine SRV1 it becomes "SRV1\" followed by Global.StdInstanceName.
				if (value == "~")
					sDataSource = Environment.MachineName + "\\" + Global.StdInstanceName;
				else
					sDataSource = value;
			}
			get { return sDataSource; }
		} // prop DataSource
	} // class CommandForInstance

	#endregion

	#region -- class CommandView --------------------------------------------------------

	public sealed class CommandView
	{
		/// <summary>
		/// Shared static group instances, handed to the constructors as the group argument.
		/// </summary>
		public static readonly CommandGroup BackupGroup = new CommandGroup("Backup der Installation");
		public static readonly CommandGroup ProductGroup = new CommandGroup("Produkte / Module");
		public static readonly CommandGroup InstallationGroup = new CommandGroup("Installation");
		public static readonly CommandGroup CronJobGroup = new CommandGroup("Dienst für periodische Aufgaben");
		public static readonly CommandGroup SystemHealthGroup = new CommandGroup("Systemzustand");

		public CommandView(string sText, IAction oAction, CommandGroup group) :
			this(null, sText, oAction, group, System.Drawing.SystemColors.WindowText, null)
		{ }
		public CommandView(CommandView oParent, string sText, IAction oAction, CommandGroup group) :
			this(oParent, sText, oAction, group, System.Drawing.SystemColors.WindowText, null)
		{ }
		public CommandView(CommandView oParent, string sText, IAction oAction, CommandGroup group, System.Drawing.Color clForeColor) :
			this(oParent, sText, oAction, group, clForeColor, null)
		{ }
		/// <summary>
		/// The shorter overloads chain here, defaulting the parent to null, the colour to
		/// SystemColors.WindowText and the image to null.
		/// </summary>
		public CommandView(CommandView oParent, string sText, IAction oAction, CommandGroup group, System.Drawing.Color clForeColor, System.Drawing.Image image)
		{
			this.Parent = oParent;
			this.Text = sText;
			this.Action = oAction;
			this.ForeColor = clForeColor;
			this.Image = image;
			this.Group = group;
		} // ctor

		/// <summary>Parent des Items</summary>
		public CommandView Parent { get; private set; }

		/// <summary>Befehl</summary>
		public IAction Action { get; private set; }
		/// <summary>Text für den Knoten</summary>
		public String Text { get; private set; }
		/// <summary>Farbe des Textes</summary>
		public System.Drawing.Color ForeColor { get; private set; }
		/// <summary>Image for the item</summary>
		public System.Drawing.Image Image { get; private set; }
		/// <summary>Group of this command, null no group</summary>
		public CommandGroup Group { get; set; }

		/// <summary>
		/// Depth is counted recursively through Parent: a root item is 0, its child 1, and a
		/// grandchild 2.
		/// </summary>
		public int Level
		{
			get
			{
				if (Parent == null)
					return 0;
				else
					return Parent.Level + 1;
			}
		} // prop Level

		/// <summary>
		/// Only the name and raw arguments are stored. The command is resolved and built when
		/// AddCommand runs, so an unknown name or a bad argument fails at that point rather than
		/// here.
		/// </summary>
		public static IAction CreateAction(string sTitle, string sCmd, params string[] sArgs)
		{
			return new CommandActionString(sTitle, sCmd, sArgs);
		} // func CreateAction

		/// <summary>
		/// The same Command instance is enqueued each time this action is added.
		/// </summary>
		public static IAction CreateAction(string sTitle, Command oCmd)
		{
			return new CommandActionClass(sTitle, oCmd);
		} // func CreateAction

		#region -- class CommandActionClass ---------------------------------------------

		private sealed class CommandActionClass : IAction
		{
			private string sTitle;
			private Command oCmd;

			public CommandActionClass(string sTitle, Command oCmd)
			{
				this.sTitle = sTitle;
				this.oCmd = oCmd;
			} // ctor

			/// <summary>
			/// oOwner is not used, and the method returns true after enqueuing.
			/// </summary>
			public bool AddCommand(IWin32Window oOwner)
			{
				CommandLoop.AddCommand(this.oCmd);
				return true;
			} // func AddCommand

			public string Title
			{
				get { return sTitle; }
			} // prop Title
		} // class CommandActionClass

		#endregion

		#region -- class CommandActionString --------------------------------------------

		private sealed class CommandActionString : IAction
		{
			private string sTitle;
			private string sCmd;
			private string[] sArgs;

			public CommandActionString(string sTitle, string sCmd, string[] sArgs)
			{
				this.sTitle = sTitle;
				this.sCmd = sCmd;
				this.sArgs = sArgs;
			} // ctor

			/// <summary>
			/// Each call builds a new command from the stored name and arguments through
			/// CommandLoop.
			/// </summary>
			public bool AddCommand(IWin32Window oOwner)
			{
				CommandLoop.AddCommand(this.sCmd, this.sArgs);
				return true;
			} // func AddCommand

			public string Title
			{
				get { return sTitle; }
			} // prop Title
		} // class CommandActionString

		#endregion
	} // class CommandView

	#endregion
}
