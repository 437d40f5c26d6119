using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

using RaldaRix.Core.Data;
using RaldaRix.Core.Stuff;

namespace RaldaRix.Core.Ctrls
{
  #region -- class TwBrowserDataFactory ---------------------------------------------

  /// <summary>Helper-Factory, um spätere (default)Datenquellen zu registrieren.</summary>
  public abstract class TwBrowserDataFactory
  {
    /// <summary>Defaultfactory erstellen</summary>
    /// <param name="oOwner">Browser, für den die Daten erstellt werden.</param>
    /// <returns>Neue Datenquelle.</returns>
    public abstract TwBrowserData Create(TwBrowser oOwner);

    /// <summary>Für was ist der Default.</summary>
    public virtual string DefaultSectionId { get { return null; } }
    /// <summary>Ist der Provider initialisiert</summary>
    public abstract bool IsInitialized { get; }
  } // class TWBrowserDataFactory

  #endregion

  #region -- class TwBrowserData ----------------------------------------------------

  /// <summary>Klasse für das Laden von Daten.</summary>
  public abstract class TwBrowserData :IDisposable
  {
    /// <summary>
    /// Signalled once the header is read or reading failed. BeginRefresh blocks on it, so every
    /// exit path of Execute has to set it.
    /// </summary>
    ManualResetEvent evHeaderReaded = new ManualResetEvent(false);
    List<DataColumn> oDataColumns = new List<DataColumn>();
    List<DataGridViewColumn> oViewColumns = new List<DataGridViewColumn>();

    Thread thread = null;

    TwBrowser oOwner;
    bool lDisposing = false;

    #region -- Ctor/Dtor --------------------------------------------------------------

    /// <summary>TwBrowserData</summary>
    /// <param name="oOwner">Zugehörender Browser.</param>
    protected TwBrowserData(TwBrowser oOwner)
    {
      this.oOwner = oOwner;
    } // ctor

    /// <summary>Dtor</summary>
    public virtual void Dispose()
    {
      // Set under the lock that Execute's finally block also takes, so OnRefreshDataEnd is not
      // posted once disposal has begun.
      lock (this)
        lDisposing = true;
      // The worker loops in Execute, ReadData and AddRows poll IsDisposing, so this join can
      // return.
      if (thread != null)
        thread.Join();
      thread = null;
      Procs.FreeAndNil(ref evHeaderReaded);
    } // proc Dispose
    #endregion

    #region -- Refresgh ---------------------------------------------------------------
    /// <summary>
    /// Starts the loader and returns only after the column description is available, so the caller
    /// can build the columns. Rows arrive later through AddRows.
    /// </summary>
    internal void BeginRefresh(bool lReadColumns)
    {
      thread = new Thread(new ParameterizedThreadStart(Execute));
      thread.Priority = ThreadPriority.Lowest;
      thread.Name = ThreadName;
      thread.IsBackground = true;
      thread.SetApartmentState(ApartmentState.STA);
      thread.Start(lReadColumns);

      // warte bis der Header angekommen ist
      evHeaderReaded.WaitOne();
    } // proc BeginRefresh

    private void Execute(object oParam)
    {
      bool lReadColumns = (bool)oParam;
      try
      {
        Procs.SetLanguage();

        Initialize();
        ReadHeader(lReadColumns);

        // Releases the caller before the rows are loaded. Rows can only be marshalled to the grid
        // once the browser has a window handle.
        evHeaderReaded.Set();
        // warte bis das Handle des Browsers erstellt ist
        while (!oOwner.IsHandleCreated)
        {
          if(IsDisposing) // Ctrl wurde disposed
            return;
          Thread.Sleep(10);
        }
        ReadData();
      }
      catch (Exception e)
      {
        // With a handle, the error is shown on the UI thread with the browser as owner. Otherwise
        // it is shown from the worker thread without an owner.
        if (oOwner.IsHandleCreated && !lDisposing)
        {
          Action a = delegate()
          {
            StdDias.ShowException(e, oOwner, e.Message);
          };
          evHeaderReaded.Set();
          IAsyncResult ar = oOwner.BeginInvoke(a);
          while (!ar.IsCompleted && !IsDisposing)
            Thread.Sleep(10);
        }
        else
        {
          evHeaderReaded.Set();
          StdDias.ShowException(e);
        }
      }
      finally
      {
        // Runs after success, error or disposal, so the reader and command are released on the
        // worker thread.
        Terminate();

        // rufe das Ende auf dem Hauptthread auf
        lock (this)
          if (oOwner.IsHandleCreated && !lDisposing && !oOwner.IsDisposed)
            oOwner.BeginInvoke(new Action(oOwner.OnRefreshDataEnd));
      }
    } // proc Execute
    #endregion

