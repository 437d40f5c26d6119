/*
 * Shows the commands of one selected instance as an owner-drawn, grouped and indented list with a
 * clickable action column, and lets the user switch, connect or disconnect instances. The
 * constructor with states builds the instance menu through RefreshInstanceList. It then fills the
 * list through SelectInstance and the recursive AddItems. The draw and mouse handlers share
 * GetActionAtPoint to hit-test the action cell. Most follow-up work is done by queuing a new
 * OverviewCommand on CommandLoop and closing the window (Restart). CurrentState and the drawing
 * resources are created in the constructor and released in Dispose through DisposingTrue.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using RaldaRix.Admin.Commands;
using RaldaRix.Admin.Commands.Configuration;
using RaldaRix.Admin.Instance;
using RaldaRix.Admin.Properties;
using RaldaRix.Admin.UI;
using RaldaRix.Core;
using RaldaRix.Core.Ctrls;
using ZENVEVO.Controls;
using PU.Utils.OnlineSupport;

namespace RaldaRix.Admin.Overview
{
	public class OverviewWindow : Form
	{
		private IContainer components;
		private System.Windows.Forms.ColumnHeader colStatus;
		private LinkLabel instanceLinkLabel;
		private ListViewExtended shortcutListView;
		private ColumnHeader colAction;
		private System.Windows.Forms.ToolStripSeparator mnuExpertGroup;
		private TwContextMenuStrip menuInstance;
		private System.Windows.Forms.ToolStripMenuItem mnuConnect;
		private System.Windows.Forms.ToolStripMenuItem mnuDisconnect;
		private ToolTip ttListView;
		private TwLabel lblInstance;
		private StatusStrip statusStrip1;
		private ToolStripStatusLabel infoToolStripStatusLabel;
		private ToolStripStatusLabel settingsToolStripStatusLabel;
		private ToolStripStatusLabel exitToolStripStatusLabel;
		private ToolStripStatusLabel logToolStripStatusLabel;
		private ToolStripStatusLabel toolStripStatusLabel1;
		private ToolStripDropDownButton helpToolStripStatusLabel;
		private ToolStripMenuItem hilfeToolStripMenuItem;
		private ToolStripMenuItem onlineSupportToolStripMenuItem1;
		private ImageList imageList1;

		/// <summary>
		/// Sets every drawing resource to null first, so DisposingTrue also works when only this
		/// constructor ran. CommandClickedIndex -1 means no row is marked.
		/// </summary>
		public OverviewWindow()
		{
			// preset properties       
			this.Icon = Resources.icoApp;

			InstanceStates = null;
			CurrentState = null;

			ActionFont = null;

			CommandBrush = null;
			CommandHotBrush = null;
			TextFormat = null;
			ActionFormat = null;

			CommandClickedIndex = -1;

			// init the controls
			InitializeComponent();
			// Must follow InitializeComponent, because the list view exists only after it.
			this.shortcutListView.Width = ClientSize.Width;
		} // ctro

		/// <summary>
		/// states must not be null, since its Length is read and RefreshInstanceList iterates it. A
		/// null selectDataSource picks the first state, and an unknown name also falls back to the
		/// first state inside SelectInstance(string).
		/// </summary>
		public OverviewWindow(InstanceState[] states, string selectDataSource)
			: this()
		{
			// set the version
			object[] infos = GetType().Assembly.GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
			if (infos.Length != 0)
				infoToolStripStatusLabel.Text = String.Format("Version {0}", ((AssemblyFileVersionAttribute)infos[0]).Version);
			else
				infoToolStripStatusLabel.Text = "Info";

			// set the last position
			Wizard.SetLastLocation(this);

			// set Text / close button
			if (Global.IsExpertMode)
				this.Text = "lanvotro - Expertenmodus";
			else
				this.Text = "lanvotro - Administrator";

			// Format für TextCmd
			TextFormat = new StringFormat(StringFormat.GenericTypographic);
			// Used for the command text in column 0: left-aligned, vertically centred, one line,
			// cut with an ellipsis, and '&' is not treated as a hotkey marker.
			TextFormat.Alignment = StringAlignment.Near;
			TextFormat.LineAlignment = StringAlignment.Center;
			TextFormat.FormatFlags = StringFormatFlags.NoWrap;
			TextFormat.Trimming = StringTrimming.EllipsisCharacter;
			TextFormat.HotkeyPrefix = HotkeyPrefix.None;

			// Format für ActionCmd
			ActionFormat = new StringFormat(StringFormat.GenericTypographic);
			// Right-aligned like colAction, so the drawn action title sits at the right edge of
			// its cell.
			ActionFormat.Alignment = StringAlignment.Far;
			ActionFormat.LineAlignment = StringAlignment.Center;
			ActionFormat.FormatFlags = StringFormatFlags.NoWrap;
			ActionFormat.Trimming = StringTrimming.EllipsisCharacter;
			ActionFormat.HotkeyPrefix = HotkeyPrefix.None;

			// Farbe für Action
			CommandBrush = new SolidBrush(Color.DarkBlue);
			// Both brushes have the same colour, so a hot action differs from a normal one only by
			// the underlined ActionFont.
			CommandHotBrush = new SolidBrush(Color.DarkBlue);

			// ... und Zelle Action
			ActionFont = new Font(shortcutListView.Font, FontStyle.Underline);

			// set the instances
			this.InstanceStates = states;

			// Has to run after InstanceStates is assigned, because it iterates that array.
			RefreshInstanceList();

			// wähle die Standardinstance aus
			if (states.Length > 0)
			{
				if (selectDataSource == null)
					SelectInstance(states[0]);
				else
					SelectInstance(selectDataSource);
			}
			else
			{
				// With no states CurrentState stays null. mnuDisconnect_Click and Restart check
				// for that case.
				instanceLinkLabel.Text = "Mit keiner Installation verbunden";
				this.lblInstance.Text = "";
				mnuDisconnect.Visible = false;
			}
		} // ctor

		#region -- Properties ---------------------------------------------------------------

		private InstanceState[] InstanceStates { get; set; }
		private InstanceState CurrentState { get; set; }

		private Font ActionFont { get; set; }

		private Brush CommandBrush { get; set; }
		private Brush CommandHotBrush { get; set; }
		private StringFormat TextFormat { get; set; }
		private StringFormat ActionFormat { get; set; }

		#endregion

		/// <summary>
		/// Releases the GDI objects created in the constructor. Setting each to null makes a second
		/// call do nothing.
		/// </summary>
		private void DisposingTrue()
		{
			if (TextFormat != null)
			{
				TextFormat.Dispose();
				TextFormat = null;
			}
			if (ActionFormat != null)
			{
				ActionFormat.Dispose();
				ActionFormat = null;
			}

			if (CommandHotBrush != null)
			{
				CommandHotBrush.Dispose();
				CommandHotBrush = null;
			}
			if (CommandBrush != null)
			{
				CommandBrush.Dispose();
				CommandBrush = null;
			}
			if (ActionFont != null)
			{
				ActionFont.Dispose();
				ActionFont = null;
			}
		} // proc DisposingTrue

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);

			// deactivate the log
			LogHookWindow.DeactivateLog(this);
		} // proc OnShown

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
		} // proc OnClosed

		/// <summary>
		/// Saves position and size for the next start. The size is stored as a Point of width and
		/// height.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			// merke die Einstellungen
			Wizard.Location = Location;
			Wizard.Dimension = new Point(Size.Width, Size.Height);

			base.OnClosing(e);
		} // proc OnClosing

		/// <summary>
		/// The left banner is stretched over the whole client width, and the right banner is drawn
		/// on top of it at its natural size against the right edge. For example, a 200 px banner at
		/// client width 624 starts at x 424.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			Graphics graph = e.Graphics;
			int iStartX = ClientSize.Width - ZENVEVO.Controls.Properties.Resources.banner.Width;

			// Banner
			graph.DrawImage(ZENVEVO.Controls.Properties.Resources.banner_left, 0, 0, ClientSize.Width, ZENVEVO.Controls.Properties.Resources.banner_left.Height);
			graph.DrawImage(ZENVEVO.Controls.Properties.Resources.banner, iStartX, 0, ZENVEVO.Controls.Properties.Resources.banner.Width, ZENVEVO.Controls.Properties.Resources.banner.Height);
		} // proc OnPaint 

		/// <summary>
		/// KeyPreview is on, so these keys reach the form even when a child control has focus. F5
		/// always restarts the overview, and with Ctrl+Alt held it first toggles expert mode. Extra
		/// Shift does not stop the toggle, because only the Ctrl and Alt bits are compared.
		/// </summary>
		protected override void OnKeyUp(KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.F1: // hilfe
					ShowHelp();
					break;
				case Keys.F5: // aktualisieren
					if ((e.Modifiers & (Keys.Control | Keys.Alt)) == (Keys.Control | Keys.Alt))
						Global.IsExpertMode = !Global.IsExpertMode;
					Restart();
					break;
				default:
					base.OnKeyUp(e);
					break;
			}
		} // proc OnKeyUp

		/// <summary>
		/// Enter or Space on a link label reuses the click path with null event args, which
		/// CommandExec never reads. On the list the focused row's action runs. The key is passed on
		/// to the base class in every case.
		/// </summary>
		protected override bool ProcessDialogKey(Keys keyData)
		{
			if (keyData == Keys.Enter || keyData == Keys.Space)
			{
				if (ActiveControl is LinkLabel) // Cmd wurde geklickt
					CommandExecLink(ActiveControl, null);
				else if (ActiveControl is TwListView) // list view command was clicked
				{
					if (shortcutListView.FocusedItem != null && shortcutListView.FocusedItem.Tag != null)
					{
						CommandView command = shortcutListView.FocusedItem.Tag as CommandView;
						if (command != null && command.Action != null)
							DoAction(command.Action);
					}
				} // if
			}

			return base.ProcessDialogKey(keyData);
		} // func ProcessDialogKey

		#region -- RefreshInstanceList, SelectInstance - see Instance Menu ------------------

		/// <summary>
		/// Inserts one menu item per state at the top of the instance menu, ahead of the separator
		/// and the connect/disconnect entries. Each item's Tag holds its state, which the click
		/// handler casts back to select it.
		/// </summary>
		private void RefreshInstanceList()
		{
			int iCount = 0;
			bool bLocalInstalled = false;

			foreach (InstanceState state in InstanceStates)
			{
				string text = state.Title;
				ToolStripMenuItem item = new ToolStripMenuItem(text, null, (sender, e) =>
				{
					SelectInstance((InstanceState)((ToolStripItem)sender).Tag);
				});
				item.Tag = state;

				this.menuInstance.Items.Insert(iCount++, item);
				bLocalInstalled |= state.IsLocal;
			} // foreach Instance

			// stelle sicher, dass die Trennung angezeigt wird
			this.mnuExpertGroup.Visible = iCount > 0;

			// hide the underline
			if (!Global.IsExpertMode && iCount <= 1)
			{
				if (bLocalInstalled)
					instanceLinkLabel.LinkArea = new LinkArea(0, 0);
			}
		} // proc RefreshInstanceList

		/// <summary>
		/// Selektiert eine Instance
		/// </summary>
		/// <param name="dataSource"></param>
		private void SelectInstance(string dataSource)
		{
			// Matches the data source case-insensitively. If nothing matches, the first state is
			// chosen, so InstanceStates must not be empty here.
			InstanceState state = Array.Find(InstanceStates, oCur => String.Compare(oCur.DataSource, dataSource, true) == 0);

			// Wurde die Instanz geladen?
			if (state == null)
				SelectInstance(InstanceStates[0]);
			else
				SelectInstance(state);
		} // proc SelectInstance

		/// <summary>
		/// Select an instance, shows the hotkeys of the current instance.
		/// </summary>
		/// <param name="state"></param>
		private void SelectInstance(InstanceState state)
		{
			// Compares by reference. On the first call CurrentState is null, so any state is
			// applied.
			if (state == this.CurrentState) // nothing to update
				return;

			// BeginUpdate/EndUpdate keep the list from repainting while all rows are removed and
			// rebuilt.
			this.shortcutListView.BeginUpdate();

			CurrentState = state;
			mnuDisconnect.Visible = !state.IsStandard;

			instanceLinkLabel.Text = state.Title;
			this.lblInstance.Text = state.SubTitle;
			ttListView.SetToolTip(lblInstance, state.SubTitle); // add tooltip too for lengthy subtitle

			// Starting indent at -1 makes top-level commands indent 0, because AddItems increments
			// it first.
			shortcutListView.Items.Clear();
			int indent = -1;
			AddItems(state, null, indent);
			this.shortcutListView.SetGroupState(ListViewGroupState.Collapsible);

			this.shortcutListView.EndUpdate();
			// Column widths are recomputed after the rows exist, so the free-space column fills
			// the remaining width.
			this.shortcutListView.ResizeFreeSpaceFillingColumns();
		} // proc SelectInstance

		// recursive adition of listviewitems
		void AddItems(InstanceState state, CommandView parentCommand, int indent)
		{
			// Adds rows depth-first. Each command is followed directly by its children, so the
			// flat list reads as a tree: top level indent 0, children 1, grandchildren 2. Commands
			// whose Parent is null form the top level. The query scans the whole state once for
			// each parent.
			indent++;
			IEnumerable<CommandView> commands = from cv in state where cv.Parent == parentCommand select cv;
			foreach (CommandView command in commands)
			{
				var item = new ListViewItem();

				// A group is created the first time its name appears, using the name as both key
				// and header. A command whose group has an empty name stays ungrouped.
				// command.Group must not be null.
				if (!String.IsNullOrEmpty(command.Group.Name))
				{
					if (this.shortcutListView.Groups[command.Group.Name] == null)
						this.shortcutListView.Groups.Add(command.Group.Name, command.Group.Name);
					item.Group = this.shortcutListView.Groups[command.Group.Name];
				}

				item.Text = command.Text;
				item.Tag = command;

				// add tool tip
				string text = command.Text;
				// A second subitem is added to every row, empty when there is no action.
				// GetActionAtPoint, lvw_MouseMove, SetCmdClicked and ActionTextBounds all index
				// SubItems[1].
				if (command.Action == null)
					item.SubItems.Add("");
				else
				{
					var action = command.Action.Title;
					ListViewItem.ListViewSubItem subItem = item.SubItems.Add(action);
					subItem.Font = ActionFont;
				}
				// The tooltip repeats the full command text, which column 0 may cut with an
				// ellipsis.
				item.ToolTipText = text;
				item.IndentCount = indent;
				shortcutListView.Items.Add(item);

				AddItems(state, command, indent);
			}
		} // proc AddItems

		#endregion

		#region -- Connect / Disconnect -----------------------------------------------------

		/// <summary>
		/// Such die Instanz in der Liste. Falls die Instanz gefunden wurde wird diese aktiv geschaltet und 
		/// true geliefert.
		/// </summary>
		/// <param name="dataSource"></param>
		/// <returns></returns>
		private bool InstanceLoaded(string dataSource)
		{
			// Normalizes the name before the case-insensitive compare. The first match is selected
			// and ends the search.
			dataSource = ServerInstance.NormalizeDataSource(dataSource);

			foreach (InstanceState state in InstanceStates)
			{
				if (String.Compare(dataSource, state.DataSource, true) == 0)
				{
					SelectInstance(state);
					return true;
				}
			}
			return false;
		} // func InstanceLoaded

		/// <summary>
		/// Verbindet oder, falls schon geladen, aktiviert eine vorhande Instanz.
		/// </summary>
		/// <param name="dataSource">Name der Datenquelle</param>
		private void ConnectToDataSource(string dataSource)
		{
			// suche die Instanz
			if (InstanceLoaded(dataSource))
			{
				// A data source that is already loaded is only selected, and the user is told so.
				// Any other name restarts the overview with it as the only instance argument.
				PUMessageBox.ShowMessage(this, String.Format(Resources.ConnectionExists, dataSource));
			}
			else
			{
				string[] args = { dataSource };
				Restart(args);
			}
		} // proc ConnectToDataSource

		/// <summary>
		/// Verbinden mit einer Instanz
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void mnuConnect_Click(object sender, EventArgs e)
		{
			// The input dialog fills dataSource by ref. Connecting happens only when Input returns
			// true.
			string dataSource = "";
			if (StdDias.Input(Resources.InputDataSource, Resources.DataSource, 0, ref dataSource))
				ConnectToDataSource(dataSource);
		} // proc mnuConnect_Click

		/// <summary>
		/// Trennt die selektierte Instanz
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void mnuDisconnect_Click(object sender, EventArgs e)
		{
			// Does nothing without a current state or for the standard instance. A local instance
			// loses its LocInst section. A remote one loses its section keyed by the data source
			// with '\' replaced by '$', so "srv\inst" becomes "srv$inst@RemoteInst". The restart
			// then passes no instance argument.
			if (CurrentState == null) return;

			// datenquelle trennen
			String dataSource = CurrentState.DataSource;
			if (CurrentState.IsStandard)
				return;
			else if (PUMessageBox.ShowAsk(this, String.Format("Datenquelle '{0}' trennen?", dataSource)) == DialogResult.Yes)
			{
				if (CurrentState.IsLocal)
					RemoveLocalConnection(dataSource);
				else
					AppEnv.Data.Sections[dataSource.Replace('\\', '$') + "@RemoteInst"].Clear();

				Restart(null);
			}
		} // proc mnuDisconnect_Click

		public static void RemoveLocalConnection(string dataSource)
		{
			string machine, instanceName;
			// Only the instance part of the split name forms the section key, so "srv\inst" clears
			// "inst@LocInst".
			ServerInstance.SplitDataSourceName(dataSource, out machine, out instanceName);

			AppEnv.Data.Sections[instanceName + "@LocInst"].Clear();
		}

		#endregion

		#region -- MouseEVents ------------------------------------------------------------

		/// <summary>
		/// Column 0 puts the icon 16 px in, plus 16 px per indent level: indent 2 draws it at
		/// Left+48, centred vertically in the row. When an icon exists, the text rectangle moves 19
		/// px to the right of it. Other columns draw the action title right-aligned, 16 px short of
		/// the cell's right edge. The title is underlined with the hot brush while the mouse is
		/// over this row's action cell. Rows without an action draw nothing there, and Tag is
		/// assumed to hold a CommandView, as AddItems sets it.
		/// </summary>
		private void lvw_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
		{
			Graphics graph = e.Graphics;

			if (e.ColumnIndex == 0)
			{
				var command = e.Item.Tag as CommandView;

				var boundsIcon = new Rectangle(e.Bounds.Left + 16 + e.Item.IndentCount * 16, e.Bounds.Top, 16, 16);

				if (command.Image != null)
				{
					// Icon
					graph.DrawImage(command.Image, boundsIcon.Left, e.Bounds.Top + (e.Bounds.Bottom - e.Bounds.Top - 16) / 2, 16, 16);

					boundsIcon = new Rectangle(boundsIcon.Left + 16 + 3, boundsIcon.Top, e.Header.Width - boundsIcon.Left, e.Bounds.Height);
				}

				// Text
				using (var brush = new SolidBrush(command.ForeColor))
					graph.DrawString(command.Text, shortcutListView.Font, brush, boundsIcon, TextFormat);
			}
			else // action
			{
				var command = e.Item.Tag as CommandView;

				var boundsAction = new Rectangle(e.Bounds.Left, e.Bounds.Top, e.Bounds.Width - 16, e.Bounds.Height);

				if (command.Action != null)
				{
					// Unterstreichung
					if (command.Action.Equals(GetActionAtPoint(this.shortcutListView.PointToClient(Control.MousePosition))))
						graph.DrawString(e.SubItem.Text, ActionFont, CommandHotBrush, boundsAction, ActionFormat);
					else
						graph.DrawString(e.SubItem.Text, shortcutListView.Font, CommandBrush, boundsAction, ActionFormat);
				}
			}
		} // event lvw_DrawSubItem

		/// <summary>
		/// Any mouse button releasing over an action cell runs that action. Anywhere else
		/// GetActionAtPoint yields null, which DoAction ignores.
		/// </summary>
		private void lvw_MouseUp(object sender, MouseEventArgs e)
		{
			DoAction(GetActionAtPoint(e.Location));
		} // proc lvw_MouseUp 

		/// <summary>
		/// Shows the hand cursor only while the pointer is over the action cell of a row that has
		/// an action, and the default cursor otherwise.
		/// </summary>
		private void lvw_MouseMove(object sender, MouseEventArgs e)
		{
			var item = shortcutListView.GetItemAt(e.X, e.Y);
			if (item != null)
			{
				var cmdView = item.Tag as CommandView;
				if (cmdView.Action != null)
				{
					ListViewItem.ListViewSubItem subitem = item.GetSubItemAt(e.X, e.Y);
					if (item.SubItems[1].Equals(subitem))
					{
						Cursor = Cursors.Hand;
						return;
					}
				}
			}
			Cursor = Cursors.Default;
		} // event lvw_MouseMove

		#endregion

		#region -- Commands -----------------------------------------------------------------

		/// <summary>
		/// Row index of the marked action, or -1 for none. SetCmdClicked invalidates the new and
		/// the old action cells so both repaint. Any index it receives must be valid for the
		/// current Items.
		/// </summary>
		private int CommandClickedIndex { get; set; }

		private void SetCmdClicked(int iNewCmdClicked)
		{
			if (iNewCmdClicked != CommandClickedIndex)
			{
				int iOldIndex = CommandClickedIndex;
				CommandClickedIndex = iNewCmdClicked;

				if (CommandClickedIndex != -1)
					shortcutListView.Invalidate(shortcutListView.Items[CommandClickedIndex].SubItems[1].Bounds);

				if (iOldIndex != -1)
					shortcutListView.Invalidate(shortcutListView.Items[iOldIndex].SubItems[1].Bounds);
			}
		} // proc SetCmdClicked

		/// <summary>
		/// point is in list-view client coordinates. An action is returned only when the point lies
		/// inside the row's second cell, so clicks on the command text return null.
		/// </summary>
		private IAction GetActionAtPoint(Point point)
		{
			// liegt das Ereignis in einer Zeile
			ListViewItem item = shortcutListView.GetItemAt(point.X, point.Y);
			if (item == null)
				return null;

			// ist die Zeile eine Zeile mit Command, Command ist immer der 1. Eintrag!
			if (item.Tag == null)
				return null;
			CommandView oCmd = item.Tag as CommandView;
			if (oCmd == null)
				return null;

			// prüfe ob die Einschränkung auf Command funktioniert
			if (item.SubItems[1].Bounds.Contains(point))
				return oCmd.Action;

			return null;
		} // func GetActionAtPoint

		/// <summary>
		/// Measures the action title with ActionFont, wrapped to the cell width, and pads it. For a
		/// 20 px cell with 13 px text, top becomes r.Top+2 and the height 17. oCmd.Action must not
		/// be null.
		/// </summary>
		private Rectangle ActionTextBounds(ListViewItem lvi, CommandView oCmd)
		{
			Rectangle r = lvi.SubItems[1].Bounds;

			// messe die Größe des zu unterstreichenden Textes
			Size szText;
			using (Graphics graph = shortcutListView.CreateGraphics())
				szText = graph.MeasureString(oCmd.Action.Title, ActionFont, r.Width, ActionFormat).ToSize();

			return new Rectangle(r.Left + 2, r.Top + (r.Height - szText.Height) / 2 - 1, szText.Width + 7, szText.Height + 4);
		} // func ActionTextBounds

		#endregion

		#region -----

		/// <summary>
		/// Passes the current data source so the restarted overview reopens the same instance, and
		/// passes null when none is selected.
		/// </summary>
		private void Restart()
		{
			string[] asInstances = null;
			if (CurrentState != null)
				asInstances = new string[] { CurrentState.DataSource };
			Restart(asInstances);
		} // proc Restart

		/// <summary>
		/// Queues the new overview before closing, so the command loop has a next command once this
		/// window closes.
		/// </summary>
		private void Restart(string[] asInstances)
		{
			CommandLoop.AddCommand(new OverviewCommand(asInstances));
			Close();
		}  // proc Restart			

		/// <summary>
		/// Does nothing for null. When AddCommand returns true the overview restarts after the
		/// queued command. Exceptions from AddCommand are shown in a box instead of being passed
		/// on.
		/// </summary>
		private void DoAction(IAction action)
		{
			try
			{
				if (action == null)
					return;
				else if (action.AddCommand(this)) // starte ein neuen Cmd
					Restart();
			}
			catch (Exception e)
			{
				PUExceptionBox.Show(this, "Befehl konnte nicht angefügt werden.", e);
			}
		} // proc DoAction

		private void ShowLogFile()
		{
			LogViewWindow.ShowLog(this, Global.LogFileName, "lanvotro Administrator");
		} // proc ShowLogFile

		private void ShowHelp()
		{
			// The help file is expected next to the assembly, with the same name and the extension
			// .chm.
			String sHelp = Path.ChangeExtension(GetType().Assembly.Location, ".chm");
			if (File.Exists(sHelp))
				Help.ShowHelp(this, sHelp);
			else
				PUExceptionBox.Show(this, Resources.HelpCannotBeOpend);
		} // proc ShowHelp

		private void RunTeamViewerQS()
		{
			OnlineSupportHelper.OnOnlineSupport(this, typeof(OverviewWindow).Assembly.Location);
		} // proc RunTeamViewerQS

		/// <summary>
		/// Adapts the LinkClicked handler signature to CommandExec, which only compares the sender.
		/// </summary>
		private void CommandExecLink(Object sender, LinkLabelLinkClickedEventArgs e)
		{
			CommandExec(sender, e);
		} // proc CommandExecLink

		/// <summary>
		/// Dispatches by sender reference, and an unmatched sender does nothing. Settings queues a
		/// ConfigurationCommand with the current data source, or an empty string, and Restart then
		/// queues an OverviewCommand after it.
		/// </summary>
		private void CommandExec(Object sender, EventArgs e)
		{
			if (sender == instanceLinkLabel) // Instance
				menuInstance.Show(this, instanceLinkLabel.Left, instanceLinkLabel.Bottom + 2);
			else if (sender == hilfeToolStripMenuItem) // Hilfe
				ShowHelp();
			else if (sender == onlineSupportToolStripMenuItem1)
				RunTeamViewerQS();
			else if (sender == logToolStripStatusLabel) // LogDateien
				ShowLogFile();
			else if (sender == settingsToolStripStatusLabel) // Konfiguration
			{
				CommandLoop.AddCommand(new ConfigurationCommand(CurrentState != null ? CurrentState.DataSource : String.Empty));
				Restart();
			}
			else if (sender == infoToolStripStatusLabel) // Info-Text
				InfoWindow.ShowInfo(this);
			else if (sender == exitToolStripStatusLabel) // exit
				Close();
		} // proc CommandExec

		/// <summary>
		/// Macht das Fenster ausgegraut. Parameter wird evt. ungültig.
		/// </summary>
		/// <param name="frmOwner"></param>
		/// <returns></returns>
		public static Form CreateOverlay(Form frmOwner)
		{
			// Returns null for a null owner. Otherwise it shows a borderless white form at 60%
			// opacity, owned by frmOwner, that exactly covers the owner's client area. The caller
			// has to close the returned form.
			if (frmOwner == null) return null;

			Form frmOverlay = new Form();
			frmOverlay.BackColor = Color.White;
			frmOverlay.FormBorderStyle = FormBorderStyle.None;
			frmOverlay.StartPosition = FormStartPosition.Manual;
			frmOverlay.ShowIcon = false;
			frmOverlay.ShowInTaskbar = false;
			frmOverlay.Opacity = 0.6;
			// The client origin converted to screen coordinates, so the overlay skips the owner's
			// title bar and borders.
			frmOverlay.Location = frmOwner.PointToScreen(new Point(0, 0));
			frmOverlay.ClientSize = frmOwner.ClientSize;
			frmOverlay.Show(frmOwner);
			return frmOverlay;
		} // func CreateOverlay

		#endregion

		private void OverviewWindow_ClientSizeChanged(object sender, EventArgs e)
		{
			// The list fills the space between the banner and the status strip: top is banner
			// height + 1, and height is client height minus banner, strip and 2. With a 60 px
			// banner, a 22 px strip and client height 442, that gives top 61 and height 358.
			this.shortcutListView.Bounds = new Rectangle(0, ZENVEVO.Controls.Properties.Resources.banner.Height + 1, ClientSize.Width, ClientSize.Height - ZENVEVO.Controls.Properties.Resources.banner.Height - this.statusStrip1.Height - 2);
				this.shortcutListView.ResizeFreeSpaceFillingColumns();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			// The managed GDI objects are released only on an explicit dispose, not on
			// finalization.
			if (disposing)
				DisposingTrue();

			if (disposing && (components != null))
				components.Dispose();

			base.Dispose(disposing);
		}

		#region -- Windows Form Designer generated code ------------------------------------

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.instanceLinkLabel = new System.Windows.Forms.LinkLabel();
			this.menuInstance = new RaldaRix.Core.Ctrls.TwContextMenuStrip(this.components);
			this.mnuExpertGroup = new System.Windows.Forms.ToolStripSeparator();
			this.mnuConnect = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuDisconnect = new System.Windows.Forms.ToolStripMenuItem();
			this.ttListView = new System.Windows.Forms.ToolTip(this.components);
			this.statusStrip1 = new System.Windows.Forms.StatusStrip();
			this.infoToolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
			this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
			this.helpToolStripStatusLabel = new System.Windows.Forms.ToolStripDropDownButton();
			this.hilfeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.onlineSupportToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.logToolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
			this.settingsToolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
			this.exitToolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.colStatus = new System.Windows.Forms.ColumnHeader();
			this.colAction = new System.Windows.Forms.ColumnHeader();
			this.lblInstance = new RaldaRix.Core.Ctrls.TwLabel();
			this.shortcutListView = new ZENVEVO.Controls.ListViewExtended();
			this.menuInstance.SuspendLayout();
			this.statusStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// instanceLinkLabel
			// 
			this.instanceLinkLabel.ActiveLinkColor = System.Drawing.Color.White;
			this.instanceLinkLabel.BackColor = System.Drawing.Color.Transparent;
			this.instanceLinkLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.instanceLinkLabel.ForeColor = System.Drawing.Color.White;
			this.instanceLinkLabel.LinkColor = System.Drawing.Color.White;
			this.instanceLinkLabel.Location = new System.Drawing.Point(12, 12);
			this.instanceLinkLabel.Name = "instanceLinkLabel";
			this.instanceLinkLabel.Size = new System.Drawing.Size(354, 13);
			this.instanceLinkLabel.TabIndex = 0;
			this.instanceLinkLabel.TabStop = true;
			this.instanceLinkLabel.Text = "Instanz";
			this.instanceLinkLabel.VisitedLinkColor = System.Drawing.Color.White;
			this.instanceLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.CommandExecLink);
			// 
			// menuInstance
			// 
			this.menuInstance.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuExpertGroup,
            this.mnuConnect,
            this.mnuDisconnect});
			this.menuInstance.Name = "menuInstance";
			this.menuInstance.Size = new System.Drawing.Size(140, 54);
			// 
			// mnuExpertGroup
			// 
			this.mnuExpertGroup.Name = "mnuExpertGroup";
			this.mnuExpertGroup.Size = new System.Drawing.Size(136, 6);
			// 
			// mnuConnect
			// 
			this.mnuConnect.Name = "mnuConnect";
			this.mnuConnect.Size = new System.Drawing.Size(139, 22);
			this.mnuConnect.Text = "&Verbinden....";
			this.mnuConnect.Click += new System.EventHandler(this.mnuConnect_Click);
			// 
			// mnuDisconnect
			// 
			this.mnuDisconnect.Name = "mnuDisconnect";
			this.mnuDisconnect.Size = new System.Drawing.Size(139, 22);
			this.mnuDisconnect.Text = "&Trennen";
			this.mnuDisconnect.Click += new System.EventHandler(this.mnuDisconnect_Click);
			// 
			// statusStrip1
			// 
			this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.infoToolStripStatusLabel,
            this.toolStripStatusLabel1,
            this.helpToolStripStatusLabel,
            this.logToolStripStatusLabel,
            this.settingsToolStripStatusLabel,
            this.exitToolStripStatusLabel});
			this.statusStrip1.Location = new System.Drawing.Point(0, 420);
			this.statusStrip1.Name = "statusStrip1";
			this.statusStrip1.Size = new System.Drawing.Size(624, 22);
			this.statusStrip1.TabIndex = 9;
			this.statusStrip1.Text = "statusStrip1";
			// 
			// infoToolStripStatusLabel
			// 
			this.infoToolStripStatusLabel.BackColor = System.Drawing.Color.Transparent;
			this.infoToolStripStatusLabel.IsLink = true;
			this.infoToolStripStatusLabel.Name = "infoToolStripStatusLabel";
			this.infoToolStripStatusLabel.Size = new System.Drawing.Size(38, 17);
			this.infoToolStripStatusLabel.Text = "label1";
			this.infoToolStripStatusLabel.Click += new System.EventHandler(this.CommandExec);
			// 
			// toolStripStatusLabel1
			// 
			this.toolStripStatusLabel1.BackColor = System.Drawing.Color.Transparent;
			this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
			this.toolStripStatusLabel1.Size = new System.Drawing.Size(336, 17);
			this.toolStripStatusLabel1.Spring = true;
			// 
			// helpToolStripStatusLabel
			// 
			this.helpToolStripStatusLabel.BackColor = System.Drawing.Color.Transparent;
			this.helpToolStripStatusLabel.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.hilfeToolStripMenuItem,
            this.onlineSupportToolStripMenuItem1});
			this.helpToolStripStatusLabel.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Underline);
			this.helpToolStripStatusLabel.ForeColor = System.Drawing.Color.Blue;
			this.helpToolStripStatusLabel.Name = "helpToolStripStatusLabel";
			this.helpToolStripStatusLabel.Size = new System.Drawing.Size(45, 20);
			this.helpToolStripStatusLabel.Text = "Hilfe";
			this.helpToolStripStatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.helpToolStripStatusLabel.Click += new System.EventHandler(this.CommandExec);
			// 
			// hilfeToolStripMenuItem
			// 
			this.hilfeToolStripMenuItem.Font = new System.Drawing.Font("Segoe UI", 9F);
			this.hilfeToolStripMenuItem.Name = "hilfeToolStripMenuItem";
			this.hilfeToolStripMenuItem.Size = new System.Drawing.Size(156, 22);
			this.hilfeToolStripMenuItem.Text = "&Hilfe";
			this.hilfeToolStripMenuItem.Click += new System.EventHandler(this.CommandExec);
			// 
			// onlineSupportToolStripMenuItem1
			// 
			this.onlineSupportToolStripMenuItem1.Font = new System.Drawing.Font("Segoe UI", 9F);
			this.onlineSupportToolStripMenuItem1.Name = "onlineSupportToolStripMenuItem1";
			this.onlineSupportToolStripMenuItem1.Size = new System.Drawing.Size(156, 22);
			this.onlineSupportToolStripMenuItem1.Text = "&Online-Support";
			this.onlineSupportToolStripMenuItem1.Click += new System.EventHandler(this.CommandExec);
			// 
			// logToolStripStatusLabel
			// 
			this.logToolStripStatusLabel.BackColor = System.Drawing.Color.Transparent;
			this.logToolStripStatusLabel.IsLink = true;
			this.logToolStripStatusLabel.Name = "logToolStripStatusLabel";
			this.logToolStripStatusLabel.Size = new System.Drawing.Size(59, 17);
			this.logToolStripStatusLabel.Text = "Log-Datei";
			this.logToolStripStatusLabel.Click += new System.EventHandler(this.CommandExec);
			// 
			// settingsToolStripStatusLabel
			// 
			this.settingsToolStripStatusLabel.BackColor = System.Drawing.Color.Transparent;
			this.settingsToolStripStatusLabel.IsLink = true;
			this.settingsToolStripStatusLabel.Name = "settingsToolStripStatusLabel";
			this.settingsToolStripStatusLabel.Size = new System.Drawing.Size(78, 17);
			this.settingsToolStripStatusLabel.Text = "Einstellungen";
			this.settingsToolStripStatusLabel.Click += new System.EventHandler(this.CommandExec);
			// 
			// exitToolStripStatusLabel
			// 
			this.exitToolStripStatusLabel.BackColor = System.Drawing.Color.Transparent;
			this.exitToolStripStatusLabel.IsLink = true;
			this.exitToolStripStatusLabel.Name = "exitToolStripStatusLabel";
			this.exitToolStripStatusLabel.Size = new System.Drawing.Size(53, 17);
			this.exitToolStripStatusLabel.Text = "Beenden";
			this.exitToolStripStatusLabel.Click += new System.EventHandler(this.CommandExec);
			// 
			// imageList1
			// 
			this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.imageList1.ImageSize = new System.Drawing.Size(20, 20);
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// shortcutListView
			// 
			this.shortcutListView.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.shortcutListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colStatus,
            this.colAction});
			this.shortcutListView.DoubleBuffered = true;
			this.shortcutListView.FullRowSelect = true;
			this.shortcutListView.FullSizeColumnIndex = 0;
			this.shortcutListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.shortcutListView.Location = new System.Drawing.Point(0, 67);
			this.shortcutListView.MultiSelect = false;
			this.shortcutListView.Name = "shortcutListView";
			this.shortcutListView.OwnerDraw = true;
			this.shortcutListView.Size = new System.Drawing.Size(624, 350);
			this.shortcutListView.SmallImageList = this.imageList1;
			this.shortcutListView.TabIndex = 2;
			this.shortcutListView.UseCompatibleStateImageBehavior = false;
			this.shortcutListView.View = System.Windows.Forms.View.Details;
			this.shortcutListView.DrawSubItem += new System.Windows.Forms.DrawListViewSubItemEventHandler(this.lvw_DrawSubItem);
			this.shortcutListView.MouseUp += new System.Windows.Forms.MouseEventHandler(this.lvw_MouseUp);
			this.shortcutListView.MouseMove += new System.Windows.Forms.MouseEventHandler(this.lvw_MouseMove);
			// 
			// colStatus
			// 
			this.colStatus.Text = "Status";
			this.colStatus.Width = 469;
			// 
			// colAction
			// 
			this.colAction.Text = "Action";
			this.colAction.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.colAction.Width = 150;
			// 
			// lblInstance
			// 
			this.lblInstance.AutoEllipsis = true;
			this.lblInstance.BackColor = System.Drawing.Color.Transparent;
			this.lblInstance.ForeColor = System.Drawing.Color.White;
			this.lblInstance.Location = new System.Drawing.Point(12, 31);
			this.lblInstance.Name = "lblInstance";
			this.lblInstance.Size = new System.Drawing.Size(354, 13);
			this.lblInstance.TabIndex = 1;
			this.lblInstance.Text = "twLabel1";
			// 
			// OverviewWindow
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.ClientSize = new System.Drawing.Size(624, 442);
			this.Controls.Add(this.statusStrip1);
			this.Controls.Add(this.lblInstance);
			this.Controls.Add(this.instanceLinkLabel);
			this.Controls.Add(this.shortcutListView);
			this.DoubleBuffered = true;
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimumSize = new System.Drawing.Size(640, 480);
			this.Name = "OverviewWindow";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.ClientSizeChanged += new System.EventHandler(this.OverviewWindow_ClientSizeChanged);
			this.menuInstance.ResumeLayout(false);
			this.statusStrip1.ResumeLayout(false);
			this.statusStrip1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		} // proc InitializeComponent
		#endregion
	} // class OverviewWindow
}
