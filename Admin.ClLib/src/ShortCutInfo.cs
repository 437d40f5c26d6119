/*
 * Describes StartCenter entries and maps them to and from shortcut XML nodes. Read builds one
 * entry from a node's attributes, resolves a relative icon path against a base directory and fills
 * the entry's WindowInfo from mainwindow children. The ReadShortCuts overloads apply Read to each
 * shortcut child. WriteShortCuts writes nodes with the same attribute names, so written entries
 * read back with the same values. Type and the display fields are fixed at construction, while the
 * launch settings stay writable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Neo.Lib.Stuff;

namespace RaldaRix.Admin.Client
{
	#region -- class ShortCutInfo -----------------------------------------------------

	/// <summary>
	/// Ein Eintrag der StartCenter-Liste: ein Programm eines Moduls (Knoten shortcut in
	/// shortcuts.xml und config.xml) oder ein Hinweis des Dienstes.
	/// </summary>
	[Serializable]
	public class ShortCutInfo
	{
		#region -- class WindowInfo ---------------------------------------------------

		/// <summary>Hauptfenster des laufenden Programms (Knoten mainwindow).</summary>
		[Serializable]
		public class WindowInfo
		{
			public string Title { get; set; }
			public string Class { get; set; }
			/// <summary>HKLM\Key,Wert oder HKCU\Key,Wert mit dem Fensterhandle.</summary>
			public string Registry { get; set; }
		} // class WindowInfo

		#endregion

		/// <summary>
		/// Window is created here and is never null, so Read and WriteShortCuts use its fields
		/// without checks.
		/// </summary>
		public ShortCutInfo(ShortCutType type, string sName, string sDisplayName, string sDescription, string sGroup)
		{
			Type = type;
			Name = sName;
			DisplayName = sDisplayName;
			Description = sDescription;
			Group = sGroup;
			// Visible starts true and is neither read from nor written to XML, so only callers
			// change it.
			Visible = true;
			Window = new WindowInfo();
		} // ctor

		#region -- Read/Write ---------------------------------------------------------

		/// <summary>
		/// Entries read from XML are always of type Program; other types come only from the public
		/// constructor.
		/// </summary>
		private static ShortCutInfo Read(string sBaseDirectory, NeoXmlNode x)
		{
			ShortCutInfo sc = new ShortCutInfo(ShortCutType.Program,
				x.GetAttributeAsString(Config.csModuleShortCutId),
				x.GetAttributeAsString(Config.csModuleShortCutDisplayName),
				x.GetAttributeAsString(Config.csModuleShortCutDescription),
				x.GetAttributeAsString(Config.csModuleShortCutGroup));
			sc.Command = x.GetAttributeAsString(Config.csModuleShortCutCommand);
			sc.Icon = x.GetAttributeAsString(Config.csModuleShortCutIcon);
			// Example: with base "C:\Svc" and icon "img\a.ico", the icon becomes
			// "C:\Svc\img\a.ico". A rooted icon path, or a null base directory, leaves the path
			// unchanged.
			if (sBaseDirectory != null && !String.IsNullOrEmpty(sc.Icon) && !Path.IsPathRooted(sc.Icon))
				sc.Icon = Path.Combine(sBaseDirectory, sc.Icon);
			sc.UseShell = x.GetAttributeAsType<bool>(Config.csModuleShortCutUseShell, false);
			sc.RequireAdministrator = x.GetAttributeAsType<bool>(Config.csModuleShortCutRequireAdministrator, false);
			sc.RunMutex = x.GetAttributeAsString(Config.csModuleShortCutRunMutex);
			sc.StartMutex = x.GetAttributeAsString(Config.csModuleShortCutStartMutex);
			// Defaults to 30000 ms when the attribute is missing.
			sc.StartMutexTimeout = x.GetAttributeAsType<int>(Config.csModuleShortCutStartMutexTimeout, 30000);
			sc.DoNotMinimize = x.GetAttributeAsType<bool>(Config.csModuleShortCutDoNotMinimize, false);
			sc.VisibleSqlCommand = x.GetAttributeAsString(Config.ModuleShortCutVisibleSqlCommand);
			// Each mainwindow node overwrites the previous one, so the last one wins. With no such
			// node, the Window fields stay null.
			foreach (NeoXmlNode w in x.Find(Config.csModuleShortCutMainWindow))
			{
				sc.Window.Title = w.GetAttributeAsString(Config.csModuleShortCutMainWindowTitle);
				sc.Window.Class = w.GetAttributeAsString(Config.csModuleShortCutMainWindowClass);
				sc.Window.Registry = w.GetAttributeAsString(Config.csModuleShortCutMainWindowRegKey);
			}
			return sc;
		} // func Read

		/// <summary>Liest die Knoten shortcut unter x in die Liste; relative Icons liegen unter sBaseDirectory.</summary>
		public static void ReadShortCuts(string sBaseDirectory, NeoXmlNode x, List<ShortCutInfo> l)
		{
			// Appends in document order without clearing l. Entries already in the list remain,
			// and duplicate names are not checked.
			foreach (NeoXmlNode xShortCut in x.Find(Config.csModuleShortCut))
				l.Add(Read(sBaseDirectory, xShortCut));
		} // proc ReadShortCuts

		/// <summary>
		/// Gives callers a fresh array; the array is empty when x has no shortcut children.
		/// </summary>
		public static ShortCutInfo[] ReadShortCuts(string sBaseDirectory, NeoXmlNode x)
		{
			List<ShortCutInfo> l = new List<ShortCutInfo>();
			ReadShortCuts(sBaseDirectory, x, l);
			return l.ToArray();
		} // func ReadShortCuts

		/// <summary>Schreibt die Einträge als Knoten shortcut unter x, so wie ReadShortCuts sie liest.</summary>
		public static void WriteShortCuts(NeoXmlNode x, ShortCutInfo[] shortCuts)
		{
			// Type, Visible and Param are not written, so entries read back from this output are
			// of type Program, Visible and with a null Param.
			foreach (ShortCutInfo sc in shortCuts)
			{
				NeoXmlNode xShortCut = x.Add(Config.csModuleShortCut, true);
				xShortCut.SetAttributeAsString(Config.csModuleShortCutId, sc.Name);
				xShortCut.SetAttributeAsString(Config.csModuleShortCutDisplayName, sc.DisplayName);
				xShortCut.SetAttributeAsString(Config.csModuleShortCutDescription, sc.Description);
				xShortCut.SetAttributeAsString(Config.csModuleShortCutGroup, sc.Group);
				xShortCut.SetAttributeAsString(Config.csModuleShortCutCommand, sc.Command);
				xShortCut.SetAttributeAsString(Config.csModuleShortCutIcon, sc.Icon);
				xShortCut.SetAttributeAsType<bool>(Config.csModuleShortCutUseShell, sc.UseShell);
				xShortCut.SetAttributeAsType<bool>(Config.csModuleShortCutRequireAdministrator, sc.RequireAdministrator);
				xShortCut.SetAttributeAsString(Config.csModuleShortCutRunMutex, sc.RunMutex);
				xShortCut.SetAttributeAsString(Config.csModuleShortCutStartMutex, sc.StartMutex);
				xShortCut.SetAttributeAsType<int>(Config.csModuleShortCutStartMutexTimeout, sc.StartMutexTimeout);
				xShortCut.SetAttributeAsType<bool>(Config.csModuleShortCutDoNotMinimize, sc.DoNotMinimize);
				xShortCut.SetAttributeAsString(Config.ModuleShortCutVisibleSqlCommand, sc.VisibleSqlCommand);
				// A mainwindow node is written for every entry, even when all window fields are
				// null, so reading the output back always finds one.
				NeoXmlNode xWindow = xShortCut.Add(Config.csModuleShortCutMainWindow, true);
				xWindow.SetAttributeAsString(Config.csModuleShortCutMainWindowTitle, sc.Window.Title);
				xWindow.SetAttributeAsString(Config.csModuleShortCutMainWindowClass, sc.Window.Class);
				xWindow.SetAttributeAsString(Config.csModuleShortCutMainWindowRegKey, sc.Window.Registry);
			}
		} // proc WriteShortCuts

		#endregion

		public ShortCutType Type { get; private set; }
		public string Name { get; private set; }
		public string DisplayName { get; private set; }
		public string Description { get; private set; }
		public string Group { get; private set; }
		public string Command { get; set; }
		public string Icon { get; set; }
		public bool UseShell { get; set; }
		public bool RequireAdministrator { get; set; }
		public string RunMutex { get; set; }
		public string StartMutex { get; set; }
		/// <summary>Millisekunden, die auf die startmutex gewartet wird.</summary>
		public int StartMutexTimeout { get; set; }
		public bool DoNotMinimize { get; set; }
		public WindowInfo Window { get; private set; }
		/// <summary>Liefert die Abfrage 0, wird der Eintrag ausgeblendet, bei 1 gezeigt.</summary>
		public string VisibleSqlCommand { get; set; }
		public bool Visible { get; set; }
		/// <summary>Zusatz des Dienstes: Farbe (InstanceColor) oder Liste der Updates.</summary>
		public object Param { get; set; }
	} // class ShortCutInfo

	#endregion
}
