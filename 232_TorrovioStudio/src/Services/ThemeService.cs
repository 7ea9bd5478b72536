/*
 * Applies the UI theme and keeps it in the saved settings. Once startup has loaded, the service
 * registers itself as the Theme settings provider, reads the stored CurrentTheme name and applies
 * it. Later changes apply the theme through the helper service, raise ThemeChanged and save all
 * settings.
 */
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Studio.Shared;
using System.Collections;
using System.Collections.Generic;
using System;

namespace Torrovio.Studio.Services
{
	[Registration(RegistrationType.Singleton, typeof(IThemeService))]
	public class ThemeService : IThemeService, ISettingsProvider, IStartupEvents
	{
		private readonly ISettingsManager mSettingsManager;
		private readonly IThemeHelperService mThemeHelperService;
		private const string CURRENT_THEME = "CurrentTheme";

		public ThemeService(ISettingsManager settingsManager, IThemeHelperService themeHelperService, ISubscriberService<IStartupEvents> subscription)
		{
			mSettingsManager = settingsManager;
			mThemeHelperService = themeHelperService;
			// This subscription is what makes NotifyLoaded run and restore the saved theme.
			subscription.SubscribeEvents(this);
		}

		public event EventHandler<EventArgs> ThemeChanged;

		public ThemeType CurrentTheme { get; private set; }

		public void ChangeTheme(ThemeType themeType)
		{
			if(CurrentTheme == themeType)
			{
				return;
			}

			ApplyTheme(themeType);
			// Save collects settings from every registered provider, so the new theme is saved
			// only once NotifyLoaded has registered this service.
			mSettingsManager.Save();
		}

		public string GetColorFromResource(string resourceName)
		{
			return mThemeHelperService.GetColorFromResource(resourceName);
		}

		public string Name
		{
			get
			{
				return "Theme";
			}
		}

		public IDictionary<string, object> GetSettings()
		{
			var dictionary = new Dictionary<string, object>
			{
				{ CURRENT_THEME, CurrentTheme.ToString() }
			};
			return dictionary;
		}

		public void NotifyLoaded()
		{
			var theme = mSettingsManager.RegisterProvider(this);
			if(theme != null && theme.ContainsKey(CURRENT_THEME))
			{
				// The stored string must match a ThemeType name exactly, including case, or
				// Enum.Parse throws.
				ApplyTheme((ThemeType)Enum.Parse(typeof(ThemeType), theme[CURRENT_THEME].ToString()));
			}
		}

	    private void ApplyTheme(ThemeType themeType)
		{
			if(CurrentTheme == themeType)
			{
				return;
			}

			// CurrentTheme is set before the helper call and the event, so handlers read the new
			// theme.
			CurrentTheme = themeType;
			mThemeHelperService.ChangeTheme(themeType);
			ThemeChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
