/*
 * Declares the shared enums, string key constants and small interfaces through which update tasks,
 * their steps and the update domain talk to each other. UpdateType decides which steps
 * UpdateDomain.Run builds for an item, and FileBlockedReturn is what a host answers while a file
 * stays blocked. IUpdateDomain, IUpdateStep and IInstallStep are what a task can obtain from its
 * step's service provider to report progress, reach the database connection and base directory, or
 * add uninstall lines.
 */
using System;
using System.IO;
using System.Runtime.Remoting;
using System.Security;
using Microsoft.Win32;
using System.ServiceProcess;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Security.Permissions;
using System.Runtime.Remoting.Lifetime;

namespace RaldaRix.Admin.Client
{
	/// <summary>Which type of connect do we whant.</summary>
	public enum ConnectType
	{
		/// <summary>Use username, and password</summary>
		StdPassword,
		/// <summary>Use Windows-Integrated Authentication.</summary>
		Integrated,
		Password
	} // enum ConnectType

	#region -- enum FileBlockedReturn -------------------------------------------------

	/// <summary>How do we hope about the remote updater.</summary>
	public enum FileBlockedReturn
	{
		/// <summary>
		/// Answer type of OnFileBlockedState on both IUpdateHost and IUpdateServiceNotify.
		/// </summary>
		None,
		Retry,
		Cancel
	} // enum FileBlockedReturn

	#endregion

	#region -- enum UpdateType --------------------------------------------------------

	/// <summary>
	/// UpdateDomain.Run turns Install into one install step, Remove into one uninstall step, and
	/// Update into an uninstall step followed later by an install step for the same item.
	/// </summary>
	public enum UpdateType { Install, Update, Remove }

	#endregion

	#region -- enum ShortCutType ------------------------------------------------------

	public enum ShortCutType { None, Program, ServiceInformation, ServiceWarning, ServiceException, ServiceUpdate, ServiceProgram }

	#endregion

	#region -- class Config -----------------------------------------------------------

	/// <summary>
	/// Fixed key strings; several share the same text ("id", "displayname"), so they are told apart
	/// only by the context they are used in.
	/// </summary>
	public static class Config
	{
		#region -- cs... ----------------------------------------------------------------
		public const string csFileName = "config.xml";
		// root knoten
		public const string csInstance = "instance";
		// Felder
		public const string csDisplayName = "displayname";
		// Verbindungsdaten
		public const string csConnection = "connection";
		public const string csConnectionDataSource = "datasource";
		public const string csConnectionType = "type";
		public const string csConnectionPassword = "password";
		public const string csConnectionPath = "path";
		public const string csConnectionTimeout = "timeout";
		// der setup
		public const string csModule = "module";
		public const string csModuleID = "id";
		public const string csModuleName = "name";
		public const string csModuleVersion = "version";
		// shortcuts
		public const string csModuleShortCut = "shortcut";
		public const string csModuleShortCutId = "id";
		public const string csModuleShortCutDisplayName = "displayname";
		public const string csModuleShortCutDescription = "description";
		public const string csModuleShortCutUseShell = "useshell";
		public const string csModuleShortCutCommand = "command";
		public const string csModuleShortCutIcon = "icon";
		public const string csModuleShortCutGroup = "group";
		public const string csModuleShortCutRequireAdministrator = "requireAdministrator";
		public const string csModuleShortCutRunMutex = "runmutex";
		public const string csModuleShortCutStartMutex = "startmutex";
		public const string csModuleShortCutStartMutexTimeout = "startmutextimeout";
		public const string csModuleShortCutDoNotMinimize = "doNotMinimize";
		public const string csModuleShortCutMainWindow = "mainwindow";
		public const string csModuleShortCutMainWindowTitle = "title";
		public const string csModuleShortCutMainWindowClass = "class";
		public const string csModuleShortCutMainWindowRegKey = "registry";

		public const string ModuleShortCutVisibleSqlCommand = "visibleSqlCommand";
		#endregion

	} // class Config

	#endregion

	#region -- interface IConfig ------------------------------------------------------

	/// <summary>Zugriff auf die Datenbank-Konfiguration.</summary>
	public interface IConfig
	{
		/// <summary>
		/// UpdateDomain.GetService returns its IUpdateHost object when asked for IConfig, so a
		/// requester's cast to this interface only succeeds if the host passed to Run also
		/// implements it.
		/// </summary>
		void SetPropertyString(string sSection, string sKey, string sValue);
		string GetPropertyString(string sSection, string sKey, string sDefault);
	} // interface IConfig

	#endregion

	#region -- interface IUpdateDomain ------------------------------------------------

	public interface IUpdateDomain
	{
		/// <summary>
		/// Pushes the current progress fraction to the host; steps call it after each task and
		/// after each IUpdateStep.Step tick.
		/// </summary>
		void RefreshStats();
		RaldaRix.Core.Data.DBCon Connection { get; }
		DirectoryInfo BaseDirectory { get; }
	} // interface IUpdateDomain

	#endregion

	#region -- interface IUpdateStep --------------------------------------------------

	public interface IUpdateStep
	{
		/// <summary>
		/// Advances the current step's progress by one point; the step caps the reported count at
		/// the points its tasks prepared.
		/// </summary>
		void Step();
	} // interface IUpdateStep

	#endregion

	#region -- interface IInstallStep -------------------------------------------------

	public interface IInstallStep : IUpdateStep
	{
		/// <summary>
		/// Lines are collected during install and written to the module's .uns file in reverse
		/// order of adding.
		/// </summary>
		void AddUninstall(String sLine);
		/// <summary>
		/// The setup folder the install script was read from.
		/// </summary>
		String RemoteBase { get; }
	} // interface IInstallStep

	#endregion
}
