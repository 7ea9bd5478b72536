/*
 * Adds to the theme-switching calls a CurrentTheme value and a ThemeChanged event for listeners
 * reacting to switches.
 */
using System;

namespace Torrovio.Core.Shared.Services
{
    public interface IThemeService
    {
        event EventHandler<EventArgs> ThemeChanged;

        ThemeType CurrentTheme { get; }

        void ChangeTheme(ThemeType themeType);

        string GetColorFromResource(string resourceName);
    }
}
