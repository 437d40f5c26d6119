/*
 * Wizard for editing an instance's configuration values. PropertiesCommand runs the wizard with a
 * PropertiesTask, whose Init reads display name, backup, connection, data and log paths from the
 * instance config. PropertiesPanel shows them in OnInit and writes back the three editable ones in
 * Accept; data and log paths are display only. Execute stores only the keys whose setter saw a
 * different value, calling Core.dbo.ConfigSet once per changed key.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using ZENVEVO.Controls;

using RaldaRix.Admin.UI;

namespace RaldaRix.Admin.Commands.Instance
{
	#region -- class PropertiesPanel --------------------------------------------------

	public partial class PropertiesPanel : WizardPanel
	{
		public PropertiesPanel()
		{
			InitializeComponent();
		} // ctor

		protected override void OnInit()
		{
			base.OnInit();

			// The cast relies on this panel being created by PropertiesTask.FirstPanel.
			PropertiesTask task = (PropertiesTask)Task;

			txtDisplayName.Text = task.DisplayName;
			txtDataPath.Text = task.DataPath;
			txtLogPath.Text = task.LogPath;
			txtBackupPath.Text = task.BackupPath;
			txtConnectionPath.Text = task.ConnectionPath;
		} // proc OnInit

		public override bool Accept()
		{
			PropertiesTask task = (PropertiesTask)Task;

			// Going through the setters means unchanged text leaves the change flag false, so
			// Execute skips that key.
			task.DisplayName = txtDisplayName.Text;
			task.BackupPath = txtBackupPath.Text;
			task.ConnectionPath = txtConnectionPath.Text;

			return base.Accept();
		} // func Accept
	}

	#endregion

	#region -- class PropertiesTask ---------------------------------------------------

	internal class PropertiesTask : Task, ITaskInit
	{
		#region -- Ctor/Dtor ------------------------------------------------------------

		public PropertiesTask(string sDataSource)
		{
			this.sDataSource = sDataSource;
		} // ctor

		#endregion

		#region -- Init, Excecute -------------------------------------------------------

		public void Init()
		{
			// Fills the fields that the panel reads in OnInit; data and log paths are loaded here
			// only and never written back.
			var instance = Wizard.GetInstance(ServiceProvider, sDataSource, Admin.Instance.ServerReadState.MasterDatabase, true);

			// Retrieve Database Attributes
			sDisplayName = instance.GetConfig("DisplayName");
			sBackupPath = instance.GetConfig("BackupPath");
			sConnectionPath = instance.GetConfig("ConnectionPath");
			sDataPath = instance.GetConfig("DataPath");
			sLogPath = instance.GetConfig("LogPath");
		} // proc Init

		public override void Execute()
		{
			// With nothing changed, no instance is fetched and no procedure is called.
			if (!lConnectionPathChanged && !lDisplayNameChanged && !lBackupPathChanged)
				return;

			var instance = Wizard.GetInstance(ServiceProvider, sDataSource, Admin.Instance.ServerReadState.MasterDatabase, true);

			// One command object serves every key; @sID and @sValue are overwritten before each
			// ExecuteNonQuery.
			using (var cmd = instance.Connection.CreateProcedure("Core.dbo.ConfigSet", true))
			{
				if (lDisplayNameChanged)
				{
					cmd.Parameters["@sID"].Value = "DisplayName";
					// An empty or null display name is stored as database NULL, while backup and
					// connection paths are sent as given, so an empty path is stored as an empty
					// string.
					cmd.Parameters["@sValue"].Value = String.IsNullOrEmpty(sDisplayName) ? (object)DBNull.Value : (object)sDisplayName;
					cmd.ExecuteNonQuery();
				} // if

				if (lBackupPathChanged)
				{
					cmd.Parameters["@sID"].Value = "BackupPath";
					cmd.Parameters["@sValue"].Value = sBackupPath;
					cmd.ExecuteNonQuery();
				} // if

				if (lConnectionPathChanged)
				{
					cmd.Parameters["@sID"].Value = "ConnectionPath";
					cmd.Parameters["@sValue"].Value = sConnectionPath;
					cmd.ExecuteNonQuery();
				} // if
			} // using
		} // proc Execute

		#endregion

		#region -- Properties -----------------------------------------------------------

		public override WizardPanel FirstPanel
		{
			get { return new PropertiesPanel(); }
		} // prop FirstPanel

		public string DisplayName
		{
			get
			{
				return sDisplayName;
			} // get
			set
			{
				// String comparison is by value, so assigning the same text does not set the flag;
				// once set, the flag is never cleared.
				if (sDisplayName != value)
				{
					sDisplayName = value;
					lDisplayNameChanged = true;
				} // if
			} // set
		} // prop DisplayName

		public string BackupPath
		{
			get
			{
				return sBackupPath;
			} // get
			set
			{
				if (sBackupPath != value)
				{
					sBackupPath = value;
					lBackupPathChanged = true;
				} // if
			} // set
		} // prop BackupPath

		public string ConnectionPath
		{
			get
			{
				return sConnectionPath;
			} // get
			set
			{
				if (sConnectionPath != value)
				{
					sConnectionPath = value;
					lConnectionPathChanged = true;
				} // if
			} // set
		} // prop ConnectionPath

		public string DataPath
		{
			get { return sDataPath; }
		} // prop DataPath

		public string LogPath
		{
			get { return sLogPath; }
		} // prop LogPath

		public override string Name
		{
			get
			{
				return "Einstellungen der Installation ändern";
			} // get
		} // prop Name

		#endregion

		/// <summary>
		/// Each editable value has its own change flag, which Execute reads to decide which keys to
		/// store.
		/// </summary>
		string sDataSource;

		bool lDisplayNameChanged = false;
		string sDisplayName;

		bool lBackupPathChanged = false;
		string sBackupPath;

		bool lConnectionPathChanged = false;
		string sConnectionPath;

		string sDataPath;
		string sLogPath;
	} // class PropertiesTask

	#endregion

	#region -- class PropertiesCommand ------------------------------------------------

	/// <summary>Zeigt die Einstellungen der Instanzen.</summary>
	[Description("Eigenschaften der Installation anpassen."), Command("instprops")]
	public class PropertiesCommand : CommandForInstance
	{
		/// <summary>Zeigt die Einstellungen der Instanzen.</summary>
		public PropertiesCommand() : base() { }

		public PropertiesCommand(string sDataSource) : base(sDataSource) { }

		public override void Run()
		{
			// Each run builds a fresh task for the command's data source, so loaded values and
			// change flags start anew.
			UI.Wizard.Run(new PropertiesTask(DataSource));
		} // proc Run
	} // class PropertiesCommand

	#endregion
}
