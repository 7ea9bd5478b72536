/*
 * Keeps the current theme, applies it through the theme helper, and saves it as the "Theme"
 * settings provider. After startup it registers with the settings manager and restores the saved
 * theme. ThemeChanged fires only when the theme actually changes.
 */
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Studio.Resources;
using Torrovio.Studio.Shared;
using System;
using System.Collections.Generic;

namespace Torrovio.Studio.Services
{
  [Registration(RegistrationType.Singleton, typeof(IThemeService))]
  public class ThemeService : IThemeService, ISettingsProvider, IStartupEvents
  {
    #region Fields

    private readonly ISettingsManager mSettingsManager;
    private readonly IThemeHelperService mThemeHelperService;

    #endregion

    #region Events

    public event EventHandler<EventArgs> ThemeChanged;

    #endregion

    #region Constructors

    public ThemeService(ISettingsManager settingsManager, IThemeHelperService themeHelperService, ISubscriberService<IStartupEvents> subscription)
    {
      mSettingsManager = settingsManager;
      mThemeHelperService = themeHelperService;
      // Subscribing in the constructor is what makes NotifyLoaded get called at startup.
      subscription.SubscribeEvents(this);
    }
    #endregion

    #region Properties

    public ThemeType CurrentTheme { get; private set; }

    #endregion

    #region Methods

    public void ChangeTheme(ThemeType themeType)
    {
      // CurrentTheme starts at ThemeType's default value, so restoring a saved theme equal to that
      // default skips the helper call, the save and the event.
      if (CurrentTheme == themeType) return;

      // The property is updated before the helper and the save, and listeners are told last.
      CurrentTheme = themeType;
      mThemeHelperService.ChangeTheme(themeType);
      mSettingsManager.Save();
      ThemeChanged?.Invoke(this, EventArgs.Empty);
    }

    public string GetColorFromResource(string resourceName)
    {
      return mThemeHelperService.GetColorFromResource(resourceName);
    }

    #endregion

    #region ISettingsProvider

    public string Name => "Theme";

    private const string CURRENT_THEME = "CurrentTheme";

    public IDictionary<string, object> GetSettings()
    {
      // The theme is stored as its enum name, which NotifyLoaded reads back with Enum.Parse. That
      // call throws if the stored name is not a ThemeType member.
      var settings = new Dictionary<string, object>
      {
        [CURRENT_THEME] = CurrentTheme.ToString()
      };

      return settings;
    }

    #endregion

    #region IStartupEvents

    public void NotifyLoaded()
    {
      // Registering returns any saved settings for this provider, or null.
      var settings = mSettingsManager.RegisterProvider(this);

      if (settings != null &&
          settings.ContainsKey(CURRENT_THEME))
      {
        ChangeTheme((ThemeType)Enum.Parse(typeof(ThemeType), settings[CURRENT_THEME].ToString()));
      }
    }

    #endregion
  }
}