    /// <summary>Threadsafe-Zugriff auf das Disposing Flag.</summary>
    protected bool IsDisposing
    {
      get
      {
        bool lReturn;
        lock (this)
          lReturn = lDisposing;
        return lReturn;
      }
    } // prop IsDisposing

    #region -- Daten ------------------------------------------------------------------

    /// <summary>Erstellt eine neue Standard Descriptions-Column.</summary>
    protected virtual DataGridViewColumn CreateStandardDescriptionColumn(string sDataPropertyName)
    {
      return Browser.OnCreateStandardDescriptionColumn(sDataPropertyName);
    } // func CreateStandardDescriptionColumn

    /// <summary>Fügt die Descriptions-Spalte hinzu.</summary>
    protected void AddDescriptionColumn(DataGridViewColumn col)
    {
      oViewColumns.Add(col);
    } // proc AddDescriptionColumn

    /// <summary>Fügt eine Daten-Spalte hinzu.</summary>
    protected void AddDataColumn(DataColumn col)
    {
      lock (oDataColumns)
      {
        oDataColumns.Add(col);
      }
    } // proc AddDataColumn

    /// <summary>Sucht eine Daten-Spalte über den Namen (ohne Groß-/Kleinschreibung).</summary>
    /// <param name="sColumnName">Name der Spalte.</param>
    /// <returns>Gefundene Spalte oder null.</returns>
    protected DataColumn FindDataColumn(string sColumnName)
    {
      lock (oDataColumns)
      {
        return oDataColumns.Find(oCol => string.Compare(oCol.ColumnName, sColumnName, true) == 0);
      }
    } // func FindDataColumn

    #endregion

    /// <summary>Übernimmt die Columns in die Gridview des Browsers.</summary>
    /// <param name="colsData">Daten-Spalten.</param>
    /// <param name="colsView">Präsentations-Spalten.</param>
    /// <param name="colsPrimary">Schlüsselspalten.</param>
    internal void GetColumns(out DataColumn[] colsData, out DataGridViewColumn[] colsView, out DataColumn[] colsPrimary)
    {
      // Takes a snapshot under the lock because the worker thread may still be adding data
      // columns.
      lock (oDataColumns)
      {
        colsData = oDataColumns.ToArray();
        colsView = oViewColumns.ToArray();
        colsPrimary = GetPrimaryKey();
      }
    } // func GetColumns

    #region -- AddRows ----------------------------------------------------------------

    /// <summary>Fügt eine Liste von Zeilen zu</summary>
    /// <param name="oValues">Zeilenwerte.</param>
    /// <param name="iLines">Anzahl der gültigen Zeilen.</param>
    protected void AddRows(object[][] oValues, int iLines)
    {
      // On the worker thread the call is marshalled to the UI thread, and this thread waits until
      // the rows are taken over, so the buffer can be refilled. The wait stops early when
      // disposing.
      if (oOwner.InvokeRequired)
      {
        IAsyncResult ar = oOwner.BeginInvoke(new Action<object[][], int>(AddRows), oValues, iLines);
        while (!IsDisposing)
        {
          if (ar.IsCompleted)
            break;
          Thread.Sleep(10);
        }
      }
      else
        oOwner.RefreshAddRows(this, oValues, iLines);
    } // proc AddRows

