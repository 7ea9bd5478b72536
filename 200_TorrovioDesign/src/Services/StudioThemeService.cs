/*
 * Gives Studio callers theme colors by resource name, as the theme service's string or as a GDI
 * Color, and re-raises the theme service's ThemeChanged event with itself as sender. Dispose
 * detaches that handler and drops the theme service reference.
 */
using RaltaRix.Automation;
using RaltaRix.Design;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using System.Drawing;

namespace Torrovio.Design.Services
{
    [Service(typeof(IStudioThemeService), ServiceType.Global, SupportedContainers.Studio)]
    public class StudioThemeService : IStudioThemeService, IDisposable
    {
        #region Events

        public event EventHandler<EventArgs> ThemeChanged;

        #endregion

        #region Fields

        private IThemeService mThemeService;


        #endregion

        #region Construction and Overrides

        public StudioThemeService(IThemeService themeService)
        {
            mThemeService = themeService;
            mThemeService.ThemeChanged += ThemeService_ThemeChanged;
        }

        #endregion

        #region IStudioThemeService

        public string GetColorFromResource(string resourceName)
        {
            return mThemeService.GetColorFromResource(resourceName);
        }

        public Color GetGDIColorFromResource(string resourceName)
        {
            // The resource string is parsed by ColorTranslator.FromHtml, which accepts HTML color
            // forms such as "#RRGGBB" or named colors.
            return ColorTranslator.FromHtml(GetColorFromResource(resourceName));
        }

        #endregion

        #region Implementation

        private void ThemeService_ThemeChanged(object sender, EventArgs e)
        {
            // Subscribers see this service as sender and empty args, whatever the theme service
            // sent.
            ThemeChanged?.Invoke(this, EventArgs.Empty);
        }

        #region IDisposable

        // If we store a reference to a theme, we need to make sure to release it
        public void Dispose()
        {
            // The null check makes repeated Dispose calls do nothing after the first.
            if (mThemeService != null)
            {
                mThemeService.ThemeChanged -= ThemeService_ThemeChanged;
                mThemeService = null;
            }
        }

        #endregion

        #endregion

    }
}
