/*
 * Windows Forms front end for running SQL scripts: the user edits text in a Scintilla editor, and
 * the form hands it to a ScriptRunner on a background thread, which reports back through the
 * IScriptRunnerResultSet and ILogger members here. Result sets come in on that thread and are
 * marshalled to the UI thread; they are either shown as ConSqlExecQuery grids, one numbered
 * toolbar button each, or written to CSV files. CommandExec routes every menu and toolbar click to
 * a Do* method, and SetElements, also run on each Application.Idle, enables controls from the
 * connection state, whether a run is active and the command history. SetConnection must run before
 * any script can run, because it creates the ScriptRunner that the execution lock uses.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using ZENVEVO.Controls;
using PU.Utils.Shell;
using LanvoTro.PUDataBase.Properties;
using ScintillaNet;
using RaldaRix.Core.Data;
using RaldaRix.Core.Stuff;
using RaldaRix.Packages.Script;

namespace LanvoTro.PUDataBase
{
  public partial class PUDataBaseForm : Form, IServiceProvider, ILogger, IScriptRunnerResultSet
  {
    /// <summary>
    /// Result that AddDataToResult fills; CreateNewResult sets it and ClearCurrentResult clears it.
    /// </summary>
    private ConSqlExecQuery lastResult = null;
    /// <summary>
    /// Toolbar button of the shown result; its Tag holds the ConSqlExecQuery control.
    /// </summary>
    private ToolStripButton currentResult = null;
    /// <summary>
    /// Spaces and line breaks trimmed from both ends of a snippet or database script before it goes
    /// into the editor.
    /// </summary>
    private static readonly char[] trimmingChars = { ' ', '\n', '\r' };

    /// <summary>
    /// Import of the user32 LockWindowUpdate function under the name LockWindow.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "LockWindowUpdate", CharSet = CharSet.Auto, SetLastError = true)]
    static extern IntPtr LockWindow(IntPtr Handle);
    
    /// <summary>
    /// Connection, history and file name are set before InitializeComponent. AddCodeBox runs after
    /// it because it adds the editor to splitContainer1.Panel1, which only exists once the designer
    /// code has run.
    /// </summary>
    public PUDataBaseForm()
    {
      this.Connection = new DBCon();
      this.History = new CommandHistoryData();
      this.FileName = string.Empty;

      this.InitializeComponent();

      this.Icon = Resources.pu_database;

      // Snippets are filled from the Snippets resource text when the form is built.
      this.Snippets = SnippetsExtension.Load(this.Snippets, Resources.Snippets);
      this.AddCodeBox();
    }

    private DBCon Connection { get; set; }
    private CommandHistoryData History { get; set; }
    private Scintilla scriptContentBox { get; set; }
    private snippets Snippets { get; set; }

    /// <summary>
    /// Asks the DBCon directly, so a connection closed by DoTrennen counts as disconnected even
    /// though the DBCon object stays.
    /// </summary>
    private bool Connected
    {
      get { return this.Connection.IsConnected; }
    }

    /// <summary>
    /// True while a script started by DoScriptExecute has not yet reached the finally block in
    /// ScriptEndExecute. Before SetConnection, ScriptRunner is null and nothing can be running.
    /// </summary>
    private bool InExecution
    {
      get
      {
        if (ScriptRunner == null)
          return false;

        // Locks on the same object as DoScriptExecute and DoScriptCancel, so procExecute is read
        // consistently with those writers.
        lock (ScriptRunner)
          return procExecute != null; // wird aber noch ausgeführt
      }
    }

    /// <summary>
    /// The shown result, or null when no result button is active.
    /// </summary>
    private ConSqlExecQuery CurrentResult
    {
      get { return currentResult == null ? null : (currentResult.Tag as ConSqlExecQuery); }
    }

    /// <summary>
    /// Counts result sets of the current run. It numbers the toolbar buttons and, in file export,
    /// adds the suffix to the file name.
    /// </summary>
    private int resultCount = 0;
    /// <summary>
    /// Target CSV path for the next run; DoRunAndSave sets it and ScriptEndExecute clears it. When
    /// it is null, results are shown in grids.
    /// </summary>
    private string resultOutputFile = null;
    private ScriptRunner ScriptRunner = null;
    /// <summary>
    /// Position of the current editor text in History. The setter clamps to the range 0 to Count,
    /// and Count means past the last entry, which assigns null to the editor. Example: with 3
    /// entries at position 2, DoNextCommand sets 3, which is clamped to 3 and leaves no command
    /// text.
    /// </summary>
    private int CommandPosition
    {
      get { return History.IndexOf(CurrentCommand); }
      set
      {
        if (value < 0)
          value = 0;
        else if (value > History.Count)
          value = History.Count;

        CurrentCommand = (value == History.Count ? null : History[value]);
      }
    }

    /// <summary>
    /// Reading gives the selection when one exists, so a run executes only the selected part.
    /// Otherwise it gives the whole text. Writing replaces the text and selects all of it.
    /// </summary>
    private string CurrentCommand
    {
      get { return (!string.IsNullOrEmpty(this.scriptContentBox.Selection.Text) ? this.scriptContentBox.Selection.Text : this.scriptContentBox.Text); }
      set
      {
        this.scriptContentBox.Text = value;
        this.scriptContentBox.Selection.SelectAll();
      }
    }

    private string FileName { get; set; }

    /// <summary>
    /// Builds the script editor in code rather than in the designer. It sets the "mssql" language
    /// configuration and widens the first margin to 50.
    /// </summary>
    private void AddCodeBox()
    {
      this.scriptContentBox = new Scintilla();
      this.scriptContentBox.Dock = System.Windows.Forms.DockStyle.Fill;
      this.scriptContentBox.AcceptsTab = true;
      this.scriptContentBox.Font = new System.Drawing.Font("Courier New", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.scriptContentBox.Location = new System.Drawing.Point(3, 41);
      this.scriptContentBox.Margin = new System.Windows.Forms.Padding(3, 3, 3, 20);
      this.scriptContentBox.Name = "scriptContentBox";
      this.scriptContentBox.Size = new System.Drawing.Size(1178, 176);
      this.scriptContentBox.TabIndex = 0;
      this.scriptContentBox.Text = "";
      this.scriptContentBox.Margins[0].Width = 50;
      this.scriptContentBox.ConfigurationManager.Language = "mssql";

      this.splitContainer1.Panel1.Controls.Add(this.scriptContentBox);
    }

    private void SetConnectionLabel()
    {
      // Shows the connection string's "Data Source" value, which throws if that key is absent.
      this.connectionLabel.Text = "Server: " + (this.Connection.IsConnected ? this.Connection.ConnectionStringObject["Data Source"].ToString() : Resources.KeineVerbindung);
    }

    private void SetTitle()
    {
      this.Text = string.Format(Resources.Title, (string.IsNullOrEmpty(FileName) ? "keine Datei geöffnet" : FileName)); 
    }

    /// <summary>
    /// Lists the server's databases from the provider's "Databases" schema collection. Selecting
    /// index 0 raises SelectedIndexChanged, so the connection switches to the first listed
    /// database.
    /// </summary>
    private void FillDatabaseDropdown()
    {
      this.comboBoxDatabases.Items.Clear();
      if (this.Connected)
      {
        DataTable dt = this.Connection.Connection.GetSchema("Databases");
        foreach (DataRow row in dt.Rows)
          this.comboBoxDatabases.Items.Add(row.Field<string>("database_name"));

        if (this.comboBoxDatabases.Items.Count > 0)
          this.comboBoxDatabases.SelectedIndex = 0;
      }
    }

    #region -- SetElements ------------------------------------------------------------
    /// <summary>
    /// Alt+1 to Alt+9, with no other modifier, shows result set 1 to 9. Example: Alt+3 gives D3
    /// minus D1 = 2, and VisibleResult(2) looks for the button with text "3".
    /// </summary>
    protected override bool ProcessDialogKey(Keys keyData)
    {
      Keys keyCode = keyData & Keys.KeyCode;
      if ((keyData & Keys.Modifiers) == Keys.Alt && keyCode >= Keys.D1 && keyCode <= Keys.D9)
      {
        this.VisibleResult((int)keyCode - (int)Keys.D1);
        return true;
      }
      else
        return base.ProcessDialogKey(keyData);
    }

    /// <summary>
    /// Derives every control's Enabled or Checked state from the current state and changes nothing
    /// else. CommandExec, VisibleResult, ClearCurrentResult and the Idle handler call it after
    /// changes.
    /// </summary>
    private void SetElements()
    {
      this.dataToolStripButton.Enabled = this.columnsToolStripButton.Enabled = this.exportToolStripButton.Enabled = currentResult != null;
      ConSqlExecQuery queryData = CurrentResult;

      if (queryData != null)
      {
        this.dataToolStripButton.Checked = queryData.DataVisible;
        this.columnsToolStripButton.Checked = queryData.ColsVisible;
      }

      bool isExec = this.InExecution;

      // SchaltonPflege
      this.lastToolStripButton.Enabled = this.vorherigerBefehlToolStripMenuItem.Enabled = this.Connected && !isExec && CommandPosition > 0;
      // Next needs a following entry. Example: with 3 history entries, position 1 enables it and
      // position 2 disables it. Previous needs a position above 0.
      this.nextToolStripButton.Enabled = this.nächsterBefehlToolStripMenuItem.Enabled = this.Connected && !isExec && CommandPosition >= 0 && CommandPosition < History.Count - 1;
      // Run needs a connection, no active run and non-empty command text. A selection counts as
      // the command.
      this.runToolStripButton.Enabled = this.ausführenToolStripMenuItem.Enabled = this.Connected && !isExec && CurrentCommand.Length > 0;
      this.runAndSaveToolStripButton.Enabled = this.Connected && !isExec && CurrentCommand.Length > 0;
      this.stopToolStripButton.Enabled = (this.Connected && isExec);
      this.connectToolStripButton.Enabled = !this.Connected;
      this.disconnectToolStripButton.Enabled = this.Connected;

      // Undo and redo follow the editor's own undo stack.
      this.rückgängigToolStripMenuItem.Enabled = undoToolStripButton.Enabled = this.scriptContentBox.UndoRedo.CanUndo;
      this.wiederholenToolStripMenuItem.Enabled = this.redoToolStripButton.Enabled = this.scriptContentBox.UndoRedo.CanRedo;

      this.listToolStripButton.Enabled = this.befehleToolStripMenuItem.Enabled = this.Connected && !isExec && History.Count > 0;

      this.öffnenToolStripMenuItem.Enabled = !isExec;
      this.speichernToolStripMenuItem.Enabled = !isExec;
      this.speichernUnterToolStripMenuItem.Enabled = !isExec;
      this.beendenToolStripMenuItem.Enabled = !isExec;
      this.neuToolStripMenuItem.Enabled = !isExec;
      // Close is enabled whenever a file name is set, even during a run.
      this.schließenToolStripMenuItem.Enabled = !string.IsNullOrEmpty(FileName);
    }
    #endregion

    #region -- DoScript* --------------------------------------------------------------

    /// <summary>
    /// Set by DoScriptCancel so that ScriptEndExecute reports the failing EndInvoke as a cancel
    /// instead of an error.
    /// </summary>
    private bool scriptCancelExecution = false;
    /// <summary>
    /// Delegate of the running script; it is non-null exactly from DoScriptExecute until
    /// ScriptEndExecute's finally block.
    /// </summary>
    private Action<string> procExecute = null;


    /// <summary>
    /// Starts a run on a background thread with asynchronous delegate invocation, and
    /// ScriptEndExecute is the completion callback. It throws if a run is already active. Non-blank
    /// statements go into History first, so navigation can return to them.
    /// </summary>
    private void DoScriptExecute()
    {
      if (this.procExecute != null)
        throw new InvalidOperationException();

      string statement = CurrentCommand;
      if (!string.IsNullOrEmpty(statement) && statement.Trim().Length > 0)
        History.AddCommand(statement);

      // Reset so that a cancel from an earlier run does not mark this run's failure as a cancel.
      scriptCancelExecution = false;

      lock (ScriptRunner)
      {
        // erhöhen wir die Timeout der Connection auf unendlich
        this.Connection.CommandTimeout = 0;

        // Starten wir die Ausführung
        this.procExecute = ScriptRunner.RunText;
        // The callback may run on a pool thread, which ScriptEndExecute handles by marshalling to
        // the UI thread.
        this.procExecute.BeginInvoke(statement, ScriptEndExecute, null);
      }
    }

    /// <summary>
    /// Completes the run on the UI thread. It re-invokes itself through Invoke when called from the
    /// worker.
    /// </summary>
    private void ScriptEndExecute(IAsyncResult ar)
    {
      if (this.InvokeRequired)
        this.Invoke(new Action<IAsyncResult>(ScriptEndExecute), ar);
      else
      {
        try
        {
          this.procExecute.EndInvoke(ar); // ist auch da zum Exception abfangen

          // Selects the connection's current database in the drop-down, so a database change made
          // by the script shows there. This raises SelectedIndexChanged, which calls
          // ChangeDatabase again.
          this.comboBoxDatabases.SelectedItem = this.Connection.Connection.Database;
        }
        catch (Exception e)
        {
          // An exception after a cancel request counts as a cancel. Only real errors switch to the
          // messages tab.
          if (scriptCancelExecution)
          {
            PUExceptionBox.Show("Die Ausführung des Scripts wurde abgebrochen.");
            LogMsg(LogMsgType.Error, "Die Ausführung des Scripts wurde abgebrochen");
          }
          else
          {
            PUExceptionBox.Show(this, new Exception("Bei der Ausführung des Scripts ist ein Fehler aufgetreten.", e));
            LogMsg(LogMsgType.Error, e.ToString());
            SetTab(1); // Zeige mal die Mitteilung    
          }
        }
        finally
        {
          // Clearing these ends the run for InExecution and turns off file export, whether the run
          // succeeded or failed.
          resultOutputFile = null;
          procExecute = null;
        }
      }
    }

    /// <summary>
    /// Does nothing when no run is active. It sets the flag before calling Cancel so that the
    /// resulting exception is read as a cancel.
    /// </summary>
    private void DoScriptCancel()
    {
      lock (ScriptRunner)
      {
        if (this.procExecute == null)
          return;
        else
        {
          this.scriptCancelExecution = true;
          this.ScriptRunner.Cancel();
        }
      }
    }

    #endregion

    #region -- Query Result Tabs-------------------------------------------------------
    /// <summary>
    /// Click handler of the numbered result buttons. It ignores a click on the button already shown
    /// and buttons without a control in Tag. The new control is shown and brought to the front
    /// before the previous one is hidden.
    /// </summary>
    private void VisibleResult(object sender, EventArgs e)
    {
      Control previousControl = currentResult == null ? null : (currentResult.Tag as Control);
      // aktuellen ToolStripButton
      ToolStripButton previousButton = currentResult;

      // Ist der neue ToolStrip verwendbar?
      ToolStripButton showToolStripButton = sender as ToolStripButton;
      if (showToolStripButton == null || previousButton == showToolStripButton)
        return;

      // ist das Control verwendbar?
      Control showControl = showToolStripButton.Tag as Control;
      if (showControl == null)
        return;

      showToolStripButton.Checked = true;
      showControl.Visible = true;
      showControl.BringToFront();

      currentResult = showToolStripButton;

      if (previousControl != null)
        previousControl.Visible = false;
      if (previousButton != null)
        previousButton.Checked = false;

      SetElements();
    }

    /// <summary>
    /// Finds the button whose text is the one-based number; resultSet is zero-based.
    /// </summary>
    private void VisibleResult(int resultSet)
    {
      foreach (ToolStripItem button in this.queriesToolStrip.Items)
      {
        if (button.Text == (resultSet + 1).ToString())
          VisibleResult(button, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Runs when a script begins. It disposes and removes only the items tagged with a
    /// ConSqlExecQuery, so the export, columns and data buttons and the separator stay. The loop
    /// counts down so that RemoveAt does not shift items that are still to be checked.
    /// </summary>
    private void ClearCurrentResult()
    {
      lastResult = null;
      currentResult = null;
      resultCount = 0;

      for (int i = queriesToolStrip.Items.Count - 1; i >= 0; i--)
      {
        ToolStripItem item = queriesToolStrip.Items[i];
        ConSqlExecQuery query = item.Tag as ConSqlExecQuery;
        if (query != null)
        {
          query.Dispose();
          queriesToolStrip.Items.RemoveAt(i);
        }
      }

      this.messagesBox.Text = string.Empty;
      this.messagesBox.Focus();

      SetElements();
    }

    /// <summary>
    /// UI-thread half of ReadTable. It creates a hidden grid control in the results page. Only the
    /// first result of a run is shown at once, because currentResult is null only until then.
    /// </summary>
    private void CreateNewResult(DataColumn[] cols, DataTable dataTableCols)
    {
      ConSqlExecQuery queryResult = new ConSqlExecQuery();
      queryResult.Visible = false;
      queryResult.Dock = System.Windows.Forms.DockStyle.Fill;
      queryResult.Parent = resultTabPage;

      queryResult.Init(cols, dataTableCols);

      // Button numbers start at 1 for each run, since ClearCurrentResult resets the counter.
      resultCount++;
      ToolStripButton resultButton = new ToolStripButton(resultCount.ToString(), null, new EventHandler(VisibleResult));
      resultButton.Tag = queryResult;

      queriesToolStrip.Items.Add(resultButton);
      if (currentResult == null) // ist sonst schon gesetzt
        VisibleResult(resultButton, EventArgs.Empty);

      // Later AddDataToResult batches go to this newest result.
      lastResult = queryResult;
    }

    /// <summary>
    /// Loads the first length rows of the buffer into the latest result with accepted changes. The
    /// buffer is reused, so only the first length slots hold current rows.
    /// </summary>
    private void AddDataToResult(object[][] values, int length)
    {
      ConSqlExecQuery queryResult = lastResult;

      for (int i = 0; i < length; i++)
        queryResult.Data.LoadDataRow(values[i], true);
    }
    #endregion

    #region -- Commands ---------------------------------------------------------------

    #region -- General ----------------------------------------------------------------

    /// <summary>
    /// Shared Click handler for menu items and toolbar buttons, chosen by sender identity. New and
    /// Close both call DoNew. SetElements runs after every command.
    /// </summary>
    private void CommandExec(object sender, EventArgs e)
    {
      // Navigation
      if (sender == lastToolStripButton || sender == vorherigerBefehlToolStripMenuItem) DoPrevCommand();
      else if (sender == listToolStripButton || sender == befehleToolStripMenuItem) DoShowCmdHistory();
      else if (sender == nextToolStripButton || sender == nächsterBefehlToolStripMenuItem) DoNextCommand();

      // Abfrage
      else if (sender == runToolStripButton || sender == ausführenToolStripMenuItem) DoScriptExecute();
      else if (sender == runAndSaveToolStripButton) DoRunAndSave();
      else if (sender == stopToolStripButton) DoScriptCancel();

      // Bearbeiten
      else if (sender == rückgängigToolStripMenuItem || sender == undoToolStripButton) DoUndo();
      else if (sender == wiederholenToolStripMenuItem || sender == redoToolStripButton) DoRedo();

      else if (sender == ausschneidenToolStripMenuItem) DoCut();
      else if (sender == kopierenToolStripMenuItem) DoCopy();
      else if (sender == einfügenToolStripMenuItem) DoPaste();
      else if (sender == beendenToolStripMenuItem) DoExit();

      else if (sender == connectToolStripButton) DoVerbinden();
      else if (sender == disconnectToolStripButton) DoTrennen();

      else if (sender == alleauswählenToolStripMenuItem) DoSelectAll();

      else if (sender == dataToolStripButton) DoShowData();
      else if (sender == exportToolStripButton) DoExport();
      else if (sender == columnsToolStripButton) DoShowColumns();

      else if (sender == öffnenToolStripMenuItem || sender == openToolStripButton)
        DoOpen();
      else if (sender == speichernToolStripMenuItem)
        DoSave();
      else if (sender == speichernUnterToolStripMenuItem)
        DoSaveAs();
      else if (sender == neuToolStripMenuItem)
        DoNew();
      else if (sender == schließenToolStripMenuItem)
        DoNew();

      SetElements();
    }

    #endregion

    #region -- Import - Export --------------------------------------------------------

    /// <summary>
    /// These three do nothing when no result is shown.
    /// </summary>
    private void DoShowColumns()
    {
      if (CurrentResult != null)
        CurrentResult.ShowCols();
    }

    private void DoExport()
    {
      if (CurrentResult != null)
        CurrentResult.SaveToDisk();
    }

    private void DoShowData()
    {
      if (CurrentResult != null)
        CurrentResult.ShowData();
    }

    /// <summary>
    /// Clears the editor and file name without asking about unsaved text.
    /// </summary>
    private void DoNew()
    {
      FileName = string.Empty;
      this.scriptContentBox.Text = string.Empty;
      SetTitle();
    }

    /// <summary>
    /// Clearing the name makes DoSave ask for a path.
    /// </summary>
    private void DoSaveAs()
    {
      FileName = string.Empty;
      DoSave();
    }

    /// <summary>
    /// Asks for a .sql path only when no file name is set, and returns without writing if the
    /// dialog is cancelled. The file is written with the system default encoding.
    /// </summary>
    private void DoSave()
    {
      if (string.IsNullOrEmpty(FileName))
      {
        this.saveFileDialog1.FileName = FileName;
        this.saveFileDialog1.Filter = "Sql-Dateien (*.sql)|*.sql";
        if (this.saveFileDialog1.ShowDialog(this) == DialogResult.OK)
          this.FileName = saveFileDialog1.FileName;
        else
          return;
      }

      File.WriteAllText(FileName, this.scriptContentBox.Text, Encoding.Default);

      SetTitle();
    }

    /// <summary>
    /// The file name is cleared before the dialog, so cancelling leaves the editor text but no file
    /// name.
    /// </summary>
    private void DoOpen()
    {
      this.openFileDialog1.Filter = "Erlaubte Dateien (*.sql, *.ckscript)|*.sql;*.ckscript";
      openFileDialog1.FileName = string.Empty;
      FileName = string.Empty;

      if (this.openFileDialog1.ShowDialog(this) == DialogResult.OK)
      {
        // A .ckscript file is loaded through CkScript, and its content goes into the ScriptFrame
        // resource format. FileName stays empty, so the next save asks for a .sql path instead of
        // writing over the script file.
        if (this.openFileDialog1.FileName.EndsWith("ckscript", StringComparison.CurrentCultureIgnoreCase))
        {
          CkScriptGeneratorUtils.CkScript ckScript = new CkScriptGeneratorUtils.CkScript();
          ckScript.Load(this.openFileDialog1.FileName);
          this.scriptContentBox.Text = string.Format(Resources.ScriptFrame, ckScript.Content);
        }
        else
        {
          this.scriptContentBox.Text = File.ReadAllText(this.openFileDialog1.FileName, Encoding.Default);
          this.FileName = this.openFileDialog1.FileName;
        }
      }

      SetTitle();
    }

    private void DoSelectAll()
    {
      this.scriptContentBox.Selection.SelectAll();
    }
    #endregion

    #region -- Connection -------------------------------------------------------------
    /// <summary>
    /// Closes any open connection first. The connection dialog is prefilled from the "instance",
    /// "username" and "password" command-line parameters.
    /// </summary>
    private void DoVerbinden()
    {
      DoTrennen();

      using (ConnectionForm form = new ConnectionForm())
      {
        form.DataSource = CommandLineParser.Parameters["instance"];
        form.UserName = CommandLineParser.Parameters["username"];
        form.Password = CommandLineParser.Parameters["password"];

        if (form.ShowDialog(this) == DialogResult.OK)
          this.SetConnection(form.ConnectionString);
      }
    }

    /// <summary>
    /// Closes the underlying connection but keeps the DBCon and ScriptRunner objects.
    /// </summary>
    private void DoTrennen()
    {
      if (this.Connected)
        this.Connection.Connection.Close();

      this.SetConnectionLabel();
    }
    #endregion

    #region -- History ----------------------------------------------------------------
    /// <summary>
    /// Both steps go through the clamping setter of CommandPosition.
    /// </summary>
    private void DoNextCommand()
    {
      this.CommandPosition++;
    }

    private void DoPrevCommand()
    {
      this.CommandPosition--;
    }
    #endregion

    #region  -- Edit Document ---------------------------------------------------------
    private void DoExit()
    {
      this.Close();
    }

    private void DoPaste()
    {
      this.scriptContentBox.Clipboard.Paste();
    }

    private void DoCopy()
    {
      this.scriptContentBox.Clipboard.Copy();
    }

    private void DoCut()
    {
      this.scriptContentBox.Clipboard.Cut();
    }

    private void DoRedo()
    {
      this.scriptContentBox.UndoRedo.Redo();
    }

    private void DoUndo()
    {
      this.scriptContentBox.UndoRedo.Undo();
    }

    /// <summary>
    /// Execution only starts after a target file is chosen. QueryData then writes the result sets
    /// to CSV instead of showing them.
    /// </summary>
    private void DoRunAndSave()
    {
      if (this.diaRunAndSave.ShowDialog(this) == DialogResult.OK)
      {
        resultOutputFile = this.diaRunAndSave.FileName;
        DoScriptExecute();
      }
    }

    /// <summary>
    /// Replaces the editor text with the entry the user picks in the history dialog.
    /// </summary>
    private void DoShowCmdHistory()
    {
      if (History.Count > 0)
      {
        using (CommandHistoryDialog dlgList = new CommandHistoryDialog(History))
        {
          if (dlgList.ShowDialog(this) == DialogResult.OK)
            this.CurrentCommand = dlgList.Command;
        }
      }
    }
    #endregion
    #endregion

    #region -- IServiceProvider -------------------------------------------------------
    /// <summary>
    /// Gives the DBCon, and this form as logger and result sink, to callers that ask by type. Any
    /// other type gets null.
    /// </summary>
    object IServiceProvider.GetService(Type serviceType)
    {
      if (serviceType == typeof(DBCon))
        return this.Connection;
      else if (serviceType == typeof(ILogger))
        return this;
      else if (serviceType == typeof(IScriptRunnerResultSet))
        return this;
      else
        return null;
    }

    #endregion

    #region -- IScriptRunnerResultSet -------------------------------------------------
    /// <summary>
    /// Formats only when arguments are given, so text containing braces but no arguments is logged
    /// unchanged. It is callable from the worker thread and marshals to the UI thread.
    /// </summary>
    public void LogMsg(LogMsgType typ, string text, params object[] args)
    {
      if (args.Length > 0)
        text = string.Format(text, args);

      if (this.InvokeRequired)
        this.Invoke(new Action<LogMsgType, string>(AddMessage), typ, text);
      else
        AddMessage(typ, text);
    }

    /// <summary>
    /// Rich edit message that hides or shows the selection, depending on wParam 1 or 0.
    /// </summary>
    private const uint EM_HIDESELECTION = WM_USER + 47;
    private const uint WM_USER = 0x0400;

    [DllImport("user32.dll", EntryPoint = "SendMessage")]
    static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);
    
    /// <summary>
    /// Appends a "[type] text" line. When the caret is not at the end, the user's selection is
    /// hidden during the append and restored afterwards. If the box has focus, focus goes to the
    /// editor during the append and then returns. When the caret is already at the end, the text is
    /// simply appended.
    /// </summary>
    private void AddMessage(LogMsgType typ, string text)
    {
      bool isFocused = this.messagesBox.Focused;
      int selectionStart = this.messagesBox.SelectionStart;
      int selectionLength = this.messagesBox.SelectionLength;
      bool atEnde = (selectionStart == this.messagesBox.Text.Length);

      if (!atEnde)
      {
        if (isFocused)
          scriptContentBox.Focus();

        SendMessage(this.messagesBox.Handle, EM_HIDESELECTION, 1, 0);
      }

      this.messagesBox.AppendText(string.Format("[{0}] {1}\n", typ, text));

      if (!atEnde)
      {
        this.messagesBox.SelectionStart = selectionStart;
        this.messagesBox.SelectionLength = selectionLength;
        SendMessage(this.messagesBox.Handle, EM_HIDESELECTION, 0, 0);

        if (isFocused)
          this.messagesBox.Focus();
      }
    }


    /// <summary>
    /// Clears the previous run's results on the UI thread.
    /// </summary>
    void IScriptRunnerResultSet.BeginScript()
    {
      if (this.InvokeRequired)
        this.Invoke(new Action(this.ClearCurrentResult));
      else
        this.ClearCurrentResult();
    }

    /// <summary>
    /// Row limit check. With borderSize 0 the limit is off and every row passes. A non-zero value
    /// stops reading once rowCount exceeds it and logs the stop.
    /// </summary>
    private bool UnderBorder(int rowCount)
    {
      int borderSize = 0;
      if (borderSize != 0 && rowCount > borderSize)
      {
        LogMsg(LogMsgType.Information, string.Format("Lesevorgang wurde bei Zeile {0:N0} gestoppt.", borderSize));
        return false;
      }
      return true;
    }

    /// <summary>
    /// Reads one result set. It builds the columns, creates the grid on the UI thread, and then
    /// sends rows in batches of 16, so the worker does not marshal once per row.
    /// </summary>
    private void ReadTable(DbDataReader r)
    {
      // Spalten einlesen
      DataColumn[] cols = new DataColumn[r.FieldCount];
      for (int i = 0; i < r.FieldCount; i++)
      {
        string colName = r.GetName(i);
        // Column names can repeat in SQL results. GetUniqueName is called with a check against all
        // earlier columns, ignoring case. The original name is kept as HeaderText for display.
        cols[i] = new DataColumn(colName.GetUniqueName(delegate(string name)
        {
          for (int j = 0; j < i; j++)
          {
            if (string.Compare(name, cols[j].ColumnName, true) == 0)
              return true;
          }
          return false;
        }), r.GetFieldType(i));
        cols[i].ExtendedProperties.Add("HeaderText", colName);
      }

      // Tabelle anlegen
      if (this.InvokeRequired)
        this.Invoke(new Action<DataColumn[], DataTable>(CreateNewResult), cols, r.GetSchemaTable());
      else
        this.CreateNewResult(cols, r.GetSchemaTable());

      // Daten einlesen
      object[][] rows = new object[16][];
      // Sixteen row buffers are reused for every batch. Each is sized to the field count.
      for (int i = 0; i < 16; i++) rows[i] = new object[r.FieldCount];
      int iRow = 0;

      // iRow & 15 cycles through the slots 0 to 15. A full batch is flushed whenever iRow reaches
      // a multiple of 16. Example: 37 rows flush at 16 and 32, and the remaining 5 are flushed
      // after the loop.
      while (r.Read() && UnderBorder(iRow)) // Daten eintragen & rows.Length Zeilen gebündelt an das Control senden
      {
        r.GetValues(rows[iRow & 15]);
        iRow++;

        if ((iRow & 15) == 0)
        {
          if (this.InvokeRequired)
            this.Invoke(new Action<object[][], int>(AddDataToResult), rows, 16);
          else
            AddDataToResult(rows, 16);
        }
      }

      // Rows left from a partial last batch; the value is 0 when the count was a multiple of 16.
      int leftOver = iRow & 15;
      if (leftOver != 0)
      {
        if (this.InvokeRequired)
          this.Invoke(new Action<object[][], int>(AddDataToResult), rows, leftOver);
        else
          AddDataToResult(rows, leftOver);
      }
    } // proc ReadTable

    /// <summary>
    /// Called with each reader from the run. It logs affected rows and then handles every result
    /// set in turn with NextResult. A reader without columns switches to the messages tab.
    /// </summary>
    void IScriptRunnerResultSet.QueryData(DbDataReader r)
    {
      if (r.RecordsAffected > 0)
        LogMsg(LogMsgType.Information, "{0} Zeilen betroffen", r.RecordsAffected);

      if (r.FieldCount > 0)
      {
        do
        {
          this.SetTab(0);
          // No export path set, so the result set goes to a grid. Otherwise the result set is
          // written to CSV.
          if (string.IsNullOrEmpty(resultOutputFile)) // Anzeigen
            ReadTable(r);
          else    // Ausgabe in Datei
          {
            // Datei-Namen bestimmen
            FileInfo userFi = new FileInfo(resultOutputFile);
            if (!userFi.Directory.Exists)
              userFi.Directory.Create();

            // The first set uses the chosen path; later ones get a two-digit suffix. Example:
            // out.csv gives out.csv, out_01.csv, out_02.csv.
            string fileName = resultCount == 0 ? userFi.FullName : Path.Combine(userFi.DirectoryName, string.Format("{0}_{1:00}{2}",
                                                                                                              Path.GetFileNameWithoutExtension(userFi.Name),
                                                                                                              resultCount, userFi.Extension));
            LogMsg(LogMsgType.Information, "Export von {0}...", fileName);
            int rows = r.ExportToCsv(fileName);
            if (rows == 0)
              LogMsg(LogMsgType.Information, "==> keine Zeile geschrieben");
            else if (rows == 1)
              LogMsg(LogMsgType.Information, "==> eine Zeile geschrieben");
            else
              LogMsg(LogMsgType.Information, "==> {0} Zeilen geschrieben", rows);

            // In export mode the counter only numbers files; no result buttons are made.
            resultCount++;
          }
        } while (r.NextResult());
      }
      else
        SetTab(1);
    }


    /// <summary>
    /// Safe to call from either thread; index 0 is results and 1 is messages.
    /// </summary>
    private void SetTab(int index)
    {
      if (this.InvokeRequired)
        this.Invoke(new Action<int>(this.SetTab), index);
      else
        this.resultTabControl.SelectTab(index);
    }

    void IScriptRunnerResultSet.EndScript()
    {
    }
    #endregion

    #region -- Event-Elements ---------------------------------------------------------
    /// <summary>
    /// Rebuilds the Snippets menu each time it opens. Snippets with a section go into a submenu,
    /// created once per section and found again by its Name. Database scripts are added only when
    /// connected and idle.
    /// </summary>
    private void OnSnippetsToolStripMenuItemDropDownOpening(object sender, EventArgs e)
    {
      this.snippetsToolStripMenuItem.DropDownItems.Clear();
      foreach (snippet snippet in this.Snippets)
      {
        ToolStripMenuItem item = new ToolStripMenuItem(snippet.name);
        item.Click += OnSnippetClick;
        item.Tag = snippet;
        item.ToolTipText = snippet.description;
        item.Image = Resources.text;

        if (!string.IsNullOrEmpty(snippet.section))
        {
          if (!this.snippetsToolStripMenuItem.DropDownItems.ContainsKey(snippet.section))
          {
            ToolStripMenuItem section = new ToolStripMenuItem(snippet.section);
            section.Name = snippet.section;
            this.snippetsToolStripMenuItem.DropDownItems.Add(section);
          }

          ToolStripMenuItem itemList = this.snippetsToolStripMenuItem.DropDownItems[snippet.section] as ToolStripMenuItem;
          itemList.DropDownItems.Add(item);
        }
        else
          this.snippetsToolStripMenuItem.DropDownItems.Add(item);
      }

      if (Connected && !InExecution)
      {
        ToolStripMenuItem itemScripts = new ToolStripMenuItem("Datenbank-Scripts");

        DataTable dt = GetScripts();
        foreach (DataRow row in dt.Rows)
        {
          ToolStripMenuItem item = new ToolStripMenuItem(row.Field<string>("NAME"));
          item.Tag = row.Field<string>("CKID");
          item.Image = Resources.text;
          item.Click += OnDatabaseScriptClick;

          itemScripts.DropDownItems.Add(item);
        }

        // The "Datenbank-Scripts" submenu appears only when the server returned at least one
        // script.
        if (itemScripts.DropDownItems.Count > 0)
          this.snippetsToolStripMenuItem.DropDownItems.Add(itemScripts);
      }
    }

    /// <summary>
    /// Reads NAME and CKID from dbo.DATABASESCRIPTS. The batch only selects when that table exists,
    /// so without it no rows come back.
    /// </summary>
    private DataTable GetScripts()
    {
      using (DbCommand dbc = this.Connection.CreateCommand(@"IF (EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = 'dbo' AND  TABLE_NAME = 'DATABASESCRIPTS')) BEGIN SELECT NAME, CKID FROM dbo.DATABASESCRIPTS END"))
      {
        DataTable result = new DataTable();
        using (DbDataReader r = dbc.ExecuteReader())
          result.Load(r);
        return result;
      }
    }

    /// <summary>
    /// Fetches one script by CKID as a bound parameter. It returns an empty string when the table
    /// or row is missing.
    /// </summary>
    private string GetScript(string ckId)
    {
      using (DbCommand dbc = this.Connection.CreateCommand(@"IF (EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = 'dbo' AND  TABLE_NAME = 'DATABASESCRIPTS')) BEGIN SELECT SCRIPT FROM dbo.DATABASESCRIPTS WHERE CKID = @CkId END"))
      {
        string result = string.Empty;

        this.Connection.AddParameter(dbc, "@CkId", ckId);
        using (DbDataReader r = dbc.ExecuteReader(CommandBehavior.SingleRow))
        {
          if (r.Read())
            result = r.GetString("SCRIPT");
        }

        return result;
      }
    }

    /// <summary>
    /// Replaces the editor selection, or inserts at the caret, with the trimmed script text of the
    /// clicked item's CKID.
    /// </summary>
    private void OnDatabaseScriptClick(object sender, EventArgs e)
    {
      ToolStripMenuItem item = sender as ToolStripMenuItem;
      if (item != null)
      {
        string ckId = item.Tag as string;
        string script = GetScript(ckId);
        if (!string.IsNullOrEmpty(script))
          this.scriptContentBox.Selection.Text = script.Trim(trimmingChars);
      }
    }

    /// <summary>
    /// Inserts the trimmed snippet content at the selection, the same way as a database script.
    /// </summary>
    private void OnSnippetClick(object sender, EventArgs e)
    {
      ToolStripMenuItem item = sender as ToolStripMenuItem;
      if (item != null)
      {
        snippet snippet = item.Tag as snippet;
        if (snippet != null)
          this.scriptContentBox.Selection.Text = snippet.content.Trim(trimmingChars);
      }
    }

    private void PUDataBaseForm_SizeChanged(object sender, EventArgs e)
    {
      resultTabPage.Invalidate();
    }

    /// <summary>
    /// Sets initial control states, then offers the connection dialog. On success it connects and
    /// fills the database list. The Idle handler keeps button states current after background runs
    /// end, since those do not pass through CommandExec.
    /// </summary>
    private void PUDataBaseForm_Load(object sender, EventArgs e)
    {
      SetElements();

      using (ConnectionForm form = new ConnectionForm())
      {
        form.DataSource = CommandLineParser.Parameters["instance"];
        form.UserName = CommandLineParser.Parameters["username"];
        form.Password = CommandLineParser.Parameters["password"];

        if (form.ShowDialog(this) == DialogResult.OK)
        {
          this.SetConnection(form.ConnectionString);
          FillDatabaseDropdown();
        }
      }

      Application.Idle += delegate(object sender1, EventArgs e2) { SetElements(); };
      SetTitle();
      SetElements();
    }

    /// <summary>
    /// Each connection gets a new DBCon and a new ScriptRunner built on this form.
    /// </summary>
    private void SetConnection(string connectionString)
    {
      Connection = new DBCon(connectionString, true);
      ScriptRunner = new ScriptRunner(this);
      SetConnectionLabel();
    }
    
    /// <summary>
    /// Switches the open connection to the chosen database and returns focus to the editor. Nothing
    /// happens when not connected.
    /// </summary>
    private void comboBoxDatabases_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (this.Connected)
      {
        Connection.Connection.ChangeDatabase(this.comboBoxDatabases.SelectedItem.ToString());
        scriptContentBox.Select();
      }
    }
    #endregion
  }
}
