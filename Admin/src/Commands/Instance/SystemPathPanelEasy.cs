/*
 * Wizard page that chooses the data folder for the system databases. On init it lists fixed drives
 * with at least 4 GiB free and proposes LanvoTro under the root of the drive with the most free
 * space. The user can pick another listed drive or browse to a folder. Accept checks the chosen
 * drive again, validates the Data, Log and Backup subfolders through
 * SystemPathPanel.CheckDirectory, and only then writes the three paths and a summary into the
 * CheckTask.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

using RaldaRix.Core.Stuff;

using ZENVEVO.Controls;

using RaldaRix.Admin.UI;

using Tools = RaldaRix.Core.Stuff.Procs;

namespace RaldaRix.Admin.Commands.Instance
{
	/// <summary>
	/// Überprüfung der Pfade des Servers.
	/// </summary>
	public class SystemPathPanelEasy : WizardPanel
	{
		/// <summary>
		/// Result of a drive check; Accept turns each failure into its own message, and Ok lets it
		/// continue.
		/// </summary>
		private enum CheckDirectoryReturn
		{
			Ok,
			NotFixed,
			NotEnoughSpace,
		}

		/// <summary>
		/// Folder name placed directly under the chosen drive root.
		/// </summary>
		public const string csStdDataName = "LanvoTro";

		#region -- Ctor/Dtor ----------------------------------------------------------

		public SystemPathPanelEasy()
		{
			InitializeComponent();
		}

		#endregion

		#region -- OnInit ----------------------------------------------------------------

		protected override void OnInit()
		{
			base.OnInit();

			// Task must be a CheckTask, or this cast throws. Accept later writes the paths into
			// oTask.
			oTask = (CheckTask)Task;

			// Kompatibilität testen
			long maxFreeSpace = 0;
			// Only drives that pass CheckDrive are listed, and the one with the most free space
			// becomes the default. For example, C: with 20 GB free and D: with 80 GB free selects
			// D:\LanvoTro. On a tie the first drive wins, because the comparison is strict.
			DirectoryInfo diSelected = null;
			lstDrives.Items.Clear();

			foreach (DriveInfo drive in DriveInfo.GetDrives())
			{
				if (CheckDrive(drive) == CheckDirectoryReturn.Ok)
				{
					// Percentage uses integer division, so the {0:N1} format always shows ".0";
					// e.g. 30 GB free of 100 GB gives "30.0%". Only reached for drives that passed
					// CheckDrive, so TotalSize is not zero here.
					lstDrives.Items.Add(new ListViewItem(new string[] { drive.Name, drive.VolumeLabel, Tools.FormatFileSize(drive.AvailableFreeSpace), Tools.FormatFileSize(drive.TotalSize), String.Format("{0:N1}%", drive.AvailableFreeSpace * 100 / drive.TotalSize), drive.DriveFormat }));
					if (maxFreeSpace < drive.AvailableFreeSpace)
					{
						maxFreeSpace = drive.AvailableFreeSpace;
						diSelected = drive.RootDirectory;
					}
				}
			}

			// If no drive qualifies, the proposal uses the root of the system directory's drive
			// anyway, and Accept's check of that drive can still reject it.
			if (diSelected != null)
				txtDataDir.Text = GetStdPath(diSelected);
			else
				txtDataDir.Text = GetStdPath(new DirectoryInfo(Environment.SystemDirectory));
		} // proc OnInit

		/// <summary>
		/// Always yields the drive root plus csStdDataName, e.g. "C:\" gives "C:\LanvoTro",
		/// whatever folder the given DirectoryInfo points into.
		/// </summary>
		private string GetStdPath(DirectoryInfo di)
		{
			return Path.Combine(di.Root.FullName, csStdDataName);
		} // func GetStdPath

		#endregion

		#region -- Check --------------------------------------------------------------

		/// <summary>
		/// Any exception while reading the drive's properties counts as NotFixed. The limit is 4 ×
		/// 1024³ = 4,294,967,296 bytes, so a drive with 3.9 GiB free gives NotEnoughSpace.
		/// </summary>
		private CheckDirectoryReturn CheckDrive(DriveInfo drive)
		{
			try
			{
				if (drive.DriveType != DriveType.Fixed)
					return CheckDirectoryReturn.NotFixed;
				if (drive.AvailableFreeSpace < 4L * 1024 * 1024 * 1024) // verlangt 4GB
					return CheckDirectoryReturn.NotEnoughSpace;
				return CheckDirectoryReturn.Ok;
			}
			catch (Exception) // fangt alle laufwerkexceptions ab
			{
				return CheckDirectoryReturn.NotFixed;
			}
		} // func CheckDrive

		/// <summary>
		/// Judges a directory only by the drive at its root. A root that yields no DriveInfo counts
		/// as NotFixed.
		/// </summary>
		private CheckDirectoryReturn CheckDirectory(DirectoryInfo di)
		{
			try
			{
				return CheckDrive(new DriveInfo(di.Root.FullName));
			}
			catch (Exception) // z.B. Netzwerkpfade, die kein Laufwerk haben
			{
				return CheckDirectoryReturn.NotFixed;
			}
		} // func CheckDirectory

		#endregion

		#region -- Accept ------------------------------------------------------------

		/// <summary>
		/// The checks run in order: path syntax, then the drive, then the three subfolders. Each
		/// failure shows a message and returns false, and the task's paths are written only after
		/// all checks pass.
		/// </summary>
		public override bool Accept()
		{
			DirectoryInfo diBase;
			try
			{
				diBase = new DirectoryInfo(txtDataDir.Text);
			}
			catch (Exception)
			{
				PUMessageBox.ShowMessage(this, "Der angegebene Pfad ist ungültig.");
				return false;
			}

			switch(CheckDirectory(diBase))
			{
				case CheckDirectoryReturn.NotEnoughSpace:
					PUMessageBox.ShowMessage(this, "Auf dem angegebenen Laufwerk ist nicht genügend Speicher frei.");
					return false;
				case CheckDirectoryReturn.NotFixed:
					PUMessageBox.ShowMessage(this, "Der Datenpfad muss auf einem fest eingebauten Laufwerk liegen.");
					return false;
			}

			try
			{
				DirectoryInfo diData = new DirectoryInfo(Path.Combine(diBase.FullName, "Data"));
				DirectoryInfo diLog = new DirectoryInfo(Path.Combine(diBase.FullName, "Log"));
				DirectoryInfo diBackup = new DirectoryInfo(Path.Combine(diBase.FullName, "Backup"));

				// Data and Log pass true for both flags, while Backup passes false for the second.
				// The first folder that fails stops the checks.
				if (!SystemPathPanel.CheckDirectory(this, diData, true, true))
					return false;
				
				if (!SystemPathPanel.CheckDirectory(this, diLog, true, true))
					return false;

				if (!SystemPathPanel.CheckDirectory(this, diBackup, true, false))
					return false;

				oTask.DatabasePath = diData.FullName;
				oTask.LogPath = diLog.FullName;
				oTask.BackupPath = diBackup.FullName;

				Task.Summary = new string[] {
					"Lege die Systemdatenbanken an. Folgende Pfade werden verwendet.",
					"Daten: " + diData.FullName,
					"Log: " + diLog.FullName,
					"Backup: " + diBackup.FullName
				};
				return base.Accept();
			}
			catch (Exception e)
			{
				// Any exception from the folder checks or from base.Accept is shown, and the page
				// stays open.
				PUExceptionBox.Show(this, "Überprüfung der Pfad fehlgeschlagen.", e);
				return false;
			}
		} // func Accept

		#endregion

		#region -- Event Handlers -----------------------------------------------------

		/// <summary>
		/// Opens the folder dialog with the box's Tag as its description and the current text as
		/// the start folder. The text is replaced only when the user clicks OK.
		/// </summary>
		private void Dir_CommandClick(object sender,EventArgs e)
		{
			TextBox box = sender as TextBox;
			if (box != null)
			{
				dirOpen.Description = (string)box.Tag;
				dirOpen.SelectedPath = box.Text;
				if (dirOpen.ShowDialog(this) == DialogResult.OK)
					box.Text = dirOpen.SelectedPath;
			}
		} // event Dir_CommandClick

		/// <summary>
		/// The focused item's text is the drive name column, so D:\ gives D:\LanvoTro. This
		/// overwrites any path typed earlier.
		/// </summary>
		private void lstDrives_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (lstDrives.FocusedItem != null)
				txtDataDir.Text = GetStdPath(new DirectoryInfo(lstDrives.FocusedItem.Text));
		}

		#endregion

		#region -- Component Designer generated code --
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private RaldaRix.Core.Ctrls.TwComboEdit txtDataDir;
		/// <summary>
		/// Set in OnInit; Accept writes the chosen paths into it.
		/// </summary>
		private CheckTask oTask;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing)
				if(components != null)
					components.Dispose();
			base.Dispose(disposing);
		}
		private System.Windows.Forms.FolderBrowserDialog dirOpen;
		private RaldaRix.Core.Ctrls.TwListView lstDrives;
		private System.Windows.Forms.GroupBox groupBox1;

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.txtDataDir = new RaldaRix.Core.Ctrls.TwComboEdit();
			this.dirOpen = new System.Windows.Forms.FolderBrowserDialog();
			this.lstDrives = new RaldaRix.Core.Ctrls.TwListView();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			System.Windows.Forms.ColumnHeader header1 = new System.Windows.Forms.ColumnHeader();
			System.Windows.Forms.ColumnHeader header2 = new System.Windows.Forms.ColumnHeader();
			System.Windows.Forms.ColumnHeader header3 = new System.Windows.Forms.ColumnHeader();
			System.Windows.Forms.ColumnHeader header4 = new System.Windows.Forms.ColumnHeader();
			System.Windows.Forms.ColumnHeader header5 = new System.Windows.Forms.ColumnHeader();
			System.Windows.Forms.ColumnHeader header6 = new System.Windows.Forms.ColumnHeader();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			header1.Text = "Laufwerk";
			header1.Width = 90;
			header2.Text = "Bezeichnung";
			header2.Width = 88;
			header3.Text = "Frei";
			header3.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			header3.Width = 66;
			header4.Text = "Größe";
			header4.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			header4.Width = 74;
			header5.Text = "Frei";
			header5.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			header5.Width = 69;
			header6.Text = "Format";
			header6.Width = 55;
			// 
			// txtDataDir
			// 
			this.txtDataDir.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtDataDir.ImagesStd = RaldaRix.Core.Ctrls.TwComboEdit.Images.FolderBrowse;
			this.txtDataDir.Location = new System.Drawing.Point(6, 16);
			this.txtDataDir.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
			this.txtDataDir.Name = "txtDataDir";
			this.txtDataDir.Size = new System.Drawing.Size(475, 20);
			this.txtDataDir.TabIndex = 11;
			this.txtDataDir.Tag = "Ort der Datenbankdateien.";
			this.txtDataDir.CommandClick += new System.EventHandler(this.Dir_CommandClick);
			// 
			// dirOpen
			// 
			this.dirOpen.RootFolder = System.Environment.SpecialFolder.MyComputer;
			// 
			// lstDrives
			// 
			this.lstDrives.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lstDrives.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																																								header1,
																																								header2,
																																								header3,
																																								header4,
																																								header5,
																																								header6});
			this.lstDrives.FullRowSelect = true;
			this.lstDrives.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lstDrives.LabelWrap = false;
			this.lstDrives.Location = new System.Drawing.Point(6, 39);
			this.lstDrives.MultiSelect = false;
			this.lstDrives.Name = "lstDrives";
			this.lstDrives.Size = new System.Drawing.Size(475, 210);
			this.lstDrives.TabIndex = 12;
			this.lstDrives.UseCompatibleStateImageBehavior = false;
			this.lstDrives.View = System.Windows.Forms.View.Details;
			this.lstDrives.SelectedIndexChanged += new System.EventHandler(this.lstDrives_SelectedIndexChanged);
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox1.Controls.Add(this.lstDrives);
			this.groupBox1.Controls.Add(this.txtDataDir);
			this.groupBox1.Location = new System.Drawing.Point(3, 3);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(487, 255);
			this.groupBox1.TabIndex = 13;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Ort der Daten";
			// 
			// SystemPathPanelEasy
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.groupBox1);
			this.Name = "CheckPanelEasy";
			this.SubTitle = "Bitte wählen Sie aus, wo die lanvotro Dateien gespeichert werden sollen.";
			this.Title = "Installation";
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion
		#endregion
	} // class SystemPathPanelEasy
} // namespace RaldaRix.Admin.Commands.Instance
