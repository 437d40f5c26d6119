/*
 * Main window of the admin client, which talks over TCP on loopback through .NET Remoting to a
 * background service on the same machine. A 250 ms timer calls PollConnection on every tick.
 * PollConnection reads the service port from the registry, creates the IUpdateService proxy,
 * attaches this window as the callback object, pings the service, and runs queued command-line
 * commands once the state is Idle. The instances returned by the service fill the instance menu
 * and the tray menu. The selected instance's shortcuts fill an owner-drawn list view and the tray
 * menu, and clicking one starts a program or brings an already running one to the front. Service
 * callbacks arrive on other threads and are marshalled to the UI thread before they touch
 * InternState, ServiceState or any control. Every remote call goes through CallServiceProcedure,
 * which runs it on another thread while pumping window messages.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Runtime.Remoting;
using RaldaRix.Admin.Client.Stuff;
using RaldaRix.Core;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Channels;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Collections;
using System.Diagnostics;
using System.Net;
using System.ComponentModel;
using RaldaRix.Core.Stuff;
using System.IO;
using RaldaRix.Admin.Client.HelperClasses;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using System.Drawing;
using RaldaRix.Admin.Client.Interfaces;
using RaldaRix.Admin.Client.Commands;

namespace RaldaRix.Admin.Client
{
	/// <summary>
	/// Implements IUpdateServiceNotify because UpdateService.Attach receives this form as the
	/// object the service calls back into.
	/// </summary>
	public class ClientWindow : Form, IUpdateServiceNotify
	{
		/// <summary>
		/// Filled by EnqueueCommands from parsed arguments, both at startup and when another
		/// process forwards arguments through WndProc. ExecuteCommands drains it only while
		/// InternState is Idle. RestartApplication turns any entries still waiting into arguments
		/// for the new process.
		/// </summary>
		private Queue<ICommand> Commands = new Queue<ICommand>(); // listet anzuführende Befehle
		/// <summary>
		/// Reentrancy flag for RefreshInstances(). Remote calls pump messages, so an
		/// OnInstancesChanged callback can arrive during a refresh; that second request is dropped
		/// instead of nesting.
		/// </summary>
		private bool lInRefreshInstance = false;

		public ClientWindow()
		{
			IsExpertMode = false;
			UpdateService = null;
			InternState = ClientState.Unknown;
			ClientStatusText = String.Empty;
			ServiceStatusText = String.Empty;
			NotifierToken = -1;
			ServiceState = ClientControlState.Idle;
			CurrentInstance = null;
			BlockedFileDialog = null;
			ShortcutFormat = new StringFormat(StringFormatFlags.LineLimit);
			ShortcutFormat.Trimming = StringTrimming.EllipsisWord;
			InTransaction = false;

			// The fields above are set first because code after this point reads them, for example
			// ShortcutFormat when drawing and the state properties when the menus are enabled.
			InitializeComponent();

			Icon = Properties.Resources.pu_bunt;

			// Runs after InitializeComponent because Dimension falls back to the designer size and
			// SizeShortcutListView needs the panels and the status strip to exist.
			SetLastLocation();

			Text = Properties.Resources.windowTitle;
			notify.Text = Text;

			imgError.Image = StdRes.imgError32s;

			// A missing file-version attribute gives Version() (0.0). The value is shown in the
			// status strip and sent to the service on every Ping.
			System.Reflection.AssemblyFileVersionAttribute fileVersion = (System.Reflection.AssemblyFileVersionAttribute)Attribute.GetCustomAttribute(typeof(ClientWindow).Assembly, typeof(System.Reflection.AssemblyFileVersionAttribute));
			if (fileVersion != null)
				ProgramVersion = new Version(fileVersion.Version);
			else
				ProgramVersion = new Version();

			// Setzt im Label die Versionsnummer
			versionStatusLabel.Text = String.Format(Properties.Resources.rsVersion, ProgramVersion);
			BackColor = Color.White;

			// Everything instance-related stays hidden until UpdateState reaches Idle.
			panShortCuts.Visible = lblInstance.Visible = lblInstanceSubTitle.Visible = panProgress.Visible = false;
			// The two registry flags lock out changing the instance and editing instances in the
			// UI. They are read again each time the menus open.
			lblInstance.Enabled = IsInstanceChangeEnabled();
			mnuConnect.Enabled = IsInstanceEditEnabled();
			mnuDisconnect.Enabled = IsInstanceEditEnabled();
			neuVerbindenToolStripMenuItem.Enabled = IsInstanceEditEnabled();

			// Setzt das Notify Icon
			notify.Icon = Icon;

			// Füge die Icons der Befehle in die Imagelist
			imglst.Images.Add(Icon);
			// Called after the window icon is added at index 0, so the four status icons take
			// indexes 1 to 4 until the first ClearShortCuts.
			AddDefaultIcons();

			menuShell.ImageList = imglst;
		}

		#region -- Properties -------------------------------------------------------------

		/// <summary>
		/// Image-list positions of the status icons. They must be recomputed whenever imglst is
		/// cleared, which AddDefaultIcons does.
		/// </summary>
		private int InformationIndex { get; set; }
		private int WarningIndex { get; set; }
		private int ErrorIndex { get; set; }
		private int DownloadIndex { get; set; }

		/// <summary>
		/// Persisted window size, with X as width and Y as height. On the first start no value is
		/// stored, so the current (designer) size is returned. FormClosing writes it back.
		/// </summary>
		public Point Dimension
		{
			get { return (Point)(AppEnv.Data.Values[@"Client\Dimension"] ?? new Point(Width, Height)); } // erster Start: Größe des Designers
			set { AppEnv.Data.Values[@"Client\Dimension"] = value; }
		}

		/// <summary>
		/// Guard shared by OnActualize and OnNeuVerbinden. Their remote calls pump messages, so a
		/// second refresh or reconnect request arriving meanwhile returns at once.
		/// </summary>
		private bool InTransaction { get; set; }
		private StringFormat ShortcutFormat { get; set; }
		private BlockedFileDialog BlockedFileDialog { get; set; }
		/// <summary>
		/// Toggled with Ctrl+Alt+F5. When set, SelectInstance adds an extra expert shortcut to the
		/// list.
		/// </summary>
		public bool IsExpertMode { get; set; }

		#endregion

		#region -- Dispose ----------------------------------------------------------------

		/// <summary>
		/// Frees the StringFormat used by shortcutListView_DrawItem. After this no item may be
		/// drawn, so it is called only from Dispose(true).
		/// </summary>
		private void DisposingTrue()
		{
			if (ShortcutFormat != null)
			{
				ShortcutFormat.Dispose();
				ShortcutFormat = null;
			}
		}

		#endregion

		#region -- AddDefaultIcons --------------------------------------------------------
		/// <summary>
		/// Each Add appends the image, and its index is taken as Count - 1. In the constructor the
		/// window icon sits at 0, so the status icons get 1 to 4. After ClearShortCuts the list is
		/// empty, so they get 0 to 3.
		/// </summary>
		private void AddDefaultIcons()
		{
			imglst.Images.Add(Properties.Resources.information);
			InformationIndex = imglst.Images.Count - 1;
			imglst.Images.Add(Properties.Resources.warning);
			WarningIndex = imglst.Images.Count - 1;
			imglst.Images.Add(Properties.Resources.stop);
			ErrorIndex = imglst.Images.Count - 1;
			imglst.Images.Add(Properties.Resources.download);
			DownloadIndex = imglst.Images.Count - 1;
		}
		#endregion

		#region -- InitializeLifetimeService ---------------------------------------------

		/// <summary>
		/// The form is handed to the service as a remote callback object, so its lease must not run
		/// out while the service still holds the reference.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			// damit bleibt unsere Instanz unendlich lange lebendig, d.h. wir
			// überleben Verbindungsabbrüche der Gegenseite
			return null;
		}

		#endregion

		#region -- OnPaint ----------------------------------------------------------------

		/// <summary>
		/// banner_left is stretched across the whole width and banner is drawn at its own size,
		/// right-aligned. A 640 px client with a 300 px banner gives iRightX = 340.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;

			int iRightX = ClientSize.Width - ZENVEVO.Controls.Properties.Resources.banner.Width;

			// Malt den Banner 

			g.DrawImage(ZENVEVO.Controls.Properties.Resources.banner_left, 0, 0, ClientSize.Width, ZENVEVO.Controls.Properties.Resources.banner_left.Height);
			g.DrawImage(ZENVEVO.Controls.Properties.Resources.banner, iRightX, 0, ZENVEVO.Controls.Properties.Resources.banner.Width, ZENVEVO.Controls.Properties.Resources.banner.Height);
		}

		#endregion

		#region -- OnShown ----------------------------------------------------------------

		/// <summary>
		/// RefreshInstances(null) first clears both menus and shows the "no instance" texts. Only
		/// then is the callback channel set up and polling started.
		/// </summary>
		protected override void OnShown(EventArgs e)
		{
			RefreshInstances(null);

			// Callback fürs TCP
			// Callback link aufsetzen
			BinaryServerFormatterSinkProvider sinkProv = new BinaryServerFormatterSinkProvider();
			BinaryClientFormatterSinkProvider clientProv = new BinaryClientFormatterSinkProvider();

			Dictionary<string, object> props = new Dictionary<string, object>();
			// Port 0 lets the OS pick a free port, and binding to loopback keeps the callback
			// channel reachable only from this machine.
			props["port"] = 0;
			props["bindTo"] = IPAddress.Loopback.ToString();

			TcpChannel channel = new TcpChannel(props, clientProv, sinkProv);
			ChannelServices.RegisterChannel(channel, false);
			RemotingConfiguration.RegisterWellKnownServiceType(typeof(IUpdateServiceNotify), "UpdateServiceNotify.callback", WellKnownObjectMode.Singleton);

			// The command line is parsed after polling is enabled. The commands wait in the queue
			// until a poll reaches Idle.
			timer.Enabled = true;

			ArgParser.Parse();
			EnqueueCommands();

			base.OnShown(e);
		}

		#endregion

		#region -- OnClosed ---------------------------------------------------------------

		/// <summary>
		/// Detach uses the token from Attach; -1 means this window never attached. Any failure is
		/// ignored because the service may already be gone.
		/// </summary>
		protected override void OnClosed(EventArgs e)
		{
			// Abmeldung
			if (UpdateService != null)
			{
				try
				{
					if (NotifierToken != -1)
						UpdateService.Detach(NotifierToken);
				}
				catch (Exception)
				{
				}
			}

			// Form für geblockte Dateien schließen falls offen?
			if (BlockedFileDialog != null)
			{
				// The blocked-file dialog is shown modeless and owned by this window, so it is
				// released here explicitly.
				BlockedFileDialog.Dispose();
				BlockedFileDialog = null;
			}

			base.OnClosed(e);
		}

		#endregion

		#region -- DefaultTCP* stuff ------------------------------------------------------

		public const int ERROR_BAD_EXE_FORMAT = 193; // Fehlernummer für Softwarecodierungsprobleme
		/// <summary>
		/// Counted in poll ticks: with the 250 ms timer interval, 32 ticks are the 8 seconds waited
		/// before each attempt to start the service.
		/// </summary>
		const int ciTryStartServiceInit = 32; // 8 Sekunden versuche
		/// <summary>
		/// Countdown used by TryStartService. A value of -1 means give up and show
		/// NoServiceConnectionAvailable, until OnActualize resets it to ciTryStartServiceInit.
		/// </summary>
		int iTryStartService = ciTryStartServiceInit; // an die 32 mal versucht

		#endregion

		#region -- StateKey Registry abfragen --

		/// <summary>
		/// Key under HKLM that holds the port, the update flag and the policy values read by the
		/// helpers below.
		/// </summary>
		const string StateRegKey = @"Software\RaldaRix\Admin.Client\1.0";

		/// <summary>
		/// Liest den Registry-Wert DefaultInstance
		/// </summary>
		/// <returns>Leer, wenn nicht gesetzt oder nicht angegeben.</returns>
		private string GetDefaultInstance()
		{
			// Any registry error counts as "not set", so the caller falls back to the last
			// instance stored in AppEnv.
			string DefaultInstance = String.Empty;
			try
			{
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(StateRegKey))
				{
					if (key != null)
						if (key.GetValue("DefaultInstance") != null)
							DefaultInstance = key.GetValue("DefaultInstance").ToString();
				}
			}
			catch (Exception)
			{
				// Kein Wert für den Defaultwert wurde gesetzt, also wird auch keiner verwendet.
			}
			return DefaultInstance;
		}

		/// <summary>
		/// Liest den Registry-Wert GUISettingsDisabled
		/// </summary>
		/// <returns>false, wenn nicht gesetzt oder nicht angegeben.</returns>
		private bool GUISettingsDisabled()
		{
			// A value that bool.TryParse cannot parse leaves the result false. The result goes to
			// ConfigurationDialog.
			bool lDisabled = false;
			try
			{
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(StateRegKey))
				{
					if (key != null)
						if (key.GetValue("GUISettingsDisabled") != null)
							bool.TryParse(key.GetValue("GUISettingsDisabled").ToString(), out lDisabled);
				}
			}
			catch (Exception)
			{
				// Kein Wert für den Defaultwert wurde gesetzt, also wird auch keiner verwendet.
			}
			return lDisabled;
		}

		/// <summary>
		/// Liest den Registry-Wert NoInstanceChange
		/// </summary>
		/// <returns>true, wenn nicht gesetzt oder nicht angegeben.</returns>
		private bool IsInstanceChangeEnabled()
		{
			// The registry value is negated: "true" forbids changing the instance, while a missing
			// or unparsable value allows it. It is read again on every call, and it is called from
			// UpdateState and when the menus open.
			bool NoInstanceChange = false;
			try
			{
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(StateRegKey))
				{
					if (key != null)
						if (key.GetValue("NoInstanceChange") != null)
							bool.TryParse(key.GetValue("NoInstanceChange").ToString(), out NoInstanceChange);
				}
			}
			catch (Exception)
			{
				// Kein Wert für NoInstanceChange wurde gesetzt, also ist der Default false.
			}
			return !NoInstanceChange;
		}

		/// <summary>
		/// Liest den Registry-Wert NoInstanceEdit
		/// </summary>
		/// <returns>true, wenn nicht gesetzt oder nicht angegeben.</returns>
		private bool IsInstanceEditEnabled()
		{
			// Same negation as IsInstanceChangeEnabled: NoInstanceEdit = true disables connect,
			// disconnect and reconnect.
			bool NoInstanceEdit = false;
			try
			{
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(StateRegKey))
				{
					if (key != null)
						if (key.GetValue("NoInstanceEdit") != null)
							bool.TryParse(key.GetValue("NoInstanceEdit").ToString(), out NoInstanceEdit);
				}
			}
			catch (Exception)
			{
				// Kein Wert für den Defaultwert wurde gesetzt, also wird auch keiner verwendet.
			}
			return !NoInstanceEdit;
		}
		#endregion

		#region -- StateInfos -------------------------------------------------------------

		private Version ProgramVersion { get; set; }

		/// <summary>
		/// Connection state set by this window through SetNewState.
		/// </summary>
		public ClientState InternState { get; set; }

		/// <summary>
		/// The state the UI shows: any ServiceState other than Idle reported by the service turns
		/// it into Busy, whatever InternState says.
		/// </summary>
		private ClientState State
		{
			get
			{
				if (ServiceState == ClientControlState.Idle)
					return InternState;
				else
					return ClientState.Busy;
			}
		}

		/// <summary>
		/// Remoting proxy. Null means not connected, and PollConnection reconnects on the next
		/// tick.
		/// </summary>
		private IUpdateService UpdateService { get; set; }

		private string ClientStatusText { get; set; }

		private string ServiceStatusText { get; set; }

		/// <summary>
		/// Token returned by Attach. It is -1 while not attached, and UpdateState resets it to -1
		/// on NoConnection.
		/// </summary>
		private int NotifierToken { get; set; }

		private ClientControlState ServiceState { get; set; }

		private InstanceInfo CurrentInstance { get; set; }

		#endregion

		#region -- TCP methods ------------------------------------------------------------

		#region -- TryStartService ------------------------------------------------------

		/// <summary>
		/// Called on each tick while no port is registered or the instances are still
		/// uninitialized. While the counter is above 0 it only counts down. At 0 it tries to start
		/// the service: success resets the counter to 32, a Win32 error or a refused or failed
		/// elevation sets -1, and any other exception leaves 0, so the next tick tries again.
		/// Starting from 32, the first attempt happens on the 33rd call.
		/// </summary>
		private void TryStartService()
		{
			if (iTryStartService == -1)
			{
				SetNewState(ClientState.NoServiceConnectionAvailable);
			}
			else
			{
				SetNewState(ClientState.NoConnection);
				if (iTryStartService > 0)
					iTryStartService--;
				else
				{
					try
					{
						// Only starts the service if it is not already running, then waits another
						// full countdown for the port to appear.
						System.ServiceProcess.ServiceController SC = new System.ServiceProcess.ServiceController("Tw_Admin_Client");
						if (SC != null && SC.Status != System.ServiceProcess.ServiceControllerStatus.Running)
							SC.Start();
						iTryStartService = ciTryStartServiceInit;
					}
					catch (System.ComponentModel.Win32Exception Ex)
					{
						ZENVEVO.Controls.PUExceptionBox.Show(this, new Exception(Properties.Resources.NoBackgroundService, Ex));
						iTryStartService = -1;
					}
					catch (System.InvalidOperationException)
					{
						// in diesem Falle läuft der Hintergrundservice nicht
						// fragen, ob der Benutzer Administratorrechte anfordern will
						if (ZENVEVO.Controls.PUMessageBox.ShowAsk(this, Properties.Resources.AskForStartServiceAsAdmin) == DialogResult.Yes)
						{
							try
							{
								// erfrage Administratorrechte
								ProcessStartInfo StartInfo = new ProcessStartInfo("net.exe", "start Tw_Admin_Client");
								// The "runas" verb asks for elevation. WaitForExit blocks the UI
								// thread until the elevated net.exe finishes, and its exit code
								// decides between retrying and giving up.
								StartInfo.Verb = "runas";
								using (Process ChildProg = Process.Start(StartInfo))
								{
									ChildProg.WaitForExit();
									if (ChildProg.ExitCode != 0)
										iTryStartService = -1;          // es kann nicht gestartet werden
									else
										iTryStartService = ciTryStartServiceInit;
								}
							}
							catch (Exception x)
							{
								ZENVEVO.Controls.PUExceptionBox.Show(this, "Fehler beim Anfordern von Administratorrechten.", x);
								iTryStartService = -1; // es kann nicht gestartet werden
							}
						}
						else
						{
							// es kann nicht gestartet werden
							iTryStartService = -1;
						}
					}
					catch (Exception ex)
					{
						// The counter stays at 0 here, so the start is attempted again on the next
						// tick.
						ZENVEVO.Controls.PUExceptionBox.Show(ex.Message, ex);
					}
				}
			}
		}

		#endregion

		#region -- PollConnection -------------------------------------------------------

		/// <summary>
		/// Returns -1 when the key or the value is missing. PollConnection takes -1 to mean the
		/// service is not running.
		/// </summary>
		private int GetClientServicePort()
		{
			int iPort = -1;

			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(StateRegKey))
			{
				if (key != null)
					iPort = Convert.ToInt32(key.GetValue("port", iPort));
			}

			return iPort;
		} // func GetClientServicePort

		/// <summary>
		/// The "update" value counts as set when it converts to a nonzero integer. The default
		/// false converts to 0.
		/// </summary>
		private bool IsServiceUpdating()
		{
			bool lUpdate = false;

			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(StateRegKey))
			{
				if (key != null)
					lUpdate = Convert.ToInt32(key.GetValue("update", false)) != 0;
			}

			return lUpdate;
		} // func IsServiceUpdating

		/// <summary>
		/// Einmal pro Sekunde wird überprüft, ob der Dienst läuft bzw, ob 
		/// es eine neue Konfiguration gibt
		/// </summary>
		private void PollConnection()
		{
			// solange wir updaten gibt es keine Verbindung, wir starten auch den Service nicht
			if (IsServiceUpdating())
			{
				// Each tick runs the update check, the connection setup when there is no proxy, a
				// Ping, and the queued commands once InternState is Idle. While the service's
				// update flag is set, the proxy is dropped so the next tick after the update
				// builds a fresh connection.
				UpdateService = null;
				SetNewState(ClientState.NoConnection);
				return;
			}

			// noch keine Verbindung
			if (UpdateService == null)
			{
				// Connection order matters: read the port, create the proxy, go Idle, Attach, then
				// load the instances. Activator.GetObject only builds a proxy without contacting
				// the service, so the first failure surfaces in Attach or Ping.
				int port = GetClientServicePort();
				if (port == -1)
				{
					TryStartService();
					return;
				}

				// Rechner wird beim Server registriert
				UpdateService = (IUpdateService)Activator.GetObject(typeof(IUpdateService), "tcp://" + IPAddress.Loopback.ToString() + ":" + port.ToString() + "/UpdateService.rem");

				if (UpdateService == null)
					return;

				// The timer runs on the UI thread, so this takes effect at once and UpdateState
				// shows the instance area before the remote calls.
				SetNewState(ClientState.Idle);

				// The token is stored for Detach in OnClosed. Socket and timeout failures are
				// turned into NoConnection by CallServiceProcedure.
				CallServiceProcedure(() => NotifierToken = UpdateService.Attach(this), Properties.Resources.rsQueryRegister);

				RefreshInstances();
				// If the instance list is still uninitialized after the refresh, the service-start
				// countdown continues instead of pinging.
				if (InternState == ClientState.Uninitialized)
				{
					TryStartService();
					return;
				}
			}

			// pollen, ob wir neu konfiguriert wurden oder alles noch ok ist
			CallServiceProcedureSilent(() =>
				{
					// Ping sends the program version. Restart relaunches the client, with pending
					// commands passed on; any other value becomes ServiceState through
					// OnStatusChanged. A SocketException inside the delegate means NoConnection,
					// and any other exception comes back through EndInvoke.
					try
					{
						ClientControlState iState = UpdateService.Ping(ProgramVersion);
						if (iState == ClientControlState.Restart)
							RestartApplication();
						else
							OnStatusChanged(iState);
					}
					catch (SocketException)
					{
						// kommunikation fehlgeschlagen, verbindung zum Dienst beenden
						SetNewState(ClientState.NoConnection);
					}
				});

			// Führe die Befehle welche angewiesen wurden aus.
			if (InternState == ClientState.Idle)
				ExecuteCommands();
		} // proc PollConnection

		/// <summary>
		/// Waits while InternState is Uninitialized, pumping messages every 100 ms so callbacks and
		/// paint messages still run.
		/// </summary>
		private void WaitForConnection()
		{
			while (InternState == ClientState.Uninitialized)
			{
				Application.DoEvents();
				Thread.Sleep(100);
			}
		}

		#region -- CallServiceProcedure --------------------------------------------------
		/// <summary>
		/// BeginInvoke runs proc on a pool thread while the UI thread pumps messages every 100 ms,
		/// so the window stays responsive during slow remote calls. Timer ticks, clicks and
		/// callbacks can therefore run in between. EndInvoke returns any exception proc threw to
		/// the caller.
		/// </summary>
		private void CallServiceProcedureSilent(Action proc)
		{
			IAsyncResult aR = proc.BeginInvoke(null, null);
			while (!aR.CompletedSynchronously && !aR.IsCompleted)
			{
				Application.DoEvents();
				Thread.Sleep(100);
			}
			proc.EndInvoke(aR);
		}

		/// <summary>
		/// Shows sStatusText during the call. Timeouts and socket failures switch to NoConnection
		/// and are swallowed, so the caller sees its default result, for example a null instance
		/// array or false from Update. A wrapped socket error is handled the same way, and other
		/// inner exceptions are rethrown unwrapped.
		/// </summary>
		private void CallServiceProcedure(Action proc, string sStatusText)
		{
			try
			{
				SetClientStatusText(sStatusText);
				using (new WaitState(this))
					CallServiceProcedureSilent(proc);
			}
			catch (TimeoutException)
			{
				SetNewState(ClientState.NoConnection);
			}
			catch (SocketException)
			{
				SetNewState(ClientState.NoConnection);
			}
			catch (System.Reflection.TargetInvocationException Ex)
			{
				if (Ex.InnerException is SocketException)
					SetNewState(ClientState.NoConnection);
				else
					throw Ex.InnerException;
			}
			finally
			{
				// Cleared in every case, so a failed call does not leave its status text behind.
				SetClientStatusText(null);
			}
		}

		#endregion

		#region -- CommandHandling --------------------------------------------------------
		private void ExecuteCommands()
		{
			// Runs every queued command in order under a wait cursor. Commands queued while one
			// executes, for example through WndProc during message pumping, are run by the same
			// loop.
			if (Commands.Count == 0)
				return;

			using (new ZENVEVO.Controls.WaitCursor())
				while (Commands.Count > 0)
					Commands.Dequeue().Execute(this);
		}

		private void EnqueueCommands()
		{
			// Argument names are compared in lower case, and unknown names are skipped. Every case
			// that reads Params[0] expects at least one parameter, and "run" expects two.
			foreach (ArgumentValue current in ArgParser.Args)
			{
				switch (current.Name.ToLower())
				{
					case "run":
						EnqueueRunCommand(current);
						break;

					case "add":
						EnqueueAddInstanceCommand(current);
						break;

					case "update":
						EnqueueUpdateInstanceCommand(current);
						break;

					case "del":
						EnqueueDelInstanceCommand(current);
						break;

					case "min":
						EnqueueMinCommand();
						break;

					case "show":
						EnqueueShowCommand(current);
						break;

					case "close":
						EnqueueCloseCommand();
						break;

					case "uninstall":
						EnqueueUninstallCommand();
						break;
				}
			}
		}

		private void EnqueueShowCommand(ArgumentValue oCur)
		{
			Commands.Enqueue(new ShowCommand(oCur.Params[0]));
		} //func ShowCommand

		private void EnqueueUninstallCommand()
		{
			Commands.Enqueue(new UninstCommand());
		}

		private void EnqueueCloseCommand()
		{
			Commands.Enqueue(new CloseCommand());
		} // func CloseCommand

		private void EnqueueMinCommand()
		{
			Commands.Enqueue(new MinCommand());
		} // func MinCommand

		private void EnqueueDelInstanceCommand(ArgumentValue oCur)
		{
			Commands.Enqueue(new DelInstanceCommand(oCur.Params[0]));
		} // func DelInstanceCommand

		private void EnqueueUpdateInstanceCommand(ArgumentValue oCur)
		{
			Commands.Enqueue(new UpdateInstanceCommand(oCur.Params[0]));
		} // func UpdateInstanceCommand

		private void EnqueueAddInstanceCommand(ArgumentValue oCur)
		{
			// The second and third parameters are optional and passed as null when absent.
			Commands.Enqueue(new AddInstanceCommand(oCur.Params[0],
				oCur.Params.Count > 1 ? oCur.Params[1] : null,
				oCur.Params.Count > 2 ? oCur.Params[2] : null));
		} // func AddInstanceCommand

		private void EnqueueRunCommand(ArgumentValue oCur)
		{
			// Parameters from index 2 on are joined with spaces into one argument string. A
			// leading "~-" becomes "--", and parameters that contain spaces are quoted. For
			// example, ["i","s","~-x","a b"] gives the arguments `--x "a b"`.
			StringBuilder sb = new StringBuilder();
			for (int k = 2; k < oCur.Params.Count; k++)
			{
				string sTemp = oCur.Params[k];
				if (sb.Length > 0)
				{
					sb.Append(' ');
				}
				if (sTemp.StartsWith("~-")) // '--' muss mit der Tilde ('~' ASCII 126) maskiert werden
				{
					sTemp = "--" + sTemp.Substring(2);
				}
				if (sTemp.IndexOf(' ') >= 0)
				{
					sb.Append('"').Append(sTemp).Append('"');
				}
				else
				{
					sb.Append(sTemp);
				}
			}
			Commands.Enqueue(new RunCommand(oCur.Params[0],
				oCur.Params[1],
				sb.ToString()));
		} // func RunCommand

		private void RestartApplication()
		{
			// Invoke blocks until the UI thread has run the restart, so the caller sees the queue
			// already emptied into the new process.
			if (InvokeRequired)
			{
				Invoke(new Action(RestartApplication));
				return;
			}

			// befehle kommen hinten dran
			StringBuilder sb = new StringBuilder();
			// Each pending command is turned back into a command-line argument, so the restarted
			// process carries out whatever this one had not run yet.
			foreach (ICommand ic in Commands.ToArray())
			{
				sb.Append(ic.ToArgument()).Append(' ');
			}
			Program.Restart(sb.ToString());
			Close(); // eigenes Programm schliessen
		}

		#endregion

		#region -- WndProc --------------------------------------------------------------

		protected override void WndProc(ref Message m)
		{
			// ok, Windows kann keine Strings per Messages verschicken, deshalb
			// haben wir unseren eigenen Parser hierfür.
			string[] oArgs = Program.CheckForCommand(ref m);
			if (oArgs != null)
			{
				// Impotieren der erhaltenen Parameter
				ArgParser.Parse(oArgs);

				// Ausführen der Parameter
				EnqueueCommands(); // auch für Instanzaustausch und neu starten

				return;
			}

			base.WndProc(ref m);

		} // proc Tw_WndProc

		#endregion

		#region -- StdExceptionHandler --------------------------------------------------

		public void StdExceptionHandler(Exception e, string text)
		{
			if (!String.IsNullOrEmpty(text))
				ZENVEVO.Controls.PUExceptionBox.Show(this, text, e);
			else
				ZENVEVO.Controls.PUExceptionBox.Show(this, e);
		}

		#endregion

		#region -- Dienstabfragen -------------------------------------------------------

		/// <summary>
		/// Returns null when there is no proxy or the call failed with a connection error.
		/// </summary>
		public InstanceInfo[] GetInstances()
		{
			InstanceInfo[] oInsts = null;
			if (UpdateService != null)
				CallServiceProcedure(() => oInsts = UpdateService.GetInstances(), Properties.Resources.rsQueryGetInstances);
			return oInsts;
		}

		/// <summary>
		/// Catches and shows exceptions so that a failed refresh, for example one triggered by a
		/// service callback, does not leave the method.
		/// </summary>
		private void RefreshInstances()
		{
			if (lInRefreshInstance) // zweite Refresh-Anforderung wird übergangen
				return;

			lInRefreshInstance = true;
			try
			{
				RefreshInstances(GetInstances());
			}
			catch (Exception e)
			{
				StdExceptionHandler(e, null);
			}
			finally
			{
				lInRefreshInstance = false;
			}
		}

		/// <summary>
		/// menuInstances ends with five fixed items (separator, connect, reconnect, disconnect,
		/// refresh), and instance entries are inserted in front of them, so removing index 0 until
		/// five remain clears the old ones. In menuShell the instance entries lie between
		/// mnuSepStartInst and mnuSepInst.
		/// </summary>
		private void RefreshInstances(InstanceInfo[] aInsts)
		{
			// lösche alle Instanzen
			while (menuInstances.Items.Count > 5)
				menuInstances.Items.RemoveAt(0);

			// lösche alle Instanzen aus dem Menu
			int k = menuShell.Items.IndexOf(mnuSepStartInst) + 1;
			while (menuShell.Items[k] != mnuSepInst)
				menuShell.Items.RemoveAt(k);
			mnuSepInst.Visible = false;

			// füge die utzbaren hinzu
			int i = 0;
			if (aInsts != null)
			{
				// Each instance gets two items. The instance-menu item only selects it. The tray
				// item also shows the window, and it is added only when changing the instance is
				// allowed.
				foreach (InstanceInfo Item in aInsts)
				{
					ToolStripMenuItem mnu = new ToolStripMenuItem(Item.DisplayName);
					mnu.Click += (sender, e) =>
						{
							SelectInstance((InstanceInfo)((ToolStripMenuItem)sender).Tag, false);
						};
					mnu.Tag = Item;
					menuInstances.Items.Insert(i, mnu);

					mnu = new ToolStripMenuItem(Item.DisplayName);
					mnu.Click += (sender, e) =>
						{
							ShowApp();
							SelectInstance((InstanceInfo)((ToolStripMenuItem)sender).Tag, false);
						};
					mnu.Tag = Item;
					if (IsInstanceChangeEnabled())
					{
						menuShell.Items.Insert(i++ + k, mnu);
					}
				}
				mnuSepInst.Visible = true;
			}

			// setze die aktuell ausgewählten Instanz
			InstanceInfo info = FindInstanceByName(CurrentInstance == null ? GetLastInstance() : CurrentInstance.Name);
			if (info != null)
				SelectInstance(info, true);
			else
				if (menuInstances.Items.Count > 5)
					SelectInstance((InstanceInfo)menuInstances.Items[0].Tag, true);
				else
					SelectInstance(null, true);

		} // proc RefreshInstances

		/// <summary>
		/// The machine-wide DefaultInstance value takes precedence over the last instance stored
		/// per user in AppEnv.
		/// </summary>
		private string GetLastInstance()
		{
			// Gibt es einen Registry Eintrag?
			string strDefaultInstance = GetDefaultInstance();
			if (!String.IsNullOrEmpty(strDefaultInstance))
				return strDefaultInstance;

			// es kann sein das ein bestehender default 
			// in App ausgewählt ist
			return AppEnv.Data.Values.GetString(@"Client\LastInstance");
		}

		/// <summary>
		/// The name is compared case-insensitively against the tags of the instance-menu items, so
		/// only instances from the last refresh are found. The fixed items have no InstanceInfo tag
		/// and are skipped.
		/// </summary>
		public InstanceInfo FindInstanceByName(string sName)
		{
			InstanceInfo inst;
			foreach (ToolStripItem mnuInst in menuInstances.Items)
			{
				inst = mnuInst.Tag as InstanceInfo;
				if (inst != null && String.Compare(inst.Name, sName, true) == 0)
					return inst;
			}
			return null;
		} // func FindInstanceByName

		private int LoadIcon(string sBaseDirectory, ShortCutInfo info, bool smallIcon)
		{
			// Uses the shortcut's own Icon if given. Otherwise the icon is taken from the command,
			// resolved against the client's startup directory. With neither, -1 is returned and no
			// image is shown.
			string iconName = info.Icon;
			if (String.IsNullOrEmpty(iconName))
			{
				// extrat icon from command
				if (String.IsNullOrEmpty(info.Command))
					return -1;
				else
					iconName = Path.Combine(Application.StartupPath, info.Command);
			}

			return LoadIcon(sBaseDirectory, iconName, smallIcon);
		}

		/// <summary>
		/// Relative names are resolved against sBaseDirectory. The requested size is tried first,
		/// then the other one. Every success appends a new image, so repeated shortcuts do not
		/// share an entry until ClearShortCuts resets the list. Any failure returns -1.
		/// </summary>
		private int LoadIcon(string sBaseDirectory, string iconName, bool smallIcon)
		{
			// einlesen des Icons
			try
			{
				if (String.IsNullOrEmpty(iconName))
					return -1;

				Icon newIcon = null;
				if (!Path.IsPathRooted(iconName))
					iconName = Path.Combine(sBaseDirectory, iconName);

				// get icon
				newIcon = ProcsG.ExtractIcon(iconName, smallIcon);
				if (newIcon == null)
					newIcon = ProcsG.ExtractIcon(iconName, !smallIcon);

				if (newIcon == null)
					return -1;

				// convert
				imglst.Images.Add(newIcon);
				return imglst.Images.Count - 1;
			}
			catch (Exception)
			{
				return -1;
			}
		} // func LoadIcon

		private ShortCutInfo[] GetShortCuts(string sInstanceName, out Exception eLast)
		{
			ShortCutInfo[] sret = null;
			Exception eTmp = null;
			// C# lambdas cannot capture out parameters, so the service's error goes through the
			// local eTmp. eLast is an error reported by the service, not a thrown exception.
			CallServiceProcedure(() => sret = UpdateService.GetShortCuts(sInstanceName, out eTmp), Properties.Resources.rsQueryGetShortCuts);
			eLast = eTmp;
			return sret;
		} // func GetShortCuts

		#endregion

		#region -- SelectInstance -------------------------------------------------------

		/// <summary>
		/// Erzeugt den entsprechende Gruppen im ListView,
		/// </summary>
		/// <param name="groupName">Gruppenname</param>
		/// <returns>Listiviewgroup, falls groupname keinen Namen enthält wird null zurückgegeben.</returns>
		private ListViewGroup FindGroup(string groupName)
		{
			// Ungrouped shortcuts return null. A new group is inserted at the number of existing
			// groups whose names sort before it, which keeps the groups in name order. For groups
			// "A" and "C", a new "B" goes to index 1.
			if (String.IsNullOrEmpty(groupName))
				return null;

			// Gruppe existiert noch nicht -> diese hinzufügen
			if (shortcutListView.Groups[groupName] == null)
			{
				// Gruppe einordnen
				var precors = from ListViewGroup g in shortcutListView.Groups
							  where g.Name.CompareTo(groupName) < 0
							  select g;

				shortcutListView.Groups.Insert(precors.Count(), new ListViewGroup(groupName, groupName));
			}

			// gruppe zurückgeben
			return shortcutListView.Groups[groupName];
		}

		public void SelectInstance(InstanceInfo oNewInstance, bool lForce)
		{
			// Null clears the shortcut area and menus and shows the "no instance" texts.
			if (oNewInstance == null)
			{
				CurrentInstance = null;
				lblInstance.Text = Properties.Resources.rsNoInstance;
				lblInstanceSubTitle.Text = Properties.Resources.rsNoInstanceSubTitle;
				mnuSepShortCuts.Visible = false;
				panException.Visible = false;
				ClearShortCuts(); // lösche die Shortcuts
				ActualizeLinkArea();
				return;
			}

			// Re-selecting the current instance does nothing unless lForce is set.
			if (!lForce && CurrentInstance == oNewInstance)
				return;

			// Entferne die Shortcuts
			int iBase = ClearShortCuts();

			using (new WaitState(this))
			{
				try
				{
					// Zeige den Instanznamen
					CurrentInstance = oNewInstance;
					// Persists the choice so that GetLastInstance picks it up on the next start.
					AppEnv.Data.Values[@"Client\LastInstance"] = oNewInstance.Name;
					lblInstance.Text = oNewInstance.DisplayName;
					lblInstanceSubTitle.Text = String.Format(Properties.Resources.rsInstanceSubTitle, oNewInstance.ConData.DataSource);

					// mach das update, falls vorhanden
					if (Update(CurrentInstance.Name))
						return;
					// Update pumps messages while it waits. A NoConnection in between runs
					// RefreshInstances(null), which sets CurrentInstance to null.
					if (CurrentInstance == null)
						return;

					int iPos = iBase;

					// hole die Shortcuts
					Exception eMsg;
					ShortCutInfo[] arr = GetShortCuts(CurrentInstance.Name, out eMsg);
					// A service-side error is shown in the error panel. The exception is kept in
					// the link's Tag so that clicking it opens the full details.
					if (eMsg != null)
					{
						panException.Visible = true;
						lblExceptionText.Text = eMsg.Message;
						if (eMsg.InnerException == null)
							lblInnerException.Text = "";
						else
							lblInnerException.Text = eMsg.InnerException.Message;
						lblExceptionText.Tag = eMsg;
					}
					else
						panException.Visible = false;

					// füge in die Shortcutliste ein
					if (arr != null)
					{
						// lösche die alten Zeilen
						if (shortcutListView.Items.Count > 0)
							iBase = ClearShortCuts();

						// Sortieren alle Eintrage in der Shortcut Liste nach dem Namen
						foreach (ShortCutInfo current in from key in arr orderby key.Name select key)
						{
							if (current.Visible)
							{
								AddShortcutItemToList(oNewInstance, current);
								iPos = AddShortcutItemToToolstripMenu(oNewInstance, iPos, current);
							}
						}// foreach current

						AddUpdate(arr);
						AddColor(arr);
						AddPUDatabase();
					} // ifend arr != null

					// The separator after the shortcuts shows only if at least one tray item was
					// inserted.
					mnuSepShortCuts.Visible = iPos != iBase;
				}
				catch (Exception e)
				{
					StdExceptionHandler(e, null);
				}
			}

			// Applied after the list is filled, so that groups created just now can also be
			// collapsed.
			shortcutListView.SetGroupState(ZENVEVO.Controls.ListViewGroupState.Collapsible);

			ActualizeLinkArea();
			SizeShortcutListView();
		} // proc SelectInstance

		/// <summary>
		/// In expert mode only, adds a list-only shortcut that starts the database tool located
		/// next to the client's registered executable. The instance is set to the data source with
		/// its quotes removed.
		/// </summary>
		private void AddPUDatabase()
		{
			if (IsExpertMode)
			{
				var newItem = new ShortCutInfo(ShortCutType.Program, "PUDataBase", "PUDataBase",
				"Startet den Direktzugriff auf die Datenbank", "Experte");

				newItem.Command = String.Format("\"{0}\" /instance:\"{1}\"  /username:\"sa\"",
				Path.Combine(Path.GetDirectoryName(GetLanvoTroClientFileName()), @"PUDataBase.exe"),
				(CurrentInstance.ConData.DataSource ?? String.Empty).Replace("\"", String.Empty));

				AddShortcutItemToList(CurrentInstance, newItem);
			}
		}

		private void AddUpdate(ShortCutInfo[] aShortCuts)
		{
			// Any ServiceUpdate entry triggers a balloon tip, but only while this window is not
			// the active form.
			var updates = from ShortCutInfo s in aShortCuts
						  where s.Type == ShortCutType.ServiceUpdate
						  select s;
			if (updates.Any())
			{
				if (ActiveForm != this)
				{
					notify.BalloonTipTitle = "Updates verfügbar";
					notify.BalloonTipIcon = ToolTipIcon.Info;

					StringBuilder sb = new StringBuilder("\r\n");
					foreach (ShortCutInfo updateInfo in updates)
					{
						// Param is expected to hold name and value pairs, one line each, such as
						// ("A","2") as "A (2)".
						var lstUpdates = updateInfo.Param as List<KeyValuePair<string, string>>;
						foreach (KeyValuePair<string, string> pair in lstUpdates)
						{
							sb.Append(pair.Key + " (" + pair.Value + ")\r\n");
						}
					}
					// The handler is removed before it may be added again, so it is attached at
					// most once. Balloon clicks start the server administration program only when
					// its executable was found.
					notify.BalloonTipClicked -= notify_BalloonTipClicked;
					if (String.IsNullOrEmpty(GetLanvoTroFileName()))
						sb.Append("\r\nVerwenden Sie den lanvotro Administrator \r\nam Server, um die neuen Updates zu installieren.");
					else
					{
						sb.Append("\r\nKlicken Sie hier, um den lanvotro Administrator zu starten.");
						notify.BalloonTipClicked += notify_BalloonTipClicked;
					}
					notify.BalloonTipText = sb.ToString();
					notify.ShowBalloonTip(10000);
				}
			}
		}

		private void AddColor(ShortCutInfo[] aShortCuts)
		{
			try
			{
				// Exactly one "InstanceColor" entry tints the status strip. Its Param is taken as
				// a known color name, or as HTML notation such as "#FF8000" otherwise. Zero or
				// several entries, or an unparsable color, restore the window color.
				var colors = from ShortCutInfo s in aShortCuts
							 where s.Name.Equals("InstanceColor")
							 select s;
				if (colors.Count() == 1)
				{
					string sColor = colors.ElementAt(0).Param.ToString();
					Color result = Color.FromName(sColor);
					if (!result.IsKnownColor) //Versuche Html zu machen.
						result = ColorTranslator.FromHtml(sColor);
					// Alpha 100 out of 255 gives a light tint of the instance color.
					statusStrip1.BackColor = Color.FromArgb(100, result);
				}
				else
				{
					statusStrip1.BackColor = SystemColors.Window;
				}
			}
			catch (Exception)
			{
				statusStrip1.BackColor = SystemColors.Window;
			}
		}

		private void notify_BalloonTipClicked(object sender, EventArgs e)
		{
			// Acts only while the left mouse button is down at the moment of the click.
			if ((Control.MouseButtons & MouseButtons.Left) == MouseButtons.Left)
			{
				try
				{
					var fileName = GetLanvoTroFileName();
					if (!string.IsNullOrEmpty(fileName))
						Process.Start(fileName).Dispose();
				}
				catch (Exception)
				{
					// Ignore, wenn wir den Dienst (Admin.Server) nicht beziehen.
				}
			}
		}

		/// <summary>
		/// Überprüft die Registry nach dem Admin.Server-Client Location.
		/// </summary>
		/// <returns>Der Pfad zur lanvotro.exe oder String.Empty.</returns>
		private static string GetLanvoTroFileName()
		{
			// Looks under the native registry view first, then under Wow6432Node. The path is
			// returned only if the file exists; otherwise the result is an empty string.
			object location = null;
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\RaldaRix\Admin.Server", false))
				location = key == null ? null : key.GetValue("Location");
			if (location == null)
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\RaldaRix\Admin.Server", false))
					location = key == null ? null : key.GetValue("Location");

			if (location != null && File.Exists((string)location))
				return (string)location;
			else
				return string.Empty;
		}

		/// <summary>
		/// Überprüft die Registry nach dem Admin.Client.
		/// </summary>
		/// <returns>Der Pfad zur PUDataBase.exe oder String.Empty.</returns>
		private static string GetLanvoTroClientFileName()
		{
			// Same two-view lookup for the client's own executable. Its directory is where the
			// expert shortcut's tool is expected.
			object location = null;
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\RaldaRix\Admin.Client", false))
				location = key == null ? null : key.GetValue("Location");
			if (location == null)
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\RaldaRix\Admin.Client", false))
					location = key == null ? null : key.GetValue("Location");

			if (location != null && File.Exists((string)location))
				return (string)location;
			else
				return string.Empty;
		}

		/// <summary>
		/// The link area is reset after each text change so the whole instance name stays
		/// clickable.
		/// </summary>
		private void ActualizeLinkArea()
		{
			lblInstance.LinkArea = new LinkArea(0, lblInstance.Text.Length);
		} // proc ActualizeLinkArea

		#region -- AddShortcutItemTo... -------------------------------------------------

		// Erzeugt einen neuen Menüeintrag
		private int AddShortcutItemToToolstripMenu(InstanceInfo instance, int position, ShortCutInfo shortcutInfo)
		{
			// Inserts at position and returns the next free index, so the caller keeps the tray
			// items in sorted order. The click handler uses CurrentInstance at click time, not the
			// instance passed here.
			var item = new ToolStripMenuItem(shortcutInfo.DisplayName);
			item.Tag = shortcutInfo;
			item.ImageIndex = LoadIcon(instance.BaseDirectory, shortcutInfo, true);
			item.Click += (sender, e) =>
				{
					RunShortCut(CurrentInstance.Name, ((ToolStripMenuItem)sender).Tag as ShortCutInfo, null, false);
				};
			menuShell.Items.Insert(position++, item);

			return position;
		}// proc AddSortcutItemToToolstripMenu

		private ListViewItem AddShortcutItemToList(InstanceInfo instance, ShortCutInfo shortcutInfo)
		{
			var item = new ListViewItem(shortcutInfo.DisplayName);
			item.SubItems.Add(shortcutInfo.Description);
			item.Tag = shortcutInfo;
			item.ToolTipText = shortcutInfo.Description;

			// Spezielle Aktionen
			switch (shortcutInfo.Type)
			{
				case ShortCutType.ServiceInformation:
					item.ForeColor = Color.Black; item.ImageIndex = InformationIndex; break;
				case ShortCutType.ServiceWarning:
					item.ForeColor = Color.OrangeRed; item.ImageIndex = WarningIndex; break;
				case ShortCutType.ServiceException:
					item.ForeColor = Color.Red; item.ImageIndex = ErrorIndex; break;
				case ShortCutType.ServiceUpdate:
					item.ForeColor = Color.Black; item.ImageIndex = DownloadIndex; break;
				case ShortCutType.ServiceProgram:
					item.ForeColor = Color.Black; item.ImageIndex = LoadIcon(Application.StartupPath, shortcutInfo, false); break;
				// Without an Icon, the program file is split off the command line and its icon is
				// loaded relative to the startup directory. A given Icon is resolved against the
				// instance's base directory.
				default:
					// Normale shortcut
					if (String.IsNullOrEmpty(shortcutInfo.Icon))
					{
						string targetFileName = String.Empty;
						string args = String.Empty;
						Strs.SplitCommandLine(shortcutInfo.Command, ref targetFileName, ref args);
						item.ImageIndex = LoadIcon(Application.StartupPath, targetFileName, false);
					}
					else
						item.ImageIndex = LoadIcon(instance.BaseDirectory, shortcutInfo.Icon, false);
					break;
			}// switch

			// füge in entsprechende Gruppe ein
			item.Group = FindGroup(shortcutInfo.Group);
			shortcutListView.Items.Add(item);

			return item;
		}// proc AddShortcutItemToList

		#endregion

		#region -- ClearShortcuts -------------------------------------------------------
		private int ClearShortCuts()
		{
			// Löschen der alten LanvoTro Aufgaben
			shortcutListView.Items.Clear();
			// Clearing the image list invalidates every stored icon index. AddDefaultIcons puts
			// the status icons back at indexes 0 to 3; the window icon is not added again.
			imglst.Images.Clear();
			AddDefaultIcons();

			// Removes the tray items between mnuSepInst and mnuSepShortCuts and returns that start
			// index for new insertions.
			int k = menuShell.Items.IndexOf(mnuSepInst) + 1;
			while (menuShell.Items[k] != mnuSepShortCuts)
				menuShell.Items.RemoveAt(k);

			return k;
		} // proc ClearShortcuts

		#endregion

		#region -- Add/Del/Reconnect ----------------------------------------------------

		/// <summary>
		/// Returns the service's result string, or null if the connection failed.
		/// </summary>
		public string ReconnectInstance(InstanceInfo info)
		{
			string sRet = null;
			CallServiceProcedure(() => sRet = UpdateService.Reconnect(info), String.Format(Properties.Resources.reconnectInstance, info.ConData.DataSource));
			return sRet;
		}

		/// <summary>
		/// Returns the new instance's name from the service, or null on a connection failure.
		/// </summary>
		public string AddInstance(ConnectData p)
		{
			string sRet = null;
			CallServiceProcedure(() => sRet = UpdateService.Connect(p), String.Format(Properties.Resources.rsInstanceCreate, p.DataSource));
			return sRet;
		} // proc AddInstance

		/// <summary>
		/// Loops until a connection succeeds or the dialog is cancelled. With no data source the
		/// dialog opens first. On either of the two checked login-error numbers the login type
		/// rotates StdPassword, Integrated, Password, and the dialog reopens with it. Starting from
		/// Integrated, a failed login switches the dialog to Password.
		/// </summary>
		public string AddInstance(string sDataSource)
		{
			string sReturn;
			using (var pwd = new ConnectClientWindow())
			{
				pwd.LoginType = ConnectType.Integrated;
				while (true)
				{
					if (!String.IsNullOrEmpty(sDataSource))
					{
						try
						{
							sReturn = AddInstance(new ConnectData(pwd.LoginType, sDataSource, pwd.Password));
							break;
						}
						catch (Exception oEx) when (oEx.GetBaseException() is System.Data.SqlClient.SqlException) // der Dienst meldet den Anmeldefehler als innere Exception
						{
							var oSqlEx = (System.Data.SqlClient.SqlException)oEx.GetBaseException();
							if (oSqlEx.Number == 18456 || oSqlEx.Number == 18452) //Anmeldefehler behandeln
							{
								if (pwd.LoginType == ConnectType.StdPassword)
									pwd.LoginType = ConnectType.Integrated;
								else if (pwd.LoginType == ConnectType.Integrated)
									pwd.LoginType = ConnectType.Password;
								else
									pwd.LoginType = ConnectType.StdPassword;
							}
							else StdExceptionHandler(oSqlEx, Properties.Resources.rseInstanceAddFailure);
						}
						catch (Exception ex)
						{
							StdExceptionHandler(ex, Properties.Resources.rseInstanceAddFailure);
						}
					}

					if (pwd.ShowDialog(this) == DialogResult.Cancel)
					{
						sReturn = null;
						break;
					}

					// The data source typed in the dialog is used on the next pass of the loop.
					sDataSource = pwd.DataSource;
				} // while
			}
			return sReturn;
		} // proc AddInstance

		public void DelInstance()
		{
			// Asks for confirmation only when an instance is selected, and removes it by name.
			if (CurrentInstance != null && ZENVEVO.Controls.PUMessageBox.ShowAsk(this, String.Format(Properties.Resources.rsInstanceRemoveAsk, CurrentInstance.DisplayName)) == DialogResult.Yes)
				DelInstance(CurrentInstance.Name);
		} // proc DelInstance

		public void DelInstance(string sInstanceName)
		{
			try
			{
				CallServiceProcedure(() => UpdateService.Disconnect(sInstanceName), String.Format(Properties.Resources.rsInstanceRemove, sInstanceName));
			}
			catch (Exception e)
			{
				StdExceptionHandler(e, null);
			}
		} // proc DelInstance

		#endregion

		#region -- Update ---------------------------------------------------------------

		/// <summary>
		/// True means the service is updating this instance, and callers stop what they were doing.
		/// A connection failure returns false.
		/// </summary>
		public bool Update(string sInstanceName)
		{
			bool lUpdate = false;
			CallServiceProcedure(() => lUpdate = UpdateService.Update(sInstanceName), Properties.Resources.rsQueryUpdateing);
			return lUpdate;
		} // func Update 

		#endregion

		#region -- Run Backend Application ----------------------------------------------

		/// <summary>
		/// Opens with Synchronize rights only. An empty name or a mutex that does not exist yields
		/// null. An existing mutex signals that the program is already running.
		/// </summary>
		private static Mutex OpenMutexSilent(string sMutexName)
		{
			if (!String.IsNullOrEmpty(sMutexName))
			{
				try
				{
					return Mutex.OpenExisting(sMutexName, MutexRights.Synchronize);
				}
				catch (WaitHandleCannotBeOpenedException)
				{
				}
			}

			return null;
		}

		private static Mutex OpenMutexSilent(string sMutexName, int iTimeout)
		{
			// Polls every 100 ms until the mutex exists. A timeout of 1000 allows 10 attempts, and
			// 0 or less still tries once because of the do-while.
			do
			{
				Mutex mutex = OpenMutexSilent(sMutexName);
				if (mutex != null)
					return mutex;

				Thread.Sleep(100);
				Application.DoEvents();

				iTimeout -= 100;
			} while (iTimeout > 0);
			return null;
		}

		/// <summary>
		/// Spaltet das Programm vom Argument auf; beachtet "-Quoting
		/// </summary>
		/// <param name="sCommandLine">Zeile die geteilt werden soll.</param>
		/// <param name="sProcess">Programm.</param>
		/// <param name="sArguments">Parameter.</param>
		public static void SplitCommandLine(string sCommandLine, out string sProcess, out string sArguments)
		{
			// A quoted program ends at the next quote. For `"a b\x.exe" -p` the program is `a
			// b\x.exe` and the arguments are ` -p`, with the leading space kept. Unquoted, the
			// split is at the first space, so `x.exe -p` gives `x.exe` and `-p`. An unclosed quote
			// keeps the whole line as the program.
			if (sCommandLine.StartsWith("\"")) // Beginnt das Programm mit "...", dann muss nach "\s suchen
			{
				int i = sCommandLine.IndexOf('"', 1);

				if (i == -1) // ist ein Fehler: kein abschliessendes "
				{
					sProcess = sCommandLine;
					sArguments = "";
				}
				else
				{
					sProcess = sCommandLine.Substring(1, i - 1);
					sArguments = sCommandLine.Substring(i + 1);
				}
			}
			else
			{
				int i = sCommandLine.IndexOf(' ');

				if (i == -1) // kein Argument angegeben
				{
					sProcess = sCommandLine;
					sArguments = "";
				}
				else
				{
					sProcess = sCommandLine.Substring(0, i);
					sArguments = sCommandLine.Substring(i + 1);
				}
			}
		} // proc SplitCommandLine

		/// <summary>
		/// Does nothing without an instance or a shortcut. Starts the shortcut's command,
		/// optionally elevated, then waits for the program's start signal while pumping messages.
		/// </summary>
		private static void StartApplication(InstanceInfo oInst, ShortCutInfo oItem, string sParams, bool requireAdministrator)
		{
			if (oInst == null)
				return;
			if (oItem == null)
				return;

			// zerlegt command in Datei und Optionen, falls Datei einen relativen Pfad hat,
			// dann den Pfad auf absolut abändern
			string sFileName;
			string sArguments;
			SplitCommandLine(oItem.Command.Trim(), out sFileName, out sArguments);

			// Pfad anpassen, falls relativ
			if (!(sFileName.Length > 2 && (sFileName[1] == ':' || sFileName.StartsWith(@"\\"))))
			{ // nicht absoluter Pfad
				if (!sFileName.ToLower().StartsWith("https://"))
				{
					sFileName = Path.Combine(oInst.BaseDirectory, sFileName);
				}
			}

			// falls Paramter angegeben wurden, anhängen
			if (!String.IsNullOrEmpty(sParams))
				sArguments = sArguments + " " + sParams;

			// starte das Programm    
			var si = new ProcessStartInfo(sFileName, sArguments);
			si.UseShellExecute = oItem.UseShell;
			si.WorkingDirectory = Path.GetDirectoryName(sFileName);

			// Überprüfe, ob bereits Administratorrechte existieren oder dem Benutzer andienen.
			if (oItem.RequireAdministrator || requireAdministrator)
			{
				// Elevation is requested only if the process is not already elevated. The "runas"
				// verb needs shell execution, so UseShellExecute is forced on.
				if (!Procs.IsAdministrator())
				{
					si.Verb = "runas";
					si.UseShellExecute = true;
				}
			}

			using (Process oProg = Process.Start(si))
			{
				// With a StartMutex, the method waits up to StartMutexTimeout for it to appear and
				// then until it can be acquired. An abandoned mutex also counts as acquired. If it
				// never appears, it returns without waiting.
				if (!String.IsNullOrEmpty(oItem.StartMutex)) // warte bis öffnet
				{
					using (Mutex mtx = OpenMutexSilent(oItem.StartMutex, oItem.StartMutexTimeout))
					{
						if (mtx == null)
							return;
						try
						{
							while (!mtx.WaitOne(100)) // fehler bei release werden hier abgefangen
								Application.DoEvents();
						}
						catch (AbandonedMutexException)
						{
						}
					}
				} // mutex == null
				else
				{
					// Without a start mutex, programs started without the shell are waited on
					// until their input is idle.
					if (!oItem.UseShell)
						while (!oProg.WaitForInputIdle(100))
							Application.DoEvents();
				}
			}
		}

		/// <summary>
		/// A missing class or title is passed as IntPtr.Zero, so FindWindow matches only on the
		/// other part. With both missing, or no window found, nothing is focused.
		/// </summary>
		private void FocusApplicationByWindow(string sClass, string sTitle)
		{
			IntPtr hwndNew;
			if (String.IsNullOrEmpty(sClass) && String.IsNullOrEmpty(sTitle))
				hwndNew = IntPtr.Zero;
			else if (String.IsNullOrEmpty(sClass))
				hwndNew = UnsafeNativeMethods.FindWindow(IntPtr.Zero, sTitle);
			else if (String.IsNullOrEmpty(sTitle))
				hwndNew = UnsafeNativeMethods.FindWindow(sClass, IntPtr.Zero);
			else
				hwndNew = UnsafeNativeMethods.FindWindow(sClass, sTitle);

			if (hwndNew != IntPtr.Zero)
				FocusApplicationByHandle(hwndNew);
		} // proc FocusApplicationByWindow

		/// <summary>
		/// The format is an optional "HKLM\" or "HKCU\" prefix (five characters stripped),
		/// defaulting to HKCU, and an optional ",ValueName". The value holds a window handle as a
		/// number. "HKLM\Software\App,Hwnd" reads value Hwnd of Software\App under LocalMachine,
		/// and with no comma the key's default value is read.
		/// </summary>
		private void FocusApplicationByRegistry(string sRegistry)
		{
			RegistryKey keyBase = null;
			string sValueName = null;

			// decode registry
			bool lHKLM;
			if ((lHKLM = sRegistry.StartsWith("HKLM", StringComparison.OrdinalIgnoreCase)) || sRegistry.StartsWith("HKCU", StringComparison.OrdinalIgnoreCase))
			{
				sRegistry = sRegistry.Substring(5);
				if (lHKLM)
					keyBase = Registry.LocalMachine;
				else
					keyBase = Registry.CurrentUser;
			}
			else
				keyBase = Registry.CurrentUser;

			// Wert angegeben
			int iPos = sRegistry.IndexOf(',');
			if (iPos >= 0)
			{
				sValueName = sRegistry.Substring(iPos + 1);
				sRegistry = sRegistry.Substring(0, iPos);
			}

			// Wert auslesen
			using (RegistryKey keyApp = keyBase.OpenSubKey(sRegistry, false))
			{
				if (keyApp != null)
				{
					try
					{
						FocusApplicationByHandle(new IntPtr(Convert.ToUInt32(keyApp.GetValue(sValueName))));
					}
					catch (InvalidCastException)
					{
					}
				}
			}
		} // proc FocusApplicationByRegistry

		/// <summary>
		/// Setzt das Fenster in den Vordergrund.
		/// </summary>
		/// <param name="hwndNew">Window-Handle of the window that should get focus.</param>
		private void FocusApplicationByHandle(IntPtr hwndNew)
		{
			// Restores the window if it is minimized or hidden. SetForegroundWindow is restricted
			// across threads, so the input of the current foreground thread is attached to the
			// target's thread just for the call.
			IntPtr hwndPrev = UnsafeNativeMethods.GetForegroundWindow();
			// restore minimized window or invisible window
			if (UnsafeNativeMethods.IsIconic(hwndNew) || !UnsafeNativeMethods.IsWindowVisible(hwndNew))
				UnsafeNativeMethods.ShowWindow(hwndNew, 1); // SW_SHOWNORMAL

			IntPtr idPrev = UnsafeNativeMethods.GetWindowThreadProcessId(hwndPrev, IntPtr.Zero);
			IntPtr idNew = UnsafeNativeMethods.GetWindowThreadProcessId(hwndNew, IntPtr.Zero);
			if (idPrev != idNew)
			{
				UnsafeNativeMethods.AttachThreadInput(idPrev, idNew, 1);
				UnsafeNativeMethods.SetForegroundWindow(hwndNew);
				UnsafeNativeMethods.AttachThreadInput(idPrev, idNew, 0);
			}
			else
				UnsafeNativeMethods.SetForegroundWindow(hwndNew);
		} // proc FocusApplicationByHandle

		/// <summary>
		/// Fetches the instance's shortcuts fresh from the service and runs the first one whose
		/// name matches case-insensitively. An unknown instance or name does nothing, and a
		/// service-reported error is ignored here.
		/// </summary>
		public void RunShortCut(string sInstanceName, string shortCutName, string sParams)
		{
			try
			{
				InstanceInfo oInst = FindInstanceByName(sInstanceName);
				if (oInst != null)
				{
					Exception eMsg;
					ShortCutInfo[] oShortCuts = GetShortCuts(oInst.Name, out eMsg);
					if (oShortCuts != null)
					{
						foreach (ShortCutInfo oItem in oShortCuts)
						{
							if (String.Compare(oItem.Name, shortCutName, true) == 0)
							{
								RunShortCut(sInstanceName, oItem, sParams, false);
								break;
							}
						}
					} // if oShortCuts != null
				} // if oInst != null
			} // try
			catch (Exception e)
			{
				ZENVEVO.Controls.PUExceptionBox.Show(Properties.Resources.rseAppStartFailure, e);
			} // catch
		} // proc RunShortCut

		/// <summary>
		/// Shows the window first and aborts if the service starts an update. ServiceUpdate and
		/// ServiceProgram entries start a helper executable. Other shortcuts start the command,
		/// unless their RunMutex already exists; in that case the running program's window is
		/// brought to the front.
		/// </summary>
		public void RunShortCut(string sInstanceName, ShortCutInfo shortCut, string sParams, bool requireAdministrator)
		{
			try
			{
				if (shortCut == null)
					return;

				ShowApp();

				// update
				if (Update(sInstanceName))
					return;

				// hole die Instanz ab
				InstanceInfo oInst = FindInstanceByName(sInstanceName);
				Mutex mtx;
				switch (shortCut.Type)
				{
					case ShortCutType.ServiceUpdate:
						var fileName = GetLanvoTroFileName();
						if (!string.IsNullOrEmpty(fileName))
							Process.Start(fileName).Dispose();
						break;

					// Starte die zugehörige Applikation
					case ShortCutType.ServiceProgram:
						// Service programs are resolved against the client's own startup
						// directory, not the instance's.
						Process.Start(Path.Combine(Application.StartupPath, shortCut.Command)).Dispose();
						break;

					default:
						if (String.IsNullOrEmpty(shortCut.Command))
							return;

						mtx = null;
						using (new WaitState(this))
						{
							try
							{
								SetClientStatusText(String.Format(Properties.Resources.ProductStarting, shortCut.DisplayName));

								// hole die mutex
								mtx = OpenMutexSilent(shortCut.RunMutex);

								if (mtx == null) // mutex nicht vorhanden
								{
									StartApplication(oInst, shortCut, sParams, requireAdministrator);
								}
								else // bring window to front
								{
									if (!String.IsNullOrEmpty(shortCut.Window.Registry))
										FocusApplicationByRegistry(shortCut.Window.Registry);
									else if (!String.IsNullOrEmpty(shortCut.Window.Class) || !String.IsNullOrEmpty(shortCut.Window.Title))
										FocusApplicationByWindow(shortCut.Window.Class, shortCut.Window.Title);
								}
							}
							finally
							{
								// The mutex handle is released and the status text cleared even
								// when starting fails.
								if (mtx != null)
									Procs.FreeAndNil(ref mtx);
								SetClientStatusText(null);
							}
						}

						// The client minimizes itself after a launch unless the shortcut sets
						// DoNotMinimize.
						if (!shortCut.DoNotMinimize) // ClientWindow minimieren
							MinimizeApp();

						break;
				} // switch
			}
			catch (Win32Exception x)
			{
				// Error 193 means the executable format cannot run on this system and gets its own
				// message. Every other start error shows the generic failure text.
				if (x.NativeErrorCode == ERROR_BAD_EXE_FORMAT) // 193 (0xC1) ERROR_BAD_EXE_FORMAT
					ZENVEVO.Controls.PUExceptionBox.Show("Das Programm ist unter dem aktuellen Betriebssystem nicht ausführbar.", x);
				else
					ZENVEVO.Controls.PUExceptionBox.Show(Properties.Resources.rseAppStartFailure, x);
			}
			catch (Exception e)
			{
				ZENVEVO.Controls.PUExceptionBox.Show(Properties.Resources.rseAppStartFailure, e);
			}
		} // proc RunShortCut

		#endregion

		#endregion

		#endregion

		#endregion

		#region -- Run Admin -------------------------------------------------

		#region -- OnResize ---------------------------------------------------------------

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			// A minimized window drops out of the taskbar and stays reachable through the tray
			// icon. Invalidate redraws the stretched banner at the new width.
			ShowInTaskbar = WindowState != FormWindowState.Minimized;
			Invalidate();
		} // proc OnResize

		#endregion

		public void MinimizeApp()
		{
			WindowState = FormWindowState.Minimized;
		} // sub MinimizeApp

		public void ShowApp()
		{
			// If the window is not active and not minimized, it is minimized first, so that
			// switching to Normal is a real restore.
			if (UnsafeNativeMethods.GetActiveWindow() != Handle && WindowState != FormWindowState.Minimized)
				WindowState = FormWindowState.Minimized;

			// zeige das Fenster an
			WindowState = FormWindowState.Normal;
			ShowInTaskbar = true;
		} // sub ShowApp

		#endregion

		#region -- SetXxxxx ( States ) -- für Callback ------------------------

		private void SetProgressMarquee()
		{
			barProgress.Style = ProgressBarStyle.Marquee;
			barProgress.MarqueeAnimationSpeed = 50;
		}

		/// <summary>
		/// Posts itself to the UI thread when called from another thread. Labels and shortcuts are
		/// visible only when State is Idle. The progress panel shows for Busy, Uninitialized and
		/// NoServiceConnectionAvailable, and in the last case only the text, without the bar.
		/// </summary>
		private void UpdateState()
		{
			if (InvokeRequired)
			{
				BeginInvoke(new Action(UpdateState));
				return;
			}
			lblInstance.Visible = lblInstanceSubTitle.Visible = State == ClientState.Idle;
			panShortCuts.Visible = State == ClientState.Idle;
			panProgress.Visible = State == ClientState.Busy || InternState == ClientState.Uninitialized || InternState == ClientState.NoServiceConnectionAvailable;
			barProgress.Visible = InternState != ClientState.NoServiceConnectionAvailable;

			switch (State)
			{
				// NoConnection clears the instances and drops the proxy and the token, so the next
				// poll reconnects and attaches again.
				case ClientState.NoConnection:
					RefreshInstances(null);
					SetProgressMarquee();
					UpdateService = null;
					NotifierToken = -1;
					break;
				case ClientState.Busy:
					SetProgressMarquee();
					break;
				case ClientState.Idle:
					break;
				case ClientState.NoServiceConnectionAvailable:
					break;
			}

			if (menuShell.Items.Count > 0)
			{
				// Tray items between mnuSepStartInst and mnuSepShortCuts are enabled only while
				// Idle. Instance items stay disabled when changing the instance is forbidden.
				for (int k = menuShell.Items.IndexOf(mnuSepStartInst) + 1; menuShell.Items[k] != mnuSepShortCuts; k++)
				{
					if (!IsInstanceChangeEnabled() && menuShell.Items[k].Tag != null && menuShell.Items[k].Tag.GetType() == typeof(InstanceInfo))
						menuShell.Items[k].Enabled = false;
					else
						menuShell.Items[k].Enabled = State == ClientState.Idle;
				}
			}

			UpdateStatusText();
		}

		public void SetNewState(ClientState iNewState)
		{
			// Only a real change triggers UpdateState, so polls that repeat the same state cost
			// nothing.
			if (InvokeRequired)
			{
				BeginInvoke(new Action<ClientState>(SetNewState), iNewState);
				return;
			}

			if (iNewState != InternState)
			{
				InternState = iNewState;
				UpdateState();
			}
		}

		private void UpdateStatusText()
		{
			// Priority: the uninitialized texts, then the no-service message, then the service's
			// own status text if it is non-empty, otherwise the client's text.
			if (InternState == ClientState.Uninitialized)		// Die Erfassung wird vorbereitet
			{
				if (IsServiceUpdating())
					lblProgressText.Text = Properties.Resources.rsUpdatingService;
				else
					lblProgressText.Text = Properties.Resources.rsConnecting;
			}
			else if (InternState == ClientState.NoServiceConnectionAvailable)		// Es gibt keine Verbindung
				lblProgressText.Text = Properties.Resources.NoServiceConnectionAvailable;
			else if (String.IsNullOrEmpty(ServiceStatusText))	// Der Erfassungsclient wurde gestartet
				lblProgressText.Text = ClientStatusText;
			else // Setze den Serviceclient
				lblProgressText.Text = ServiceStatusText;
		}

		/// <summary>
		/// Text shown during this client's own remote calls; CallServiceProcedure sets it and
		/// clears it again.
		/// </summary>
		private void SetClientStatusText(string sStatusText)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new Action<string>(SetClientStatusText), sStatusText);
				return;
			}

			ClientStatusText = sStatusText;
			UpdateStatusText();
		}

		private void SetServiceStatusText(string sStatusText)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new Action<string>(SetServiceStatusText), sStatusText);
				return;
			}
			ServiceStatusText = sStatusText;
			UpdateStatusText();
		}

		/// <summary>
		/// A value of exactly -1 means unknown progress and shows the marquee. Fractions are scaled
		/// to 0..1000 and clamped: 0.4567 gives 456, 1.2 gives 1000, and -0.5 gives 0.
		/// </summary>
		private void SetProgress(float fPercent)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new Action<float>(SetProgress), fPercent);
				return;
			}

			if (fPercent == -1)
				SetProgressMarquee();
			else
			{
				barProgress.Style = ProgressBarStyle.Blocks;
				barProgress.Minimum = 0;
				barProgress.Maximum = 1000;

				int iValue = (int)(fPercent * 1000);
				if (iValue < 0)
					iValue = 0;
				if (iValue > 1000)
					iValue = 1000;
				barProgress.Value = iValue;
			}
		}

		#endregion

		#region -- im Background App Callbacks --------------------------------

		/// <summary>
		/// Callbacks from the service arrive on remoting threads. These two forward to setters that
		/// post themselves to the UI thread.
		/// </summary>
		void IUpdateServiceNotify.OnStatusText(string sStatusText)
		{
			SetServiceStatusText(sStatusText);
		}

		void IUpdateServiceNotify.OnProgress(float fPercent)
		{
			SetProgress(fPercent);
		}

		/// <summary>
		/// Fed by Ping results and by the service. Any ServiceState other than Idle makes State
		/// report Busy.
		/// </summary>
		public void OnStatusChanged(ClientControlState iNewState)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new Action<ClientControlState>(OnStatusChanged), iNewState);
				return;
			}

			if (iNewState != ServiceState)
			{
				ServiceState = iNewState;
				UpdateState();
			}
		}

		/// <summary>
		/// Posted with BeginInvoke, so the service's callback does not wait for the refresh and its
		/// remote calls.
		/// </summary>
		void IUpdateServiceNotify.OnInstancesChanged()
		{
			if (InvokeRequired)
			{
				BeginInvoke(new Action(RefreshInstances));
				return;
			}
			RefreshInstances();
		}

		#region -- FileAccessState -------------------------------------------

		/// <summary>
		/// Invoke is synchronous, so the service's call returns only after the dialog shows the
		/// file. The dialog is created once and reused modeless until OnFileBlockedEnd or OnClosed
		/// releases it.
		/// </summary>
		public void OnFileBlockedStart(string sFileName, string sErrText)
		{
			if (InvokeRequired)
			{
				Invoke(new Action<string, string>(OnFileBlockedStart), sFileName, sErrText);
				return;
			}

			if (BlockedFileDialog == null)
				BlockedFileDialog = new Admin.Client.BlockedFileDialog();

			BlockedFileDialog.SetData(sFileName, sErrText);

			if (!BlockedFileDialog.Visible)
				BlockedFileDialog.Show(this);
		}

		/// <summary>
		/// The service polls with the remaining wait time and receives the user's current choice
		/// from the dialog.
		/// </summary>
		public FileBlockedReturn OnFileBlockedState(int iWait)
		{
			if (InvokeRequired)
				return (FileBlockedReturn)Invoke(new Func<int, FileBlockedReturn>(OnFileBlockedState), iWait);

			if (BlockedFileDialog == null) // Wenn in OnFileBlockedEnd() aufgerufen, wird BlockedFileDialog auf NULL gesetzt und der Vorgang bricht mit Ignore ab.
				return FileBlockedReturn.None;

			BlockedFileDialog.SetWaitTime(iWait);
			return BlockedFileDialog.ReturnValue;
		}

		public void OnFileBlockedEnd()
		{
			if (InvokeRequired)
			{
				Invoke(new Action(OnFileBlockedEnd));
				return;
			}

			// Releases the dialog and sets the field to null, so later state queries return None.
			if (BlockedFileDialog != null)
			{
				// Der Dialog kann jederzeit geschlossen werden, da hier nur der Aktualisierungsvorgang beendet wird
				BlockedFileDialog.Dispose();
				BlockedFileDialog.Close();
				BlockedFileDialog = null;
			}
		}

		#endregion

		// Zeigt die MessageBox an.
		public void ShowMessage(string title, string message)
		{
			// Invoke is synchronous, so the remote caller waits until the user closes the box.
			if (InvokeRequired)
			{
				Invoke(new Action<string, string>(ShowMessage), title, message);
				return;
			}

			ZENVEVO.Controls.PUMessageBox.Show(message, title, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
		}

        #endregion

		#region -- UI Events --------------------------------------------------

		public void SetLastLocation()
		{
			// Dimension.X is the width and Dimension.Y the height.
			Size = new Size(Dimension.X, Dimension.Y);
			SizeShortcutListView();
		} // proc SetLastLocation

		private void lblInstance_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// Opens the instance menu directly below the instance label.
			menuInstances.Show(lblInstance, 0, lblInstance.Height);
		}

		private void menuInstances_Opening(object sender, CancelEventArgs e)
		{
			// mnuSep1 shows only when instances exist. Every item except the separator and Connect
			// is disabled when its Tag equals CurrentInstance. That disables the current
			// instance's entry, and with no instance also disconnect, reconnect and refresh, whose
			// Tag is null. The edit policy is applied last.
			mnuDisconnect.Enabled = CurrentInstance != null;
			mnuSep1.Visible = menuInstances.Items.Count > 5;
			foreach (ToolStripItem item in menuInstances.Items)
			{
				if (item != mnuSep1 && item != mnuConnect)
					item.Enabled = item.Tag != CurrentInstance;
			}
			mnuDisconnect.Enabled = mnuDisconnect.Enabled && IsInstanceEditEnabled();
			neuVerbindenToolStripMenuItem.Enabled = neuVerbindenToolStripMenuItem.Enabled && IsInstanceEditEnabled();
		}

		private void menuShell_Opening(object sender, CancelEventArgs e)
		{
			// Update needs an idle connection and a selected instance.
			mnuUpdate.Enabled = State == ClientState.Idle && CurrentInstance != null;
			// For instance entries, Checked mirrors disabled, so the current instance appears
			// checked. When changing is forbidden, every entry is disabled.
			for (int k = menuShell.Items.IndexOf(mnuSepStartInst) + 1; menuShell.Items[k] != mnuSepInst; k++)
			{
				if (!IsInstanceChangeEnabled() && menuShell.Items[k].Tag != null && menuShell.Items[k].Tag.GetType() == typeof(InstanceInfo))
					menuShell.Items[k].Enabled = false;
				else
					menuShell.Items[k].Enabled = State == ClientState.Idle && menuShell.Items[k].Tag != CurrentInstance;

				((ToolStripMenuItem)menuShell.Items[k]).Checked = !menuShell.Items[k].Enabled;
			}
		}

		private void lstShortCuts_ItemActivate(object sender, EventArgs e)
		{
			// Runs the focused shortcut for the current instance without requesting elevation.
			if (shortcutListView.FocusedItem != null)
				RunShortCut(CurrentInstance.Name, shortcutListView.FocusedItem.Tag as ShortCutInfo, null, false);
		}

		private void notify_MouseClick(object sender, MouseEventArgs e)
		{
			// A single left click acts like a double click: the window is shown and the shortcuts
			// are reloaded.
			if (e.Button == MouseButtons.Left)
				notify_DoubleClick(sender, e);
		}

		private void notify_DoubleClick(object sender, EventArgs e)
		{
			ShowApp();
			OnActualize();
		}

		private void ShowLog(int iKind)
		{
			string sFileName;
			string sTitle;
			// 0 selects the client service log; any other value selects the update log. Both live
			// under CommonApplicationData.
			if (iKind == 0)
			{
				sFileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"RaldaRix\Admin.ClientSv\1.0\ClientSv.log");
				sTitle = "lanvotro Client";
			}
			else
			{
				sFileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"RaldaRix\Admin.ClientUp\1.0\Update.log");
				sTitle = "lanvotro ClientUpdate";
			}

			// Both log menu items stay disabled while the viewer call runs and are enabled again
			// even if it fails.
			mnuLogClient.Enabled = mnuLogUpdate.Enabled = false;
			try
			{
				RaldaRix.Admin.LogViewWindow.ShowLog(this, sFileName, sTitle);
			}
			finally
			{
				mnuLogClient.Enabled = mnuLogUpdate.Enabled = true;
			}
		} // proc ShowLog

		private void CommandExec(object sender, EventArgs e)
		{
			// Shared click handler for the menu items, dispatched by sender. Update is offered
			// only with a selected instance and a live proxy.
			if (sender == mnuConnect)
				OnConnect();
			else if (sender == mnuDisconnect)
				DelInstance();
			else if (sender == mnuQuit)
				Close();
			else if (sender == mnuUpdate && CurrentInstance != null && UpdateService != null)
				Update(CurrentInstance.Name);
			else if (sender == mnuLogClient)
				ShowLog(0);
			else if (sender == mnuLogUpdate)
				ShowLog(1);
			else if (sender == aktualisierenToolStripMenuItem)
				OnActualize();
			else if (sender == neuVerbindenToolStripMenuItem)
				OnNeuVerbinden();
		} // proc CommandExec

		private void OnConnect()
		{
			using (new WaitState(this))
			{
				// A null data source makes AddInstance open the connect dialog first. The new
				// instance is selected only if it appears in the refreshed list.
				string sInstanceName = AddInstance((string)null);
				RefreshInstances();
				if (sInstanceName != null)
				{
					InstanceInfo info = FindInstanceByName(sInstanceName);
					if (info != null)
						SelectInstance(info, true);
				}
			}
		} // proc OnConnect

		private void timer_Tick(object sender, EventArgs e)
		{
			try
			{
				// The timer is off during a poll, so message pumping inside remote calls cannot
				// start a nested poll. The finally block turns it back on even after an exception.
				// AccessViolationException is swallowed, and other exceptions leave the handler.
				timer.Enabled = false;
				try
				{
					PollConnection();
				}
				finally
				{
					timer.Enabled = true;
				}
			}
			catch (AccessViolationException)
			{
			}
		}

		private void lblExceptionText_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// Opens the full details of the service-reported error stored by SelectInstance.
			Exception ex = lblExceptionText.Tag as Exception;
			if (ex != null)
				ZENVEVO.Controls.PUExceptionBox.Show(ex.Message, ex);
		}

		private void onlineSupportStatusLabel_Click(object sender, EventArgs e)
		{
			PU.Utils.OnlineSupport.OnlineSupportHelper.OnOnlineSupport(this, Program.OrginalExecutable);
		}

		private void OnConfiguration()
		{
			// Passes the proxy (null when disconnected), the current instance and the GUI-settings
			// policy. The caller reloads the shortcuts afterwards.
			using (ConfigurationDialog dlg = new ConfigurationDialog(UpdateService, CurrentInstance, GUISettingsDisabled()))
				dlg.ShowDialog(this);
		}

		private void settingsToolStripStatusLabel_Click(object sender, EventArgs e)
		{
			OnConfiguration();
			OnActualize();
		}

		private void ClientWindow_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Saves the size for SetLastLocation on the next start.
			Dimension = new Point(Size.Width, Size.Height);
		}

		private void shortcutListView_DrawItem(object sender, DrawListViewItemEventArgs e)
		{
			Graphics g = e.Graphics;
			// The icon is drawn 10 px from the left and centred vertically. The text starts after
			// the icon plus a 2 px gap, so a 32 px icon puts it at 44 px. The name takes one
			// measured line, and the gray description goes 4 px below it. SubItems[1] always
			// exists because AddShortcutItemToList adds the description.
			int iLeft = 10;
			int iRight = 10;

			// Icon zeichnen
			if (e.Item.ImageIndex != -1)
			{
				using (Image img = e.Item.ImageList.Images[e.Item.ImageIndex])
				{
					g.DrawImage(img, e.Bounds.X + iLeft, e.Bounds.Y + (e.Bounds.Height - img.Height) / 2);
					iLeft += img.Width + 2;
				}
			}

			// Name und Beschreibung zeichnen
			Rectangle rcText = new Rectangle(e.Bounds.Left + iLeft, e.Bounds.Top + 3, e.Bounds.Width - iLeft - iRight, (int)Math.Ceiling(g.MeasureString(e.Item.Text, e.Item.Font).Height)); // Höhe einer Zeile (unter Mono mehr als Font.Height, LineLimit zeichnete sonst nichts)
			Rectangle rcDescription = new Rectangle(rcText.Left, rcText.Bottom + 4, rcText.Width, rcText.Height);

			using (Brush brText = new SolidBrush(e.Item.ForeColor))
				g.DrawString(e.Item.Text, e.Item.Font, brText, rcText, ShortcutFormat);

			using (Brush brDescription = new SolidBrush(Color.DimGray))
				g.DrawString(e.Item.SubItems[1].Text, e.Item.SubItems[1].Font, brDescription, rcDescription, ShortcutFormat);
		} // proc shortcutListView_DrawItem

		private void ClientWindow_ClientSizeChanged(object sender, EventArgs e)
		{
			SizeShortcutListView();
		}

		private void SizeShortcutListView()
		{
			// Fills the space between the banner (plus 1 px) and the status strip (minus 2 px). A
			// client height of 500, a banner of 80 and a strip of 22 give y = 81 and height 396.
			panShortCuts.Bounds = new Rectangle(0, ZENVEVO.Controls.Properties.Resources.banner.Height + 1, ClientSize.Width, ClientSize.Height - ZENVEVO.Controls.Properties.Resources.banner.Height - statusStrip1.Height - 2);
			shortcutListView.ResizeFreeSpaceFillingColumns();
		}

		private void ClientWindow_KeyUp(object sender, KeyEventArgs e)
		{
			// F5 reloads the shortcuts. With Ctrl+Alt it also toggles expert mode first, so the
			// expert shortcut appears or disappears in the same refresh.
			if (e.KeyCode != Keys.F5)
				return;

			// Strg+Alt+F5 schaltet den Expertenmodus um
			if ((e.Modifiers & (Keys.Control | Keys.Alt)) == (Keys.Control | Keys.Alt))
				IsExpertMode = !IsExpertMode;

			OnActualize();
		}

		private void OnActualize()
		{
			if (InTransaction)
				return;

			try
			{
				InTransaction = true;
				// Resetting the countdown lets a given-up service start (-1) be tried again.
				iTryStartService = ciTryStartServiceInit;
				if (CurrentInstance != null)
					SelectInstance(CurrentInstance, true);
			}
			finally
			{
				InTransaction = false;
			}
		} // proc OnActualize

		private void OnNeuVerbinden()
		{
			if (InTransaction)
				return;

			try
			{
				InTransaction = true;
				if (CurrentInstance != null && ZENVEVO.Controls.PUMessageBox.ShowAsk(this, String.Format(Properties.Resources.neuVerbindenAsk, CurrentInstance.DisplayName)) == DialogResult.Yes)
				{
					// The instance is kept in a local first, because the remote call pumps
					// messages and CurrentInstance may change before reselecting.
					InstanceInfo info = CurrentInstance;
					ReconnectInstance(info);
					SelectInstance(info, true);
				}
			}
			finally
			{
				InTransaction = false;
			}
		} // proc OnNeuVerbinden

		private void shortcutListView_MouseClick(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Right)
				return;

			// The list's own context menu is cleared. The elevation menu opens only for program
			// shortcuts.
			shortcutListView.ContextMenuStrip = null;
			if (shortcutListView.FocusedItem != null)
			{
				ShortCutInfo info = shortcutListView.FocusedItem.Tag as ShortCutInfo;
				if (info != null)
				{
					if (info.Type != ShortCutType.Program)
						return;

					shortcutsContextMenu.Show(Control.MousePosition);
				}
			}
		}

		private void alsAdministratorAusführenToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Same as activating the item, but asks for elevation.
			if (shortcutListView.FocusedItem != null)
				RunShortCut(CurrentInstance.Name, shortcutListView.FocusedItem.Tag as ShortCutInfo, null, true);
		}

		#endregion

		protected override void Dispose(bool disposing)
		{
            // DisposingTrue frees the shortcut StringFormat, and components holds the timer,
            // menus, image list and tray icon.
            if (disposing)
                DisposingTrue();
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		#region -- Designer ---------------------------------------------------

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.LinkLabel lblInstance;
		private ZENVEVO.Controls.ListViewExtended shortcutListView;
		private System.Windows.Forms.Panel panProgress;
		private System.Windows.Forms.ProgressBar barProgress;
		private System.Windows.Forms.Label lblProgressText;
		private System.Windows.Forms.ContextMenuStrip menuInstances;
		private System.Windows.Forms.ToolStripSeparator mnuSep1;
		private System.Windows.Forms.ToolStripMenuItem mnuConnect;
		private System.Windows.Forms.ToolStripMenuItem mnuDisconnect;
		private System.Windows.Forms.NotifyIcon notify;
		private System.Windows.Forms.ContextMenuStrip menuShell;
		private System.Windows.Forms.ToolStripSeparator mnuSepInst;
		private System.Windows.Forms.ToolStripSeparator mnuSepShortCuts;
		private System.Windows.Forms.ToolStripMenuItem mnuQuit;
		private System.Windows.Forms.ImageList imglst;
		private System.Windows.Forms.Timer timer;
		private System.Windows.Forms.ToolStripMenuItem mnuUpdate;
		private System.Windows.Forms.ToolStripSeparator mnuSepStartInst;
		private System.Windows.Forms.Panel panShortCuts;
		private System.Windows.Forms.Panel panException;
		private System.Windows.Forms.LinkLabel lblExceptionText;
		private System.Windows.Forms.PictureBox imgError;
		private System.Windows.Forms.Label lblInnerException;
		private System.Windows.Forms.Label lblInstanceSubTitle;
		private System.Windows.Forms.ToolStripMenuItem mnuLogClient;
		private System.Windows.Forms.ToolStripMenuItem mnuLogUpdate;
		private System.Windows.Forms.ToolStripSeparator mnuSepLogs;
		private System.Windows.Forms.StatusStrip statusStrip1;
		private System.Windows.Forms.ToolStripStatusLabel versionStatusLabel;
		private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel2;
		private System.Windows.Forms.ToolStripStatusLabel onlineSupportStatusLabel;
		private System.Windows.Forms.ToolStripMenuItem aktualisierenToolStripMenuItem;
		private System.Windows.Forms.ToolStripStatusLabel settingsToolStripStatusLabel;
		private System.Windows.Forms.ToolStripMenuItem neuVerbindenToolStripMenuItem;
		private System.Windows.Forms.ContextMenuStrip shortcutsContextMenu;
		private System.Windows.Forms.ToolStripMenuItem alsAdministratorAusführenToolStripMenuItem;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;

		/// <summary>
		/// Builds the controls and wires the events. RefreshInstances depends on menuInstances
		/// ending with exactly five fixed items, and the menu code depends on the separator order
		/// in menuShell. The timer interval is 250 ms.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Windows.Forms.ColumnHeader colShortCutName;
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ClientWindow));
			this.lblInstance = new System.Windows.Forms.LinkLabel();
			this.imglst = new System.Windows.Forms.ImageList(this.components);
			this.menuInstances = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.mnuSep1 = new System.Windows.Forms.ToolStripSeparator();
			this.mnuConnect = new System.Windows.Forms.ToolStripMenuItem();
			this.neuVerbindenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuDisconnect = new System.Windows.Forms.ToolStripMenuItem();
			this.aktualisierenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.notify = new System.Windows.Forms.NotifyIcon(this.components);
			this.menuShell = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.mnuUpdate = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuSepStartInst = new System.Windows.Forms.ToolStripSeparator();
			this.mnuSepInst = new System.Windows.Forms.ToolStripSeparator();
			this.mnuSepShortCuts = new System.Windows.Forms.ToolStripSeparator();
			this.mnuLogClient = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuLogUpdate = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuSepLogs = new System.Windows.Forms.ToolStripSeparator();
			this.mnuQuit = new System.Windows.Forms.ToolStripMenuItem();
			this.panProgress = new System.Windows.Forms.Panel();
			this.barProgress = new System.Windows.Forms.ProgressBar();
			this.lblProgressText = new System.Windows.Forms.Label();
			this.timer = new System.Windows.Forms.Timer(this.components);
			this.panShortCuts = new System.Windows.Forms.Panel();
			this.shortcutListView = new ZENVEVO.Controls.ListViewExtended();
			this.panException = new System.Windows.Forms.Panel();
			this.lblInnerException = new System.Windows.Forms.Label();
			this.lblExceptionText = new System.Windows.Forms.LinkLabel();
			this.imgError = new System.Windows.Forms.PictureBox();
			this.lblInstanceSubTitle = new System.Windows.Forms.Label();
			this.statusStrip1 = new System.Windows.Forms.StatusStrip();
			this.versionStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
			this.toolStripStatusLabel2 = new System.Windows.Forms.ToolStripStatusLabel();
			this.settingsToolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
			this.onlineSupportStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
			this.shortcutsContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.alsAdministratorAusführenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
			colShortCutName = new System.Windows.Forms.ColumnHeader();
			System.Windows.Forms.ColumnHeader colShortCutDescription = new System.Windows.Forms.ColumnHeader();
			this.menuInstances.SuspendLayout();
			this.menuShell.SuspendLayout();
			this.panProgress.SuspendLayout();
			this.panShortCuts.SuspendLayout();
			this.panException.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.imgError)).BeginInit();
			this.statusStrip1.SuspendLayout();
			this.shortcutsContextMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// colShortCutName
			// 
			resources.ApplyResources(colShortCutName, "colShortCutName");
			// 
			// colShortCutDescription
			// 
			resources.ApplyResources(colShortCutDescription, "colShortCutDescription");
			// 
			// lblInstance
			// 
			this.lblInstance.ActiveLinkColor = System.Drawing.Color.White;
			this.lblInstance.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.lblInstance, "lblInstance");
			this.lblInstance.ForeColor = System.Drawing.Color.White;
			this.lblInstance.LinkColor = System.Drawing.Color.White;
			this.lblInstance.Name = "lblInstance";
			this.lblInstance.TabStop = true;
			this.lblInstance.VisitedLinkColor = System.Drawing.Color.White;
			this.lblInstance.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lblInstance_LinkClicked);
			// 
			// imglst
			// 
			this.imglst.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			resources.ApplyResources(this.imglst, "imglst");
			this.imglst.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// menuInstances
			// 
			this.menuInstances.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.mnuSep1,
				this.mnuConnect,
				this.neuVerbindenToolStripMenuItem,
				this.mnuDisconnect,
				this.aktualisierenToolStripMenuItem});
			this.menuInstances.Name = "menuInstances";
			resources.ApplyResources(this.menuInstances, "menuInstances");
			this.menuInstances.Opening += new System.ComponentModel.CancelEventHandler(this.menuInstances_Opening);
			// 
			// mnuSep1
			// 
			this.mnuSep1.Name = "mnuSep1";
			resources.ApplyResources(this.mnuSep1, "mnuSep1");
			// 
			// mnuConnect
			// 
			this.mnuConnect.Name = "mnuConnect";
			resources.ApplyResources(this.mnuConnect, "mnuConnect");
			this.mnuConnect.Click += new System.EventHandler(this.CommandExec);
			// 
			// neuVerbindenToolStripMenuItem
			// 
			this.neuVerbindenToolStripMenuItem.Name = "neuVerbindenToolStripMenuItem";
			resources.ApplyResources(this.neuVerbindenToolStripMenuItem, "neuVerbindenToolStripMenuItem");
			this.neuVerbindenToolStripMenuItem.Click += new System.EventHandler(this.CommandExec);
			// 
			// mnuDisconnect
			// 
			this.mnuDisconnect.Name = "mnuDisconnect";
			resources.ApplyResources(this.mnuDisconnect, "mnuDisconnect");
			this.mnuDisconnect.Click += new System.EventHandler(this.CommandExec);
			// 
			// aktualisierenToolStripMenuItem
			// 
			this.aktualisierenToolStripMenuItem.Name = "aktualisierenToolStripMenuItem";
			resources.ApplyResources(this.aktualisierenToolStripMenuItem, "aktualisierenToolStripMenuItem");
			this.aktualisierenToolStripMenuItem.Click += new System.EventHandler(this.CommandExec);
			// 
			// notify
			// 
			this.notify.ContextMenuStrip = this.menuShell;
			resources.ApplyResources(this.notify, "notify");
			this.notify.DoubleClick += new System.EventHandler(this.notify_DoubleClick);
			this.notify.MouseClick += new System.Windows.Forms.MouseEventHandler(this.notify_MouseClick);
			// 
			// menuShell
			// 
			this.menuShell.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.mnuUpdate,
				this.mnuSepStartInst,
				this.mnuSepInst,
				this.mnuSepShortCuts,
				this.mnuLogClient,
				this.mnuLogUpdate,
				this.mnuSepLogs,
				this.mnuQuit});
			this.menuShell.Name = "menuShell";
			resources.ApplyResources(this.menuShell, "menuShell");
			this.menuShell.Opening += new System.ComponentModel.CancelEventHandler(this.menuShell_Opening);
			// 
			// mnuUpdate
			// 
			this.mnuUpdate.Name = "mnuUpdate";
			resources.ApplyResources(this.mnuUpdate, "mnuUpdate");
			this.mnuUpdate.Click += new System.EventHandler(this.CommandExec);
			// 
			// mnuSepStartInst
			// 
			this.mnuSepStartInst.Name = "mnuSepStartInst";
			resources.ApplyResources(this.mnuSepStartInst, "mnuSepStartInst");
			// 
			// mnuSepInst
			// 
			this.mnuSepInst.Name = "mnuSepInst";
			resources.ApplyResources(this.mnuSepInst, "mnuSepInst");
			// 
			// mnuSepShortCuts
			// 
			this.mnuSepShortCuts.Name = "mnuSepShortCuts";
			resources.ApplyResources(this.mnuSepShortCuts, "mnuSepShortCuts");
			// 
			// mnuLogClient
			// 
			this.mnuLogClient.Name = "mnuLogClient";
			resources.ApplyResources(this.mnuLogClient, "mnuLogClient");
			this.mnuLogClient.Click += new System.EventHandler(this.CommandExec);
			// 
			// mnuLogUpdate
			// 
			this.mnuLogUpdate.Name = "mnuLogUpdate";
			resources.ApplyResources(this.mnuLogUpdate, "mnuLogUpdate");
			this.mnuLogUpdate.Click += new System.EventHandler(this.CommandExec);
			// 
			// mnuSepLogs
			// 
			this.mnuSepLogs.Name = "mnuSepLogs";
			resources.ApplyResources(this.mnuSepLogs, "mnuSepLogs");
			// 
			// mnuQuit
			// 
			this.mnuQuit.Name = "mnuQuit";
			resources.ApplyResources(this.mnuQuit, "mnuQuit");
			this.mnuQuit.Click += new System.EventHandler(this.CommandExec);
			// 
			// panProgress
			// 
			resources.ApplyResources(this.panProgress, "panProgress");
			this.panProgress.BackColor = System.Drawing.Color.Transparent;
			this.panProgress.Controls.Add(this.barProgress);
			this.panProgress.Controls.Add(this.lblProgressText);
			this.panProgress.Name = "panProgress";
			// 
			// barProgress
			// 
			resources.ApplyResources(this.barProgress, "barProgress");
			this.barProgress.Name = "barProgress";
			// 
			// lblProgressText
			// 
			resources.ApplyResources(this.lblProgressText, "lblProgressText");
			this.lblProgressText.Name = "lblProgressText";
			// 
			// timer
			// 
			this.timer.Interval = 250;
			this.timer.Tick += new System.EventHandler(this.timer_Tick);
			// 
			// panShortCuts
			// 
			this.panShortCuts.BackColor = System.Drawing.Color.Transparent;
			this.panShortCuts.Controls.Add(this.shortcutListView);
			this.panShortCuts.Controls.Add(this.panException);
			resources.ApplyResources(this.panShortCuts, "panShortCuts");
			this.panShortCuts.Name = "panShortCuts";
			// 
			// shortcutListView
			// 
			this.shortcutListView.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.shortcutListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				colShortCutName,
				colShortCutDescription});
			resources.ApplyResources(this.shortcutListView, "shortcutListView");
			this.shortcutListView.DoubleBuffered = true;
			this.shortcutListView.FullSizeColumnIndex = 0;
			this.shortcutListView.LargeImageList = this.imglst;
			this.shortcutListView.SmallImageList = this.imglst; // Mono's ListViewItem.ImageList gives this one in tile view
			this.shortcutListView.MultiSelect = false;
			this.shortcutListView.Name = "shortcutListView";
			this.shortcutListView.OwnerDraw = true;
			this.shortcutListView.ShowItemToolTips = true;
			this.shortcutListView.TileSize = new System.Drawing.Size(624, 42);
			this.shortcutListView.UseCompatibleStateImageBehavior = false;
			this.shortcutListView.View = System.Windows.Forms.View.Tile;
			this.shortcutListView.DrawItem += new System.Windows.Forms.DrawListViewItemEventHandler(this.shortcutListView_DrawItem);
			this.shortcutListView.ItemActivate += new System.EventHandler(this.lstShortCuts_ItemActivate);
			this.shortcutListView.KeyUp += new System.Windows.Forms.KeyEventHandler(this.ClientWindow_KeyUp);
			this.shortcutListView.MouseClick += new System.Windows.Forms.MouseEventHandler(this.shortcutListView_MouseClick);
			// 
			// panException
			// 
			resources.ApplyResources(this.panException, "panException");
			this.panException.Controls.Add(this.lblInnerException);
			this.panException.Controls.Add(this.lblExceptionText);
			this.panException.Controls.Add(this.imgError);
			this.panException.Name = "panException";
			// 
			// lblInnerException
			// 
			resources.ApplyResources(this.lblInnerException, "lblInnerException");
			this.lblInnerException.AutoEllipsis = true;
			this.lblInnerException.Name = "lblInnerException";
			// 
			// lblExceptionText
			// 
			resources.ApplyResources(this.lblExceptionText, "lblExceptionText");
			this.lblExceptionText.AutoEllipsis = true;
			this.lblExceptionText.Name = "lblExceptionText";
			this.lblExceptionText.TabStop = true;
			this.lblExceptionText.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lblExceptionText_LinkClicked);
			// 
			// imgError
			// 
			resources.ApplyResources(this.imgError, "imgError");
			this.imgError.Name = "imgError";
			this.imgError.TabStop = false;
			// 
			// lblInstanceSubTitle
			// 
			this.lblInstanceSubTitle.BackColor = System.Drawing.Color.Transparent;
			this.lblInstanceSubTitle.ForeColor = System.Drawing.Color.White;
			resources.ApplyResources(this.lblInstanceSubTitle, "lblInstanceSubTitle");
			this.lblInstanceSubTitle.Name = "lblInstanceSubTitle";
			// 
			// statusStrip1
			// 
			this.statusStrip1.BackColor = System.Drawing.SystemColors.ScrollBar;
			this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.versionStatusLabel,
				this.toolStripStatusLabel2,
				this.settingsToolStripStatusLabel,
				this.onlineSupportStatusLabel});
			resources.ApplyResources(this.statusStrip1, "statusStrip1");
			this.statusStrip1.Name = "statusStrip1";
			// 
			// versionStatusLabel
			// 
			this.versionStatusLabel.BackColor = System.Drawing.Color.Transparent;
			this.versionStatusLabel.Name = "versionStatusLabel";
			resources.ApplyResources(this.versionStatusLabel, "versionStatusLabel");
			// 
			// toolStripStatusLabel2
			// 
			this.toolStripStatusLabel2.BackColor = System.Drawing.Color.Transparent;
			this.toolStripStatusLabel2.Name = "toolStripStatusLabel2";
			resources.ApplyResources(this.toolStripStatusLabel2, "toolStripStatusLabel2");
			this.toolStripStatusLabel2.Spring = true;
			// 
			// settingsToolStripStatusLabel
			// 
			this.settingsToolStripStatusLabel.BackColor = System.Drawing.Color.Transparent;
			this.settingsToolStripStatusLabel.IsLink = true;
			this.settingsToolStripStatusLabel.Name = "settingsToolStripStatusLabel";
			resources.ApplyResources(this.settingsToolStripStatusLabel, "settingsToolStripStatusLabel");
			this.settingsToolStripStatusLabel.Click += new System.EventHandler(this.settingsToolStripStatusLabel_Click);
			// 
			// onlineSupportStatusLabel
			// 
			this.onlineSupportStatusLabel.BackColor = System.Drawing.Color.Transparent;
			this.onlineSupportStatusLabel.IsLink = true;
			this.onlineSupportStatusLabel.Name = "onlineSupportStatusLabel";
			resources.ApplyResources(this.onlineSupportStatusLabel, "onlineSupportStatusLabel");
			this.onlineSupportStatusLabel.Click += new System.EventHandler(this.onlineSupportStatusLabel_Click);
			// 
			// shortcutsContextMenu
			// 
			this.shortcutsContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.alsAdministratorAusführenToolStripMenuItem});
			this.shortcutsContextMenu.Name = "contextMenuStrip1";
			resources.ApplyResources(this.shortcutsContextMenu, "shortcutsContextMenu");
			// 
			// alsAdministratorAusführenToolStripMenuItem
			// 
			this.alsAdministratorAusführenToolStripMenuItem.Name = "alsAdministratorAusführenToolStripMenuItem";
			resources.ApplyResources(this.alsAdministratorAusführenToolStripMenuItem, "alsAdministratorAusführenToolStripMenuItem");
			this.alsAdministratorAusführenToolStripMenuItem.Click += new System.EventHandler(this.alsAdministratorAusführenToolStripMenuItem_Click);
			// 
			// contextMenuStrip1
			// 
			this.contextMenuStrip1.Name = "contextMenuStrip1";
			resources.ApplyResources(this.contextMenuStrip1, "contextMenuStrip1");
			// 
			// ClientWindow
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Controls.Add(this.statusStrip1);
			this.Controls.Add(this.lblInstanceSubTitle);
			this.Controls.Add(this.panProgress);
			this.Controls.Add(this.lblInstance);
			this.Controls.Add(this.panShortCuts);
			this.DoubleBuffered = true;
			this.MaximizeBox = false;
			this.Name = "ClientWindow";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ClientWindow_FormClosing);
			this.ClientSizeChanged += new System.EventHandler(this.ClientWindow_ClientSizeChanged);
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.ClientWindow_KeyUp);
			this.menuInstances.ResumeLayout(false);
			this.menuShell.ResumeLayout(false);
			this.panProgress.ResumeLayout(false);
			this.panShortCuts.ResumeLayout(false);
			this.panException.ResumeLayout(false);
			this.panException.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.imgError)).EndInit();
			this.statusStrip1.ResumeLayout(false);
			this.statusStrip1.PerformLayout();
			this.shortcutsContextMenu.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
