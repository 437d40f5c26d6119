/*
 * Sets up and runs the installation of a new SQL Server instance as a wizard task, plus an
 * expert-mode panel for its parameters. The constructor fixes the instance name, and Init reads
 * the instance, picks the "MSSQL64" package from the CollectPackagesTask and inserts a
 * NetworkingTask. Init also validates the name. Execute unpacks the setup into a temporary
 * directory and runs the installer. Execute reads pkgLocal, which is only assigned when the
 * collect task raises PackagesUpdated, so that event must have fired before Execute runs. Commit
 * and Rollback both remove the temporary files, and CreatePanel copies the task's values into its
 * controls and writes them back after validating them.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using System.Windows.Forms;
using RaldaRix.Admin.Helper;
using RaldaRix.Admin.Instance;
using RaldaRix.Admin.Properties;
using RaldaRix.Admin.UI;
using RaldaRix.Core;
using RaldaRix.Core.Ctrls;
using RaldaRix.Core.Stuff;
using RaldaRix.Packages;
using ZENVEVO.Controls;

namespace RaldaRix.Admin.Commands.Instance
{
	#region -- class CreateTask ---------------------------------------------------------

	///////////////////////////////////////////////////////////////////////////////
	public class CreateTask : Task, ITaskInit, ITaskTransaktion
  {
    #region -- Ctor/Dtor --------------------------------------------------------------

    /// <summary>
    /// An empty name, or the literal "~", falls back to Global.StdInstanceName, so DataSource
    /// always has an instance part.
    /// </summary>
    public CreateTask(string sInstanceName, bool lUpgrade, bool lUseLocalSystem)
    {
      this.sInstanceName = sInstanceName;
      this.lUseLocalSystem = lUseLocalSystem;

      if (String.IsNullOrEmpty(this.sInstanceName) || this.sInstanceName == "~")
        this.sInstanceName = Global.StdInstanceName;
    } // ctor

		#endregion

		/// <summary>
		/// Only expert mode shows CreatePanel; otherwise no panel is returned and the constructor's
		/// values are used unchanged.
		/// </summary>
		public override WizardPanel FirstPanel
		{
			get { return Global.IsExpertMode ? new CreatePanel() : null; }
		}
		
		/// <summary>Initialisieren</summary>
    public void Init()
    {
      // Lese Instanz
      oInst = Wizard.GetInstance(this, DataSource, ServerReadState.State, false);

      lInstall64Bit = Procs.Is64BitWindows;

      // Suche nach dem Paket zum Update...
      var task = Wizard.FindTask<CollectPackagesTask>();
      // The task depends on a CollectPackagesTask already being in the wizard, because the package
      // comes from there.
      if(task == null)
      	throw new ArgumentNullException("CollectPackagesTask needed");

			// Lese das nächste SQL-Paket
      pkgRemote = task.FindByName("MSSQL64");
      if (pkgRemote == null)
        throw new WizardException(Resources.NoSQLPackage);
			// Only pkgRemote is known here; the local copy used by Execute is fetched again once
			// the collect task reports PackagesUpdated.
			task.UpdatePackage(pkgRemote);

			// Resolver, wenn der Download abgeschlossen ist, dann hole das SQL-Paket neu
			task.PackagesUpdated += (sender, e) =>
				{
					// Looks the package up again by the same name after the update, so pkgLocal
					// refers to the downloaded package.
					pkgLocal = task.FindByName("MSSQL64");
					if (pkgLocal == null)
						throw new ArgumentException("Lokales Paket nicht gefunden.");
				};

      // Ausstehende Umbenennungsoperationen werden an die SQL Server übergeben, deshalb muss
      // der Nutzer gewarnt werden. Die kaskadierende Umbenennung funktioniert bei SQL Server Datenbanken nicht,
      // da eine Datenbank nur einmalig gelockt werden kann.
      if (Global.HasPendingRenameOperations())
        throw new WizardException(Resources.PendingRenameOperations);

      // The NetworkingTask is skipped only when expert mode and automatic mode both hold. In the
      // expert interactive case, CreatePanel.Accept later clears the children and inserts its own
      // NetworkingTask.
      if (!Global.IsExpertMode || (Wizard.Mode & WizardMode.Automatic) == 0)
      {
				// ACHTUNG: dies ist nicht die richtige Stelle um nen richtigen Port herauszufinden, aber da es hier
	      // wahrscheinlich immer verwendet wird...
	      ushort uPort = Procs.GetFreeTcpPort(6433);

	      // Weitere SQL Server brauchen eigene Angaben, dieses Task wird nur verwendet, wenn noch keine Instanz existiert (ist sonst eh raus)
	      Wizard.InsertTask(this, new NetworkingTask(DataSource, true, uPort, null));
      }

      // In quiet mode only the check for leftover data files runs; the name rules are skipped.
      CheckInstanceName(IsQuiet, sInstanceName);
      
      Log.WriteLine("Resultierende Datenquelle: {0}", DataSource);
    } // func Init
    
    /// <summary>Installationsprozess</summary>
    public override void Execute()
    {
      // Cancelling is turned off before unpacking and installing start.
      CanCancel = false;

      // Entpacke das Installationspaket
      using (CreateProgressBar("Entpacke Installationsdateien..."))
      {
        // Erzeuge Temp-Verzeichnis
        sTempDir = Path.Combine(Path.GetPathRoot(Path.GetTempPath()), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(sTempDir);

        // Entpacke den SQL-Server
        PackageItem item = null;
        // Exact, case-sensitive match on the setup file name; the first match wins.
        foreach (PackageItem i in pkgLocal.Items)
        {
          if (i.FileName == "SQLEXPR_GER.EXE")
          {
            item = i;
            break;
          }
        } // foreach
        if (item == null)
          throw new ArgumentNullException("Sql Server Setup nicht gefunden.");

				SqlServerHelper.UnpackSetupArchiv(sTempDir, item, Log);
      } // using progressBar

      // Starte das Installationsprogramm
      using (ProgressBarProxy prg = CreateProgressBar(String.Format("Installiere Microsoft SQL Server {0} ({1})...", pkgLocal.GetProperty<string>("SqlVersion", ""), pkgLocal.Version)))
      {
        // Install, shared and data directories stay null unless CreatePanel.Accept or the
        // properties set them.
        SqlServerHelper.InstallSQLServer(prg, Log, lUseLocalSystem, sInstanceName, sInstallDir, sSharedDir, sDataDir, sTempDir);
        prg.StatusText = "Fertigstellen der Installation...";
        // Re-reads the instance obtained in Init, now at engine level, so it reflects the fresh
        // installation.
        oInst.ReInitialize(ServerReadState.Engine);
      } // using progressBar
    } // proc Execute

    /// <summary>
    /// Reads the embedded SetupKeywords.txt as ASCII line by line and compares each line with the
    /// upper-cased name. The comparison is case-sensitive, so "abc" becomes "ABC" and matches only
    /// a line that is exactly "ABC". It returns false at the end of the file.
    /// </summary>
    private static bool FindInKeywords(string sCheckInstanceName)
    {
      string sLine;
      string sName = sCheckInstanceName.ToUpper();

      using (Stream file = typeof(CreateTask).Assembly.GetManifestResourceStream(typeof(CreateTask), "SetupKeywords.txt"))
      using (TextReader r = new StreamReader(file, Encoding.ASCII))
      {
        while ((sLine = r.ReadLine()) != null)
        {
          if (String.Compare(sLine, sName) == 0)
            return true;
        } // while
      }// using file
      return false;
    } // func FindInKeywords

    /// <summary>
    /// Throws on the first broken rule. The empty check must come before indexing the first
    /// character.
    /// </summary>
    public static void CheckInstanceName(bool isQuiet, string sCheckInstanceName)
    {
			if (!isQuiet)
			{
				const string alphabet = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ_";
				const string alphabetComplete = alphabet + "0123456789";

				if (String.IsNullOrEmpty(sCheckInstanceName))
					throw new WizardException("Der Instanzname wurde nicht angegeben. Bitte geben Sie einen Namen an.");
				// Matches the MaxLength of 16 set on txtInstanceName in the panel.
				if (sCheckInstanceName.Length > 16)
					throw new WizardException("Der Instanzname darf nicht mehr als 16 Zeichen lang sein.");
				if (FindInKeywords(sCheckInstanceName))
					throw new WizardException("Der Instanzname ist reserviert. Bitte geben Sie einen anderen Namen an.");

				// The first letter must be in a-zA-Z or underscore
				if (alphabet.IndexOf(sCheckInstanceName[0]) == -1)
					throw new WizardException("Der Instanzname enthält ungültige Zeichen.");

				for (int i = 1; i < sCheckInstanceName.Length; i++)
				{
					if (alphabetComplete.IndexOf(sCheckInstanceName[i]) == -1)
						throw new WizardException("Der Instanzname enthält ungültige Zeichen.");
				}

				// A non-null registry key means a local instance with this name is already
				// registered.
				if (ServerInstance.LocalInstanceRegKey(sCheckInstanceName) != null)
					throw new WizardException("Der Instanzname wurde schon vergeben. Eine Instanz muss einen eindeutigen Namen besitzen.");
			}

	    // Runs even in quiet mode. For the name "ABC" it checks <ProgramFiles>\Microsoft SQL
	    // Server\MSSQL10.ABC\MSSQL\DATA.
	    string pathDataFiles =
		    Path.Combine(
			    Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
			    @"Microsoft SQL Server\MSSQL10." + sCheckInstanceName);

	    pathDataFiles = Path.Combine(pathDataFiles, @"MSSQL\DATA");

	    // This is a plain Exception, not a WizardException, so the catch in CreatePanel.Accept
	    // does not handle it.
	    if (Directory.Exists(pathDataFiles))
        throw new Exception(string.Format(Resources.DataFilesDetected, sCheckInstanceName));
    }

		public override string Name
		{
			get { return "Einrichtung einer neuen SQL-Server-Installation"; }
		}

    #region -- Rollback/Commit --------------------------------------------------------

    /// <summary>Temp-Dateien entfernen</summary>
    private void RemoveTempFiles()
    {
      // Null means Execute never began unpacking. Returning here also skips clearing the data
      // section below, whose key is built from DataSource, e.g. "PC1\ABC" becomes
      // "PC1$ABC@RemoteInst".
      if (sTempDir == null)
        return;

      // Entferne Die Installationsdaten
      Log.WriteLine("Entferne temporäre Dateien...");
      if (Directory.Exists(sTempDir))
      {
        try
        {
          // Deletes recursively; a failure is only logged, so Commit and Rollback still finish.
          Directory.Delete(sTempDir, true);
        }
        catch (Exception e)
        {
          Log.PushColor(LogColor.Error).WriteLine(ExceptionStuff.GetMessageString(e)).PopColor();
        }
      }

      // erzeugte Dateien entfernen
      AppEnv.Data.Sections[DataSource.Replace('\\', '$') + "@RemoteInst"].Clear();
    } // proc RemoveTempFiles

		/// <summary>
		/// Commit and Rollback do the same cleanup; the installed instance is not removed on
		/// rollback.
		/// </summary>
		void ITaskTransaktion.Commit()
    {
      RemoveTempFiles();
    }

		void ITaskTransaktion.Rollback()
    {
      RemoveTempFiles();
    } // proc Rollback

    #endregion

		#region -- Eingabeparameter - Properties ------------------------------------------

		public string InstanceName
		{
			get { return sInstanceName; }
			set { sInstanceName = value; }
		} // prop InstanceName

		public string InstallDir
		{
			get { return sInstallDir; }
			set { sInstallDir = value; }
		} // prop InstallDir

		public string SharedDir
		{
			get { return sSharedDir; }
			set { sSharedDir = value; }
		} // prop SharedDir

		public string DataDir
		{
			get { return sDataDir; }
			set { sDataDir = value; }
		} // prop DataDir

		public bool UseLocalSystem
		{
			get { return lUseLocalSystem; }
			set { lUseLocalSystem = value; }
		} // prop UseLocalSystem
		/// <summary>
		/// Computed on each read, so a name changed by CreatePanel.Accept is reflected, e.g.
		/// machine "PC1" and name "ABC" give "PC1\ABC".
		/// </summary>
		public string DataSource
		{
			get { return Environment.MachineName + "\\" + sInstanceName; }
		} // prop DataSource

		#endregion
		
		#region -- Local Vars -------------------------------------------------------------

    // Die Eingabe
    private string sInstanceName;
		private bool lUseLocalSystem;
    
    // Daten die vom Init ermittelt werden
    private ServerInstance oInst = null;

    // Parameter für die Installation
    private bool lInstall64Bit;
		private string sInstallDir;
    private string sSharedDir;
		private string sDataDir;

    // Rollback-Operationen
    private string sTempDir = null; // Directory für die Temp-Daten

    /// <summary>
    /// Set in Init from the collect task before the package update.
    /// </summary>
    private Package pkgRemote; // Paket für das aktuell verwendete SQL-Paket
    /// <summary>
    /// Assigned only in the PackagesUpdated handler and read by Execute.
    /// </summary>
    private Package pkgLocal; // Paket für das lokale SQL-Paket
		#endregion
	} // class CreateTask

	#endregion

	#region -- class CreatePanel --------------------------------------------------------

	///////////////////////////////////////////////////////////////////////////////
	public class CreatePanel : WizardPanel
	{
		#region -- Ctor/Dtor --------------------------------------------------------------

		public CreatePanel()
		{
			InitializeComponent();
		} // ctor

		#endregion

		/// <summary>
		/// The cast assumes the panel's task is a CreateTask, as FirstPanel creates it.
		/// </summary>
		protected override void OnInit()
		{
			base.OnInit();

			oTask = (CreateTask)Task;

      txtInstanceName.Text = oTask.InstanceName;
			txtInstallDir.Text = oTask.InstallDir;
      txtSharedDir.Text = oTask.SharedDir;
			txtDataDir.Text = oTask.DataDir;
			chkUseLocalSystem.Checked = oTask.UseLocalSystem;
    } // proc OnInit

    /// <summary>
    /// Next stays disabled while the name box is empty; txtInstanceName_TextChanged refreshes this
    /// state on every edit.
    /// </summary>
    public override bool IsBtnEnabled(WizardButton iBtn)
		{
			switch (iBtn)
			{
        case WizardButton.Next:
          return !String.IsNullOrEmpty(txtInstanceName.Text);

        default:
          return base.IsBtnEnabled(iBtn);
			}
		}
		
		/// <summary>
		/// On a rule violation it shows the message and returns false, so the wizard stays on this
		/// page and the task keeps its old values.
		/// </summary>
		public override bool Accept()
		{
			string sInstanceName = txtInstanceName.Text;

			// Prüfe den Instanznamen
      try
      {
				CreateTask.CheckInstanceName(false, sInstanceName);
			}
      catch (WizardException e)
      {
        PUMessageBox.ShowMessage(this, e.Message);
        return false;
      }

			oTask.InstanceName = sInstanceName;
			oTask.InstallDir = txtInstallDir.Text;
			oTask.SharedDir = txtSharedDir.Text;
      oTask.DataDir = txtDataDir.Text;
			oTask.UseLocalSystem = chkUseLocalSystem.Checked;

			// Removes earlier children, including a NetworkingTask inserted by Init, before
			// inserting one for the possibly changed DataSource.
			Task.Wizard.ClearChilds(Task);
			// ACHTUNG: dies ist nicht die richtige Stelle um nen richtigen Port herauszufinden, aber da es hier
			// wahrscheinlich immer verwendet wird...
			Task.Wizard.InsertTask(Task, new NetworkingTask(((CreateTask)Task).DataSource, null, Procs.GetFreeTcpPort(6433), null));
			
			return base.Accept();
		} // func Accept

		/// <summary>
		/// Shared by the three directory fields; each field's Tag text becomes the dialog
		/// description. A sender that is not a TextBox is ignored.
		/// </summary>
		private void Dir_CommandClick(object sender, EventArgs e)
		{
			TextBox txt = sender as TextBox;
			if (txt != null)
			{
				dirOpen.Description = (string)txt.Tag;
				dirOpen.SelectedPath = txt.Text;
				if (dirOpen.ShowDialog(this) == DialogResult.OK)
					txt.Text = dirOpen.SelectedPath;
			}
		}

    private void txtInstanceName_TextChanged(object sender, EventArgs e)
		{
			RefreshBtnState();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Vom Designer generierter Code

		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			RaldaRix.Core.Ctrls.TwLabel twLabel1;
			RaldaRix.Core.Ctrls.TwLabel twLabel2;
			RaldaRix.Core.Ctrls.TwLabel twLabel3;
			RaldaRix.Core.Ctrls.TwLabel twLabel4;
			RaldaRix.Core.Ctrls.TwLabel twLabel5;
			this.twBevel1 = new RaldaRix.Core.Ctrls.TwBevel();
			this.twBevel2 = new RaldaRix.Core.Ctrls.TwBevel();
			this.txtInstanceName = new RaldaRix.Core.Ctrls.TwTextBox();
			this.txtInstallDir = new RaldaRix.Core.Ctrls.TwComboEdit();
			this.txtSharedDir = new RaldaRix.Core.Ctrls.TwComboEdit();
			this.txtDataDir = new RaldaRix.Core.Ctrls.TwComboEdit();
			this.dirOpen = new System.Windows.Forms.FolderBrowserDialog();
			this.chkUseLocalSystem = new RaldaRix.Core.Ctrls.TwCheckBox();
			twLabel1 = new RaldaRix.Core.Ctrls.TwLabel();
			twLabel2 = new RaldaRix.Core.Ctrls.TwLabel();
			twLabel3 = new RaldaRix.Core.Ctrls.TwLabel();
			twLabel4 = new RaldaRix.Core.Ctrls.TwLabel();
			twLabel5 = new RaldaRix.Core.Ctrls.TwLabel();
			this.SuspendLayout();
			// 
			// twLabel1
			// 
			twLabel1.AutoSize = true;
			twLabel1.Location = new System.Drawing.Point(12, 15);
			twLabel1.Name = "twLabel1";
			twLabel1.Size = new System.Drawing.Size(70, 13);
			twLabel1.TabIndex = 0;
			twLabel1.Text = "Instanz&name:";
			// 
			// twLabel2
			// 
			twLabel2.AutoSize = true;
			twLabel2.Location = new System.Drawing.Point(12, 99);
			twLabel2.Name = "lblInstallDir";
			twLabel2.Size = new System.Drawing.Size(118, 13);
			twLabel2.TabIndex = 4;
			twLabel2.Text = "&Installationsverzeichnis:";
			// 
			// twLabel4
			// 
			twLabel4.AutoSize = true;
			twLabel4.Location = new System.Drawing.Point(12, 125);
			twLabel4.Name = "lblSharedDir";
			twLabel4.Size = new System.Drawing.Size(111, 13);
			twLabel4.TabIndex = 6;
			twLabel4.Text = "&Gemeinsame Dateien:";
			// 
			// twBevel1
			// 
			this.twBevel1.BackColor = System.Drawing.Color.Transparent;
			this.twBevel1.BorderSide = System.Windows.Forms.Border3DSide.Middle;
			this.twBevel1.BorderStyle = System.Windows.Forms.Border3DStyle.Raised;
			this.twBevel1.Location = new System.Drawing.Point(12, 38);
			this.twBevel1.Name = "twBevel1";
			this.twBevel1.Size = new System.Drawing.Size(469, 13);
			this.twBevel1.TabIndex = 2;
			this.twBevel1.TabStop = false;
			this.twBevel1.Text = "Zielverzeichnisse";
			// 
			// twLabel3
			// 
			twLabel3.Location = new System.Drawing.Point(136, 54);
			twLabel3.Name = "twLabel3";
			twLabel3.Size = new System.Drawing.Size(345, 42);
			twLabel3.TabIndex = 3;
			twLabel3.Text = "In dieser Gruppe werden die Zielverzeichnisse für die Microsoft SQL Server Dateie" +
    "n angegeben. Lassen Sie diese Felder leer um den Standard zu verwenden.";
			// 
			// twLabel5
			// 
			twLabel5.AutoSize = true;
			twLabel5.Location = new System.Drawing.Point(12, 151);
			twLabel5.Name = "lblDataDir";
			twLabel5.Size = new System.Drawing.Size(75, 13);
			twLabel5.TabIndex = 8;
			twLabel5.Text = "&Datenbanken:";
			// 
			// twBevel2
			// 
			this.twBevel2.BackColor = System.Drawing.Color.Transparent;
			this.twBevel2.BorderSide = System.Windows.Forms.Border3DSide.Middle;
			this.twBevel2.BorderStyle = System.Windows.Forms.Border3DStyle.Raised;
			this.twBevel2.Location = new System.Drawing.Point(12, 181);
			this.twBevel2.Name = "twBevel2";
			this.twBevel2.Size = new System.Drawing.Size(469, 13);
			this.twBevel2.TabIndex = 10;
			this.twBevel2.TabStop = false;
			this.twBevel2.Text = "Dienst";
			// 
			// txtInstanceName
			// 
			this.txtInstanceName.Location = new System.Drawing.Point(139, 12);
			this.txtInstanceName.MaxLength = 16;
			this.txtInstanceName.Name = "txtInstanceName";
			this.txtInstanceName.Size = new System.Drawing.Size(190, 20);
			this.txtInstanceName.TabIndex = 1;
			this.txtInstanceName.TextChanged += new System.EventHandler(this.txtInstanceName_TextChanged);
			// 
			// txtInstallDir
			// 
			this.txtInstallDir.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.txtInstallDir.ImagesStd = RaldaRix.Core.Ctrls.TwComboEdit.Images.None;
			this.txtInstallDir.Location = new System.Drawing.Point(139, 96);
			this.txtInstallDir.Margin = new System.Windows.Forms.Padding(0);
			this.txtInstallDir.Name = "txtInstallDir";
			this.txtInstallDir.Size = new System.Drawing.Size(342, 20);
			this.txtInstallDir.TabIndex = 5;
			this.txtInstallDir.Tag = "Verzeichnis in das die Dateien kopiert werden sollen.";
			this.txtInstallDir.CommandClick += new System.EventHandler(this.Dir_CommandClick);
			// 
			// txtSharedDir
			// 
			this.txtSharedDir.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.txtSharedDir.ImagesStd = RaldaRix.Core.Ctrls.TwComboEdit.Images.None;
			this.txtSharedDir.Location = new System.Drawing.Point(139, 122);
			this.txtSharedDir.Margin = new System.Windows.Forms.Padding(0);
			this.txtSharedDir.Name = "txtSharedDir";
			this.txtSharedDir.Size = new System.Drawing.Size(342, 20);
			this.txtSharedDir.TabIndex = 7;
			this.txtSharedDir.Tag = "Ort der gemeinsamen Dateien des Sql Servers.";
			this.txtSharedDir.CommandClick += new System.EventHandler(this.Dir_CommandClick);
			// 
			// txtDataDir
			// 
			this.txtDataDir.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.txtDataDir.ImagesStd = RaldaRix.Core.Ctrls.TwComboEdit.Images.None;
			this.txtDataDir.Location = new System.Drawing.Point(139, 148);
			this.txtDataDir.Margin = new System.Windows.Forms.Padding(0);
			this.txtDataDir.Name = "txtDataDir";
			this.txtDataDir.Size = new System.Drawing.Size(342, 20);
			this.txtDataDir.TabIndex = 9;
			this.txtDataDir.Tag = "Ort der Datenbankdateien.";
			this.txtDataDir.CommandClick += new System.EventHandler(this.Dir_CommandClick);
			// 
			// dirOpen
			// 
			this.dirOpen.RootFolder = System.Environment.SpecialFolder.MyComputer;
			// 
			// chkUseLocalSystem
			// 
			this.chkUseLocalSystem.AutoSize = true;
			this.chkUseLocalSystem.Location = new System.Drawing.Point(139, 200);
			this.chkUseLocalSystem.Name = "chkUseLocalSystem";
			this.chkUseLocalSystem.Size = new System.Drawing.Size(295, 17);
			this.chkUseLocalSystem.TabIndex = 11;
			this.chkUseLocalSystem.Text = "Konto LokalesSystem verwenden anstatt Netzwerkdienst";
			this.chkUseLocalSystem.UseVisualStyleBackColor = true;
			// 
			// CreatePanel
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.Controls.Add(this.chkUseLocalSystem);
			this.Controls.Add(this.twBevel2);
			this.Controls.Add(this.txtDataDir);
			this.Controls.Add(twLabel5);
			this.Controls.Add(twLabel3);
			this.Controls.Add(this.twBevel1);
			this.Controls.Add(this.txtSharedDir);
			this.Controls.Add(twLabel4);
			this.Controls.Add(this.txtInstallDir);
			this.Controls.Add(twLabel2);
			this.Controls.Add(this.txtInstanceName);
			this.Controls.Add(twLabel1);
			this.Name = "CreatePanel";
			this.SubTitle = "Angabe und Parameter für die neue Datenbankinstanz";
			this.Title = "Neue Datenbankinstanz installieren";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		/// <summary>
		/// Set in OnInit and used by Accept to write the entered values back.
		/// </summary>
		private CreateTask oTask;

		private System.ComponentModel.IContainer components;
		private TwTextBox txtInstanceName;
		private TwComboEdit txtInstallDir;
		private TwComboEdit txtSharedDir;
		private TwComboEdit txtDataDir;
		private TwBevel twBevel1;
		private System.Windows.Forms.FolderBrowserDialog dirOpen;
		private TwBevel twBevel2;
		private TwCheckBox chkUseLocalSystem;
	} // class CreatePanel

	#endregion
} // namespace RaldaRix.Admin.Commands.Instance
