/*
 * Contract to save and fetch an Image for each IAdapter, with a ScreenshotUpdated event of type
 * ComponentIdentityEventHandler.
 */
using System.Drawing;
using RaltaRix.Design;

namespace RaltaRix.Adapters.Design.Service
{
    public interface IAdapterSceenshotService
    {
        event ComponentIdentityEventHandler ScreenshotUpdated;
        void SaveScreenshot(IAdapter adapter, Image image);
        Image GetScreenshot(IAdapter adapter);
    }
}