    #endregion

    #region -- Daten h+are ------------------------------------------------------------

    /// <summary>Einstellung der Datenbeschreibung</summary>
    protected abstract void Initialize();
    /// <summary>Einlesen der Spaltenbeschreibung</summary>
    /// <param name="lReadColumns">Sollen die Spalten eingelesen werden.</param>
    protected abstract void ReadHeader(bool lReadColumns);
    /// <summary>Einlesen der Daten</summary>
    protected abstract void ReadData();
    /// <summary>Abschließende Bereinigung</summary>
    protected abstract void Terminate();

    /// <summary>Liste der Schlüsselspalten</summary>
    protected abstract DataColumn[] GetPrimaryKey();

    /// <summary>Name des Threads</summary>
    protected virtual string ThreadName { get { return GetType().Name; } }

    /// <summary>Zugriff auf die Daten-Spalten.</summary>
    protected List<DataColumn> DataColumns { get { return oDataColumns; } }
    /// <summary>Zugriff auf die Präsentations-Spalten</summary>
    protected List<DataGridViewColumn> ViewColumns { get { return oViewColumns; } }

    /// <summary>Zugriff auf den zugehörenden Browser.</summary>
    protected TwBrowser Browser { get { return oOwner; } }
    #endregion
  }  // class TWBrowserData

  #endregion

  #region -- class TwBrowserReaderData ----------------------------------------------

  /// <summary>Daten für die Anzeige über einen IDataReader.</summary>
  public abstract class TwBrowserReaderData : TwBrowserData
  {
    /// <summary>
    /// Number of rows handed to the grid per batch.
    /// </summary>
    const int ciLineBuffer = 256;

    IDataReader r;

    #region -- Ctor/Dtor --------------------------------------------------------------
    /// <summary>Daten für die Anzeige über einen IDataReader</summary>
    /// <param name="oOwner">Zugehörender Browser.</param>
    public TwBrowserReaderData(TwBrowser oOwner)
      :base(oOwner)
    {
    } // ctor
    #endregion

    #region -- Allgemeines Einlesen des Datenstroms -----------------------------------
    protected override void ReadHeader(bool lReadColumns)
    {
      if (lReadColumns)
      {
        for (int i = 0; i < r.FieldCount; i++)
          AddDataColumn(new DataColumn(r.GetName(i), r.GetFieldType(i)));
      }
    } // func ReadHeader

    protected override void ReadData()
    {
      // The row buffers are allocated once and reused for every batch. This relies on AddRows
      // waiting until the grid has consumed the previous batch.
      object[][] oValues = new object[ciLineBuffer][];
      int iLines;
      for (iLines = 0; iLines < ciLineBuffer; iLines++)
        oValues[iLines] = new object[r.FieldCount];

      int iCtrlTicks = Environment.TickCount;
      int iLineBuffer = 0;
      while (!IsDisposing && r.Read())
      {
        r.GetValues(oValues[iLineBuffer++]);
        // A batch is flushed when the buffer is full or when more than 250 ms have passed since
        // the last flush. Example: fast rows go in batches of 256. At 10 rows per second, a batch
        // of about 3 rows goes roughly every 300 ms.
        if (iLineBuffer >= ciLineBuffer || (iLineBuffer > 0 && Math.Abs(Environment.TickCount - iCtrlTicks) > 250))
        {
          AddRows(oValues, iLineBuffer);
          iLineBuffer = 0;
          iCtrlTicks = Environment.TickCount;
        }
      }
      // Hands over the rest of a partial batch after the last row.
      if (iLineBuffer > 0)
        AddRows(oValues, iLineBuffer);
    } // proc ReadData

    protected override void Terminate()
    {
      try
      {
        Procs.FreeAndNil(ref r);
      }
      catch (Exception e)
      {
        Debug.Print(e.Message);
      }
    } // proc Terminate

    protected IDataReader Reader { get { return r; } set { r = value; } }
    #endregion

  }  // class TWBrowserReaderData

  #endregion
}
