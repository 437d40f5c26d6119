/*
 * Runs a database command whose first result set describes the grid's view columns and whose
 * second result set holds the data rows. Initialize executes the command into the inherited
 * Reader. ReadHeader then reads the description rows, turning each into a view column through
 * CreateStandardDescriptionColumn and FetchDescriptionRow, advances to the next result set and
 * lets the base class build the data columns from it. The column index fields are filled by
 * BeginReadDescription and are only meaningful while ReadDescription runs. Terminate cancels the
 * command, lets the base class free the reader, and then frees the command.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Windows.Forms;

using RaldaRix.Core.Data;
using RaldaRix.Core.Stuff;

namespace RaldaRix.Core.Ctrls
{
  #region -- class TwBrowserCaptionReaderData -----------------------------------------

  /// <summary>Basisklasse wegen Commandhandling.</summary>
  public abstract class TwBrowserCaptionReaderData : TwBrowserReaderData
  {
    /// <summary>
    /// Must be set, through the constructor or SetCommand, before the worker thread calls
    /// Initialize.
    /// </summary>
    DbCommand cmd = null;

    /// <summary>
    /// Ordinals of the description columns; -1 marks a column the description result set does not
    /// have, and FetchDescriptionRow then skips that setting.
    /// </summary>
    int iColPropName;
    int iColHdrTxt;
    int iColFormat;
    int iColWidth;
    int iColAlignment;
    int iColSorting;
    int iColVisible;

    #region -- Ctor/Dtor --------------------------------------------------------------

    /// <summary>Daten für die Anzeige über einen IDataReader und Spaltenbeschreibung</summary>
    public TwBrowserCaptionReaderData(TwBrowser browser)
      :base(browser)
    {
    } // ctor

    public TwBrowserCaptionReaderData(TwBrowser browser, DbCommand cmd)
      :base(browser)
    {
      SetCommand(cmd);
    } // ctor

    #endregion

    #region -- Command ----------------------------------------------------------------

    /// <summary>Setzt das Command, über das die Daten gelesen werden.</summary>
    /// <param name="cmd">Auszuführendes Command.</param>
    protected void SetCommand(DbCommand cmd)
    {
      this.cmd = cmd;
    } // proc SetCommand

    #endregion

    #region -- LoadData ---------------------------------------------------------------

    protected override void Initialize()
    {
      // The base class's Execute catches this and shows it as an exception dialog instead of
      // letting the worker thread fail.
      if (cmd == null)
        throw new ArgumentNullException("cmd", "No command-object provided.");
      Reader = cmd.ExecuteReader();
    } // proc Initialize

    /// <summary>
    /// The statement is cancelled before the base class frees the reader, so a load that stops
    /// early does not leave the statement running.
    /// </summary>
    protected override void Terminate()
    {
      // breche das statement ab
      if (cmd != null)
        cmd.Cancel();
      base.Terminate();
      Procs.FreeAndNil(ref cmd);
    } // proc Terminate
    #endregion

    #region -- Description ------------------------------------------------------------

    /// <summary>
    /// Only the first two characters count, case-insensitively: "tr" gives TopRight, "Right" gives
    /// MiddleRight, and "Top" gives TopLeft because 'O' falls to the default. An empty or blank
    /// string gives MiddleLeft.
    /// </summary>
    protected DataGridViewContentAlignment DecodeAlignment(string sAlignment)
    {
      sAlignment = sAlignment.Trim();
      if (sAlignment.Length > 0)
      {
        switch (Char.ToUpper(sAlignment[0]))
        {
          case 'R': return DataGridViewContentAlignment.MiddleRight;
          case 'C': return DataGridViewContentAlignment.MiddleCenter;
          case 'T':
            if (sAlignment.Length > 1)
            {
              switch (Char.ToUpper(sAlignment[1]))
              {
                case 'C': return DataGridViewContentAlignment.TopCenter;
                case 'R': return DataGridViewContentAlignment.TopRight;
                default: return DataGridViewContentAlignment.TopLeft;
              }
            }
            else
              return DataGridViewContentAlignment.TopLeft;
          case 'M':
            if (sAlignment.Length > 1)
            {
              switch (Char.ToUpper(sAlignment[1]))
              {
                case 'C': return DataGridViewContentAlignment.MiddleCenter;
                case 'R': return DataGridViewContentAlignment.MiddleRight;
                default: return DataGridViewContentAlignment.MiddleLeft;
              }
            }
            else
              return DataGridViewContentAlignment.MiddleLeft;
          case 'B':
            if (sAlignment.Length > 1)
            {
              switch (Char.ToUpper(sAlignment[1]))
              {
                case 'C': return DataGridViewContentAlignment.BottomCenter;
                case 'R': return DataGridViewContentAlignment.BottomRight;
                default: return DataGridViewContentAlignment.BottomLeft;
              }
            }
            else
              return DataGridViewContentAlignment.BottomLeft;
          default: return DataGridViewContentAlignment.MiddleLeft;
        }
      }
      else
        return DataGridViewContentAlignment.MiddleLeft;
    } // func DecodeAlignment
    
    /// <summary>Titelzeile einlesen</summary>
    /// <param name="r">Reader mit der Spaltenbeschreibung.</param>
    protected virtual void BeginReadDescription(IDataReader r)
    {
      // DataPropertyName is looked up with a different second argument from the others;
      // ReadDescription reads it on every row without checking for -1.
      iColPropName = r.FindColumn("DataPropertyName", true);
      iColHdrTxt = r.FindColumn("HeaderText", false);
      iColFormat = r.FindColumn("Format", false);
      iColWidth = r.FindColumn("PxlWidth", false);
      iColAlignment = r.FindColumn("Alignment", false);
      iColSorting = r.FindColumn("Sortable", false);
      iColVisible = r.FindColumn("Visible", false);
    } // proc BeginReadDescription

    /// <summary>Titelzeile einlesen</summary>
    /// <param name="r">Aktuelle Beschreibungszeile.</param>
    /// <param name="col">Zu beschreibende Spalte.</param>
    /// <returns>true, wenn die Spalte übernommen werden soll.</returns>
    protected virtual bool FetchDescriptionRow(IDataRecord r, DataGridViewColumn col)
    {

      // setze Parameter
      if (iColHdrTxt != -1 && !r.IsDBNull(iColHdrTxt))
        col.HeaderText = r.GetString(iColHdrTxt).Trim();
      if (iColFormat != -1 && !r.IsDBNull(iColFormat))
        col.DefaultCellStyle.Format = r.GetString(iColFormat).Trim();
      if (iColWidth != -1 && !r.IsDBNull(iColWidth))
      {
        // The width must be stored as a 16-bit integer. -1 makes the column fill the remaining
        // space, 0 or any other negative value sizes it to its cells, and a positive value such as
        // 120 is scaled for the screen through the browser's ScaleFactor.
        int iValue = r.GetInt16(iColWidth);
        if (iValue <= 0)
        {
          if (iValue == -1)
            col.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
          else
            col.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCellsExceptHeader;
        }
        else
          col.Width = Browser.ScaleFactor.ScaleX(iValue);
      }
      if (iColAlignment != -1 && !r.IsDBNull(iColAlignment))
      {
        col.DefaultCellStyle.Alignment = DecodeAlignment(r.GetString(iColAlignment));
        // The header cell uses the same alignment as the data cells.
        col.HeaderCell.Style.Alignment = col.DefaultCellStyle.Alignment;
      }
      if (iColSorting != -1 && !r.IsDBNull(iColSorting))
        col.SortMode = r.GetBoolean(iColSorting) ? DataGridViewColumnSortMode.Automatic : DataGridViewColumnSortMode.NotSortable;
      if (iColVisible != -1 && !r.IsDBNull(iColVisible))
        col.Visible = r.GetBoolean(iColVisible);

      // This implementation keeps every column; overrides can return false to drop one.
      return true;
    } // proc FetchDescriptionRow

    protected virtual void EndReadDescription()
    {
    } // proc EndReadDescription

    private void ReadDescription(IDataReader r)
    {
      BeginReadDescription(r);
      while (r.Read())
      {
        DataGridViewColumn col;
        // A null property name becomes an empty string, so the Trim below cannot fail.
        string sPropName = r.IsDBNull(iColPropName) ? String.Empty : r.GetString(iColPropName);
        col = CreateStandardDescriptionColumn(sPropName.Trim());
        if (FetchDescriptionRow(r, col))
          AddDescriptionColumn(col);
      }
      EndReadDescription();
    } // proc ReadDescription

    /// <summary>
    /// NextResult runs even when columns are not requested, so the description result set is always
    /// skipped and the base class reads the data result set.
    /// </summary>
    protected override void ReadHeader(bool lReadColumns)
    {
      // zuerst die Beschreibung
      if (lReadColumns)
        ReadDescription(Reader);

      // dann die Daten
      Reader.NextResult();
      base.ReadHeader(lReadColumns);
    } // proc ReadHeader
    #endregion
  }  // class TwBrowserCaptionReaderData

  #endregion

}
