using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Windows;
using RaltaRix.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using Torrovio.Recording.Shared.Services;

namespace Torrovio.Recording.Services
{
    /// <summary>
    /// The screenshots of the recorded steps: a control's window with the control outlined, or the whole screen.
    /// </summary>
    [Service(typeof(IScreenshotService), ServiceType.Message, SupportedContainers.Studio)]
    public class ScreenshotService : IScreenshotService
    {
        private readonly IComponentDictionaryService mComponentDictionaryService;

        public ScreenshotService(IComponentDictionaryService componentDictionaryService)
        {
            mComponentDictionaryService = componentDictionaryService;
        }

        /// <summary>
        /// The top window that holds the control's target, with the target outlined; null where the control has no
        /// target on the screen.
        /// </summary>
        public Image GetScreenShotImage(ComponentIdentity controlId)
        {
            if (ComponentIdentity.IsNullOrEmpty(controlId))
            {
                Rectangle screen = SystemInformation.VirtualScreen;
                var image = new Bitmap(screen.Width, screen.Height);
                using (Graphics graphics = Graphics.FromImage(image))
                {
                    graphics.CopyFromScreen(screen.Location, Point.Empty, screen.Size);
                }
                return image;
            }

            if (!mComponentDictionaryService.TryGet(controlId, out IComponent component)
                || !((component as IControl)?.Target is IBasicControlTarget target) || !target.Visible)
            {
                return null;
            }

            ITarget container = target;
            while (container != null && !(container is IWindow))
            {
                container = container.ParentTarget;
            }

            return ScreenShotHelper.GetRaltaRixScreenShot((container as IWindow)?.GetTopParentForm(), target, true);
        }
    }
}
