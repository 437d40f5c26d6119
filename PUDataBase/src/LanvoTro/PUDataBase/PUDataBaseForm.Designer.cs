namespace LanvoTro.PUDataBase
{
  partial class PUDataBaseForm
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PUDataBaseForm));
      this.statusStrip1 = new System.Windows.Forms.StatusStrip();
      this.tabImageList = new System.Windows.Forms.ImageList(this.components);
      this.diaRunAndSave = new System.Windows.Forms.SaveFileDialog();
      this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
      this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
      this.toolStrip1 = new System.Windows.Forms.ToolStrip();
      this.openToolStripButton = new System.Windows.Forms.ToolStripButton();
      this.toolStripSeparator11 = new System.Windows.Forms.ToolStripSeparator();
      this.lastToolStripButton = new System.Windows.Forms.ToolStripButton();
      this.listToolStripButton = new System.Windows.Forms.ToolStripButton();
      this.nextToolStripButton = new System.Windows.Forms.ToolStripButton();
      this.toolStripSeparator12 = new System.Windows.Forms.ToolStripSeparator();
      this.runToolStripButton = new System.Windows.Forms.ToolStripButton();
      this.runAndSaveToolStripButton = new System.Windows.Forms.ToolStripButton();
      this.stopToolStripButton = new System.Windows.Forms.ToolStripButton();
      this.toolStripSeparator13 = new System.Windows.Forms.ToolStripSeparator();
      this.undoToolStripButton = new System.Windows.Forms.ToolStripButton();
      this.redoToolStripButton = new System.Windows.Forms.ToolStripButton();
      this.toolStripSeparator14 = new System.Windows.Forms.ToolStripSeparator();
      this.connectToolStripButton = new System.Windows.Forms.ToolStripButton();
      this.disconnectToolStripButton = new System.Windows.Forms.ToolStripButton();
      this.toolStripSeparator15 = new System.Windows.Forms.ToolStripSeparator();
      this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
      this.comboBoxDatabases = new System.Windows.Forms.ToolStripComboBox();
      this.databaseLabel = new System.Windows.Forms.ToolStripLabel();
      this.toolStripSeparator16 = new System.Windows.Forms.ToolStripSeparator();
      this.connectionLabel = new System.Windows.Forms.ToolStripLabel();
      this.toolStripSeparator17 = new System.Windows.Forms.ToolStripSeparator();
      this.dateiToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.neuToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.öffnenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.schließenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.speichernToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.speichernUnterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
      this.beendenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.bearbeitenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.rückgängigToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.wiederholenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
      this.ausschneidenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.kopierenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.einfügenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
      this.alleauswählenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.snippetsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.navigationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.vorherigerBefehlToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.nächsterBefehlToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
      this.befehleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.abfrageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.ausführenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.hilfeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.infoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.menuStrip1 = new System.Windows.Forms.MenuStrip();
      this.splitContainer1 = new System.Windows.Forms.SplitContainer();
      this.resultTabControl = new System.Windows.Forms.TabControl();
      this.resultTabPage = new System.Windows.Forms.TabPage();
      this.queriesToolStrip = new System.Windows.Forms.ToolStrip();
      this.exportToolStripButton = new System.Windows.Forms.ToolStripButton();
      this.columnsToolStripButton = new System.Windows.Forms.ToolStripButton();
      this.dataToolStripButton = new System.Windows.Forms.ToolStripButton();
      this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
      this.messagesTabPage = new System.Windows.Forms.TabPage();
      this.messagesBox = new System.Windows.Forms.RichTextBox();
      this.toolStrip1.SuspendLayout();
      this.menuStrip1.SuspendLayout();
      this.splitContainer1.Panel2.SuspendLayout();
      this.splitContainer1.SuspendLayout();
      this.resultTabControl.SuspendLayout();
      this.resultTabPage.SuspendLayout();
      this.queriesToolStrip.SuspendLayout();
      this.messagesTabPage.SuspendLayout();
      this.SuspendLayout();
      // 
      // statusStrip1
      // 
      this.statusStrip1.Location = new System.Drawing.Point(0, 417);
      this.statusStrip1.Name = "statusStrip1";
      this.statusStrip1.Size = new System.Drawing.Size(834, 22);
      this.statusStrip1.TabIndex = 1;
      this.statusStrip1.Text = "statusStrip1";
      // 
      // tabImageList
      // 
      this.tabImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("tabImageList.ImageStream")));
      this.tabImageList.TransparentColor = System.Drawing.Color.Transparent;
      this.tabImageList.Images.SetKeyName(0, "TableHS.png");
      this.tabImageList.Images.SetKeyName(1, "server_document.png");
      // 
      // diaRunAndSave
      // 
      this.diaRunAndSave.DefaultExt = "csv";
      this.diaRunAndSave.Filter = "Comma Separated Values File (*.csv)|*.csv";
      this.diaRunAndSave.Title = "Ausführen und Sichern";
      // 
      // openFileDialog1
      // 
      this.openFileDialog1.FileName = "openFileDialog1";
      // 
      // toolStrip1
      // 
      this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openToolStripButton,
            this.toolStripSeparator11,
            this.lastToolStripButton,
            this.listToolStripButton,
            this.nextToolStripButton,
            this.toolStripSeparator12,
            this.runToolStripButton,
            this.runAndSaveToolStripButton,
            this.stopToolStripButton,
            this.toolStripSeparator13,
            this.undoToolStripButton,
            this.redoToolStripButton,
            this.toolStripSeparator14,
            this.connectToolStripButton,
            this.disconnectToolStripButton,
            this.toolStripSeparator15,
            this.toolStripSeparator2,
            this.comboBoxDatabases,
            this.databaseLabel,
            this.toolStripSeparator16,
            this.connectionLabel,
            this.toolStripSeparator17});
      this.toolStrip1.Location = new System.Drawing.Point(0, 24);
      this.toolStrip1.Name = "toolStrip1";
      this.toolStrip1.Size = new System.Drawing.Size(834, 29);
      this.toolStrip1.TabIndex = 4;
      this.toolStrip1.Text = "toolStrip1";
      // 
      // openToolStripButton
      // 
      this.openToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.openToolStripButton.Image = global::LanvoTro.PUDataBase.Properties.Resources.folder;
      this.openToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.openToolStripButton.Name = "openToolStripButton";
      this.openToolStripButton.Size = new System.Drawing.Size(23, 26);
      this.openToolStripButton.Text = "toolStripButton2";
      this.openToolStripButton.ToolTipText = "Datei öffnen";
      this.openToolStripButton.Click += new System.EventHandler(this.CommandExec);
      // 
      // toolStripSeparator11
      // 
      this.toolStripSeparator11.Name = "toolStripSeparator11";
      this.toolStripSeparator11.Size = new System.Drawing.Size(6, 29);
      // 
      // lastToolStripButton
      // 
      this.lastToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.lastToolStripButton.Image = global::LanvoTro.PUDataBase.Properties.Resources.arrow_left_blue;
      this.lastToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.lastToolStripButton.Name = "lastToolStripButton";
      this.lastToolStripButton.Size = new System.Drawing.Size(23, 26);
      this.lastToolStripButton.Text = "toolStripButton3";
      this.lastToolStripButton.ToolTipText = "Vorherige Anweisung";
      this.lastToolStripButton.Click += new System.EventHandler(this.CommandExec);
      // 
      // listToolStripButton
      // 
      this.listToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.listToolStripButton.Image = global::LanvoTro.PUDataBase.Properties.Resources.text_align_justified;
      this.listToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.listToolStripButton.Name = "listToolStripButton";
      this.listToolStripButton.Size = new System.Drawing.Size(23, 26);
      this.listToolStripButton.Text = "toolStripButton4";
      this.listToolStripButton.ToolTipText = "Anweisungsliste";
      this.listToolStripButton.Click += new System.EventHandler(this.CommandExec);
      // 
      // nextToolStripButton
      // 
      this.nextToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.nextToolStripButton.Image = global::LanvoTro.PUDataBase.Properties.Resources.arrow_right_blue;
      this.nextToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.nextToolStripButton.Name = "nextToolStripButton";
      this.nextToolStripButton.Size = new System.Drawing.Size(23, 26);
      this.nextToolStripButton.Text = "toolStripButton5";
      this.nextToolStripButton.ToolTipText = "Nächste Anweisung";
      this.nextToolStripButton.Click += new System.EventHandler(this.CommandExec);
      // 
      // toolStripSeparator12
      // 
      this.toolStripSeparator12.Name = "toolStripSeparator12";
      this.toolStripSeparator12.Size = new System.Drawing.Size(6, 29);
      // 
      // runToolStripButton
      // 
      this.runToolStripButton.Image = global::LanvoTro.PUDataBase.Properties.Resources.media_play_green;
      this.runToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.runToolStripButton.Name = "runToolStripButton";
      this.runToolStripButton.Size = new System.Drawing.Size(82, 26);
      this.runToolStripButton.Text = "Ausführen";
      this.runToolStripButton.Click += new System.EventHandler(this.CommandExec);
      // 
      // runAndSaveToolStripButton
      // 
      this.runAndSaveToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.runAndSaveToolStripButton.Image = global::LanvoTro.PUDataBase.Properties.Resources.media_play_green_disk;
      this.runAndSaveToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.runAndSaveToolStripButton.Name = "runAndSaveToolStripButton";
      this.runAndSaveToolStripButton.Size = new System.Drawing.Size(23, 26);
      this.runAndSaveToolStripButton.Text = "toolStripButton7";
      this.runAndSaveToolStripButton.ToolTipText = "Ausführen und Speichern";
      this.runAndSaveToolStripButton.Click += new System.EventHandler(this.CommandExec);
      // 
      // stopToolStripButton
      // 
      this.stopToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.stopToolStripButton.Image = global::LanvoTro.PUDataBase.Properties.Resources.stop;
      this.stopToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.stopToolStripButton.Name = "stopToolStripButton";
      this.stopToolStripButton.Size = new System.Drawing.Size(23, 26);
      this.stopToolStripButton.Text = "toolStripButton8";
      this.stopToolStripButton.ToolTipText = "Ausführung abbrechen";
      this.stopToolStripButton.Click += new System.EventHandler(this.CommandExec);
      // 
      // toolStripSeparator13
      // 
      this.toolStripSeparator13.Name = "toolStripSeparator13";
      this.toolStripSeparator13.Size = new System.Drawing.Size(6, 29);
      // 
      // undoToolStripButton
      // 
      this.undoToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.undoToolStripButton.Image = global::LanvoTro.PUDataBase.Properties.Resources.undo;
      this.undoToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.undoToolStripButton.Name = "undoToolStripButton";
      this.undoToolStripButton.Size = new System.Drawing.Size(23, 26);
      this.undoToolStripButton.Text = "toolStripButton9";
      this.undoToolStripButton.ToolTipText = "Rückgängig";
      this.undoToolStripButton.Click += new System.EventHandler(this.CommandExec);
      // 
      // redoToolStripButton
      // 
      this.redoToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.redoToolStripButton.Image = global::LanvoTro.PUDataBase.Properties.Resources.redo;
      this.redoToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.redoToolStripButton.Name = "redoToolStripButton";
      this.redoToolStripButton.Size = new System.Drawing.Size(23, 26);
      this.redoToolStripButton.Text = "toolStripButton10";
      this.redoToolStripButton.ToolTipText = "Wiederherstellen";
      this.redoToolStripButton.Click += new System.EventHandler(this.CommandExec);
      // 
      // toolStripSeparator14
      // 
      this.toolStripSeparator14.Name = "toolStripSeparator14";
      this.toolStripSeparator14.Size = new System.Drawing.Size(6, 29);
      // 
      // connectToolStripButton
      // 
      this.connectToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.connectToolStripButton.Image = global::LanvoTro.PUDataBase.Properties.Resources.verbinden;
      this.connectToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.connectToolStripButton.Name = "connectToolStripButton";
      this.connectToolStripButton.Size = new System.Drawing.Size(23, 26);
      this.connectToolStripButton.Text = "toolStripButton11";
      this.connectToolStripButton.ToolTipText = "Verbindung herstellen";
      this.connectToolStripButton.Click += new System.EventHandler(this.CommandExec);
      // 
      // disconnectToolStripButton
      // 
      this.disconnectToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.disconnectToolStripButton.Image = global::LanvoTro.PUDataBase.Properties.Resources.trennen;
      this.disconnectToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.disconnectToolStripButton.Name = "disconnectToolStripButton";
      this.disconnectToolStripButton.Size = new System.Drawing.Size(23, 26);
      this.disconnectToolStripButton.Text = "toolStripButton12";
      this.disconnectToolStripButton.ToolTipText = "Verbindung trennen";
      this.disconnectToolStripButton.Click += new System.EventHandler(this.CommandExec);
      // 
      // toolStripSeparator15
      // 
      this.toolStripSeparator15.Name = "toolStripSeparator15";
      this.toolStripSeparator15.Size = new System.Drawing.Size(6, 29);
      // 
      // toolStripSeparator2
      // 
      this.toolStripSeparator2.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
      this.toolStripSeparator2.Name = "toolStripSeparator2";
      this.toolStripSeparator2.Size = new System.Drawing.Size(6, 29);
      // 
      // comboBoxDatabases
      // 
      this.comboBoxDatabases.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
      this.comboBoxDatabases.BackColor = System.Drawing.SystemColors.Control;
      this.comboBoxDatabases.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxDatabases.ForeColor = System.Drawing.SystemColors.ControlText;
      this.comboBoxDatabases.Margin = new System.Windows.Forms.Padding(1, 3, 1, 3);
      this.comboBoxDatabases.Name = "comboBoxDatabases";
      this.comboBoxDatabases.Size = new System.Drawing.Size(121, 23);
      this.comboBoxDatabases.SelectedIndexChanged += new System.EventHandler(this.comboBoxDatabases_SelectedIndexChanged);
      // 
      // databaseLabel
      // 
      this.databaseLabel.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
      this.databaseLabel.ForeColor = System.Drawing.SystemColors.ControlText;
      this.databaseLabel.Name = "databaseLabel";
      this.databaseLabel.Size = new System.Drawing.Size(67, 26);
      this.databaseLabel.Text = "Datenbank:";
      this.databaseLabel.ToolTipText = "Hier wird die aktuell verwendete Datenbank angezeigt.";
      // 
      // toolStripSeparator16
      // 
      this.toolStripSeparator16.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
      this.toolStripSeparator16.Name = "toolStripSeparator16";
      this.toolStripSeparator16.Size = new System.Drawing.Size(6, 29);
      // 
      // connectionLabel
      // 
      this.connectionLabel.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
      this.connectionLabel.ForeColor = System.Drawing.SystemColors.ControlText;
      this.connectionLabel.Name = "connectionLabel";
      this.connectionLabel.Size = new System.Drawing.Size(137, 26);
      this.connectionLabel.Text = "Server: keine Verbindung";
      this.connectionLabel.ToolTipText = "Hier wird die aktuelle Adresse des Servers angezeigt, mit dem Sie verbunden sind.";
      // 
      // toolStripSeparator17
      // 
      this.toolStripSeparator17.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
      this.toolStripSeparator17.Name = "toolStripSeparator17";
      this.toolStripSeparator17.Size = new System.Drawing.Size(6, 29);
      // 
      // dateiToolStripMenuItem
      // 
      this.dateiToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.neuToolStripMenuItem,
            this.öffnenToolStripMenuItem,
            this.schließenToolStripMenuItem,
            this.speichernToolStripMenuItem,
            this.speichernUnterToolStripMenuItem,
            this.toolStripSeparator7,
            this.beendenToolStripMenuItem});
      this.dateiToolStripMenuItem.Name = "dateiToolStripMenuItem";
      this.dateiToolStripMenuItem.Size = new System.Drawing.Size(46, 20);
      this.dateiToolStripMenuItem.Text = "&Datei";
      // 
      // neuToolStripMenuItem
      // 
      this.neuToolStripMenuItem.Image = global::LanvoTro.PUDataBase.Properties.Resources.document_new;
      this.neuToolStripMenuItem.Name = "neuToolStripMenuItem";
      this.neuToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.N)));
      this.neuToolStripMenuItem.Size = new System.Drawing.Size(291, 22);
      this.neuToolStripMenuItem.Text = "&Neu";
      this.neuToolStripMenuItem.Click += new System.EventHandler(this.CommandExec);
      // 
      // öffnenToolStripMenuItem
      // 
      this.öffnenToolStripMenuItem.Image = global::LanvoTro.PUDataBase.Properties.Resources.folder;
      this.öffnenToolStripMenuItem.Name = "öffnenToolStripMenuItem";
      this.öffnenToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
      this.öffnenToolStripMenuItem.Size = new System.Drawing.Size(291, 22);
      this.öffnenToolStripMenuItem.Text = "&Öffnen";
      this.öffnenToolStripMenuItem.Click += new System.EventHandler(this.CommandExec);
      // 
      // schließenToolStripMenuItem
      // 
      this.schließenToolStripMenuItem.Name = "schließenToolStripMenuItem";
      this.schließenToolStripMenuItem.Size = new System.Drawing.Size(291, 22);
      this.schließenToolStripMenuItem.Text = "S&chließen";
      this.schließenToolStripMenuItem.Click += new System.EventHandler(this.CommandExec);
      // 
      // speichernToolStripMenuItem
      // 
      this.speichernToolStripMenuItem.Image = global::LanvoTro.PUDataBase.Properties.Resources.disk_blue;
      this.speichernToolStripMenuItem.Name = "speichernToolStripMenuItem";
      this.speichernToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
      this.speichernToolStripMenuItem.Size = new System.Drawing.Size(291, 22);
      this.speichernToolStripMenuItem.Text = "&Speichern";
      this.speichernToolStripMenuItem.Click += new System.EventHandler(this.CommandExec);
      // 
      // speichernUnterToolStripMenuItem
      // 
      this.speichernUnterToolStripMenuItem.Image = global::LanvoTro.PUDataBase.Properties.Resources.disk_blue;
      this.speichernUnterToolStripMenuItem.Name = "speichernUnterToolStripMenuItem";
      this.speichernUnterToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift)
                  | System.Windows.Forms.Keys.S)));
      this.speichernUnterToolStripMenuItem.Size = new System.Drawing.Size(291, 22);
      this.speichernUnterToolStripMenuItem.Text = "Speichern &unter...";
      this.speichernUnterToolStripMenuItem.Click += new System.EventHandler(this.CommandExec);
      // 
      // toolStripSeparator7
      // 
      this.toolStripSeparator7.Name = "toolStripSeparator7";
      this.toolStripSeparator7.Size = new System.Drawing.Size(288, 6);
      // 
      // beendenToolStripMenuItem
      // 
      this.beendenToolStripMenuItem.Name = "beendenToolStripMenuItem";
      this.beendenToolStripMenuItem.Size = new System.Drawing.Size(291, 22);
      this.beendenToolStripMenuItem.Text = "&Beenden";
      this.beendenToolStripMenuItem.Click += new System.EventHandler(this.CommandExec);
      // 
      // bearbeitenToolStripMenuItem
      // 
      this.bearbeitenToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.rückgängigToolStripMenuItem,
            this.wiederholenToolStripMenuItem,
            this.toolStripSeparator5,
            this.ausschneidenToolStripMenuItem,
            this.kopierenToolStripMenuItem,
            this.einfügenToolStripMenuItem,
            this.toolStripSeparator6,
            this.alleauswählenToolStripMenuItem});
      this.bearbeitenToolStripMenuItem.Name = "bearbeitenToolStripMenuItem";
      this.bearbeitenToolStripMenuItem.Size = new System.Drawing.Size(75, 20);
      this.bearbeitenToolStripMenuItem.Text = "&Bearbeiten";
      // 
      // rückgängigToolStripMenuItem
      // 
      this.rückgängigToolStripMenuItem.Image = global::LanvoTro.PUDataBase.Properties.Resources.undo;
      this.rückgängigToolStripMenuItem.Name = "rückgängigToolStripMenuItem";
      this.rückgängigToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Z)));
      this.rückgängigToolStripMenuItem.Size = new System.Drawing.Size(197, 22);
      this.rückgängigToolStripMenuItem.Text = "&Rückgängig";
      this.rückgängigToolStripMenuItem.Click += new System.EventHandler(this.CommandExec);
      // 
      // wiederholenToolStripMenuItem
      // 
      this.wiederholenToolStripMenuItem.Image = global::LanvoTro.PUDataBase.Properties.Resources.redo;
      this.wiederholenToolStripMenuItem.Name = "wiederholenToolStripMenuItem";
      this.wiederholenToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Y)));
      this.wiederholenToolStripMenuItem.Size = new System.Drawing.Size(197, 22);
      this.wiederholenToolStripMenuItem.Text = "Wiede&rholen";
      this.wiederholenToolStripMenuItem.Click += new System.EventHandler(this.CommandExec);
      // 
      // toolStripSeparator5
      // 
      this.toolStripSeparator5.Name = "toolStripSeparator5";
      this.toolStripSeparator5.Size = new System.Drawing.Size(194, 6);
      // 
      // ausschneidenToolStripMenuItem
      // 
      this.ausschneidenToolStripMenuItem.Image = global::LanvoTro.PUDataBase.Properties.Resources.clipboard_cut_16;
      this.ausschneidenToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.ausschneidenToolStripMenuItem.Name = "ausschneidenToolStripMenuItem";
      this.ausschneidenToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.X)));
      this.ausschneidenToolStripMenuItem.Size = new System.Drawing.Size(197, 22);
      this.ausschneidenToolStripMenuItem.Text = "&Ausschneiden";
      this.ausschneidenToolStripMenuItem.Click += new System.EventHandler(this.CommandExec);
      // 
      // kopierenToolStripMenuItem
      // 
      this.kopierenToolStripMenuItem.Image = global::LanvoTro.PUDataBase.Properties.Resources.clipboard_copy_16;
      this.kopierenToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.kopierenToolStripMenuItem.Name = "kopierenToolStripMenuItem";
      this.kopierenToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.C)));
      this.kopierenToolStripMenuItem.Size = new System.Drawing.Size(197, 22);
      this.kopierenToolStripMenuItem.Text = "&Kopieren";
      this.kopierenToolStripMenuItem.Click += new System.EventHandler(this.CommandExec);
      // 
      // einfügenToolStripMenuItem
      // 
      this.einfügenToolStripMenuItem.Image = global::LanvoTro.PUDataBase.Properties.Resources.clipboard_paste_16;
      this.einfügenToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.einfügenToolStripMenuItem.Name = "einfügenToolStripMenuItem";
      this.einfügenToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.V)));
      this.einfügenToolStripMenuItem.Size = new System.Drawing.Size(197, 22);
      this.einfügenToolStripMenuItem.Text = "&Einfügen";
      this.einfügenToolStripMenuItem.Click += new System.EventHandler(this.CommandExec);
      // 
      // toolStripSeparator6
      // 
      this.toolStripSeparator6.Name = "toolStripSeparator6";
      this.toolStripSeparator6.Size = new System.Drawing.Size(194, 6);
      // 
      // alleauswählenToolStripMenuItem
      // 
      this.alleauswählenToolStripMenuItem.Name = "alleauswählenToolStripMenuItem";
      this.alleauswählenToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.A)));
      this.alleauswählenToolStripMenuItem.Size = new System.Drawing.Size(197, 22);
      this.alleauswählenToolStripMenuItem.Text = "&Alle auswählen";
      this.alleauswählenToolStripMenuItem.Click += new System.EventHandler(this.CommandExec);
      // 
      // snippetsToolStripMenuItem
      // 
      this.snippetsToolStripMenuItem.Name = "snippetsToolStripMenuItem";
      this.snippetsToolStripMenuItem.Size = new System.Drawing.Size(64, 20);
      this.snippetsToolStripMenuItem.Text = "&Snippets";
      this.snippetsToolStripMenuItem.DropDownOpening += new System.EventHandler(this.OnSnippetsToolStripMenuItemDropDownOpening);
      // 
      // navigationToolStripMenuItem
      // 
      this.navigationToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.vorherigerBefehlToolStripMenuItem,
            this.nächsterBefehlToolStripMenuItem,
            this.toolStripSeparator3,
            this.befehleToolStripMenuItem});
      this.navigationToolStripMenuItem.Name = "navigationToolStripMenuItem";
      this.navigationToolStripMenuItem.Size = new System.Drawing.Size(77, 20);
      this.navigationToolStripMenuItem.Text = "&Navigation";
      // 
      // vorherigerBefehlToolStripMenuItem
      // 
      this.vorherigerBefehlToolStripMenuItem.Image = global::LanvoTro.PUDataBase.Properties.Resources.arrow_left_blue;
      this.vorherigerBefehlToolStripMenuItem.Name = "vorherigerBefehlToolStripMenuItem";
      this.vorherigerBefehlToolStripMenuItem.ShortcutKeyDisplayString = "Strg+-";
      this.vorherigerBefehlToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.OemMinus)));
      this.vorherigerBefehlToolStripMenuItem.Size = new System.Drawing.Size(205, 22);
      this.vorherigerBefehlToolStripMenuItem.Text = "&Vorheriger Befehl";
      this.vorherigerBefehlToolStripMenuItem.Click += new System.EventHandler(this.CommandExec);
      // 
      // nächsterBefehlToolStripMenuItem
      // 
      this.nächsterBefehlToolStripMenuItem.Image = global::LanvoTro.PUDataBase.Properties.Resources.arrow_right_blue;
      this.nächsterBefehlToolStripMenuItem.Name = "nächsterBefehlToolStripMenuItem";
      this.nächsterBefehlToolStripMenuItem.ShortcutKeyDisplayString = "Strg-+";
      this.nächsterBefehlToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Oemplus)));
      this.nächsterBefehlToolStripMenuItem.Size = new System.Drawing.Size(205, 22);
      this.nächsterBefehlToolStripMenuItem.Text = "&Nächster Befehl";
      this.nächsterBefehlToolStripMenuItem.Click += new System.EventHandler(this.CommandExec);
      // 
      // toolStripSeparator3
      // 
      this.toolStripSeparator3.Name = "toolStripSeparator3";
      this.toolStripSeparator3.Size = new System.Drawing.Size(202, 6);
      // 
      // befehleToolStripMenuItem
      // 
      this.befehleToolStripMenuItem.Image = global::LanvoTro.PUDataBase.Properties.Resources.text_align_justified;
      this.befehleToolStripMenuItem.Name = "befehleToolStripMenuItem";
      this.befehleToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.R)));
      this.befehleToolStripMenuItem.Size = new System.Drawing.Size(205, 22);
      this.befehleToolStripMenuItem.Text = "&Befehle";
      this.befehleToolStripMenuItem.Click += new System.EventHandler(this.CommandExec);
      // 
      // abfrageToolStripMenuItem
      // 
      this.abfrageToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ausführenToolStripMenuItem});
      this.abfrageToolStripMenuItem.Name = "abfrageToolStripMenuItem";
      this.abfrageToolStripMenuItem.Size = new System.Drawing.Size(61, 20);
      this.abfrageToolStripMenuItem.Text = "&Abfrage";
      // 
      // ausführenToolStripMenuItem
      // 
      this.ausführenToolStripMenuItem.Image = global::LanvoTro.PUDataBase.Properties.Resources.media_play_green;
      this.ausführenToolStripMenuItem.Name = "ausführenToolStripMenuItem";
      this.ausführenToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F5;
      this.ausführenToolStripMenuItem.Size = new System.Drawing.Size(148, 22);
      this.ausführenToolStripMenuItem.Text = "&Ausführen";
      this.ausführenToolStripMenuItem.Click += new System.EventHandler(this.CommandExec);
      // 
      // hilfeToolStripMenuItem
      // 
      this.hilfeToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.infoToolStripMenuItem});
      this.hilfeToolStripMenuItem.Name = "hilfeToolStripMenuItem";
      this.hilfeToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
      this.hilfeToolStripMenuItem.Text = "&Hilfe";
      // 
      // infoToolStripMenuItem
      // 
      this.infoToolStripMenuItem.Enabled = false;
      this.infoToolStripMenuItem.Name = "infoToolStripMenuItem";
      this.infoToolStripMenuItem.Size = new System.Drawing.Size(104, 22);
      this.infoToolStripMenuItem.Text = "Inf&o...";
      this.infoToolStripMenuItem.Click += new System.EventHandler(this.CommandExec);
      // 
      // menuStrip1
      // 
      this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.dateiToolStripMenuItem,
            this.bearbeitenToolStripMenuItem,
            this.snippetsToolStripMenuItem,
            this.navigationToolStripMenuItem,
            this.abfrageToolStripMenuItem,
            this.hilfeToolStripMenuItem});
      this.menuStrip1.Location = new System.Drawing.Point(0, 0);
      this.menuStrip1.Name = "menuStrip1";
      this.menuStrip1.Size = new System.Drawing.Size(834, 24);
      this.menuStrip1.TabIndex = 3;
      this.menuStrip1.Text = "menuStrip1";
      // 
      // splitContainer1
      // 
      this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.splitContainer1.Location = new System.Drawing.Point(0, 53);
      this.splitContainer1.Name = "splitContainer1";
      this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
      // 
      // splitContainer1.Panel2
      // 
      this.splitContainer1.Panel2.Controls.Add(this.resultTabControl);
      this.splitContainer1.Size = new System.Drawing.Size(834, 364);
      this.splitContainer1.SplitterDistance = 156;
      this.splitContainer1.TabIndex = 6;
      // 
      // resultTabControl
      // 
      this.resultTabControl.Controls.Add(this.resultTabPage);
      this.resultTabControl.Controls.Add(this.messagesTabPage);
      this.resultTabControl.Dock = System.Windows.Forms.DockStyle.Fill;
      this.resultTabControl.ImageList = this.tabImageList;
      this.resultTabControl.Location = new System.Drawing.Point(0, 0);
      this.resultTabControl.Name = "resultTabControl";
      this.resultTabControl.SelectedIndex = 0;
      this.resultTabControl.Size = new System.Drawing.Size(834, 204);
      this.resultTabControl.TabIndex = 5;
      // 
      // resultTabPage
      // 
      this.resultTabPage.Controls.Add(this.queriesToolStrip);
      this.resultTabPage.ImageIndex = 0;
      this.resultTabPage.Location = new System.Drawing.Point(4, 23);
      this.resultTabPage.Name = "resultTabPage";
      this.resultTabPage.Padding = new System.Windows.Forms.Padding(3);
      this.resultTabPage.Size = new System.Drawing.Size(826, 177);
      this.resultTabPage.TabIndex = 0;
      this.resultTabPage.Text = "Ergebnisse";
      this.resultTabPage.UseVisualStyleBackColor = true;
      // 
      // queriesToolStrip
      // 
      this.queriesToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
      this.queriesToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.exportToolStripButton,
            this.columnsToolStripButton,
            this.dataToolStripButton,
            this.toolStripSeparator1});
      this.queriesToolStrip.Location = new System.Drawing.Point(3, 3);
      this.queriesToolStrip.Name = "queriesToolStrip";
      this.queriesToolStrip.Size = new System.Drawing.Size(820, 25);
      this.queriesToolStrip.TabIndex = 4;
      // 
      // exportToolStripButton
      // 
      this.exportToolStripButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
      this.exportToolStripButton.Image = global::LanvoTro.PUDataBase.Properties.Resources.imgSave16;
      this.exportToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.exportToolStripButton.Name = "exportToolStripButton";
      this.exportToolStripButton.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
      this.exportToolStripButton.Size = new System.Drawing.Size(112, 22);
      this.exportToolStripButton.Text = "Daten speichern";
      this.exportToolStripButton.Click += new System.EventHandler(this.CommandExec);
      // 
      // columnsToolStripButton
      // 
      this.columnsToolStripButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
      this.columnsToolStripButton.Image = global::LanvoTro.PUDataBase.Properties.Resources.imgSymbol16;
      this.columnsToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.columnsToolStripButton.Name = "columnsToolStripButton";
      this.columnsToolStripButton.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
      this.columnsToolStripButton.Size = new System.Drawing.Size(116, 22);
      this.columnsToolStripButton.Text = "Spalten anzeigen";
      this.columnsToolStripButton.Click += new System.EventHandler(this.CommandExec);
      // 
      // dataToolStripButton
      // 
      this.dataToolStripButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
      this.dataToolStripButton.Image = global::LanvoTro.PUDataBase.Properties.Resources.imgData16;
      this.dataToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.dataToolStripButton.Name = "dataToolStripButton";
      this.dataToolStripButton.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
      this.dataToolStripButton.Size = new System.Drawing.Size(83, 22);
      this.dataToolStripButton.Text = "Ergebnisse";
      this.dataToolStripButton.Click += new System.EventHandler(this.CommandExec);
      // 
      // toolStripSeparator1
      // 
      this.toolStripSeparator1.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
      this.toolStripSeparator1.Name = "toolStripSeparator1";
      this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
      // 
      // messagesTabPage
      // 
      this.messagesTabPage.Controls.Add(this.messagesBox);
      this.messagesTabPage.ImageIndex = 1;
      this.messagesTabPage.Location = new System.Drawing.Point(4, 23);
      this.messagesTabPage.Name = "messagesTabPage";
      this.messagesTabPage.Padding = new System.Windows.Forms.Padding(3);
      this.messagesTabPage.Size = new System.Drawing.Size(826, 177);
      this.messagesTabPage.TabIndex = 1;
      this.messagesTabPage.Text = "Meldungen";
      this.messagesTabPage.UseVisualStyleBackColor = true;
      // 
      // messagesBox
      // 
      this.messagesBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.messagesBox.BackColor = System.Drawing.SystemColors.ButtonHighlight;
      this.messagesBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.messagesBox.Location = new System.Drawing.Point(3, 3);
      this.messagesBox.Name = "messagesBox";
      this.messagesBox.ReadOnly = true;
      this.messagesBox.Size = new System.Drawing.Size(677, 176);
      this.messagesBox.TabIndex = 0;
      this.messagesBox.Text = "";
      // 
      // PUDataBaseForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(834, 439);
      this.Controls.Add(this.splitContainer1);
      this.Controls.Add(this.toolStrip1);
      this.Controls.Add(this.statusStrip1);
      this.Controls.Add(this.menuStrip1);
      this.KeyPreview = true;
      this.MainMenuStrip = this.menuStrip1;
      this.MinimumSize = new System.Drawing.Size(707, 477);
      this.Name = "PUDataBaseForm";
      this.Text = "lanvotro - PUDataBase";
      this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
      this.Load += new System.EventHandler(this.PUDataBaseForm_Load);
      this.SizeChanged += new System.EventHandler(this.PUDataBaseForm_SizeChanged);
      this.toolStrip1.ResumeLayout(false);
      this.toolStrip1.PerformLayout();
      this.menuStrip1.ResumeLayout(false);
      this.menuStrip1.PerformLayout();
      this.splitContainer1.Panel2.ResumeLayout(false);
      this.splitContainer1.ResumeLayout(false);
      this.resultTabControl.ResumeLayout(false);
      this.resultTabPage.ResumeLayout(false);
      this.resultTabPage.PerformLayout();
      this.queriesToolStrip.ResumeLayout(false);
      this.queriesToolStrip.PerformLayout();
      this.messagesTabPage.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion
    private System.Windows.Forms.StatusStrip statusStrip1;
    private System.Windows.Forms.SaveFileDialog diaRunAndSave;
    private System.Windows.Forms.ImageList tabImageList;
    private System.Windows.Forms.OpenFileDialog openFileDialog1;
    private System.Windows.Forms.SaveFileDialog saveFileDialog1;
    private System.Windows.Forms.ToolStrip toolStrip1;
    private System.Windows.Forms.ToolStripButton openToolStripButton;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator11;
    private System.Windows.Forms.ToolStripButton lastToolStripButton;
    private System.Windows.Forms.ToolStripButton listToolStripButton;
    private System.Windows.Forms.ToolStripButton nextToolStripButton;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator12;
    private System.Windows.Forms.ToolStripButton runToolStripButton;
    private System.Windows.Forms.ToolStripButton runAndSaveToolStripButton;
    private System.Windows.Forms.ToolStripButton stopToolStripButton;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator13;
    private System.Windows.Forms.ToolStripButton undoToolStripButton;
    private System.Windows.Forms.ToolStripButton redoToolStripButton;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator14;
    private System.Windows.Forms.ToolStripButton connectToolStripButton;
    private System.Windows.Forms.ToolStripButton disconnectToolStripButton;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator15;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator16;
    private System.Windows.Forms.ToolStripLabel connectionLabel;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator17;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
    private System.Windows.Forms.ToolStripLabel databaseLabel;
    private System.Windows.Forms.ToolStripMenuItem dateiToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem neuToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem öffnenToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem schließenToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem speichernToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem speichernUnterToolStripMenuItem;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
    private System.Windows.Forms.ToolStripMenuItem beendenToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem bearbeitenToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem rückgängigToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem wiederholenToolStripMenuItem;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
    private System.Windows.Forms.ToolStripMenuItem ausschneidenToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem kopierenToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem einfügenToolStripMenuItem;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
    private System.Windows.Forms.ToolStripMenuItem alleauswählenToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem snippetsToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem navigationToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem vorherigerBefehlToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem nächsterBefehlToolStripMenuItem;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
    private System.Windows.Forms.ToolStripMenuItem befehleToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem abfrageToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem ausführenToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem hilfeToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem infoToolStripMenuItem;
    private System.Windows.Forms.MenuStrip menuStrip1;
    private System.Windows.Forms.SplitContainer splitContainer1;
    private System.Windows.Forms.TabControl resultTabControl;
    private System.Windows.Forms.TabPage resultTabPage;
    private System.Windows.Forms.ToolStrip queriesToolStrip;
    private System.Windows.Forms.ToolStripButton exportToolStripButton;
    private System.Windows.Forms.ToolStripButton columnsToolStripButton;
    private System.Windows.Forms.ToolStripButton dataToolStripButton;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
    private System.Windows.Forms.TabPage messagesTabPage;
    private System.Windows.Forms.RichTextBox messagesBox;
    private System.Windows.Forms.ToolStripComboBox comboBoxDatabases;
  }
}
