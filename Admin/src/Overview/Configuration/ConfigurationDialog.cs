/*
 * Edits application settings in a tabbed dialog: source paths, the online-update proxy, the backup
 * timeout, per-database extended properties and SMTP mail settings. The constructor opens an
 * optional server connection, and both the extended properties and the mail tab read from it. On
 * Load, clones of the "Update" and "Tasks\Backup" sections are made and the controls are filled
 * from them. All edits stay in those clones and in the ExtendedPropertiesCollection until
 * FormClosing. With OK, the proxy address is checked, the controls are written back, the extended
 * properties are saved, and only then are the clones updated; any other result clears the clones.
 * The connection is released through DisposeIntern when the form is disposed.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Data;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Linq;
using System.Collections.Generic;
using RaldaRix.Admin.Commands;
using ZENVEVO.Controls;
using RaldaRix.Admin.Properties;
using RaldaRix.Core;
using RaldaRix.Core.Data;
using RaldaRix.Admin.UI;
using Utils.Webservice;
using RaldaRix.Core.Stuff;
using RaldaRix.Admin.Instance;
using RaldaRix.Admin.Tasks;

namespace RaldaRix.Admin.Overview.Configuration
{
	public partial class ConfigurationDialog : Form, IServiceProvider
	{
		/// <summary>
		/// The order matters here. The connection must exist before the
		/// ExtendedPropertiesCollection is built from it, and a null Instance hands that collection
		/// a null connection. The section fields stay null until the Load event runs LoadData.
		/// </summary>
		public ConfigurationDialog(string dataSource)
		{
			PathDef = null;
			UpdateSection = null;
			BackupSection = null;

			DataSource = dataSource;
			LoadConnection();

			// Lade erweiterte Eigenschaften
			ExtendedProperties = new ExtendedPropertiesCollection(Instance?.Connection);

			InitializeComponent();
			Icon = Resources.icoApp;
			Wizard.SetLastLocation(this);
		} // ctor

		/// <summary>
		/// Disposes and forgets the server connection. It is called from Dispose and from
		/// LoadConnection when the instance is not connected. OnTabSelecting checks for the null
		/// Instance left behind, so the extended-properties tab is refused afterwards. A second
		/// call does nothing.
		/// </summary>
		private void DisposeIntern(bool disposing)
		{
			// Aktive Instanzverbindung beenden
			if (Instance != null)
			{
				Instance.Dispose();
				Instance = null;
			}
		} // proc DisposeIntern

		private ExtendedPropertiesCollection ExtendedProperties { get; set; }
		private string DataSource { get; set; }
		/// <summary>
		/// Null when no data source was given, when the ServerInstance constructor threw, or when
		/// the instance was not connected.
		/// </summary>
		private ServerInstance Instance { get; set; }

		/// <summary>
		/// Definition of the path subsections. DataToWindow and DataFromWindow compare each
		/// subsection's Def against it to tell path entries apart from other subsections.
		/// </summary>
		private AppDataSectionDef PathDef { get; set; }
		/// <summary>
		/// Editable clones of the stored sections. The controls read and write only their Copy;
		/// Update in OnSaveData writes the copy back, while Clear discards it.
		/// </summary>
		private AppDataSectionInstanceClone UpdateSection { get; set; }
		private AppDataSectionInstanceClone BackupSection { get; set; }

		#region -- Load Config --------------------------------------------------------
		/// <summary>
		/// Instance is reset first, so if the ServerInstance constructor throws, the swallowed
		/// exception leaves it null. The dialog passes itself as the service provider, and
		/// GetService answers with the log.
		/// </summary>
		private void LoadConnection()
		{
			try
			{
				Instance = null;

				if(!String.IsNullOrEmpty(DataSource))
				{
					Instance = new ServerInstance(this, DataSource, null, ServerReadState.Primaries | ServerReadState.Secondaries | ServerReadState.Standbys);
					// a data source without a connection counts as none (see the ctor)
					if (!Instance.IsConnected)
						DisposeIntern(true);
				}
			}
			catch(Exception) { }
		} // proc LoadConnection

		/// <summary>
		/// Runs from the Load event, after InitializeComponent has created the controls that
		/// DataToWindow fills. A wait cursor is shown while the sections and extended properties
		/// load.
		/// </summary>
		private void LoadData()
		{
			// Lade die Einstellungen
			using(var wait = new ZENVEVO.Controls.WaitCursor())
			{
				UpdateSection = new AppDataSectionInstanceClone(AppEnv.Data.Sections["Update"]);
				BackupSection = new AppDataSectionInstanceClone(AppEnv.Data.Sections["Tasks\\Backup"]);

				// Path entries are recognised by this definition, not by their names.
				PathDef = UpdateSection.Copy.Sections["Path"].Def;

				DataToWindow();
			}
		} // proc LoadData

		private void DataToWindow()
		{
			// übertrage die Einstellungen	
			onlineUpdateCheckBox.Checked = UpdateSection.Copy.Values.GetBool("WebAccess");
			useProxyCheckBox.Checked = UpdateSection.Copy.Values.GetBool("UseProxy");
			proxyBox.Text = UpdateSection.Copy.Values.GetString("WebProxy");
			anonymousProxyCheckBox.Checked = UpdateSection.Copy.Values.GetBool("AnonymousProxy");
			userNameBox.Text = UpdateSection.Copy.Values.GetString("ProxyUserName");
			// The password is stored encrypted; DataFromWindow reverses this with
			// Strs.EncryptString.
			passwordBox.Text = Strs.DecryptString(UpdateSection.Copy.Values.GetString("ProxyPassword"));

			backupTimeoutBox.Text = BackupSection.Copy.Values.GetString("Timeout");

			foreach(AppDataSectionInstance s in UpdateSection.Copy.Sections)
			{
				// Only non-default instances of the path definition become list rows, and each
				// row's check state comes from its "enabled" value.
				if(s.Def == PathDef && s.IsDefault == false)
				{
					AddPath(s.Values.GetString("value"), s.Values.GetBool("enabled"));
				}
			}

			// Setting Sorting after filling orders the rows by path text. DataFromWindow later
			// saves the paths in this order.
			listView1.Sorting = SortOrder.Ascending;

			// Einstellungen für Datenbanken laden
			if(ExtendedProperties.Load())
			{
				// Für jede Datenbank die Element in der Liste anzeigen
				foreach(string dbName in ExtendedProperties.DataBases)
				{
					// Each database name becomes an icon row in the "databases" group.
					// FillProperties later reads the selected row's text as the database name.
					ListViewItem item = new ListViewItem(dbName);
					item.ImageIndex = 0;
					item.Group = elementListView.Groups["databases"];
					elementListView.Items.Add(item);
				}
			}

			smtpServerBox.Text = ExtendedProperties["Core", "SmtpServer"].Value;
			smtpPortBox.Text = ExtendedProperties["Core", "SmtpPort"].Value;
			// An empty stored port is shown as 587, and that value is saved on OK like any typed
			// port.
			if(String.IsNullOrEmpty(smtpPortBox.Text))
				smtpPortBox.Text = "587";
			sslBox.Checked = ExtendedProperties["Core", "SmtpEnableSSL"].ValueAsBool;
			smtpUserBox.Text = ExtendedProperties["Core", "SmtpUser"].Value;
			smtpPasswordBox.Text = Strs.DecryptString(ExtendedProperties["Core", "SmtpPassword"].Value);
			smtpRecipientBox.Text = ExtendedProperties["Core", "SmtpRecipient"].Value;
			smtpFromBox.Text = ExtendedProperties["Core", "SmtpFrom"].Value;
			sendSuccessfulBackup.Checked = ExtendedProperties["Core", "SmtpSendSuccessfulBackupMail"].ValueAsBool;
			sendFailedBackup.Checked = ExtendedProperties["Core", "SmtpSendFailedBackupMail"].ValueAsBool;

			// Enables the controls to match the freshly loaded check states and the still-empty
			// selections.
			SetElements();
		} // porc DataToWindow

		#endregion

		#region -- Save Config --------------------------------------------------------

		private void OnSaveData(FormClosingEventArgs e)
		{
			// Wurde Speichern gedrückt
			if(DialogResult == DialogResult.OK)
			{
				if(useProxyCheckBox.Checked)
				{
					// Url im unzulässigen Format
					Uri proxy;
					if(Uri.TryCreate(proxyBox.Text, UriKind.Absolute, out proxy))
					{
						if(!string.IsNullOrEmpty(proxy.UserInfo))
						{
							// The split happens at every colon, so "a:b:c" yields user "a" and
							// password "b".
							var c = proxy.UserInfo.Split(':');
							userNameBox.Text = c[0];
							if(c.Length > 1)
								passwordBox.Text = c[1];
							else
								passwordBox.Text = String.Empty;
							anonymousProxyCheckBox.Checked = false;
							proxyBox.Text = proxy.Scheme + "://" + proxy.Authority + proxy.PathAndQuery;
						}
						// This check runs after the credentials were moved out, so a refused https
						// address still has its user info stripped from the box.
						if(proxy.Scheme != "http")
						{
							MessageBox.Show("Proxies werden nur mit http Schema unterstützt." , "Fehler bei der Proxyadresse", MessageBoxButtons.OK);
							e.Cancel = true;
							return;
						}
					}
					else
					{
						MessageBox.Show("Die angegebene Proxyadresse ist keine valide URL.", "Fehler bei der Proxyadresse", MessageBoxButtons.OK);
						e.Cancel = true;
						return;
					}
				}

				// The controls must be copied first, because the SMTP values reach the extended
				// properties only through DataFromWindow.
				DataFromWindow();

				// If saving the extended properties fails, the close is cancelled before the
				// clones are updated, so neither section is written back.
				if(!ExtendedProperties.Save())
				{
					e.Cancel = true;
					return;
				}

				// The web-service address and proxy are set up only after both sections have been
				// written back.
				UpdateSection.Update();
				BackupSection.Update();
				WebserviceHelper.SetClientBaseAddressAndProxy();
			}
			else
			{
				// Any result other than OK, such as Cancel or the close box of a modal dialog,
				// discards the changes held in the clones.
				UpdateSection.Clear();
				BackupSection.Clear();
			}

			// Stores the dialog position in Wizard.Location; the early returns above skip this
			// step.
			Wizard.Location = Location;
		} // proc OnSaveData

		/// <summary>
		/// Writes only into the clones' Copy and into the extended-properties collection; nothing
		/// is persisted here.
		/// </summary>
		private void DataFromWindow()
		{
			// Übertrage die Einstellungen
			UpdateSection.Copy.Values["WebAccess"] = onlineUpdateCheckBox.Checked;
			UpdateSection.Copy.Values["UseProxy"] = useProxyCheckBox.Checked;
			UpdateSection.Copy.Values["WebProxy"] = proxyBox.Text;
			UpdateSection.Copy.Values["AnonymousProxy"] = anonymousProxyCheckBox.Checked;
			UpdateSection.Copy.Values["ProxyUserName"] = userNameBox.Text;
			UpdateSection.Copy.Values["ProxyPassword"] = Strs.EncryptString(passwordBox.Text);

			// Empty or non-numeric text stores 0, while "90" stores 90.
			BackupSection.Copy.Values["Timeout"] = Int32.TryParse(backupTimeoutBox.Text, out int iTimeout) ? iTimeout : 0; // als Zahl (Sekunden), wie Restore.cs sie liest

			// Entferne alle Pfade
			foreach(AppDataSectionInstance p in UpdateSection.Copy.Sections)
			{
				// Every non-default path entry is cleared first, so that only the current list
				// rows are written back below.
				if(p.Def == PathDef && p.IsDefault == false)
				{
					p.Clear();
				}
			}

			// Rows are added under "Path" with keys "0", "1", "2"… in list order, so three rows
			// get keys 0 to 2.
			int idx = 0;
			foreach(ListViewItem item in listView1.Items)
			{
				AppDataSectionInstance p = UpdateSection.Copy.Sections["Path"];
				AppDataSectionInstance c = p.Add((idx++).ToString());
				c.Values["value"] = item.Text;
				c.Values["enabled"] = item.Checked;
			}
			ExtendedProperties["Core", "SmtpServer"].Value = smtpServerBox.Text;
			ExtendedProperties["Core", "SmtpPort"].Value = smtpPortBox.Text;
			ExtendedProperties["Core", "SmtpEnableSSL"].ValueAsBool = sslBox.Checked;
			ExtendedProperties["Core", "SmtpUser"].Value = smtpUserBox.Text;
			// Encrypted like the proxy password; DataToWindow decrypts it again.
			ExtendedProperties["Core", "SmtpPassword"].Value = Strs.EncryptString(smtpPasswordBox.Text);
			ExtendedProperties["Core", "SmtpRecipient"].Value = smtpRecipientBox.Text;
			ExtendedProperties["Core", "SmtpFrom"].Value = smtpFromBox.Text;
			ExtendedProperties["Core", "SmtpSendSuccessfulBackupMail"].ValueAsBool= sendSuccessfulBackup.Checked;
			ExtendedProperties["Core", "SmtpSendFailedBackupMail"].ValueAsBool = sendFailedBackup.Checked;
		} // proc DataFromWindow

		#endregion

		#region -- Helper Functions ---------------------------------------------------

		/// <summary>
		/// Recomputes the enabled states from the current checks and selections, and every checkbox
		/// and selection handler calls it. The proxy fields need online update on. The address and
		/// anonymous options also need the proxy in use, and the credentials additionally need
		/// anonymous off. The three property buttons need a selection and expert mode.
		/// </summary>
		private void SetElements()
		{
			var expertMode = Global.IsExpertMode;

			// Die Proxyeinstellungen sind nur aktiv, wenn das Onlineupdate verwendet wird
			useProxyCheckBox.Enabled = onlineUpdateCheckBox.Checked;
			proxyBox.Enabled = useProxyCheckBox.Checked && onlineUpdateCheckBox.Checked;
			anonymousProxyCheckBox.Enabled = useProxyCheckBox.Checked && onlineUpdateCheckBox.Checked;
			userNameBox.Enabled = !anonymousProxyCheckBox.Checked && useProxyCheckBox.Checked && onlineUpdateCheckBox.Checked;
			passwordBox.Enabled = !anonymousProxyCheckBox.Checked && useProxyCheckBox.Checked && onlineUpdateCheckBox.Checked;

			// Pfade
			pathDeleteButton.Enabled = listView1.SelectedIndices.Count > 0;
			// Change needs a selected path as well as an enabled add button.
			pathChangeButton.Enabled = pathAddButton.Enabled && pathDeleteButton.Enabled;

			// Erweiterte Eigenschaften
			addPropertyToolStripButton.Enabled = elementListView.SelectedItems.Count <= 0 ? false : expertMode;

			changePropertyToolStripButton.Enabled = propertiesListView.SelectedItems.Count <= 0 ? false : expertMode;

			removePropertyToolStripButton.Enabled = propertiesListView.SelectedItems.Count <= 0 ? false : expertMode;
		} // proc SetElements

		/// <summary>
		/// The row's check box carries the stored "enabled" flag; listView1_DrawItem draws
		/// unchecked rows in gray.
		/// </summary>
		private void AddPath(string path, bool enabled)
		{
			ListViewItem item = new ListViewItem(path);
			item.Checked = enabled;

			listView1.Items.Add(item);
		} // proc AddPath

		/// <summary>
		/// The dialog is hidden while the command runs, and its position is handed to Wizard first.
		/// The finally block shows it again even if Run throws, and the exception still propagates.
		/// </summary>
		private void ExecuteCommand(Command cmd)
		{
			this.Hide();
			try
			{
				Wizard.Location = Location;
				cmd.Run();
			}
			finally
			{
				this.Show();
			}
		} // proc ExecuteCommand

		/// <summary>
		/// GetPath returns the old text when the folder dialog is cancelled, so the row stays
		/// unchanged.
		/// </summary>
		private void OnChangePath()
		{
			if(listView1.FocusedItem != null)
				listView1.FocusedItem.Text = GetPath(listView1.FocusedItem.Text);
		} // proc OnChangePath

		private void OnAddPath()
		{
			// A cancelled dialog returns the empty start value, which is skipped; new paths start
			// out enabled.
			string newPath = GetPath(String.Empty);
			if(!String.IsNullOrEmpty(newPath))
				AddPath(newPath, true);
		} // proc OnAddPath

		private void OnDeletePath()
		{
			// Acts on the focused row rather than the selection, and only after a yes/no
			// confirmation.
			if(listView1.FocusedItem != null && PUMessageBox.ShowAsk(Resources.AskForDeleteElement) == DialogResult.Yes)
				listView1.FocusedItem.Remove();
		} // proc OnDeletePath

		/// <summary>
		/// Returns the chosen folder on OK; otherwise it returns oldPath unchanged.
		/// </summary>
		private string GetPath(string oldPath)
		{
			using(FolderDialog dlg = new FolderDialog(oldPath))
			{
				if(dlg.ShowDialog(this) == DialogResult.OK)
					return dlg.Folder;
			}
			return oldPath;
		} // func GetPath

		private void ExecuteCheckCommand()
		{
			ArcValidateCommand cmd = new ArcValidateCommand();
			cmd.ShowSuccess = true;
			ExecuteCommand(cmd);
		} // proc ExecuteCheckCommand

		private void ExecuteCleanCommand()
		{
			ArcCleanCommand cmd = new ArcCleanCommand();
			cmd.Packages = new string[] { "*" };
			ExecuteCommand(cmd);
		} // proc ExecuteCleanCommand

		/// <summary>
		/// Without a live connection the extended-properties tab cannot be entered, and e.Cancel
		/// keeps the current tab selected.
		/// </summary>
		private void OnTabSelecting(TabControlCancelEventArgs e)
		{
			if(e.TabPage == extendedPropertiesTab && Instance == null)
			{
				PUMessageBox.ShowWarning("Diese Funktion ist nur bei einer Verbindung zu einer aktiven Installation verfügbar.");
				e.Cancel = true;
			}
		} // proc OnTabSelecting

		/// <summary>
		/// The list is rebuilt from scratch on each call. Properties are shown only when exactly
		/// one database is selected, matched case-insensitively and ordered by name. Each row's Tag
		/// holds its property, so change and remove act on the object itself. Properties flagged
		/// Delete stay listed, drawn gray and struck out.
		/// </summary>
		private void FillProperties()
		{
			propertiesListView.Items.Clear();

			if(elementListView.SelectedItems.Count == 1)
			{
				var dbName = elementListView.SelectedItems[0].Text;

				foreach(var p in ExtendedProperties.OrderBy(p => p.Name))
				{
					if(p.DataBase.Equals(dbName, StringComparison.CurrentCultureIgnoreCase))
					{
						var item = new ListViewItem(p.Name);
						item.Tag = p;
						if(p.Delete)
						{
							item.ForeColor = System.Drawing.Color.Gray;
							item.Font = new Font(item.Font, FontStyle.Strikeout);
						}
						item.SubItems.Add(new ListViewItem.ListViewSubItem(item, p.Value));

						propertiesListView.Items.Add(item);
					}
				}
			}
		}

		/// <summary>
		/// The expert-mode check repeats the button rule because a double-click also reaches this
		/// method. The dialog edits a temporary copy, so cancelling leaves the original untouched.
		/// On OK, name and value are copied back and the row's two columns are updated in place.
		/// </summary>
		private void ChangeExtendedProperty()
		{
			if(!Global.IsExpertMode)
				return;

			if(propertiesListView.SelectedItems.Count == 1)
			{
				var property = propertiesListView.SelectedItems[0].Tag as ExtendedProperty;
				if(property != null)
				{
					var tmpProperty = new ExtendedProperty(property.DataBase, property.Name, property.Value);
					using(var dlg = new ExtendedPropertyDialog(tmpProperty, ExtendedPropertyDialog.Modus.Change, ExtendedProperties))
					{
						if(dlg.ShowDialog(this) == DialogResult.OK)
						{
							property.Name = tmpProperty.Name;
							property.Value = tmpProperty.Value;
							propertiesListView.SelectedItems[0].SubItems[0].Text = property.Name;
							propertiesListView.SelectedItems[0].SubItems[1].Text = property.Value;
							SetElements();
						}
					}
				}
			}
		} // proc ChangeExtendedProperty

		private void AddExtendedProperty()
		{
			if(!Global.IsExpertMode)
				return;


			if(elementListView.SelectedItems.Count == 1)
			{
				var dbName = elementListView.SelectedItems[0].Text;

				// A new property is built for the selected database with an empty name and value,
				// and the create-mode dialog fills it in.
				var tmpProperty = new ExtendedProperty(dbName, string.Empty, string.Empty);
				using(var dlg = new ExtendedPropertyDialog(tmpProperty, ExtendedPropertyDialog.Modus.Create, ExtendedProperties))
				{
					if(dlg.ShowDialog(this) == DialogResult.OK)
					{
						// Sind die Daten als Löschinformation vorhanden?
						var obsoledProperties = from p in ExtendedProperties
												where p.DataBase.Equals(tmpProperty.DataBase, StringComparison.CurrentCultureIgnoreCase)
													&& p.Name.Equals(tmpProperty.Name, StringComparison.CurrentCultureIgnoreCase)
													&& p.Delete
												select p;

						// If exactly one soft-deleted property has the same database and name
						// (case-insensitive), it is removed before the new one is added, so the
						// collection does not hold both.
						if(obsoledProperties.Count() == 1)
							ExtendedProperties.Remove(obsoledProperties.ElementAt(0));


						ExtendedProperties.Add(tmpProperty);

						FillProperties();
					}
				}
			}
		} // proc AddExtendedProperty

		/// <summary>
		/// Removal only sets Delete. The property stays in the collection and reappears struck out
		/// after FillProperties.
		/// </summary>
		private void RemoveExtendedProperty()
		{
			if(!Global.IsExpertMode)
				return;

			if(propertiesListView.SelectedItems.Count == 1)
			{
				var property = propertiesListView.SelectedItems[0].Tag as ExtendedProperty;
				if(property != null && PUMessageBox.ShowAsk("Möchten Sie die Eigenschaft wirklich entfernen?") == DialogResult.Yes)
				{
					property.Delete = true;
					FillProperties();
				}
			}
		} // proc RemoveExtendedProperty

		#endregion

		#region -- Event Handlers -----------------------------------------------------
		private void tabControl1_Selecting(object sender, TabControlCancelEventArgs e)
		{
			OnTabSelecting(e);
		} // event tabControl1_Selecting

		/// <summary>
		/// The property list is refilled before the buttons are recomputed, because SetElements
		/// reads its selection.
		/// </summary>
		private void elementListView_SelectedIndexChanged(object sender, EventArgs e)
		{
			FillProperties();
			SetElements();
		} // event elementListView_SelectedIndexChanged

		private void propertiesListView_SelectedIndexChanged(object sender, EventArgs e)
		{
			SetElements();
		} // event propertiesListView_SelectedIndexChanged

		private void addPropertyToolStripButton_Click(object sender, EventArgs e)
		{
			AddExtendedProperty();
		} // event addPropertyToolStripButton_Click

		private void changePropertyToolStripButton_Click(object sender, EventArgs e)
		{
			ChangeExtendedProperty();
		} // event changePropertyToolStripButton_Click

		private void removePropertyToolStripButton_Click(object sender, EventArgs e)
		{
			RemoveExtendedProperty();
		} // event removePropertyToolStripButton_Click

		/// <summary>
		/// A double-click edits just like the change button, subject to the same expert-mode and
		/// single-selection checks.
		/// </summary>
		private void propertiesListView_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			ChangeExtendedProperty();
		}

		private void clearToolstripButton_Click(object sender, EventArgs e)
		{
			ExecuteCleanCommand();
		} // event clearToolstripButton_Click

		private void checkToolstripButton_Click(object sender, EventArgs e)
		{
			ExecuteCheckCommand();
		} // event checkToolstripButton_Click

		private void onlineUpdateCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			SetElements();
		} // event onlineUpdateCheckBox_CheckedChanged

		private void anonymousProxyCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			SetElements();
		} // event anonymousProxyCheckBox_CheckedChanged

		private void listView1_SelectedIndexChanged(object sender, EventArgs e)
		{
			SetElements();
		} // event listView1_SelectedIndexChanged

		private void pathChangeButton_Click(object sender, EventArgs e)
		{
			OnChangePath();
		} // event pathChangeButton_Click

		private void pathDeleteButton_Click(object sender, EventArgs e)
		{
			OnDeletePath();
		} // event pathDeleteButton_Click

		private void pathAddButton_Click(object sender, EventArgs e)
		{
			OnAddPath();
		} // event pathAddButton_Click

		/// <summary>
		/// Every close, whatever triggered it, goes through OnSaveData, which may cancel it.
		/// </summary>
		private void ConfigurationDialog_FormClosing(object sender, FormClosingEventArgs e)
		{
			OnSaveData(e);
		} // event ConfigurationDialog_FormClosing

		private void ConfigurationDialog_Load(object sender, EventArgs e)
		{
			LoadData();
		} // event ConfigurationDialog_Load

		/// <summary>
		/// listView1 is owner-drawn only to recolor its rows; headers and subitems use default
		/// drawing.
		/// </summary>
		private void listView1_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
		{
			e.DrawDefault = true;
		} // event listView1_DrawSubItem

		private void listView1_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
		{
			e.DrawDefault = true;
		} // event listView1_DrawColumnHeader

		/// <summary>
		/// Sets the text color from the check state before default drawing: checked rows are black,
		/// unchecked rows gray.
		/// </summary>
		private void listView1_DrawItem(object sender, DrawListViewItemEventArgs e)
		{
			if(e.Item.Checked)
				e.Item.ForeColor = Color.Black;
			else
				e.Item.ForeColor = Color.Gray;

			e.DrawDefault = true;
		} // event listView1_DrawItem

		private void useProxyCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			SetElements();
		} // event useProxyCheckBox_CheckedChanged

		/// <summary>
		/// Sends a test mail using the values currently in the boxes, so the settings can be tried
		/// before OK saves them. A non-numeric port makes Convert.ToInt32 throw, and the catch
		/// shows that like any connection or login failure. An empty sender falls back to the
		/// recipient address.
		/// </summary>
		private void testButton_Click(object sender, EventArgs e)
		{
			try
			{
				string server = smtpServerBox.Text;
				string user = smtpUserBox.Text;
				string mailaddress = smtpRecipientBox.Text;
				string password = smtpPasswordBox.Text;
				int port = Convert.ToInt32(smtpPortBox.Text);
				bool useSSL = sslBox.Checked;
				string absender = smtpFromBox.Text;
				if(string.IsNullOrEmpty(absender))
					absender = mailaddress;

				var message = new Limilabs.Mail.MailBuilder()
				{
					From = {new Limilabs.Mail.Headers.MailBox(absender)},
					To = {new Limilabs.Mail.Headers.MailBox(mailaddress)},
					Subject = "Test-Mail lanvotro",
					Text = "Testmail wurde erfolgreich versendet.",
					Priority = Limilabs.Mail.Headers.MimePriority.Normal
				}.Create();

				using(var smtp = new Limilabs.Client.SMTP.Smtp())
				{
					// With SSL checked, ConnectSSL is limited to TLS 1.1 or 1.2; otherwise a plain
					// connection is opened.
					if(useSSL)
					{
						smtp.SSLConfiguration.EnabledSslProtocols = System.Security.Authentication.SslProtocols.Tls11 | System.Security.Authentication.SslProtocols.Tls12;
						smtp.ConnectSSL(server, port);
					}
					else
						smtp.Connect(server, port);

					smtp.UseBestLogin(user, password);

					var result = smtp.SendMessage(message);

					// The session is closed before the status is checked. Any status other than
					// Success is turned into an exception so that it reaches the same error box.
					smtp.Close();

					if(result.Status == Limilabs.Client.SMTP.SendMessageStatus.Success)
						PUMessageBox.ShowMessage("Der Mailversand wurde erfolgreich getestet.");
					else
						throw new Exception(result.ToString());
				}
			}
			catch(Exception ex)
			{
				PUExceptionBox.Show(ex);
			}
		} // event testButton_Click

		#endregion

		#region IServiceProvider Member

		/// <summary>
		/// Answers only LogFile requests, returning the global log, and returns null for every
		/// other type. The dialog passes itself as the provider when it creates the ServerInstance.
		/// </summary>
		public object GetService(Type serviceType)
		{
			if(serviceType == typeof(LogFile))
				return Global.Log;
			return null;
		}

		#endregion

		#region Windows Form Designer generated code

		#region Vom Windows Form-Designer generierter Code

		/// <summary>
		/// Controls created, laid out and wired to the handlers above in InitializeComponent.
		/// </summary>
		private ToolStrip tlbPath;
		private ToolStripButton pathAddButton;
		private ToolStripButton pathChangeButton;
		private ToolStripButton pathDeleteButton;
		private TextBox proxyBox;
		private Label proxyLabel;
		private CheckBox onlineUpdateCheckBox;
		private GroupBox groupBox1;
		private Button okButton;
		private Button cancelButton;
		private GroupBox groupBox2;
		private ListView listView1;
		private ColumnHeader columnHeader1;
		private ToolStripButton checkToolstripButton;
		private ToolStripButton clearToolstripButton;
		private GroupBox groupBox3;
		private TextBox backupTimeoutBox;
		private Label label1;
		private TabControl tabControl1;
		private TabPage sourcePathTab;
		private TabPage onlineTab;
		private TabPage backupSettingsTab;
		private TabPage extendedPropertiesTab;
		private GroupBox groupBox4;
		private ListView elementListView;
		private Panel panel1;
		private ToolStrip toolStrip1;
		private ListView propertiesListView;
		private ToolStripButton addPropertyToolStripButton;
		private ToolStripButton changePropertyToolStripButton;
		private ColumnHeader columnHeader2;
		private ColumnHeader columnHeader3;
		private GroupBox groupBox5;
		private ImageList elementListViewImageList;
		private TextBox userNameBox;
		private Label userNameLabel;
		private TextBox passwordBox;
		private Label passwordLabel;
		private CheckBox anonymousProxyCheckBox;
		private CheckBox useProxyCheckBox;
		private ToolStripButton removePropertyToolStripButton;
		private TabPage mailversandTab;
		private GroupBox groupBox7;
		private GroupBox groupBox6;
		private CheckBox sendFailedBackup;
		private CheckBox sendSuccessfulBackup;
		private CheckBox sslBox;
		private TextBox smtpPasswordBox;
		private Label label5;
		private TextBox smtpUserBox;
		private Label label4;
		private TextBox smtpPortBox;
		private Label label3;
		private TextBox smtpServerBox;
		private Label label2;
		private TextBox smtpFromBox;
		private Label label7;
		private TextBox smtpRecipientBox;
		private Label label6;
		private Button testButton;
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Windows.Forms.ToolStripSeparator sep;
			System.Windows.Forms.ListViewGroup listViewGroup6 = new System.Windows.Forms.ListViewGroup("Datenbanken", System.Windows.Forms.HorizontalAlignment.Left);
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigurationDialog));
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.listView1 = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.tlbPath = new System.Windows.Forms.ToolStrip();
			this.pathAddButton = new System.Windows.Forms.ToolStripButton();
			this.pathChangeButton = new System.Windows.Forms.ToolStripButton();
			this.pathDeleteButton = new System.Windows.Forms.ToolStripButton();
			this.checkToolstripButton = new System.Windows.Forms.ToolStripButton();
			this.clearToolstripButton = new System.Windows.Forms.ToolStripButton();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.useProxyCheckBox = new System.Windows.Forms.CheckBox();
			this.anonymousProxyCheckBox = new System.Windows.Forms.CheckBox();
			this.userNameBox = new System.Windows.Forms.TextBox();
			this.userNameLabel = new System.Windows.Forms.Label();
			this.passwordBox = new System.Windows.Forms.TextBox();
			this.passwordLabel = new System.Windows.Forms.Label();
			this.proxyBox = new System.Windows.Forms.TextBox();
			this.proxyLabel = new System.Windows.Forms.Label();
			this.onlineUpdateCheckBox = new System.Windows.Forms.CheckBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.backupTimeoutBox = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.sourcePathTab = new System.Windows.Forms.TabPage();
			this.onlineTab = new System.Windows.Forms.TabPage();
			this.backupSettingsTab = new System.Windows.Forms.TabPage();
			this.extendedPropertiesTab = new System.Windows.Forms.TabPage();
			this.groupBox5 = new System.Windows.Forms.GroupBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.propertiesListView = new System.Windows.Forms.ListView();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.addPropertyToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.changePropertyToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.removePropertyToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.elementListView = new System.Windows.Forms.ListView();
			this.elementListViewImageList = new System.Windows.Forms.ImageList(this.components);
			this.mailversandTab = new System.Windows.Forms.TabPage();
			this.groupBox7 = new System.Windows.Forms.GroupBox();
			this.sendFailedBackup = new System.Windows.Forms.CheckBox();
			this.sendSuccessfulBackup = new System.Windows.Forms.CheckBox();
			this.groupBox6 = new System.Windows.Forms.GroupBox();
			this.testButton = new System.Windows.Forms.Button();
			this.smtpFromBox = new System.Windows.Forms.TextBox();
			this.label7 = new System.Windows.Forms.Label();
			this.smtpRecipientBox = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.sslBox = new System.Windows.Forms.CheckBox();
			this.smtpPasswordBox = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.smtpUserBox = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.smtpPortBox = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.smtpServerBox = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			sep = new System.Windows.Forms.ToolStripSeparator();
			this.groupBox2.SuspendLayout();
			this.tlbPath.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.tabControl1.SuspendLayout();
			this.sourcePathTab.SuspendLayout();
			this.onlineTab.SuspendLayout();
			this.backupSettingsTab.SuspendLayout();
			this.extendedPropertiesTab.SuspendLayout();
			this.groupBox5.SuspendLayout();
			this.panel1.SuspendLayout();
			this.toolStrip1.SuspendLayout();
			this.groupBox4.SuspendLayout();
			this.mailversandTab.SuspendLayout();
			this.groupBox7.SuspendLayout();
			this.groupBox6.SuspendLayout();
			this.SuspendLayout();
			// 
			// sep
			// 
			sep.Name = "tlbtnSep1";
			sep.Size = new System.Drawing.Size(6, 25);
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.listView1);
			this.groupBox2.Controls.Add(this.tlbPath);
			this.groupBox2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBox2.Location = new System.Drawing.Point(3, 3);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(553, 360);
			this.groupBox2.TabIndex = 13;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Allgemein";
			// 
			// listView1
			// 
			this.listView1.CheckBoxes = true;
			this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
			this.listView1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listView1.FullRowSelect = true;
			this.listView1.GridLines = true;
			this.listView1.HideSelection = false;
			this.listView1.Location = new System.Drawing.Point(3, 41);
			this.listView1.MultiSelect = false;
			this.listView1.Name = "listView1";
			this.listView1.OwnerDraw = true;
			this.listView1.ShowItemToolTips = true;
			this.listView1.Size = new System.Drawing.Size(547, 316);
			this.listView1.TabIndex = 1;
			this.listView1.UseCompatibleStateImageBehavior = false;
			this.listView1.View = System.Windows.Forms.View.Details;
			this.listView1.DrawColumnHeader += new System.Windows.Forms.DrawListViewColumnHeaderEventHandler(this.listView1_DrawColumnHeader);
			this.listView1.DrawItem += new System.Windows.Forms.DrawListViewItemEventHandler(this.listView1_DrawItem);
			this.listView1.DrawSubItem += new System.Windows.Forms.DrawListViewSubItemEventHandler(this.listView1_DrawSubItem);
			this.listView1.SelectedIndexChanged += new System.EventHandler(this.listView1_SelectedIndexChanged);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Pfad";
			this.columnHeader1.Width = 539;
			// 
			// tlbPath
			// 
			this.tlbPath.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.tlbPath.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.pathAddButton,
            this.pathChangeButton,
            this.pathDeleteButton,
            sep,
            this.checkToolstripButton,
            this.clearToolstripButton});
			this.tlbPath.Location = new System.Drawing.Point(3, 16);
			this.tlbPath.Name = "tlbPath";
			this.tlbPath.Size = new System.Drawing.Size(547, 25);
			this.tlbPath.TabIndex = 0;
			// 
			// pathAddButton
			// 
			this.pathAddButton.Image = global::RaldaRix.Admin.Properties.Resources.add2;
			this.pathAddButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.pathAddButton.Name = "pathAddButton";
			this.pathAddButton.Size = new System.Drawing.Size(89, 22);
			this.pathAddButton.Text = "Hinzufügen";
			this.pathAddButton.ToolTipText = "Anfügen eines neuen Pfades";
			this.pathAddButton.Click += new System.EventHandler(this.pathAddButton_Click);
			// 
			// pathChangeButton
			// 
			this.pathChangeButton.Image = global::RaldaRix.Admin.Properties.Resources.edit;
			this.pathChangeButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.pathChangeButton.Name = "pathChangeButton";
			this.pathChangeButton.Size = new System.Drawing.Size(66, 22);
			this.pathChangeButton.Text = "Ändern";
			this.pathChangeButton.ToolTipText = "Ändern des gewählten Pfades";
			this.pathChangeButton.Click += new System.EventHandler(this.pathChangeButton_Click);
			// 
			// pathDeleteButton
			// 
			this.pathDeleteButton.Image = global::RaldaRix.Admin.Properties.Resources.delete2;
			this.pathDeleteButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.pathDeleteButton.Name = "pathDeleteButton";
			this.pathDeleteButton.Size = new System.Drawing.Size(78, 22);
			this.pathDeleteButton.Text = "Entfernen";
			this.pathDeleteButton.ToolTipText = "Entfernt den Pfad";
			this.pathDeleteButton.Click += new System.EventHandler(this.pathDeleteButton_Click);
			// 
			// checkToolstripButton
			// 
			this.checkToolstripButton.Image = global::RaldaRix.Admin.Properties.Resources.check2;
			this.checkToolstripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.checkToolstripButton.Name = "checkToolstripButton";
			this.checkToolstripButton.Size = new System.Drawing.Size(62, 22);
			this.checkToolstripButton.Text = "Prüfen";
			this.checkToolstripButton.ToolTipText = "Errechnet und testet die Prüfsummen der einzelnen Elemente";
			this.checkToolstripButton.Click += new System.EventHandler(this.checkToolstripButton_Click);
			// 
			// clearToolstripButton
			// 
			this.clearToolstripButton.Image = global::RaldaRix.Admin.Properties.Resources.garbage;
			this.clearToolstripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.clearToolstripButton.Name = "clearToolstripButton";
			this.clearToolstripButton.Size = new System.Drawing.Size(83, 22);
			this.clearToolstripButton.Text = "Bereinigen";
			this.clearToolstripButton.ToolTipText = "Löscht den Cache, die Daten werden bei Bedarf erneut geladen";
			this.clearToolstripButton.Click += new System.EventHandler(this.clearToolstripButton_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.useProxyCheckBox);
			this.groupBox1.Controls.Add(this.anonymousProxyCheckBox);
			this.groupBox1.Controls.Add(this.userNameBox);
			this.groupBox1.Controls.Add(this.userNameLabel);
			this.groupBox1.Controls.Add(this.passwordBox);
			this.groupBox1.Controls.Add(this.passwordLabel);
			this.groupBox1.Controls.Add(this.proxyBox);
			this.groupBox1.Controls.Add(this.proxyLabel);
			this.groupBox1.Controls.Add(this.onlineUpdateCheckBox);
			this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBox1.Location = new System.Drawing.Point(3, 3);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(553, 360);
			this.groupBox1.TabIndex = 3;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Allgemein";
			// 
			// useProxyCheckBox
			// 
			this.useProxyCheckBox.AutoSize = true;
			this.useProxyCheckBox.Location = new System.Drawing.Point(71, 42);
			this.useProxyCheckBox.Name = "useProxyCheckBox";
			this.useProxyCheckBox.Size = new System.Drawing.Size(137, 17);
			this.useProxyCheckBox.TabIndex = 8;
			this.useProxyCheckBox.Text = "Proxyserver verwenden";
			this.useProxyCheckBox.UseVisualStyleBackColor = true;
			this.useProxyCheckBox.CheckedChanged += new System.EventHandler(this.useProxyCheckBox_CheckedChanged);
			// 
			// anonymousProxyCheckBox
			// 
			this.anonymousProxyCheckBox.AutoSize = true;
			this.anonymousProxyCheckBox.Location = new System.Drawing.Point(71, 91);
			this.anonymousProxyCheckBox.Name = "anonymousProxyCheckBox";
			this.anonymousProxyCheckBox.Size = new System.Drawing.Size(102, 17);
			this.anonymousProxyCheckBox.TabIndex = 3;
			this.anonymousProxyCheckBox.Text = "Anonymer Proxy";
			this.anonymousProxyCheckBox.UseVisualStyleBackColor = true;
			this.anonymousProxyCheckBox.CheckedChanged += new System.EventHandler(this.anonymousProxyCheckBox_CheckedChanged);
			// 
			// userNameBox
			// 
			this.userNameBox.Location = new System.Drawing.Point(141, 114);
			this.userNameBox.Name = "userNameBox";
			this.userNameBox.Size = new System.Drawing.Size(190, 20);
			this.userNameBox.TabIndex = 5;
			// 
			// userNameLabel
			// 
			this.userNameLabel.AutoSize = true;
			this.userNameLabel.Location = new System.Drawing.Point(68, 117);
			this.userNameLabel.Name = "userNameLabel";
			this.userNameLabel.Size = new System.Drawing.Size(67, 13);
			this.userNameLabel.TabIndex = 4;
			this.userNameLabel.Text = "Nutzername:";
			// 
			// passwordBox
			// 
			this.passwordBox.Location = new System.Drawing.Point(141, 140);
			this.passwordBox.Name = "passwordBox";
			this.passwordBox.Size = new System.Drawing.Size(190, 20);
			this.passwordBox.TabIndex = 7;
			this.passwordBox.UseSystemPasswordChar = true;
			// 
			// passwordLabel
			// 
			this.passwordLabel.AutoSize = true;
			this.passwordLabel.Location = new System.Drawing.Point(68, 143);
			this.passwordLabel.Name = "passwordLabel";
			this.passwordLabel.Size = new System.Drawing.Size(53, 13);
			this.passwordLabel.TabIndex = 6;
			this.passwordLabel.Text = "Passwort:";
			// 
			// proxyBox
			// 
			this.proxyBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.proxyBox.Location = new System.Drawing.Point(141, 65);
			this.proxyBox.Name = "proxyBox";
			this.proxyBox.Size = new System.Drawing.Size(406, 20);
			this.proxyBox.TabIndex = 2;
			// 
			// proxyLabel
			// 
			this.proxyLabel.AutoSize = true;
			this.proxyLabel.Location = new System.Drawing.Point(68, 68);
			this.proxyLabel.Name = "proxyLabel";
			this.proxyLabel.Size = new System.Drawing.Size(48, 13);
			this.proxyLabel.TabIndex = 1;
			this.proxyLabel.Text = "Adresse:";
			// 
			// onlineUpdateCheckBox
			// 
			this.onlineUpdateCheckBox.AutoSize = true;
			this.onlineUpdateCheckBox.Location = new System.Drawing.Point(71, 19);
			this.onlineUpdateCheckBox.Name = "onlineUpdateCheckBox";
			this.onlineUpdateCheckBox.Size = new System.Drawing.Size(150, 17);
			this.onlineUpdateCheckBox.TabIndex = 0;
			this.onlineUpdateCheckBox.Text = "Online-Update verwenden";
			this.onlineUpdateCheckBox.UseVisualStyleBackColor = true;
			this.onlineUpdateCheckBox.CheckedChanged += new System.EventHandler(this.onlineUpdateCheckBox_CheckedChanged);
			// 
			// okButton
			// 
			this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(579, 381);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 1;
			this.okButton.Text = "&Ok";
			this.okButton.UseVisualStyleBackColor = true;
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(579, 352);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 2;
			this.cancelButton.Text = "&Abbrechen";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.backupTimeoutBox);
			this.groupBox3.Controls.Add(this.label1);
			this.groupBox3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBox3.Location = new System.Drawing.Point(3, 3);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(553, 360);
			this.groupBox3.TabIndex = 0;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Allgemein";
			// 
			// backupTimeoutBox
			// 
			this.backupTimeoutBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.backupTimeoutBox.Location = new System.Drawing.Point(212, 19);
			this.backupTimeoutBox.Name = "backupTimeoutBox";
			this.backupTimeoutBox.Size = new System.Drawing.Size(335, 20);
			this.backupTimeoutBox.TabIndex = 1;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(6, 22);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(200, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Limit für Zeitüberschreitung in Sekunden:";
			// 
			// tabControl1
			// 
			this.tabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.tabControl1.Controls.Add(this.sourcePathTab);
			this.tabControl1.Controls.Add(this.onlineTab);
			this.tabControl1.Controls.Add(this.backupSettingsTab);
			this.tabControl1.Controls.Add(this.extendedPropertiesTab);
			this.tabControl1.Controls.Add(this.mailversandTab);
			this.tabControl1.Location = new System.Drawing.Point(6, 12);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(567, 392);
			this.tabControl1.TabIndex = 0;
			this.tabControl1.Selecting += new System.Windows.Forms.TabControlCancelEventHandler(this.tabControl1_Selecting);
			// 
			// sourcePathTab
			// 
			this.sourcePathTab.Controls.Add(this.groupBox2);
			this.sourcePathTab.Location = new System.Drawing.Point(4, 22);
			this.sourcePathTab.Name = "sourcePathTab";
			this.sourcePathTab.Padding = new System.Windows.Forms.Padding(3);
			this.sourcePathTab.Size = new System.Drawing.Size(559, 366);
			this.sourcePathTab.TabIndex = 0;
			this.sourcePathTab.Text = "Quellverzeichnisse";
			this.sourcePathTab.UseVisualStyleBackColor = true;
			// 
			// onlineTab
			// 
			this.onlineTab.Controls.Add(this.groupBox1);
			this.onlineTab.Location = new System.Drawing.Point(4, 22);
			this.onlineTab.Name = "onlineTab";
			this.onlineTab.Padding = new System.Windows.Forms.Padding(3);
			this.onlineTab.Size = new System.Drawing.Size(559, 366);
			this.onlineTab.TabIndex = 1;
			this.onlineTab.Text = "Online-Update";
			this.onlineTab.UseVisualStyleBackColor = true;
			// 
			// backupSettingsTab
			// 
			this.backupSettingsTab.Controls.Add(this.groupBox3);
			this.backupSettingsTab.Location = new System.Drawing.Point(4, 22);
			this.backupSettingsTab.Name = "backupSettingsTab";
			this.backupSettingsTab.Padding = new System.Windows.Forms.Padding(3);
			this.backupSettingsTab.Size = new System.Drawing.Size(559, 366);
			this.backupSettingsTab.TabIndex = 2;
			this.backupSettingsTab.Text = "Backup";
			this.backupSettingsTab.UseVisualStyleBackColor = true;
			// 
			// extendedPropertiesTab
			// 
			this.extendedPropertiesTab.Controls.Add(this.groupBox5);
			this.extendedPropertiesTab.Controls.Add(this.groupBox4);
			this.extendedPropertiesTab.Location = new System.Drawing.Point(4, 22);
			this.extendedPropertiesTab.Name = "extendedPropertiesTab";
			this.extendedPropertiesTab.Padding = new System.Windows.Forms.Padding(3);
			this.extendedPropertiesTab.Size = new System.Drawing.Size(559, 366);
			this.extendedPropertiesTab.TabIndex = 3;
			this.extendedPropertiesTab.Text = "Erweiterte Eigenschaften";
			this.extendedPropertiesTab.UseVisualStyleBackColor = true;
			// 
			// groupBox5
			// 
			this.groupBox5.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox5.Controls.Add(this.panel1);
			this.groupBox5.Location = new System.Drawing.Point(147, 3);
			this.groupBox5.Name = "groupBox5";
			this.groupBox5.Size = new System.Drawing.Size(391, 359);
			this.groupBox5.TabIndex = 1;
			this.groupBox5.TabStop = false;
			this.groupBox5.Text = "Einstellungen";
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.propertiesListView);
			this.panel1.Controls.Add(this.toolStrip1);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(3, 16);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(385, 340);
			this.panel1.TabIndex = 2;
			// 
			// propertiesListView
			// 
			this.propertiesListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader2,
            this.columnHeader3});
			this.propertiesListView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.propertiesListView.FullRowSelect = true;
			this.propertiesListView.GridLines = true;
			this.propertiesListView.HideSelection = false;
			this.propertiesListView.Location = new System.Drawing.Point(0, 25);
			this.propertiesListView.Name = "propertiesListView";
			this.propertiesListView.ShowItemToolTips = true;
			this.propertiesListView.Size = new System.Drawing.Size(385, 315);
			this.propertiesListView.TabIndex = 1;
			this.propertiesListView.UseCompatibleStateImageBehavior = false;
			this.propertiesListView.View = System.Windows.Forms.View.Details;
			this.propertiesListView.SelectedIndexChanged += new System.EventHandler(this.propertiesListView_SelectedIndexChanged);
			this.propertiesListView.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.propertiesListView_MouseDoubleClick);
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Einstellung";
			this.columnHeader2.Width = 94;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "Wert";
			this.columnHeader3.Width = 310;
			// 
			// toolStrip1
			// 
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addPropertyToolStripButton,
            this.changePropertyToolStripButton,
            this.removePropertyToolStripButton});
			this.toolStrip1.Location = new System.Drawing.Point(0, 0);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new System.Drawing.Size(385, 25);
			this.toolStrip1.TabIndex = 0;
			this.toolStrip1.Text = "toolStrip1";
			// 
			// addPropertyToolStripButton
			// 
			this.addPropertyToolStripButton.Image = global::RaldaRix.Admin.Properties.Resources.add2;
			this.addPropertyToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.addPropertyToolStripButton.Name = "addPropertyToolStripButton";
			this.addPropertyToolStripButton.Size = new System.Drawing.Size(89, 22);
			this.addPropertyToolStripButton.Text = "Hinzufügen";
			this.addPropertyToolStripButton.ToolTipText = "Hinzufügen einer neuen Einstellung";
			this.addPropertyToolStripButton.Click += new System.EventHandler(this.addPropertyToolStripButton_Click);
			// 
			// changePropertyToolStripButton
			// 
			this.changePropertyToolStripButton.Image = global::RaldaRix.Admin.Properties.Resources.edit;
			this.changePropertyToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.changePropertyToolStripButton.Name = "changePropertyToolStripButton";
			this.changePropertyToolStripButton.Size = new System.Drawing.Size(66, 22);
			this.changePropertyToolStripButton.Text = "Ändern";
			this.changePropertyToolStripButton.ToolTipText = "Ändern einer Einstellung";
			this.changePropertyToolStripButton.Click += new System.EventHandler(this.changePropertyToolStripButton_Click);
			// 
			// removePropertyToolStripButton
			// 
			this.removePropertyToolStripButton.Image = global::RaldaRix.Admin.Properties.Resources.delete2;
			this.removePropertyToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.removePropertyToolStripButton.Name = "removePropertyToolStripButton";
			this.removePropertyToolStripButton.Size = new System.Drawing.Size(78, 22);
			this.removePropertyToolStripButton.Text = "Entfernen";
			this.removePropertyToolStripButton.ToolTipText = "Entfernen der Einstellung";
			this.removePropertyToolStripButton.Click += new System.EventHandler(this.removePropertyToolStripButton_Click);
			// 
			// groupBox4
			// 
			this.groupBox4.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
			this.groupBox4.Controls.Add(this.elementListView);
			this.groupBox4.Location = new System.Drawing.Point(3, 3);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Size = new System.Drawing.Size(138, 359);
			this.groupBox4.TabIndex = 0;
			this.groupBox4.TabStop = false;
			this.groupBox4.Text = "Elemente";
			// 
			// elementListView
			// 
			this.elementListView.Dock = System.Windows.Forms.DockStyle.Fill;
			listViewGroup6.Header = "Datenbanken";
			listViewGroup6.Name = "databases";
			listViewGroup6.Tag = "databases";
			this.elementListView.Groups.AddRange(new System.Windows.Forms.ListViewGroup[] {
            listViewGroup6});
			this.elementListView.HideSelection = false;
			this.elementListView.Location = new System.Drawing.Point(3, 16);
			this.elementListView.Name = "elementListView";
			this.elementListView.ShowItemToolTips = true;
			this.elementListView.Size = new System.Drawing.Size(132, 340);
			this.elementListView.SmallImageList = this.elementListViewImageList;
			this.elementListView.TabIndex = 0;
			this.elementListView.UseCompatibleStateImageBehavior = false;
			this.elementListView.View = System.Windows.Forms.View.SmallIcon;
			this.elementListView.SelectedIndexChanged += new System.EventHandler(this.elementListView_SelectedIndexChanged);
			// 
			// elementListViewImageList
			// 
			this.elementListViewImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("elementListViewImageList.ImageStream")));
			this.elementListViewImageList.TransparentColor = System.Drawing.Color.Transparent;
			this.elementListViewImageList.Images.SetKeyName(0, "data.png");
			// 
			// mailversandTab
			// 
			this.mailversandTab.Controls.Add(this.groupBox7);
			this.mailversandTab.Controls.Add(this.groupBox6);
			this.mailversandTab.Location = new System.Drawing.Point(4, 22);
			this.mailversandTab.Name = "mailversandTab";
			this.mailversandTab.Padding = new System.Windows.Forms.Padding(3);
			this.mailversandTab.Size = new System.Drawing.Size(559, 366);
			this.mailversandTab.TabIndex = 4;
			this.mailversandTab.Text = "Mailversand";
			this.mailversandTab.UseVisualStyleBackColor = true;
			// 
			// groupBox7
			// 
			this.groupBox7.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox7.Controls.Add(this.sendFailedBackup);
			this.groupBox7.Controls.Add(this.sendSuccessfulBackup);
			this.groupBox7.Location = new System.Drawing.Point(6, 233);
			this.groupBox7.Name = "groupBox7";
			this.groupBox7.Size = new System.Drawing.Size(547, 127);
			this.groupBox7.TabIndex = 1;
			this.groupBox7.TabStop = false;
			this.groupBox7.Text = "Wann sollen Mails versendet werden?";
			// 
			// sendFailedBackup
			// 
			this.sendFailedBackup.AutoSize = true;
			this.sendFailedBackup.Location = new System.Drawing.Point(7, 43);
			this.sendFailedBackup.Name = "sendFailedBackup";
			this.sendFailedBackup.Size = new System.Drawing.Size(233, 17);
			this.sendFailedBackup.TabIndex = 1;
			this.sendFailedBackup.Text = "bei Fehlern während des täglichen Backups";
			this.sendFailedBackup.UseVisualStyleBackColor = true;
			// 
			// sendSuccessfulBackup
			// 
			this.sendSuccessfulBackup.AutoSize = true;
			this.sendSuccessfulBackup.Location = new System.Drawing.Point(7, 20);
			this.sendSuccessfulBackup.Name = "sendSuccessfulBackup";
			this.sendSuccessfulBackup.Size = new System.Drawing.Size(195, 17);
			this.sendSuccessfulBackup.TabIndex = 0;
			this.sendSuccessfulBackup.Text = "bei erfolgreichen täglichen Backups";
			this.sendSuccessfulBackup.UseVisualStyleBackColor = true;
			// 
			// groupBox6
			// 
			this.groupBox6.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox6.Controls.Add(this.testButton);
			this.groupBox6.Controls.Add(this.smtpFromBox);
			this.groupBox6.Controls.Add(this.label7);
			this.groupBox6.Controls.Add(this.smtpRecipientBox);
			this.groupBox6.Controls.Add(this.label6);
			this.groupBox6.Controls.Add(this.sslBox);
			this.groupBox6.Controls.Add(this.smtpPasswordBox);
			this.groupBox6.Controls.Add(this.label5);
			this.groupBox6.Controls.Add(this.smtpUserBox);
			this.groupBox6.Controls.Add(this.label4);
			this.groupBox6.Controls.Add(this.smtpPortBox);
			this.groupBox6.Controls.Add(this.label3);
			this.groupBox6.Controls.Add(this.smtpServerBox);
			this.groupBox6.Controls.Add(this.label2);
			this.groupBox6.Location = new System.Drawing.Point(6, 3);
			this.groupBox6.Name = "groupBox6";
			this.groupBox6.Size = new System.Drawing.Size(547, 224);
			this.groupBox6.TabIndex = 0;
			this.groupBox6.TabStop = false;
			this.groupBox6.Text = "Kontoeinstellungen";
			// 
			// testButton
			// 
			this.testButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.testButton.Location = new System.Drawing.Point(385, 195);
			this.testButton.Name = "testButton";
			this.testButton.Size = new System.Drawing.Size(156, 23);
			this.testButton.TabIndex = 7;
			this.testButton.Text = "&Maileinstellungen testen";
			this.testButton.UseVisualStyleBackColor = true;
			this.testButton.Click += new System.EventHandler(this.testButton_Click);
			// 
			// smtpFromBox
			// 
			this.smtpFromBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.smtpFromBox.Location = new System.Drawing.Point(108, 172);
			this.smtpFromBox.Name = "smtpFromBox";
			this.smtpFromBox.Size = new System.Drawing.Size(433, 20);
			this.smtpFromBox.TabIndex = 6;
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(6, 175);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(55, 13);
			this.label7.TabIndex = 10;
			this.label7.Text = "Absender:";
			// 
			// smtpRecipientBox
			// 
			this.smtpRecipientBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.smtpRecipientBox.Location = new System.Drawing.Point(108, 146);
			this.smtpRecipientBox.Name = "smtpRecipientBox";
			this.smtpRecipientBox.Size = new System.Drawing.Size(433, 20);
			this.smtpRecipientBox.TabIndex = 5;
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(6, 149);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(79, 13);
			this.label6.TabIndex = 8;
			this.label6.Text = "Mailempfänger:";
			// 
			// sslBox
			// 
			this.sslBox.AutoSize = true;
			this.sslBox.Location = new System.Drawing.Point(108, 71);
			this.sslBox.Name = "sslBox";
			this.sslBox.Size = new System.Drawing.Size(102, 17);
			this.sslBox.TabIndex = 2;
			this.sslBox.Text = "SSL verwenden";
			this.sslBox.UseVisualStyleBackColor = true;
			// 
			// smtpPasswordBox
			// 
			this.smtpPasswordBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.smtpPasswordBox.Location = new System.Drawing.Point(108, 120);
			this.smtpPasswordBox.Name = "smtpPasswordBox";
			this.smtpPasswordBox.PasswordChar = '*';
			this.smtpPasswordBox.Size = new System.Drawing.Size(433, 20);
			this.smtpPasswordBox.TabIndex = 4;
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(6, 123);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(86, 13);
			this.label5.TabIndex = 6;
			this.label5.Text = "SMTP-Passwort:";
			// 
			// smtpUserBox
			// 
			this.smtpUserBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.smtpUserBox.Location = new System.Drawing.Point(108, 94);
			this.smtpUserBox.Name = "smtpUserBox";
			this.smtpUserBox.Size = new System.Drawing.Size(433, 20);
			this.smtpUserBox.TabIndex = 3;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(6, 97);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(65, 13);
			this.label4.TabIndex = 4;
			this.label4.Text = "SMTP-User:";
			// 
			// smtpPortBox
			// 
			this.smtpPortBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.smtpPortBox.Location = new System.Drawing.Point(108, 45);
			this.smtpPortBox.Name = "smtpPortBox";
			this.smtpPortBox.Size = new System.Drawing.Size(433, 20);
			this.smtpPortBox.TabIndex = 1;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(6, 48);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(62, 13);
			this.label3.TabIndex = 2;
			this.label3.Text = "SMTP-Port:";
			// 
			// smtpServerBox
			// 
			this.smtpServerBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.smtpServerBox.Location = new System.Drawing.Point(108, 19);
			this.smtpServerBox.Name = "smtpServerBox";
			this.smtpServerBox.Size = new System.Drawing.Size(433, 20);
			this.smtpServerBox.TabIndex = 0;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(6, 22);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(74, 13);
			this.label2.TabIndex = 0;
			this.label2.Text = "SMTP-Server:";
			// 
			// ConfigurationDialog
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(666, 416);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.tabControl1);
			this.KeyPreview = true;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(682, 455);
			this.Name = "ConfigurationDialog";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "lanvotro - Einstellungen";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ConfigurationDialog_FormClosing);
			this.Load += new System.EventHandler(this.ConfigurationDialog_Load);
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.tlbPath.ResumeLayout(false);
			this.tlbPath.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			this.tabControl1.ResumeLayout(false);
			this.sourcePathTab.ResumeLayout(false);
			this.onlineTab.ResumeLayout(false);
			this.backupSettingsTab.ResumeLayout(false);
			this.extendedPropertiesTab.ResumeLayout(false);
			this.groupBox5.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.groupBox4.ResumeLayout(false);
			this.mailversandTab.ResumeLayout(false);
			this.groupBox7.ResumeLayout(false);
			this.groupBox7.PerformLayout();
			this.groupBox6.ResumeLayout(false);
			this.groupBox6.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		#endregion
	} // class ConfigurationDialog
} // namespace RaldaRix.Admin.Overview.Configuration
