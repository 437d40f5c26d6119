/*
 * Turns the TCP protocol of a SQL Server instance on or off, sets a static or dynamic port, sets
 * the SQL Browser start mode and adds an inbound firewall entry for the server binary. Init fills
 * in values the command left out, decides whether the panel is shown, and queues a service restart
 * when the instance is running. Execute writes the registry values and the firewall entry in one
 * step that cannot be cancelled.
 */
using Microsoft.Win32;
using NetFwTypeLib;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using RaldaRix.Admin.Instance;
using RaldaRix.Admin.UI;
using RaldaRix.Core;
using RaldaRix.Core.Stuff;

namespace RaldaRix.Admin.Commands.Instance
{
	#region -- class NetworkingTask -------------------------------------

	internal class NetworkingTask : Task, ITaskInit
	{
		private const string CLSID_FIREWALL_MANAGER = "{304CE942-6E39-40D8-943A-B913C40C9CD4}";

		private string sDataSource;
		private bool lShowUI = true;
		private bool? lEnabled = true;
		private int? iPort = 0;
		private bool? lSqlBrowser = null;

		#region -- Ctor/Dtor --------------------------------------------------------

		public NetworkingTask(string sDataSource, bool? lEnabled, ushort? wPort, bool? lSqlBrowser)
		{
			this.sDataSource = sDataSource;
			this.lEnabled = lEnabled;
			// A missing port stays null instead of becoming 0, so Init can tell "not given" apart
			// from "dynamic port".
			this.iPort = wPort.HasValue ? (int)wPort.GetValueOrDefault() : (int?)null;
			this.lSqlBrowser = lSqlBrowser;
		} // proc NetworkingTask

		#endregion

		#region -- Init/OnExecute ---------------------------------------------------

		public void Init()
		{
			// Hole Daten aus der Instance
			var oInstance = Wizard.GetInstance(ServiceProvider, sDataSource, ServerReadState.Registry, false);
			// In interactive mode, if either value is missing, the gaps are filled from the
			// instance and the panel is shown for editing; if both were given, the panel is
			// skipped.
			if ((Wizard.Mode & OperationMode.Quiet) == 0)
			{
				if (!lEnabled.HasValue || !iPort.HasValue)
				{
					if (!lEnabled.HasValue)
						lEnabled = oInstance.NetEnabled;
					if (!iPort.HasValue)
						iPort = oInstance.NetPort;
					lShowUI = true;
				}
				else
					lShowUI = false;
			}
			else
				lShowUI = false;

			// Service neu starten um änerung aktiv zu setzen
			if (oInstance.Service != null && oInstance.Service.Status == ServiceControllerStatus.Running)
				Wizard.InsertTask(this, new ServiceInstanceTask(sDataSource, ServiceOperation.Restart));

			// Check sql browser
			if ((Wizard.Mode & OperationMode.Quiet) != 0)
			{
				// In quiet mode the browser service is started or stopped only when a value was
				// passed; otherwise it is left alone.
				if (lSqlBrowser.HasValue)
					Wizard.InsertTask(this, new ServiceTask("SQLBrowser", lSqlBrowser.Value ? ServiceOperation.Start : ServiceOperation.Stop));
			}
			else
			{
				// In interactive mode any passed value is replaced by the current state of the
				// local SQLBrowser service, or by null for a remote instance or a missing service;
				// null leaves the start mode untouched in Execute.
				if (oInstance.IsLocal)
				{
					var oSqlBrowserService = ServiceController.GetServices().FirstOrDefault(oCur => oCur.ServiceName == "SQLBrowser");
					if (oSqlBrowserService != null)
						lSqlBrowser = (oSqlBrowserService.Status == ServiceControllerStatus.Running);
					else
						lSqlBrowser = null;
				}
				else
					lSqlBrowser = null;
			}
		} // proc Init

