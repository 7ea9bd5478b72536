/*
 * Captures a screenshot as a System.Drawing image. Given a control's identity it captures that
 * control, and given an empty identity it captures the whole screen.
 */
using RaltaRix.Design;
using System.Drawing;

namespace Torrovio.Recording.Shared.Services
{
    public interface IScreenshotService
    {
        /// <summary>
        /// Generates the screenshot image of the specified target control.
        /// </summary>
        /// <param name="controlId">
        /// to take screenshot of an application control
        /// or empty when the screenshot of the entire screen is required.
        /// </param>
        /// <returns></returns>
        Image GetScreenShotImage(ComponentIdentity controlId);
    }
}
