/*
 * Repairs one database on a server instance through a wizard. DatabaseRepairCommand carries the
 * data source and a DatabaseState and hands both to a DatabaseRepairTask, which Wizard.Run then
 * runs. The task's Init looks up the state the server now reports for that database name.
 * DatabaseRepairPanel uses that state to preselect emergency mode and a CHECKDB repair level and
 * previews the resulting SQL; on Accept it stores the statements in the task's CommandText.
 * Execute runs those statements in list order on a connection opened for writing, and the messages
 * passed to the task's LogMsg become the finish summary.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Data;
using System.Data.Common;
using System.Windows.Forms;

using RaldaRix.Core.Data;
using RaldaRix.Core.Stuff;

using ZENVEVO.Controls;

using RaldaRix.Admin.UI;
using RaldaRix.Admin.Instance;
using RaldaRix.Admin.Properties;
using RaldaRix.Core;

namespace RaldaRix.Admin.Commands.Instance
{
	/// <summary>
	/// When the command is built from parameters, only Database is set, which creates a state with
	/// that name and the state Absend; ServiceProvider then stays unset.
	/// </summary>
	[Admin.Command("DatabaseRepairCommand")]
	[System.ComponentModel.Description("Kommando für Reparaturarbeiten an den einzelnen Datenbanken")]
	public class DatabaseRepairCommand : CommandForInstance
	{
		public DatabaseRepairCommand()
		{
		} // ctor

		public DatabaseRepairCommand(IServiceProvider serviceProvider, string dataSource, DatabaseState state)
			: base(dataSource)
		{
			State = state;
			ServiceProvider = serviceProvider;
		} // ctor

		private IServiceProvider ServiceProvider { get; set; }
		private DatabaseState State { get; set; }

		/// <summary>
		/// Reading returns null while no state exists. Writing replaces the state with a new one
		/// marked Absend, dropping any state given to the other constructor.
		/// </summary>
		[CommandParameter(1001, Name = "Datenbank", Optional = false)]
		[System.ComponentModel.Description("Datenbank, die geprüft oder repariert wird.")]
		public string Database { get { return State == null ? null : State.Name; } set { State = new DatabaseState(value, DatabaseState.DatabaseStates.Absend); } }

		public override void Run()
		{
			Wizard.Run(new DatabaseRepairTask(ServiceProvider, DataSource, State));
		} // proc Run
	} // class DatabaseRepairCommand

	/// <summary>
	/// Holds the statements chosen in the panel and runs them. It is also its own ILogger, so
	/// messages are forwarded to Log and also kept for the closing summary.
	/// </summary>
	public class DatabaseRepairTask : Task, ITaskInit, ILogger
	{
		public DatabaseRepairTask(IServiceProvider serviceProvider, string dataSource, DatabaseState state)
		{
			DataSource = dataSource;
			State = state;
			base.ServiceProvider = serviceProvider;
			// Both lists start empty. Until a panel fills CommandText, Execute runs no statements
			// and the summary holds only the heading.
			CommandText = new List<string>();
			LogEntries = new List<string>();
		} // ctor


		private List<string> LogEntries { get; set; }
		public string DataSource { get; private set; }
		public DatabaseState State { get; private set; }
		public List<string> CommandText { get; set; }


		public override string Name
		{
			get { return String.Format(Resources.RepairDatabase, DataSource); }
		} // prop Name

		public void Init()
		{
			// Reading the states needs only ServerReadState.Connect; Execute opens its own
			// instance with Write as well. The name match below ignores case, so "Sales" finds
			// "SALES", and if the server lists no such database the existing state is kept.
			var instance = Wizard.GetInstance(ServiceProvider, DataSource, ServerReadState.Connect, false);
			// der Zustand, den der Server jetzt meldet (von der Befehlszeile kommt nur der Name)
			State = instance.GetDatabaseStates().Find(c => String.Compare(c.Name, State.Name, true) == 0) ?? State;
		} // proc Init

		public override void Execute()
		{
			// The progress bar is titled with Name, which is the data source formatted into
			// RepairDatabase, and it stays up until every statement has run.
			using (CreateProgressBar(Name))
			{
				// A separate instance with Connect and Write is opened just for the statements and
				// is disposed once they are done.
				using (var instance = new ServerInstance(this, DataSource, null, ServerReadState.Connect | ServerReadState.Write))
				{
					// Statements run one at a time in the order GenerateSql built them, for
					// example EMERGENCY, SINGLE_USER, CHECKDB, ONLINE, MULTI_USER. An exception
					// from any statement leaves the loop and skips the summary below.
					foreach (string sCommand in CommandText)
					{
						using (DbCommand cmd = instance.Connection.CreateCommand(sCommand))
						{
							// The timeout is read again for each statement from the application's
							// CommandTimeout value.
							cmd.CommandTimeout = AppEnv.Data.Values.GetInt32("CommandTimeout");
							// Passes the task itself, whose LogMsg fills LogEntries.
							cmd.ExecuteNonQueryExtended(this);
						} // using
					}
				} // using
			} // using

			// The result is one string: the heading, then each log entry on its own line. For
			// example, two entries give heading, newline, first, newline, second.
			string output = Resources.RepairHasFollowingOutput;

			foreach (string s in LogEntries)
			{
				output += Environment.NewLine;
				output += s;
			}

			SummaryFinish = new string[] { output };
 
		} // proc Execute

		#region -- Panels ---------------------------------------------------------------

		public override WizardPanel FirstPanel
		{
			get
			{
				// In quiet mode no panel is shown, so nothing on this page fills CommandText.
				if (!IsQuiet)
					return new DatabaseRepairPanel(this);
				else
					return null;
			} // get
		} // prop FirstPanel

		#endregion

		public override object GetService(Type serviceType)
		{
			// ILogger is answered by the task itself, so anything that gets a logger from this
			// provider writes into LogEntries. Every other type is passed on to the wrapped
			// provider.
			if (serviceType == typeof(ILogger))
				return this;
			else
				return ServiceProvider.GetService(serviceType);
		} // func GetService

		public void LogMsg(LogMsgType fTyp, string sText, params object[] args)
		{
			// Log may be absent, and the entry is still recorded. Log.WriteLine receives the args,
			// but LogEntries stores only the raw text without them, and the message type is not
			// used.
			if (Log != null)
				Log.WriteLine(sText, args);

			LogEntries.Add(sText);
		} // proc LogMsg

	} // class DatabaseRepairTask

	/// <summary>
	/// Wizard page that shows the database state, offers emergency mode and a CHECKDB choice, and
	/// previews the SQL that will run.
	/// </summary>
	public class DatabaseRepairPanel : WizardPanel
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox statusTextBox;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RadioButton repairAllowDataLossButton;
		private System.Windows.Forms.RadioButton repairRebuildButton;
		private System.Windows.Forms.RadioButton noRepairButton;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.TextBox sqlStatementBox;
		private System.Windows.Forms.CheckBox useEmergencyModeBox;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public DatabaseRepairPanel(DatabaseRepairTask task)
		{
			RepairTask = task;
			InitializeComponent();

			// Requires task.State to be set. The title shows the database name, while the task's
			// Name shows the data source.
			Title = String.Format(Resources.RepairDatabase, task.State.Name);
		} // ctor

		private DatabaseRepairTask RepairTask { get; set; }

		private void DatabaseRepairPanel_Load(object sender, EventArgs e)
		{
			// Shows the enum member's name, for example Suspect.
			statusTextBox.Text = RepairTask.State.State.ToString();
			DataToWindow();
		} // event DatabaseRepairPanel_Load

		private void DataToWindow()
		{
			// Absend gets rebuild without emergency mode. EmergencyMode, Offline,
			// OfflineSecondaryFiles, Recovering and RecoveryPending get emergency mode plus
			// rebuild, and Suspect gets data-loss repair. Any other state leaves the controls as
			// they are. Checking a box or radio button raises CheckedChanged, which refreshes the
			// preview.
			switch (RepairTask.State.State)
			{
				case DatabaseState.DatabaseStates.Absend:
					useEmergencyModeBox.Checked = false;
					noRepairButton.Checked = false;
					repairRebuildButton.Checked = true;
					break;

				case DatabaseState.DatabaseStates.EmergencyMode:
					useEmergencyModeBox.Checked = true;
					repairRebuildButton.Checked = true;
					break;

				case DatabaseState.DatabaseStates.Offline:
					useEmergencyModeBox.Checked = true;
					repairRebuildButton.Checked = true;
					break;

				case DatabaseState.DatabaseStates.OfflineSecondaryFiles:
					useEmergencyModeBox.Checked = true;
					repairRebuildButton.Checked = true;
					break;

				case DatabaseState.DatabaseStates.Recovering:
					useEmergencyModeBox.Checked = true;
					repairRebuildButton.Checked = true;
					break;

				case DatabaseState.DatabaseStates.RecoveryPending:
					useEmergencyModeBox.Checked = true;
					repairRebuildButton.Checked = true;
					break;

				case DatabaseState.DatabaseStates.Suspect:
					useEmergencyModeBox.Checked = false;
					repairAllowDataLossButton.Checked = true;
					break;
			} // switch

			SetElements();
		} // proc DataToWindow

		private void repairRebuildButton_CheckedChanged(object sender, EventArgs e)
		{
			InsertSql();
		} // event repairRebuildButton_CheckedChanged

		private void repairAllowDataLossButton_CheckedChanged(object sender, EventArgs e)
		{
			InsertSql();
		} // event repairAllowDataLossButton_CheckedChanged

		private void noRepairButton_CheckedChanged(object sender, EventArgs e)
		{
			InsertSql();
		} // event noRepairButton_CheckedChanged

		/// <summary>
		/// Rebuilds the preview on every change. Each statement already ends in CRLF and another
		/// newline is added, so a blank line separates the statements.
		/// </summary>
		private void InsertSql()
		{
			List<string> commandTexts = GenerateSql();
			sqlStatementBox.Text = string.Empty;

			foreach (string sCommandText in commandTexts)
			{
				sqlStatementBox.Text += sCommandText;
				sqlStatementBox.Text += Environment.NewLine;
			}
		} // proc InsertSql

		/// <summary>
		/// Wraps the name in brackets and doubles every closing bracket, for example a]b becomes
		/// [a]]b]. A null name is treated as empty.
		/// </summary>
		private static string QuoteName(string name)
		{
			return "[" + (name ?? String.Empty).Replace("]", "]]") + "]";
		} // func QuoteName

		/// <summary>
		/// The order is emergency mode, single-user access, the CHECKDB repair, back online, then
		/// multi-user. For Offline with the preselected choices this gives SET EMERGENCY, SET
		/// SINGLE_USER, CHECKDB REPAIR_REBUILD, SET ONLINE, SET MULTI_USER. With "keine
		/// Überprüfung" chosen, only the EMERGENCY and ONLINE lines can appear.
		/// </summary>
		private List<string> GenerateSql()
		{
			List<string> commandTexts = new List<string>();
			string databaseName = QuoteName(RepairTask.State.Name);

			if (useEmergencyModeBox.Checked)
				commandTexts.Add(String.Format(@"ALTER DATABASE {0} SET EMERGENCY;" + "\r\n", databaseName));

			if (CanSingleUser())
				commandTexts.Add(String.Format(@"ALTER DATABASE {0} SET SINGLE_USER;" + "\r\n", databaseName));

			if (repairRebuildButton.Checked)
				commandTexts.Add(String.Format(@"DBCC CHECKDB ({0}, REPAIR_REBUILD);" + "\r\n", databaseName));
			else if (repairAllowDataLossButton.Checked)
				commandTexts.Add(String.Format(@"DBCC CHECKDB ({0}, REPAIR_ALLOW_DATA_LOSS);" + "\r\n", databaseName));

			// ONLINE is added for every state except Absend, even when emergency mode is
			// unchecked.
			if (RepairTask.State.State != DatabaseState.DatabaseStates.Absend)
				commandTexts.Add(String.Format(@"ALTER DATABASE {0} SET ONLINE;" + "\r\n", databaseName));
			
			if (CanSingleUser())
				commandTexts.Add(String.Format(@"ALTER DATABASE {0} SET MULTI_USER;" + "\r\n", databaseName));

			return commandTexts;
		} // func GenerateSql

		/// <summary>
		/// True unless "keine Überprüfung" is checked, which also covers the case where no radio
		/// button is checked.
		/// </summary>
		private bool CanSingleUser()
		{
			return noRepairButton.Checked ? false : true;
		} // func CanSingleUser

		/// <summary>
		/// Absend disables emergency mode and "keine Überprüfung". Suspect disables emergency mode
		/// and rebuild, leaving data-loss repair or no check. The other listed states enable
		/// emergency mode and "keine Überprüfung".
		/// </summary>
		private void SetElements()
		{
			switch (RepairTask.State.State)
			{
				default:
					break;

				case DatabaseState.DatabaseStates.Absend:
					useEmergencyModeBox.Enabled = false;
					noRepairButton.Enabled = false;
					break;

				case DatabaseState.DatabaseStates.EmergencyMode:
					useEmergencyModeBox.Enabled = true;
					noRepairButton.Enabled = true;
					break;

				case DatabaseState.DatabaseStates.Offline:
					useEmergencyModeBox.Enabled = true;
					noRepairButton.Enabled = true;
					break;

				case DatabaseState.DatabaseStates.OfflineSecondaryFiles:
					useEmergencyModeBox.Enabled = true;
					noRepairButton.Enabled = true;
					break;

				case DatabaseState.DatabaseStates.Recovering:
					useEmergencyModeBox.Enabled = true;
					noRepairButton.Enabled = true;
					break;

				case DatabaseState.DatabaseStates.RecoveryPending:
					useEmergencyModeBox.Enabled = true;
					noRepairButton.Enabled = true;
					break;

				case DatabaseState.DatabaseStates.Suspect:
					useEmergencyModeBox.Enabled = false;
					repairRebuildButton.Enabled = false;
					noRepairButton.Enabled = true;
					break;
			} // switch
		} // proc SetElements

		private void useEmergencyModeBox_CheckedChanged(object sender, EventArgs e)
		{
			InsertSql();
		} // event useEmergencyModeBox_CheckedChanged

		public override bool Accept()
		{
			// The data-loss option needs an explicit Yes; answering No keeps the wizard on this
			// page.
			if (repairAllowDataLossButton.Checked && PUMessageBox.Show(this, Resources.AcceptAllowDataLoss, Resources.Warning,
				MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
				return false;

			// The statements are generated again from the current controls rather than taken from
			// the preview box, and they replace any list the task held.
			RepairTask.CommandText = GenerateSql();

			string output = Resources.WantExecuteCommand;

			foreach (string s in RepairTask.CommandText)
			{
				output += Environment.NewLine;
				output += s;
			}

			// The summary shows WantExecuteCommand, then each statement on its own line.
			Task.Summary = new string[] {output};
			
			return base.Accept();
		} // func Accept

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.statusTextBox = new System.Windows.Forms.TextBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.noRepairButton = new System.Windows.Forms.RadioButton();
			this.repairAllowDataLossButton = new System.Windows.Forms.RadioButton();
			this.repairRebuildButton = new System.Windows.Forms.RadioButton();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.sqlStatementBox = new System.Windows.Forms.TextBox();
			this.useEmergencyModeBox = new System.Windows.Forms.CheckBox();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(3, 6);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(158, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Aktueller Status der Datenbank:";
			// 
			// statusTextBox
			// 
			this.statusTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.statusTextBox.Enabled = false;
			this.statusTextBox.Location = new System.Drawing.Point(167, 3);
			this.statusTextBox.Name = "statusTextBox";
			this.statusTextBox.ReadOnly = true;
			this.statusTextBox.Size = new System.Drawing.Size(323, 20);
			this.statusTextBox.TabIndex = 1;
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox1.Controls.Add(this.noRepairButton);
			this.groupBox1.Controls.Add(this.repairAllowDataLossButton);
			this.groupBox1.Controls.Add(this.repairRebuildButton);
			this.groupBox1.Location = new System.Drawing.Point(3, 51);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(487, 95);
			this.groupBox1.TabIndex = 3;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Optionen zum Überprüfen der Datenbank";
			// 
			// noRepairButton
			// 
			this.noRepairButton.AutoSize = true;
			this.noRepairButton.Location = new System.Drawing.Point(6, 19);
			this.noRepairButton.Name = "noRepairButton";
			this.noRepairButton.Size = new System.Drawing.Size(113, 17);
			this.noRepairButton.TabIndex = 2;
			this.noRepairButton.TabStop = true;
			this.noRepairButton.Text = "keine Überprüfung";
			this.noRepairButton.UseVisualStyleBackColor = true;
			this.noRepairButton.CheckedChanged += new System.EventHandler(this.noRepairButton_CheckedChanged);
			// 
			// repairAllowDataLossButton
			// 
			this.repairAllowDataLossButton.AutoSize = true;
			this.repairAllowDataLossButton.Location = new System.Drawing.Point(6, 65);
			this.repairAllowDataLossButton.Name = "repairAllowDataLossButton";
			this.repairAllowDataLossButton.Size = new System.Drawing.Size(377, 17);
			this.repairAllowDataLossButton.TabIndex = 1;
			this.repairAllowDataLossButton.TabStop = true;
			this.repairAllowDataLossButton.Text = "Prüfen mit evtl. Datenverlust (CHECKDB, REPAIR_ALLOW_DATA_LOSS)";
			this.repairAllowDataLossButton.UseVisualStyleBackColor = true;
			this.repairAllowDataLossButton.CheckedChanged += new System.EventHandler(this.repairAllowDataLossButton_CheckedChanged);
			// 
			// repairRebuildButton
			// 
			this.repairRebuildButton.AutoSize = true;
			this.repairRebuildButton.Location = new System.Drawing.Point(6, 42);
			this.repairRebuildButton.Name = "repairRebuildButton";
			this.repairRebuildButton.Size = new System.Drawing.Size(215, 17);
			this.repairRebuildButton.TabIndex = 0;
			this.repairRebuildButton.TabStop = true;
			this.repairRebuildButton.Text = "Prüfen (CHECKDB, REPAIR_REBUILD)";
			this.repairRebuildButton.UseVisualStyleBackColor = true;
			this.repairRebuildButton.CheckedChanged += new System.EventHandler(this.repairRebuildButton_CheckedChanged);
			// 
			// groupBox2
			// 
			this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox2.Controls.Add(this.sqlStatementBox);
			this.groupBox2.Location = new System.Drawing.Point(3, 152);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(487, 106);
			this.groupBox2.TabIndex = 4;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "resultierendes SQL-Statement";
			// 
			// sqlStatementBox
			// 
			this.sqlStatementBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.sqlStatementBox.Location = new System.Drawing.Point(3, 16);
			this.sqlStatementBox.Multiline = true;
			this.sqlStatementBox.Name = "sqlStatementBox";
			this.sqlStatementBox.ReadOnly = true;
			this.sqlStatementBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.sqlStatementBox.Size = new System.Drawing.Size(481, 87);
			this.sqlStatementBox.TabIndex = 0;
			// 
			// useEmergencyModeBox
			// 
			this.useEmergencyModeBox.AutoSize = true;
			this.useEmergencyModeBox.Location = new System.Drawing.Point(6, 29);
			this.useEmergencyModeBox.Name = "useEmergencyModeBox";
			this.useEmergencyModeBox.Size = new System.Drawing.Size(224, 17);
			this.useEmergencyModeBox.TabIndex = 5;
			this.useEmergencyModeBox.Text = "Datenbank in den Notfallmodus versetzen";
			this.useEmergencyModeBox.UseVisualStyleBackColor = true;
			this.useEmergencyModeBox.CheckedChanged += new System.EventHandler(this.useEmergencyModeBox_CheckedChanged);
			// 
			// DatabaseRepairPanel
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.useEmergencyModeBox);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.statusTextBox);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.groupBox1);
			this.Name = "DatabaseRepairPanel";
			this.SubTitle = "Repariert die angegebene Datenbank, soweit dies möglich ist";
			this.Load += new System.EventHandler(this.DatabaseRepairPanel_Load);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	} // class DatabaseRepairPanel
} // namespace RaldaRix.Admin.Commands.Instance
