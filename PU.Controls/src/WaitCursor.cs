namespace ZENVEVO.Controls
{
  using System;
  using System.Windows.Forms;

  /// <summary>
  /// Klasse zum Anzeigen des Sanduhr-Cursor
  /// </summary>
  public class WaitCursor : IDisposable
  {
    /// <summary>
    /// A null control falls back to the application-wide Cursor.Current instead of a single
    /// control.
    /// </summary>
    public WaitCursor(Control control)
    {
      ParentControl = control;

      if (ParentControl != null)
      {
        // The previous cursor is kept only for the per-control case and put back on Dispose.
        OldCursor = ParentControl.Cursor;
        ParentControl.Cursor = Cursors.WaitCursor;
      }
      else
      {
        OldCursor = Cursor.Current;
        Cursor.Current = Cursors.WaitCursor;
      }
    }

    /// <summary>
    /// Default Konstruktor: Zeigt den Sanduhr-Cursor im Hauptfenster der Anwendung an.
    /// </summary>
    public WaitCursor()
      : this(null) { }
      

    private Control ParentControl { get; set; }
    private Cursor OldCursor { get; set; }

    public void Dispose()
    {
      if (ParentControl != null)
      {
        ParentControl.Cursor = OldCursor;
      }
      else
      {
        // The application-wide path resets to the default arrow, not to the cursor saved at
        // construction.
        Cursor.Current = Cursors.Default;
      }
    }
  }
}
