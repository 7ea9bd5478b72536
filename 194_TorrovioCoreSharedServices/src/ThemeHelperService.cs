using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Torrovio.Core.Shared.Services
{
    /// <summary>
    /// The application's theme, held by the theme dictionaries among its resources, each named after its theme
    /// (...Light.xaml, ...Dark.xaml): changing the theme puts the same dictionary of the new theme in each one's
    /// place. A color is read from the application's brush or color resource of that name, as an HTML color
    /// (#AARRGGBB); null where the resources hold none.
    /// </summary>
    [Registration(RegistrationType.Singleton)]
    public class ThemeHelperService : IThemeHelperService
    {
        private const string XAML_EXTENSION = ".xaml";

        public void ChangeTheme(ThemeType themeType)
        {
            var dictionaries = Application.Current?.Resources.MergedDictionaries;
            if (dictionaries == null)
            {
                return;
            }

            for (int i = 0; i < dictionaries.Count; i++)
            {
                var source = dictionaries[i].Source?.OriginalString;
                var theme = source == null ? null : Enum.GetNames(typeof(ThemeType))
                    .FirstOrDefault(n => source.EndsWith(n + XAML_EXTENSION, StringComparison.OrdinalIgnoreCase));
                if (theme == null || theme == themeType.ToString())
                {
                    continue;
                }

                var themeSource = source.Substring(0, source.Length - theme.Length - XAML_EXTENSION.Length) + themeType + XAML_EXTENSION;
                dictionaries[i] = new ResourceDictionary { Source = new Uri(themeSource, UriKind.RelativeOrAbsolute) };
            }
        }

        public string GetColorFromResource(string resourceName)
        {
            if (string.IsNullOrEmpty(resourceName))
            {
                throw new ArgumentNullException(nameof(resourceName));
            }

            var resource = Application.Current?.TryFindResource(resourceName);
            if (resource is SolidColorBrush brush)
            {
                return brush.Color.ToString();
            }

            return resource is Color color ? color.ToString() : null;
        }
    }
}
