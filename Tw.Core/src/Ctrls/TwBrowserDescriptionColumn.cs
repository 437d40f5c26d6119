using RaldaRix.Core.Stuff;

namespace RaldaRix.Core.Ctrls
{
	#region -- class TwBrowserDescriptionColumn ---------------------------------------

  /// <summary>
  /// Grid column whose width and visibility are mirrored into a per-user section. The values from
  /// the description table are kept so they can be restored.
  /// </summary>
  public class TwBrowserDescriptionColumn : System.Windows.Forms.DataGridViewTextBoxColumn
  {
    /// <summary>Sektions-Info für die Spalten-Backup</summary>
    private Data.AppDataSectionInstance inst;
    /// <summary>Ursprungswert für die Sichtbarkeitseinstellung (aus der Datenbank-Tabelle)</summary>
    private bool lOriginalVisible;
    /// <summary>Ursprungswert für die Spaltenbreite (aus der Datenbank-Tabelle)</summary>
    private int iOriginalWidth;
    /// <summary>Lese-Flag, während Werte aus der Sektion gelesen werden.</summary>
    private bool lSectionValuesChanging = false;

    #region -- Ctor/Dtor ------------------------------------------------------------

    public TwBrowserDescriptionColumn()
    {
    }

    #endregion

    #region -- Section - handling ---------------------------------------------------

    /// <summary>Steuert die Werte der Sektion.</summary>
    /// <param name="inst">Sektion mit den gespeicherten Spaltenwerten.</param>
    protected internal virtual void SetSection(Data.AppDataSectionInstance inst)
    {
      // merken der Originalwerte
      this.inst = inst;  // Zugriff zur laufenden Instance

      // Capture these before the section overrides them, so ResetValues can return to the
      // description-table state.
      this.lOriginalVisible = this.Visible;
      this.iOriginalWidth= this.Width;

      // gibt es Werte aus der Sektion
      if (inst.Values["default"] != null && !inst.Values.GetBool("default")) // leere Sektion: Standard
      {
        // Werte werden gesetzt
        lSectionValuesChanging = true;
        // While this flag is set, the Visible setter does not write the values being read back
        // into the section.
        try
        {
          Visible = inst.Values.GetBool("visible");
          // Width is only stored or restored for columns the grid does not size itself.
          // A width is only saved while the column is not auto-sized, so it may be missing here.
          if ((AutoSizeMode == System.Windows.Forms.DataGridViewAutoSizeColumnMode.None ||
            AutoSizeMode == System.Windows.Forms.DataGridViewAutoSizeColumnMode.NotSet) && inst.Values["width"] != null)
            Width = inst.Values.GetInt32("width");
        }
        finally
        {
          lSectionValuesChanging = false;
        }
      }
    } // proc SetSection
    
    /// <summary>Sichert die Section-Werte</summary>
    public virtual void SaveValues()
    {
      if (inst == null || lSectionValuesChanging)
        return;

      // eine andere Spalte als default
      inst.Values["default"] = false;

      // setze neuen Wert
      if (AutoSizeMode == System.Windows.Forms.DataGridViewAutoSizeColumnMode.None ||
        AutoSizeMode == System.Windows.Forms.DataGridViewAutoSizeColumnMode.NotSet)
        inst.Values["width"] = this.Width;
      inst.Values["Visible"] = this.Visible;
    } // proc SaveValues

    /// <summary>Setzt den individuellen Speicherinhalt zurück</summary>
    public virtual void ResetValues()
    {
      if (inst != null || lSectionValuesChanging)
        inst.Clear();

      // Blocks SaveValues while restoring, so the cleared section is not filled again by the
      // Visible setter.
      lSectionValuesChanging = true;
      try
      {
        // setze Wert zurück auf Originalwert
        Visible = lOriginalVisible;
        if (this.AutoSizeMode == System.Windows.Forms.DataGridViewAutoSizeColumnMode.None ||
          this.AutoSizeMode == System.Windows.Forms.DataGridViewAutoSizeColumnMode.NotSet)
          Width = iOriginalWidth;
      }
      finally
      {
        lSectionValuesChanging = false;
      }
    } // proc ResetValues

    #endregion

    public override bool Visible
    {
      get
      {
        return base.Visible;
      }
      // Every visibility change is persisted at once, except during a section read or reset.
      set 
      {
        base.Visible = value;
        SaveValues();
      }
    }
  } // class TwBrowserDescriptionColumn

  #endregion
}
