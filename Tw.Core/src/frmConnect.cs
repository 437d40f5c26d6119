/*
 * A modal dialog that lets the user choose an ADO.NET provider and edit its connection string,
 * either through simple fields or through a property grid. It tests the connection on a background
 * thread and then opens the DBCon it was given. Constructors and tab switches call
 * UpdateConnectionStringSettings, which goes to SetConnectionStringBindings or
 * ClearConnectionStringBindings to rebind the controls to a ConnectionStringHost wrapped around
 * the provider's builder. OK raises BeforeConnect and then BeginConnect. EndConnect comes back on
 * the UI thread, records the string in ConnectPersistInfoData, connects the real DBCon and closes
 * with OK. arCurrent marks the single attempt whose outcome still counts.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Windows.Forms;

using RaldaRix.Core.Ctrls;
using RaldaRix.Core.Data;
using RaldaRix.Core.Stuff;

namespace RaldaRix.Core
{
	////-----------------------------------------------------------------

	public class frmConnect : Form
	{
		#region -- class ConnectionStringHost ---------------------------

		/// <summary>
		/// Gives a DbConnectionStringBuilder's provider-specific keys fixed property names, so the
		/// WinForms bindings use the same member names for every provider; each subclass supplies
		/// only the key strings.
		/// </summary>
		private abstract class ConnectionStringHost
		{
			/// <summary>
			/// The builder taken from con.ConnectionStringObject; every setter below writes
			/// straight into it, so edits change con's connection string at once.
			/// </summary>
			private DbConnectionStringBuilder csb;

			protected abstract string KeyDataSource	{ get; }
			protected abstract string KeyUserID	{ get; }
			protected abstract string KeyPassword { get; }
			protected abstract string KeyIntegrated	{ get; }
			protected abstract string KeySavePassword { get; }
			protected abstract string KeyDatabase { get; }

			public ConnectionStringHost(DbConnectionStringBuilder csb)
			{
				this.csb = csb;
			} // ctor

			/// <summary>
			/// Turns one row of con.GetDataSources() into a combo-box entry for EnumDataSources;
			/// the SQL and SA hosts override it, the others return this placeholder.
			/// </summary>
			public virtual string GetDataSourceName(DataRow oRow)
			{
				return "Not Impl.";
			} // func GetDataSourceName

			public string DataSource
			{
				get { return (string)csb[KeyDataSource]; }
				set { csb[KeyDataSource] = value; }
			} // prop DataSource

			public string Password
			{
				get { return (string)csb[KeyPassword]; }
				set { csb[KeyPassword] = value; }
			} // prop Password

			public string UserID
			{
				get { return (string)csb[KeyUserID]; }
				set { csb[KeyUserID] = value; }
			} // prop UserID

			public bool Integrated
			{
				get { return (bool)csb[KeyIntegrated]; }
				set { csb[KeyIntegrated] = value; }
			} // prop Integrated

			public bool SavePassword
			{
				// Converted rather than cast, so a value the builder holds as a string such as
				// "True" still reads as a bool.
				get { return Convert.ToBoolean(csb[KeySavePassword]); }
				set { csb[KeySavePassword] = value; }
			} // prop SavePassword

			public string Database
			{
				get { return (string)csb[KeyDatabase]; }
				set { csb[KeyDatabase] = value; }
			} // prop Database

			/// <summary>
			/// SetConnectionStringBindings uses this to show and bind chkIntegrated; HasDatabase
			/// likewise gates txtDatabase and lblDatabase.
			/// </summary>
			public virtual bool HasIntegratedLogin	{ get { return true; } }
			public virtual bool HasDatabase { get { return true; } }
		} // class ConnectionStringHost

		////-------------------------------------------------------------

		private class SqlConnectionStringHost : ConnectionStringHost
		{
			public SqlConnectionStringHost(DbConnectionStringBuilder csb)
				: base(csb)
			{
			} // ctor

			protected override string KeyDataSource { get { return "Data Source"; } }
			protected override string KeyUserID { get { return "User ID"; } }
			protected override string KeyPassword { get { return "Password"; } }
			protected override string KeyIntegrated { get { return "Integrated Security"; } }
			protected override string KeySavePassword { get { return "Persist Security Info"; } }
			protected override string KeyDatabase { get { return "Initial Catalog"; } }

			/// <summary>
			/// With values "srv" and "inst" in the first two columns the result is "srv\inst"; when
			/// the second column is DBNull it is just "srv".
			/// </summary>
			public override string GetDataSourceName(DataRow oRow)
			{
				if (oRow[1] is DBNull)
					return (string)oRow[0];
				else
					return String.Format("{0}\\{1}", oRow[0], oRow[1]);
			} // func GetDataSourceName

			public override bool HasIntegratedLogin { get { return true; } }
		} // class SqlConnectionStringHost

		////-------------------------------------------------------------
		
		private class SAConnectionStringHost : ConnectionStringHost
		{
			public SAConnectionStringHost(DbConnectionStringBuilder csb)
				: base(csb)
			{
			} // ctor

			public override string GetDataSourceName(DataRow oRow)
			{
				return (string)oRow[0];
			} // func GetDataSourceName

			protected override string KeyDataSource { get { return "Server Name"; } }
			protected override string KeyUserID	{ get { return "User ID"; } }
			protected override string KeyPassword { get { return "Password"; } }
			/// <summary>
			/// Reading this key throws; because HasIntegratedLogin is false below,
			/// SetConnectionStringBindings does not bind Integrated for this host.
			/// </summary>
			protected override string KeyIntegrated { get { throw new InternalException("Not implemented"); } }
			protected override string KeySavePassword { get { return "Persist Security Info"; } }
			protected override string KeyDatabase { get { return "DatabaseName"; } }

			public override bool HasIntegratedLogin { get { return false; } }
		} // class SAConnectionStringHost

		////-------------------------------------------------------------

		private class OracleConnectionStringHost : ConnectionStringHost
		{
			public OracleConnectionStringHost(DbConnectionStringBuilder csb)
				: base(csb)
			{
			} // ctor

			protected override string KeyDataSource { get { return "Data Source"; } }
			protected override string KeyUserID	{ get { return "User ID"; } }
			protected override string KeyPassword { get { return "Password"; } }
			protected override string KeyIntegrated { get { return "Integrated Security"; } }
			protected override string KeySavePassword { get { return "Persist Security Info"; } }
			protected override string KeyDatabase { get { return "DatabaseName"; } }

			public override bool HasIntegratedLogin { get { return true; } }
			/// <summary>
			/// The database field is hidden for this host, so this form does not bind its
			/// DatabaseName key.
			/// </summary>
			public override bool HasDatabase { get { return false; } }
		} // class OracleConnectionStringHost

		////-------------------------------------------------------------

		private class Searcher
		{
			/// <summary>
			/// Marker item placed last in cbbDataSource; selecting it makes
			/// cbbDataSource_SelectedIndexChanged run EnumDataSources.
			/// </summary>
			public override string ToString()
			{
				return "<Suchen>";
			} // func ToString
		} // class Searcher
		
		#endregion

		////-----------------------------------------------------------------

		public class BeforeConnectArgs : EventArgs
		{
			/// <summary>
			/// Passed to BeforeConnect handlers; if a handler sets Cancel, cmdOk_Click does not
			/// start the test connection.
			/// </summary>
			private DBCon oCon;
			private bool lCancel;

			internal BeforeConnectArgs(DBCon oCon)
			{
				this.oCon = oCon;
			} // ctor

			public DBCon Connection { get { return oCon; } }
			public bool Cancel { get { return lCancel; } set { lCancel = value; } }
		} // class BeforeConnectArgs

		////-----------------------------------------------------------------

		public event EventHandler<BeforeConnectArgs> BeforeConnect;
		/// <summary>
		/// Created on the first BeginConnect and kept, so EndConnect can call EndInvoke on the same
		/// delegate that started the call.
		/// </summary>
		private Action<string> procConnect;
		/// <summary>
		/// Handle of the test whose result is still wanted, null when idle; CancelConnect clears
		/// it, so a test that finishes later is ignored.
		/// </summary>
		private IAsyncResult arCurrent = null;
		/// <summary>
		/// Set by the Cancel button, read and reset in OnClosing.
		/// </summary>
		private bool lCancelClicked = false;

		private ConnectionStringHost csbHost;
		private ConnectPersistInfoData oData;
		/// <summary>
		/// True when a constructor built oData itself from app data; Dispose then frees it.
		/// </summary>
		private bool lDataOwner;

		private DBCon con;

		private System.ComponentModel.IContainer components;
		private RaldaRix.Core.Ctrls.TwTabControl tabs;
		private System.Windows.Forms.TabPage tabConnection;
		private System.Windows.Forms.TabPage tabAdvanced;
		private RaldaRix.Core.Ctrls.TwButton cmdOk;
		private RaldaRix.Core.Ctrls.TwButton cmdCancel;
		private RaldaRix.Core.Ctrls.TwComboBox cbbDataSource;
		private RaldaRix.Core.Ctrls.TwPropertyGrid propExtended;
		private RaldaRix.Core.Ctrls.TwTextBox txtPassword;
		private RaldaRix.Core.Ctrls.TwTextBox txtUser;
		private RaldaRix.Core.Ctrls.TwCheckBox chkSavePassword;
		private RaldaRix.Core.Ctrls.TwCheckBox chkIntegrated;
		private RaldaRix.Core.Ctrls.TwTextBox txtDatabase;
		private System.Windows.Forms.TabPage tabProvider;
		private RaldaRix.Core.Ctrls.TwListBox lstFactories;
		private System.Windows.Forms.BindingSource bsFactories;
		private RaldaRix.Core.Ctrls.TwTextBox txtAssembly;
		private RaldaRix.Core.Ctrls.TwTextBox txtInvariantName;
		private RaldaRix.Core.Ctrls.TwTextBox txtDescription;
		private RaldaRix.Core.Ctrls.TwLabel lblDatabase;

		/// <summary>
		/// Without persisted data the combo shows no saved entries and nothing is recorded after
		/// connecting.
		/// </summary>
		public frmConnect(DBCon con)
			: this(con, (ConnectPersistInfoData)null)
		{
		} // ctor

		public frmConnect(DBCon con, string sValuePath)
			: this(con, ConnectPersistInfoData.FromAppData(AppEnv.Data.Instance, sValuePath))
		{
			// Set after the chained constructor has run; the data was created here, so this form
			// frees it in Dispose.
			lDataOwner = true;
		} // ctor

		public frmConnect(DBCon con, AppDataSectionInstance oInst, string sValuePath)
			: this(con, ConnectPersistInfoData.FromAppData(oInst, sValuePath))
		{
			lDataOwner = true;
		} // ctor

		/// <summary>
		/// With no provider on con, every registered factory is listed, and a provider named by the
		/// saved string is preselected with the connection tab shown. With a provider already set,
		/// the saved string is applied but the provider is kept, and the provider tab is removed.
		/// </summary>
		public frmConnect(DBCon con, ConnectPersistInfoData oData)
		{
			InitializeComponent();

			this.con = con;
			this.oData = oData;

			// only list ext. supported provider
			if (con.Provider == null)
			{
				// bind the provider list data
				bsFactories.DataSource = DbProviderFactories.GetFactoryClasses();
				// Never-update bindings: these read-only boxes only show the factory row that is
				// currently selected.
				lstFactories.DisplayMember = "Name";
				txtDescription.DataBindings.Add("Text", bsFactories, "Description", false, DataSourceUpdateMode.Never);
				txtInvariantName.DataBindings.Add("Text", bsFactories, "InvariantName", false, DataSourceUpdateMode.Never);
				txtAssembly.DataBindings.Add("Text", bsFactories, "AssemblyQualifiedName", false, DataSourceUpdateMode.Never);

				if (oData != null)
				{
					// Applying the saved string may set con.Provider, which is then looked up
					// without regard to case among the factory rows.
					con.ConnectionString = oData.LastConnectionString;

					if (!String.IsNullOrEmpty(con.Provider))
					{
						for (int i = 0; i < bsFactories.Count; i++)
						{
							DataRowView dr = (DataRowView)bsFactories[i];
							if (String.Compare((string)dr["InvariantName"], con.Provider, true) == 0)
							{
								bsFactories.Position = i;
								break;
							} // if
						} // for

						// wenn ein eintrag gefunden wurde, dann gleich in die erste seite springen
						tabs.SelectedTab = tabConnection;
					} // if
				} // if

				// binding auf verbindung einrichten
				UpdateConnectionStringSettings(true, false);
			}
			else // oder provider auf initialen wert setzen
			{
				if (oData != null && !String.IsNullOrEmpty(oData.LastConnectionString))
				{
					// The caller's provider wins; if the saved string switched it, it is set back.
					string sOldProvider = con.Provider;
					con.ConnectionString = oData.LastConnectionString;
					if (sOldProvider != con.Provider)
						con.Provider = sOldProvider;
				}
				// und nur die zweite seite einstellungsseite anzeigen
				tabs.TabPages.RemoveAt(0);

				// binding auf verbindung einrichten
				UpdateConnectionStringSettings(true, false);
			} // if
		} // ctor
		
		/// <summary>
		/// While a test is pending, a close started by the Cancel button only drops the test and
		/// keeps the dialog open; any other close request lets it close and also drops the test.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			if (arCurrent == null)
				base.OnClosing(e);
			else
			{
				e.Cancel = lCancelClicked;
				CancelConnect();
			} // if
			// Reset so that a later close from another source is not taken for the Cancel button.
			lCancelClicked = false;
		} // proc OnClosing

		/// <summary>
		/// With lCanClear, old bindings and the connection string are dropped and the provider is
		/// set anew; a load error is shown and false is returned, which cancels the tab switch.
		/// Without it, the provider is only set when there is no connection string yet, so a
		/// restored one survives.
		/// </summary>
		private bool SetConnectionStringBindings(bool lCanClear, string sProvider)
		{
			// Provider löschen
			if (lCanClear)
			{
				try
				{
					ClearConnectionStringBindings();
					con.Provider = sProvider; // SetProvider und CreateCommand Aufruf: erzeugt ConnectionStringBuilder
				}
				catch (Exception e)
				{
					StdDias.ShowException(e, this, "Provider konnte nicht geladen werden.");
					return false;
				}
			}
			else if (String.IsNullOrEmpty(con.ConnectionString))
				con.Provider = sProvider;

			DbConnectionStringBuilder csbCurrent = con.ConnectionStringObject;
			// Sonderbindungen einrichten, Überprüfen, ob edles in obere Steuerung geladen werden soll
			switch (csbCurrent == null ? null : csbCurrent.GetType().Name)
			{
				case "SqlConnectionStringBuilder":
					csbHost = new SqlConnectionStringHost(csbCurrent);
					break;
				case "SAConnectionStringBuilder":
					csbHost = new SAConnectionStringHost(csbCurrent);
					break;
				case "OracleConnectionStringBuilder":
					csbHost = new OracleConnectionStringHost(csbCurrent);
					break;
				default:
					csbHost = null;
					break;
			} // switch

			// binden
			cbbDataSource.Enabled = txtUser.Enabled = txtPassword.Enabled = chkIntegrated.Enabled = chkSavePassword.Enabled = txtDatabase.Enabled = csbHost != null;
			cmdOk.Enabled = true;

			if (csbHost != null)
			{
				cbbDataSource.DataBindings.Add("Text", csbHost, "DataSource", false, DataSourceUpdateMode.OnPropertyChanged);
				txtUser.DataBindings.Add("Text", csbHost, "UserID", false, DataSourceUpdateMode.OnPropertyChanged);
				txtPassword.DataBindings.Add("Text", csbHost, "Password", false, DataSourceUpdateMode.OnPropertyChanged);               
				chkSavePassword.DataBindings.Add("Checked", csbHost, "SavePassword", false, DataSourceUpdateMode.OnPropertyChanged);

				// The assignment inside the condition sets visibility and decides on binding in
				// one step.
				if (chkIntegrated.Visible = csbHost.HasIntegratedLogin)
				{
					Binding bindIntegrated = chkIntegrated.DataBindings.Add("Checked", csbHost, "Integrated", false, DataSourceUpdateMode.OnPropertyChanged);
					// Format runs each time the builder value is pushed into the checkbox, keeping
					// the credential fields' enabled state in line with it.
					bindIntegrated.Format += new ConvertEventHandler(bindIntegrated_Format);
				}

				if (txtDatabase.Visible = lblDatabase.Visible = csbHost.HasDatabase)
					txtDatabase.DataBindings.Add("Text", csbHost, "Database", true, DataSourceUpdateMode.OnPropertyChanged);
			} // if

		    propExtended.SelectedObject = csbCurrent;

			// Rebuilt on every rebind: saved entries for the current provider come first, then the
			// Searcher, which EnumDataSources expects to be last.
			cbbDataSource.Items.Clear();
			if (oData != null)
			{
				foreach (ConnectPersistInfo O in oData[con.Provider])
					cbbDataSource.Items.Add(O);
			} // if
			if (con.CanEnumerateDataSources)
				cbbDataSource.Items.Add(new Searcher());

			return true;
		} // proc SetConnectionStringBindings

		/// <summary>
		/// Also disables OK, so with no provider chosen no connection can start; it always reports
		/// success.
		/// </summary>
		private bool ClearConnectionStringBindings()
		{
			// aktuelle verbindungszeichenfolge löschen
			con.ConnectionString = null;

			// aktuelle Bindungen löschen
			cbbDataSource.DataBindings.Clear();
			txtUser.DataBindings.Clear();
			txtPassword.DataBindings.Clear();
			chkIntegrated.DataBindings.Clear();
			chkSavePassword.DataBindings.Clear();
			txtDatabase.DataBindings.Clear();

			cbbDataSource.Enabled = txtUser.Enabled = txtPassword.Enabled = chkIntegrated.Enabled = chkSavePassword.Enabled = txtDatabase.Enabled = cmdOk.Enabled = false;

			propExtended.SelectedObject = null;
			csbHost = null;

			// Erfolg
			return true;
		} // proc ClearConnectionStringBindings

		/// <summary>
		/// Returns true without work when the selected provider equals con.Provider, unless lFirst
		/// forces a rebind to con's own provider. For example, picking another factory and then
		/// changing tabs calls this with (false, true), and the bindings are cleared and rebuilt
		/// for the new provider.
		/// </summary>
		private bool UpdateConnectionStringSettings(bool lFirst, bool lCanClear)
		{
			// welcher provider wurde ausgewählt
			string sNewProvider;
			if (bsFactories.DataSource == null) // bsFactories wird in dem Fall nicht verwendet
				sNewProvider = con.Provider;
			else if (bsFactories.Position == -1) // gar nichts ausgewählt (sollte nicht passieren)
				sNewProvider = null;
			else
				sNewProvider = (string)((DataRowView)bsFactories.Current).Row["InvariantName"];

			if ((lFirst || con.Provider != sNewProvider))
			{
				if (sNewProvider == null)
					return ClearConnectionStringBindings();
				else
					return SetConnectionStringBindings(lCanClear, lFirst ? con.Provider : sNewProvider);
			}
			else
				return true;
		} // proc UpdateConnectionStringSettings

		/// <summary>
		/// Only plain string items are compared, without regard to case; saved ConnectPersistInfo
		/// entries and the Searcher are skipped.
		/// </summary>
		private bool DataSourceExists(string sDataSource)
		{
			foreach (Object O in cbbDataSource.Items)
			{
				if (O is string && String.Compare((string)O, sDataSource, true) == 0)
					return true;
			} // foreach
			return false;
		} // proc DataSourceExists

		private void EnumDataSources()
		{
			// Starts at the Searcher's index, so new names go in before it in row order and it
			// stays last.
			int iPos = cbbDataSource.Items.Count - 1;

			WaitCursor oWait = new WaitCursor();
			try
			{
				foreach (DataRow dr in con.GetDataSources().Rows)
				{
					string sPart = csbHost.GetDataSourceName(dr);
					if (!DataSourceExists(sPart))
						cbbDataSource.Items.Insert(iPos++, sPart);
				} // foreach
			}
			finally
			{
				oWait.Dispose();
			}

			// Clears the selection, which would otherwise stay on the Searcher, and opens the list
			// so the user can pick a found name.
			cbbDataSource.SelectedIndex = -1;
			cbbDataSource.DroppedDown = true;
		} // proc EnumDataSources

		/// <summary>
		/// Runs on each value flowing from the builder; when integrated login is checked, user,
		/// password and save-password are disabled.
		/// </summary>
		private void bindIntegrated_Format(object sender, ConvertEventArgs e)
		{
			txtUser.Enabled = txtPassword.Enabled = chkSavePassword.Enabled = !(bool)e.Value;
		} // event bindIntegrated_Format

		private void lstFactories_DoubleClick(object sender, System.EventArgs e)
		{
			// erste auswahl wird ein provider ausgewählt, dann gleich zu seite zwei springen
			if (bsFactories.Position >= 0)
				tabs.SelectedTab = tabConnection;
		} // event lstFactories_DoubleClick

		/// <summary>
		/// Every tab change first applies the provider choice, and a failed provider load keeps the
		/// current tab. Entering the connection tab resumes the binding, so the fields reload
		/// values that may have been changed in the property grid.
		/// </summary>
		private void tabs_Selecting(object sender, TabControlCancelEventArgs e)
		{
			// wichtig: datenbindung aktualisieren (hier Text -> Verbidung)
			e.Cancel = !UpdateConnectionStringSettings(false, true);

			// daten aktualisieren
			if (csbHost != null && e.TabPage == tabConnection)
				this.BindingContext[csbHost].ResumeBinding();
		} // event tabs_Selecting

		/// <summary>
		/// A saved entry replaces the builder's whole content. Binding is suspended around this so
		/// the controls do not push their old values back during the change, then resumed to reload
		/// them.
		/// </summary>
		private void cbbDataSource_SelectedIndexChanged(object sender, EventArgs e)
		{
			object oSelected = cbbDataSource.SelectedItem;
			if (oSelected is Searcher) // Suche ist ausgewählt
				EnumDataSources();
			else if (oSelected is ConnectPersistInfo)
			{
				try
				{
					// damit wir hier nicht mit unserm host sowie mit dem binding
					// zirkuliert keine änderung feststellen
					BindingContext[csbHost].SuspendBinding();

					// hier aus dem oData Datenbankingo ein connection string bild, 
					// welches wir im Moment nicht als ausswahlmöglichkeit anbieten.
					con.ConnectionStringObject.ConnectionString = ((ConnectPersistInfo)oSelected).ConnectionString;
				}
				finally
				{
					BindingContext[csbHost].ResumeBinding();
				}
			}
		} // event cbbDataSource_SelectedIndexChanged

		/// <summary>
		/// Any earlier attempt is dropped first; tabs and OK stay disabled until CancelConnect
		/// runs. BeginInvoke runs TestConnection on a thread-pool thread.
		/// </summary>
		private void BeginConnect()
		{
			if (procConnect == null)
				procConnect = new Action<string>(TestConnection);

			if (arCurrent != null)
				CancelConnect();

			try
			{
				tabs.Enabled = false;
				cmdOk.Enabled = false;
				arCurrent = procConnect.BeginInvoke(con.ConnectionString, new AsyncCallback(EndConnect), null);
			}
			catch (Exception e)
			{
				StdDias.ShowException(e, this, e.Message);
			}
		} // proc BeginConnect

		/// <summary>
		/// Uses a separate DBCon built from a copy of the string, so the dialog's con is left
		/// untouched; any exception comes back through EndInvoke.
		/// </summary>
		private void TestConnection(string sConStr)
		{
			// ist die verbindung ok?
			using (DBCon oC = new DBCon(sConStr, false))
			{
				oC.Connect();
				oC.Disconnect();
			}
		} // proc TestConnection

		/// <summary>
		/// Only resets state; a test already running still finishes, and EndConnect ignores it
		/// because its handle no longer matches.
		/// </summary>
		private void CancelConnect()
		{
			arCurrent = null;
			cmdOk.Enabled = true;
			tabs.Enabled = true;
		} // proc CancelConnect

		/// <summary>
		/// Called on a worker thread when the test ends, then run again through Invoke on the UI
		/// thread.
		/// </summary>
		private void EndConnect(IAsyncResult ar)
		{
			// nach managed thread switch: Sicherstellen, dass wir im eigenen Thread sind
			if (this.InvokeRequired)
			{
				this.Invoke(new Action<IAsyncResult>(EndConnect), ar);
				return;
			}

			// normal weiterarbeiten
			bool lCurrent = ar == arCurrent;
			try
			{
				// EndInvoke rethrows a failure from TestConnection, which goes to the outer catch.
				procConnect.EndInvoke(ar);

				CancelConnect();

				if (lCurrent) // wenn wir hier nicht canceln, dann kommt die verbindung ganz gut
				{
					// Datensatz speichern
					bool lPasswordCleared = false;
					string sPassword = null;
					if (csbHost != null)
					{
						// Blanking the password before the entry is stored keeps it out of the
						// remembered connection string unless the user asked to save it; the
						// entered value is put back on the live builder before the final Connect.
						if (!csbHost.SavePassword)
						{
							sPassword = csbHost.Password;
							csbHost.Password = "";
							lPasswordCleared = true;
						}
						// Saved as history under the provider and data source shown in the combo
						// for that provider.
						if (oData != null)
							oData.Add(con.Provider, csbHost.DataSource, con.ConnectionStringObject.ConnectionString);
					} // if

					// ConnectionString für die nächste verbindung merken
					if (oData != null)
					{
						oData.LastConnectionString = con.ConnectionString;
						oData.OnChanged();
					} // if
	
					// Puts the entered password back so the real connection below can still log
					// in.
					if (lPasswordCleared)
						csbHost.Password = sPassword;

					// wir testeten schon einmal, somit ist die gefahr eines fehlers gering
					try
					{
						using (new WaitCursor())
							con.Connect();
					}
					catch (Exception e)
					{
						StdDias.ShowException(e, this, e.Message);
						return;
					}

					// ok-> raus aus den kisten
					DialogResult = DialogResult.OK;
				}
			}
			catch (Exception e)
			{
				// A failure from an attempt that was already dropped is not shown.
				CancelConnect();
				if (lCurrent) // nur anzeigen, wenn es noch aktuell ist
					StdDias.ShowException(e, this, e.Message);
			}
		} // proc EndConnect

		/// <summary>
		/// Handlers may adjust con before the test or cancel it.
		/// </summary>
		private void cmdOk_Click(object sender, EventArgs e)
		{
			// event feuern, falls jemand bidirektional binden will
			BeforeConnectArgs eb = new BeforeConnectArgs(con);
			if (BeforeConnect != null)
				BeforeConnect(this, eb);

			// verbinden im hintergrund starten, wenn nicht abbruch gefordert
			if (!eb.Cancel)
				BeginConnect();
		} // event cmdOk_Click

		/// <summary>
		/// The button's DialogResult closes the form anyway; this flag lets OnClosing tell that
		/// close apart.
		/// </summary>
		private void cmdCancel_Click(object sender, EventArgs e)
		{
			lCancelClicked = true;
		} // event cmdCancel_Click

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
					components.Dispose();

				// Freed only when this form created oData.
				if (lDataOwner)
					Procs.FreeAndNil(ref oData);
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmConnect));
            RaldaRix.Core.Ctrls.TabControlPainter.NormalTabControl normalTabControl1 = new RaldaRix.Core.Ctrls.TabControlPainter.NormalTabControl();
            this.lblDatabase = new RaldaRix.Core.Ctrls.TwLabel();
            this.cmdCancel = new RaldaRix.Core.Ctrls.TwButton();
            this.cmdOk = new RaldaRix.Core.Ctrls.TwButton();
            this.tabs = new RaldaRix.Core.Ctrls.TwTabControl();
            this.tabProvider = new System.Windows.Forms.TabPage();
            this.txtAssembly = new RaldaRix.Core.Ctrls.TwTextBox();
            this.txtInvariantName = new RaldaRix.Core.Ctrls.TwTextBox();
            this.txtDescription = new RaldaRix.Core.Ctrls.TwTextBox();
            this.lstFactories = new RaldaRix.Core.Ctrls.TwListBox();
            this.bsFactories = new System.Windows.Forms.BindingSource(this.components);
            this.tabConnection = new System.Windows.Forms.TabPage();
            this.txtDatabase = new RaldaRix.Core.Ctrls.TwTextBox();
            this.chkSavePassword = new RaldaRix.Core.Ctrls.TwCheckBox();
            this.chkIntegrated = new RaldaRix.Core.Ctrls.TwCheckBox();
            this.txtPassword = new RaldaRix.Core.Ctrls.TwTextBox();
            this.txtUser = new RaldaRix.Core.Ctrls.TwTextBox();
            this.cbbDataSource = new RaldaRix.Core.Ctrls.TwComboBox();
            this.tabAdvanced = new System.Windows.Forms.TabPage();
            this.propExtended = new RaldaRix.Core.Ctrls.TwPropertyGrid();
            RaldaRix.Core.Ctrls.TwLabel lblPassword = new RaldaRix.Core.Ctrls.TwLabel();
            RaldaRix.Core.Ctrls.TwLabel lblUser = new RaldaRix.Core.Ctrls.TwLabel();
            RaldaRix.Core.Ctrls.TwLabel lblServer = new RaldaRix.Core.Ctrls.TwLabel();
            RaldaRix.Core.Ctrls.TwLabel lblDescription = new RaldaRix.Core.Ctrls.TwLabel();
            RaldaRix.Core.Ctrls.TwLabel lblInvariantName = new RaldaRix.Core.Ctrls.TwLabel();
            RaldaRix.Core.Ctrls.TwLabel lblAssembly = new RaldaRix.Core.Ctrls.TwLabel();
            this.tabs.SuspendLayout();
            this.tabProvider.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.bsFactories)).BeginInit();
            this.tabConnection.SuspendLayout();
            this.tabAdvanced.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblPassword
            // 
            lblPassword.AutoSize = true;
            lblPassword.Location = new System.Drawing.Point(19, 97);
            lblPassword.Name = "lblPassword";
            lblPassword.Size = new System.Drawing.Size(53, 13);
            lblPassword.TabIndex = 4;
            lblPassword.Text = "&Passwort:";
            // 
            // lblUser
            // 
            lblUser.AutoSize = true;
            lblUser.Location = new System.Drawing.Point(19, 71);
            lblUser.Name = "lblUser";
            lblUser.Size = new System.Drawing.Size(41, 13);
            lblUser.TabIndex = 2;
            lblUser.Text = "&Nutzer:";
            // 
            // lblServer
            // 
            lblServer.AutoSize = true;
            lblServer.Location = new System.Drawing.Point(19, 19);
            lblServer.Name = "lblServer";
            lblServer.Size = new System.Drawing.Size(41, 13);
            lblServer.TabIndex = 0;
            lblServer.Text = "&Server:";
            // 
            // lblDescription
            // 
            lblDescription.AutoSize = true;
            lblDescription.Location = new System.Drawing.Point(19, 237);
            lblDescription.Name = "lblDescription";
            lblDescription.Size = new System.Drawing.Size(75, 13);
            lblDescription.TabIndex = 1;
            lblDescription.Text = "Beschreibung:";
            // 
            // lblInvariantName
            // 
            lblInvariantName.AutoSize = true;
            lblInvariantName.Location = new System.Drawing.Point(19, 256);
            lblInvariantName.Name = "lblInvariantName";
            lblInvariantName.Size = new System.Drawing.Size(82, 13);
            lblInvariantName.TabIndex = 3;
            lblInvariantName.Text = "Invariant Name:";
            // 
            // lblAssembly
            // 
            lblAssembly.AutoSize = true;
            lblAssembly.Location = new System.Drawing.Point(19, 275);
            lblAssembly.Name = "lblAssembly";
            lblAssembly.Size = new System.Drawing.Size(54, 13);
            lblAssembly.TabIndex = 5;
            lblAssembly.Text = "Assembly:";
            // 
            // lblDatabase
            // 
            this.lblDatabase.AutoSize = true;
            this.lblDatabase.Location = new System.Drawing.Point(19, 268);
            this.lblDatabase.Name = "lblDatabase";
            this.lblDatabase.Size = new System.Drawing.Size(63, 13);
            this.lblDatabase.TabIndex = 8;
            this.lblDatabase.Text = "Datenbank:";
            // 
            // cmdCancel
            // 
            this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cmdCancel.Location = new System.Drawing.Point(236, 348);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(101, 23);
            this.cmdCancel.TabIndex = 2;
            this.cmdCancel.Text = "Abbrechen";
            this.cmdCancel.UseVisualStyleBackColor = true;
            this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
            // 
            // cmdOk
            // 
            this.cmdOk.Location = new System.Drawing.Point(129, 348);
            this.cmdOk.Name = "cmdOk";
            this.cmdOk.Size = new System.Drawing.Size(101, 23);
            this.cmdOk.TabIndex = 1;
            this.cmdOk.Text = "OK";
            this.cmdOk.UseVisualStyleBackColor = true;
            this.cmdOk.Click += new System.EventHandler(this.cmdOk_Click);
            // 
            // tabs
            // 
            this.tabs.Controls.Add(this.tabProvider);
            this.tabs.Controls.Add(this.tabConnection);
            this.tabs.Controls.Add(this.tabAdvanced);
            this.tabs.DrawStylePainter = normalTabControl1;
            this.tabs.Location = new System.Drawing.Point(12, 12);
            this.tabs.Name = "tabs";
            this.tabs.SelectedIndex = 0;
            this.tabs.Size = new System.Drawing.Size(325, 330);
            this.tabs.TabIndex = 0;
            this.tabs.Selecting += new System.Windows.Forms.TabControlCancelEventHandler(this.tabs_Selecting);
            // 
            // tabProvider
            // 
            this.tabProvider.Controls.Add(this.txtAssembly);
            this.tabProvider.Controls.Add(this.txtInvariantName);
            this.tabProvider.Controls.Add(this.txtDescription);
            this.tabProvider.Controls.Add(lblAssembly);
            this.tabProvider.Controls.Add(lblInvariantName);
            this.tabProvider.Controls.Add(lblDescription);
            this.tabProvider.Controls.Add(this.lstFactories);
            this.tabProvider.Location = new System.Drawing.Point(4, 22);
            this.tabProvider.Margin = new System.Windows.Forms.Padding(0);
            this.tabProvider.Name = "tabProvider";
            this.tabProvider.Padding = new System.Windows.Forms.Padding(16);
            this.tabProvider.Size = new System.Drawing.Size(317, 304);
            this.tabProvider.TabIndex = 2;
            this.tabProvider.Text = "Provider";
            // 
            // txtAssembly
            // 
            this.txtAssembly.BackColor = System.Drawing.SystemColors.Control;
            this.txtAssembly.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtAssembly.Location = new System.Drawing.Point(107, 275);
            this.txtAssembly.Name = "txtAssembly";
            this.txtAssembly.ReadOnly = true;
            this.txtAssembly.Size = new System.Drawing.Size(191, 13);
            this.txtAssembly.TabIndex = 6;
            this.txtAssembly.TabStop = false;
            // 
            // txtInvariantName
            // 
            this.txtInvariantName.BackColor = System.Drawing.SystemColors.Control;
            this.txtInvariantName.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtInvariantName.Location = new System.Drawing.Point(107, 256);
            this.txtInvariantName.Name = "txtInvariantName";
            this.txtInvariantName.ReadOnly = true;
            this.txtInvariantName.Size = new System.Drawing.Size(191, 13);
            this.txtInvariantName.TabIndex = 4;
            this.txtInvariantName.TabStop = false;
            // 
            // txtDescription
            // 
            this.txtDescription.BackColor = System.Drawing.SystemColors.Control;
            this.txtDescription.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtDescription.Location = new System.Drawing.Point(107, 237);
            this.txtDescription.Name = "txtDescription";
            this.txtDescription.ReadOnly = true;
            this.txtDescription.Size = new System.Drawing.Size(191, 13);
            this.txtDescription.TabIndex = 2;
            this.txtDescription.TabStop = false;
            // 
            // lstFactories
            // 
            this.lstFactories.DataSource = this.bsFactories;
            this.lstFactories.FormattingEnabled = true;
            this.lstFactories.Location = new System.Drawing.Point(19, 19);
            this.lstFactories.Name = "lstFactories";
            this.lstFactories.SelectedKeyValue = null;
            this.lstFactories.Size = new System.Drawing.Size(279, 199);
            this.lstFactories.TabIndex = 0;
            this.lstFactories.DoubleClick += new System.EventHandler(this.lstFactories_DoubleClick);
            // 
            // tabConnection
            // 
            this.tabConnection.Controls.Add(this.txtDatabase);
            this.tabConnection.Controls.Add(this.lblDatabase);
            this.tabConnection.Controls.Add(this.chkSavePassword);
            this.tabConnection.Controls.Add(this.chkIntegrated);
            this.tabConnection.Controls.Add(this.txtPassword);
            this.tabConnection.Controls.Add(this.txtUser);
            this.tabConnection.Controls.Add(lblPassword);
            this.tabConnection.Controls.Add(lblUser);
            this.tabConnection.Controls.Add(this.cbbDataSource);
            this.tabConnection.Controls.Add(lblServer);
            this.tabConnection.Location = new System.Drawing.Point(4, 22);
            this.tabConnection.Margin = new System.Windows.Forms.Padding(0);
            this.tabConnection.Name = "tabConnection";
            this.tabConnection.Padding = new System.Windows.Forms.Padding(16);
            this.tabConnection.Size = new System.Drawing.Size(317, 304);
            this.tabConnection.TabIndex = 0;
            this.tabConnection.Text = "Verbindung";
            // 
            // txtDatabase
            // 
            this.txtDatabase.Location = new System.Drawing.Point(88, 265);
            this.txtDatabase.Name = "txtDatabase";
            this.txtDatabase.Size = new System.Drawing.Size(210, 20);
            this.txtDatabase.TabIndex = 9;
            // 
            // chkSavePassword
            // 
            this.chkSavePassword.AutoSize = true;
            this.chkSavePassword.Location = new System.Drawing.Point(88, 120);
            this.chkSavePassword.Name = "chkSavePassword";
            this.chkSavePassword.Size = new System.Drawing.Size(106, 17);
            this.chkSavePassword.TabIndex = 6;
            this.chkSavePassword.Text = "&Passwort sichern";
            this.chkSavePassword.UseVisualStyleBackColor = true;
            // 
            // chkIntegrated
            // 
            this.chkIntegrated.AutoSize = true;
            this.chkIntegrated.Location = new System.Drawing.Point(88, 143);
            this.chkIntegrated.Name = "chkIntegrated";
            this.chkIntegrated.Size = new System.Drawing.Size(155, 17);
            this.chkIntegrated.TabIndex = 7;
            this.chkIntegrated.Text = "&Windowsnutzer verwenden";
            this.chkIntegrated.UseVisualStyleBackColor = true;
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(88, 94);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.Size = new System.Drawing.Size(210, 20);
            this.txtPassword.TabIndex = 5;
            this.txtPassword.UseSystemPasswordChar = true;
            // 
            // txtUser
            // 
            this.txtUser.Location = new System.Drawing.Point(88, 68);
            this.txtUser.Name = "txtUser";
            this.txtUser.Size = new System.Drawing.Size(210, 20);
            this.txtUser.TabIndex = 3;
            // 
            // cbbDataSource
            // 
            this.cbbDataSource.FormattingEnabled = true;
            this.cbbDataSource.Location = new System.Drawing.Point(88, 16);
            this.cbbDataSource.Margin = new System.Windows.Forms.Padding(0, 0, 0, 2);
            this.cbbDataSource.Name = "cbbDataSource";
            this.cbbDataSource.Size = new System.Drawing.Size(210, 21);
            this.cbbDataSource.TabIndex = 1;
            this.cbbDataSource.SelectedIndexChanged += new System.EventHandler(this.cbbDataSource_SelectedIndexChanged);
            // 
            // tabAdvanced
            // 
            this.tabAdvanced.Controls.Add(this.propExtended);
            this.tabAdvanced.Location = new System.Drawing.Point(4, 22);
            this.tabAdvanced.Margin = new System.Windows.Forms.Padding(0);
            this.tabAdvanced.Name = "tabAdvanced";
            this.tabAdvanced.Padding = new System.Windows.Forms.Padding(16);
            this.tabAdvanced.Size = new System.Drawing.Size(317, 304);
            this.tabAdvanced.TabIndex = 1;
            this.tabAdvanced.Text = "Erweitert";
            // 
            // propExtended
            // 
            this.propExtended.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propExtended.Location = new System.Drawing.Point(16, 16);
            this.propExtended.Margin = new System.Windows.Forms.Padding(0);
            this.propExtended.Name = "propExtended";
            this.propExtended.Size = new System.Drawing.Size(285, 272);
            this.propExtended.TabIndex = 3;
            this.propExtended.ToolbarVisible = false;
            // 
            // frmConnect
            // 
            this.AcceptButton = this.cmdOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cmdCancel;
            this.ClientSize = new System.Drawing.Size(349, 383);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.cmdOk);
            this.Controls.Add(this.tabs);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmConnect";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Verbinden";
            this.tabs.ResumeLayout(false);
            this.tabProvider.ResumeLayout(false);
            this.tabProvider.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.bsFactories)).EndInit();
            this.tabConnection.ResumeLayout(false);
            this.tabConnection.PerformLayout();
            this.tabAdvanced.ResumeLayout(false);
            this.ResumeLayout(false);
		}
	}
}
