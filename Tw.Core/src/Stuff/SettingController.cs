/*
 * Keeps an ApplicationSettingsBase instance saved automatically. The constructor can run Upgrade
 * once, controlled by a boolean flag setting, then marks the settings dirty on each
 * SettingChanging event and saves them on the next Application.Idle. Dispose saves any pending
 * change and unhooks both handlers, and it must be called to stop the idle saving.
 */
using System;
using System.Configuration;
using System.Windows.Forms;

namespace RaldaRix.Core.Stuff
{
  #region -- class SettingController --------------------------------------------

  public class SettingController : IDisposable
  {
    private ApplicationSettingsBase settings;
    private EventHandler oIdle;
    private SettingChangingEventHandler oSettingChanging;
    private bool lSettingsChanged = false;

    /// <summary>Datenbindung für Anwendungseinstellungen.</summary>
    /// <param name="settings">Settings-Instanz.</param>
    public SettingController(ApplicationSettingsBase settings)
      : this(settings, "DoUpgrade")
    {
    } // ctor

    /// <summary>Datenbindung für Anwendungseinstellungen.</summary>
    /// <param name="settings">Settings-Instanz.</param>
    /// <param name="sUpgrade">Name der Eigenschoft zum erzwingen eines Upgrades.</param>
    public SettingController(ApplicationSettingsBase settings, string sUpgrade)
    {
      this.settings = settings;

      // The named setting must exist and hold a bool, or the cast throws; after the upgrade it is
      // set to false and a save is queued, so the upgrade runs only once.
      if ((bool)settings[sUpgrade])
      {
        settings.Upgrade();
        settings[sUpgrade] = false;
        lSettingsChanged = true;
      }

      settings.SettingChanging += oSettingChanging = new SettingChangingEventHandler(Default_SettingChanging);
      Application.Idle += oIdle = new EventHandler(Application_Idle);
    } // ctor

    /// <summary>Dispose</summary>
    public void Dispose()
    {
      if (lSettingsChanged)
        settings.Save();

      settings.SettingChanging -= oSettingChanging;
      Application.Idle -= oIdle;
    } // proc Dispose

    private void Application_Idle(object sender, EventArgs e)
    {
      if (lSettingsChanged)
      {
        settings.Save();
        lSettingsChanged = false;
      }
    } // Application_Idle

    private void Default_SettingChanging(object sender, SettingChangingEventArgs e)
    {
      // SettingChanging fires before the new value is stored, so the save on the next idle sees
      // it.
      lSettingsChanged = true;
    } // proc Default_SettingChanging

    public bool SettingsChanged
    {
      get { return lSettingsChanged; }
      set { lSettingsChanged = value; }
    } // prop SettingsChanged
  } // class SettingController

  #endregion
}
