/*
 * Stores and retrieves an adapter's application screenshot as the entry "Application Screenshot"
 * in its "Screenshots" resource set, and raises ScreenshotUpdated with the adapter's id after each
 * completed save. Both methods dispose the resource set when they finish.
 */
using System;
using System.Drawing;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design.Service;
using RaltaRix.ComponentModel;
using RaltaRix.Design;
using Torrovio.RaltaRix;

namespace Torrovio.Applications.Design.Services
{
    [Service(typeof(IAdapterSceenshotService), ServiceType = ServiceType.Singleton, SupportedContainers = SupportedContainers.Designer | SupportedContainers.Studio)]
    public class AdapterScreenshotService : IAdapterSceenshotService
    {
        #region Constants

        private const string SCREENSHOTS = "Screenshots";
        private const string APPLICATION_SCREENSHOT = "Application Screenshot";

        #endregion

        #region Public Methods

        public event ComponentIdentityEventHandler ScreenshotUpdated;

        public void SaveScreenshot(IAdapter adapter, Image image)
        {
            if (adapter == null)
            {
                throw new ArgumentNullException(nameof(adapter));
            }

            if (image == null)
            {
                throw new ArgumentNullException(nameof(image));
            }

            using (var resources = adapter.GetResources(SCREENSHOTS, true))
            {
                if (resources == null)
                {
                    // If no resource set comes back, the save is silently dropped and no
                    // ScreenshotUpdated event is raised.
                    return;
                }

                // When the resource set is a DesignComponentResourcesBridge, this Image overload
                // encodes the image as PNG bytes, which GetScreenshot later turns back into an
                // Image.
                resources.Add(APPLICATION_SCREENSHOT, image);

                this.ScreenshotUpdated?.Invoke(this, new ComponentIdentityEventArgs(adapter.Id));
            }
        }

        public Image GetScreenshot(IAdapter adapter)
        {
            if (adapter == null)
            {
                throw new ArgumentNullException(nameof(adapter));
            }

            using (var resources = adapter.GetResources(SCREENSHOTS, false))
            {
                // A missing resource set, a missing entry or an empty byte array all give null
                // rather than an error; otherwise the bytes go through the Image type converter
                // that Descriptor supplies.
                var bytes = resources?[APPLICATION_SCREENSHOT];
                if (bytes == null || bytes.Length == 0)
                {
                    return null;
                }

                var converter = Descriptor.GetConverter(typeof(Image));
                var screenshot = (Image)converter.ConvertFrom(bytes);

                return screenshot;
            }
        }

        #endregion
    }
}
