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
	#region -- enum ClientControlState ------------------------------------------------

	/// <summary>
	/// State the service reports from Ping and passes to OnStatusChanged. The byte base keeps the
	/// value small when it crosses the remoting boundary; the order Idle, Busy, Restart fixes the
	/// numeric values, so new members go at the end.
	/// </summary>
	public enum ClientControlState : byte
	{
		/// <summary>Nothing todo</summary>
		Idle,
		/// <summary>There are something todo.</summary>
		Busy,
		/// <summary>There are something todo, restart first the application.</summary>
		Restart
	} // enum ClientControlState

	#endregion

	#region -- interface IUpdateItem --------------------------------------------------

	/// <summary>
	/// One module to install, update or remove. UpdateDomain builds an install step, an uninstall
	/// step, or both from each item.
	/// </summary>
	public interface IUpdateItem
	{
		/// <summary>
		/// Install needs a database connection. Remove runs only the local UninstallScript. Update
		/// needs both.
		/// </summary>
		UpdateType Type { get; }
		/// <summary>ModuleId</summary>
		Guid ModuleID { get; }
		/// <summary>Displayname of the module</summary>
		string Name { get; }
		/// <summary>Uninstall script (localpath)</summary>
		string UninstallScript { get; }
		/// <summary>Shortcuts</summary>
		ShortCutInfo[] ShortCuts { get; set; }
	} // interface IUpdateItem

	#endregion

	#region -- interface IUpdateService -----------------------------------------------

	/// <summary>Interface to control the service.</summary>
	public interface IUpdateService
	{
		/// <summary>Ping the service</summary>
		/// <param name="oClientVersion">Version of the assembly.</param>
		/// <returns>state</returns>
		ClientControlState Ping(Version oClientVersion);

		/// <summary>Registers a monitor points</summary>
		/// <param name="oNotifier">Notifier interface.</param>
		int Attach(IUpdateServiceNotify oNotifier);
		/// <summary>Frees the interface.</summary>
		/// <param name="iToken">Attach toke.</param>
		void Detach(int iToken);

		/// <summary>A list of all instances.</summary>
		/// <returns>Array of InstanceInfo's.</returns>
		InstanceInfo[] GetInstances();
		/// <summary>Fetchs all short-cuts for a instance</summary>
		/// <param name="sInstanceName">name of the instance</param>
		/// <param name="eLast">Last exception</param>
		/// <returns>all short-cuts</returns>
		ShortCutInfo[] GetShortCuts(string sInstanceName, out Exception eLast);

		/// <summary>Get configuration value.</summary>
		/// <param name="key">Name of the key.</param>
		/// <returns>Configuration value</returns>
		object GetConfigValue(string key);
		/// <summary>Set configuration value.</summary>
		/// <param name="key">Name of the key.</param>
		/// <param name="value">Value to set</param>
		void SetConfigValue(string key, object value);

		/// <summary>
		/// Reads a value stored per instance, in contrast to GetConfigValue, which is not tied to
		/// an instance.
		/// </summary>
		object GetInstanceValue(InstanceInfo instance, string key);
		/// <summary>
		/// Writes a value stored per instance; the key is scoped by the given InstanceInfo.
		/// </summary>
		void SetInstanceValue(InstanceInfo instance, string key, object value);

		/// <summary>Connects a new instance to the client.</summary>
		/// <param name="p">The connection data.</param>
		/// <returns>getting a string, thats eigther null (cancel), or a errorstring</returns>
		string Connect(ConnectData p);
		/// <summary>Remove a instance connection from the client.</summary>
		/// <param name="sInstanceName">Display name of the old instance</param>
		void Disconnect(string sInstanceName);
		/// <summary>Updates a instance.</summary>
		/// <param name="sInstanceName">Instance name to update.</param>
		/// <returns>Was the update sucsess.</returns>
		bool Update(String sInstanceName);
		/// <summary>Reconnects a instance.</summary>
		/// <param name="instanceInfo">Instance to reconnect.</param>
		/// <returns>getting a string, thats eigther null (cancel), or a errorstring</returns>
		string Reconnect(InstanceInfo instanceInfo);
	} // interface IUpdateService

	#endregion

	#region -- interface IUpdateServiceNotify -----------------------------------------

	/// <summary>Remote-Interface for clients.</summary>
	public interface IUpdateServiceNotify
	{
		/// <summary>New status text to display.</summary>
		/// <param name="sStatusText">New text.</param>
		void OnStatusText(String sStatusText);
		/// <summary>Progress control.</summary>
		/// <param name="fPercent">Percent</param>
		void OnProgress(float fPercent);

		/// <summary>Status changed.</summary>
		/// <param name="iNewState">New Service state.</param>
		void OnStatusChanged(ClientControlState iNewState);

		/// <summary>Form a blocked file.</summary>
		/// <param name="sFileName">File that was blocked.</param>
		/// <param name="sErrText">Text of the Error.</param>
		void OnFileBlockedStart(String sFileName, String sErrText);
		/// <summary>Updates the current state.</summary>
		/// <param name="iWait">Current wait seconds</param>
		/// <returns>Restart the check?</returns>
		FileBlockedReturn OnFileBlockedState(Int32 iWait);
		/// <summary>End of a file blocked.</summary>
		void OnFileBlockedEnd();

		/// <summary>Displays a messagebox in the parent window.</summary>
		/// <param name="title">Boxtitle</param>
		/// <param name="message">Message</param>
		void ShowMessage(String title, String message);

		/// <summary>Instances has changed.</summary>
		void OnInstancesChanged();
	} // interface IUpdateServiceNotify

	#endregion

	#region -- interface IUpdateHost --------------------------------------------------

	/// <summary>Minimal interface for the remote part, for framework and commands.</summary>
	public interface IUpdateHost
	{
		/// <summary>Change status text.</summary>
		/// <param name="sStatusText">New text.</param>
		void OnStatusText(String sStatusText);
		/// <summary>Change progress data.</summary>
		/// <param name="fProgress">Progress value.</param>
		void OnProgress(float fProgress);

		/// <summary>Start Display file lock error.</summary>
		/// <param name="sFileName">Filename</param>
		/// <param name="sErrText">Error</param>
		void OnFileBlockedStart(String sFileName, String sErrText);
		/// <summary>Update Display file lock error.</summary>
		/// <param name="iWait">Current Time</param>
		/// <returns>Cancel the action</returns>
		FileBlockedReturn OnFileBlockedState(int iWait);
		/// <summary>Finish display file lock error.</summary>
		void OnFileBlockedEnd();

		/// <summary>Displays a message in the parents window.</summary>
		/// <param name="title">Title</param>
		/// <param name="message">Messagbox</param>
		void ShowMessage(String title, String message);
	} // interface IUpdateHost

	#endregion
}