		public override void Execute()
		{
			using (CreateProgressBar(Name))
			{
				var oInstance = Wizard.GetInstance(ServiceProvider, sDataSource, ServerReadState.Setup, true);

				var sRegProtocollKeyName = oInstance.RegKey + "\\" + @"MSSQLServer\SuperSocketNetLib\Tcp";

				// Cancelling is disabled before the first registry write, so a cancel cannot leave
				// the settings half changed.
				CanCancel = false;
				// This read-only open only logs whether the key exists; the writable open below
				// throws if it does not.
				using (var rk = Registry.LocalMachine.OpenSubKey(sRegProtocollKeyName, false))
					Log.WriteLine("Network-Registry-Key: {0} {1}", sRegProtocollKeyName, (rk == null ? " EXISTIERT NICHT" : "existiert"));

				// change tcp enabled
				using (var	rk = Registry.LocalMachine.OpenSubKey(sRegProtocollKeyName, true))
				{
					if (rk != null)
						rk.SetValue("Enabled", lEnabled.Value ? 1 : 0, RegistryValueKind.DWord);
					else
						throw new TwException(false, "Konnte Netzwerkprotokoll nicht aktivieren.");
				}

				// Port einstellen
				using (var	rk = Registry.LocalMachine.OpenSubKey(sRegProtocollKeyName + "\\IPAll", true))
				{
					if (rk != null)
					{
						// Port 0 selects dynamic ports: TcpDynamicPorts gets "0" and TcpPort is
						// emptied. Any other port, for example 1433, empties TcpDynamicPorts and
						// writes "1433" to TcpPort, so exactly one of the two values is set.
						rk.SetValue("TcpDynamicPorts", iPort.Value == 0 ? "0" : "", RegistryValueKind.String);
						rk.SetValue("TcpPort", iPort.Value == 0 ? "" : iPort.Value.ToString(), RegistryValueKind.String);
					}
					else
						throw new TwException(false, "Konnte Netzwerkprotokoll nicht aktivieren.");
				}

				// Konfiguration für die Firewall zusammenstellen
				string sSQLServerExecPath;
				using (var rk = Registry.LocalMachine.OpenSubKey(oInstance.RegKey + "\\" + @"Setup"))
				{
					// SQLBinRoot gives the folder of sqlservr.exe for the firewall entry; a
					// missing key or an empty value aborts the task before the firewall step.
					if (rk == null || String.IsNullOrEmpty(sSQLServerExecPath = (String)rk.GetValue("SQLBinRoot", null)))
						throw new TwException(false, "Konnte SQL-Server Binärdatei nicht finden.");
				}

				// Brower
				// turn sql browser on or off
				if (lSqlBrowser.HasValue)
				{
					using (var rk = Registry.LocalMachine.OpenSubKey(@"System\CurrentControlSet\Services\SQLBrowser", true))
					{
						// Start 2 makes the service start automatically and 3 leaves it to a
						// manual start; if the SQLBrowser key is missing, nothing is written.
						if (lSqlBrowser.Value)
							rk?.SetValue("Start", 2, RegistryValueKind.DWord);
						else
							rk?.SetValue("Start", 3, RegistryValueKind.DWord);
					}
				}

				// Firewall
				try
				{
					if (Procs.IsVistaorHigher)
					{
						Type oType;

						oType = Type.GetTypeFromProgID("HNetCfg.FwPolicy2");
						var oFirewall = (INetFwPolicy2)Activator.CreateInstance(oType);

						oType = Type.GetTypeFromProgID("HNetCfg.FwRule");
						var oFirewallRule = (INetFwRule)Activator.CreateInstance(oType);

						oFirewallRule.Action = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
						oFirewallRule.Name = String.Format("SQL Server ({0})", oInstance.Name);
						oFirewallRule.Description = "Gibt den lanvotro SQL-Server frei.";
						oFirewallRule.Direction = NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN;
						oFirewallRule.Enabled = true;
						oFirewallRule.Profiles = (int)NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_ALL;
						oFirewallRule.ApplicationName = System.IO.Path.Combine(sSQLServerExecPath, "sqlservr.exe");

						// Removing the rule by name before adding it makes a repeated run replace
						// the rule instead of creating a duplicate.
						oFirewall.Rules.Remove(oFirewallRule.Name);
						oFirewall.Rules.Add(oFirewallRule);
					}
					else
					{
						Type oType;
						INetFwMgr fwMgr = null;
						INetFwAuthorizedApplication appl = null;

						// On older systems the firewall manager's current profile takes an
						// authorized application entry instead of a rule; the same remove-then-add
						// step keeps one entry per binary path.
						oType = Type.GetTypeFromCLSID(new Guid(CLSID_FIREWALL_MANAGER));
						fwMgr = Activator.CreateInstance(oType) as INetFwMgr;

						oType = Type.GetTypeFromProgID("HNetCfg.FwAuthorizedApplication");
						appl = System.Activator.CreateInstance(oType) as INetFwAuthorizedApplication;

						appl.Name = String.Format("SQL Server ({0})", oInstance.Name);
						appl.Enabled = true;
						appl.ProcessImageFileName = System.IO.Path.Combine(sSQLServerExecPath, "sqlservr.exe");
						appl.Scope = NET_FW_SCOPE_.NET_FW_SCOPE_ALL;
						appl.IpVersion = NET_FW_IP_VERSION_.NET_FW_IP_VERSION_ANY;

						var profile = fwMgr.LocalPolicy.CurrentProfile;
						profile.AuthorizedApplications.Remove(appl.ProcessImageFileName);
						profile.AuthorizedApplications.Add(appl);
					}
				}
				catch (COMException ec)
				{
					// Only COM errors are caught and logged, so a firewall problem does not fail
					// the task after the registry writes; one error code gets a fixed message and
					// all others get their own text.
					if (ec.ErrorCode == -2147023143)
						this.Log.PushColor(LogColor.Error).WriteLine("Firewall disabled. Can not set rule.").PopColor();
					else
						this.Log.PushColor(LogColor.Error).WriteLine(ec.GetMessageString()).PopColor();
				}
			}
		} // proc Execute

		#endregion

		public override WizardPanel FirstPanel => lShowUI ? new NetworkingPanel() : null;

		#region -- Properties -------------------------------------------------------

		public override string Name { get { return "Netzwerkeinstellungen anpassen"; } }

		/// <summary>
		/// Null falls back to enabled and port 0.
		/// </summary>
		public bool Enable { get { return lEnabled ?? true; } set { lEnabled = value; } }
		public int Port { get { return iPort ?? 0; } set { iPort = value; } }
		public bool? SqlBrowser { get { return lSqlBrowser; } set { lSqlBrowser = value; } }

		#endregion
	} // class NetworkingTask

	#endregion
}
