/*
 * Defines the Light and Dark theme choices and a helper contract that switches theme and reads a
 * color by resource name.
 */
namespace Torrovio.Core.Shared.Services
{
    public enum ThemeType
    {
        Light,
        Dark
    }

    public interface IThemeHelperService
    {
        void ChangeTheme(ThemeType themeType); 

        string GetColorFromResource(string resourceName);
    }
}
