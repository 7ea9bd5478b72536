/*
 * Defines the screenshot designer tab, titled from the screenshot tab constant; it keeps the base
 * class's initialization timing instead of overriding it.
 */
using RaltaRix.Adapters;
using Torrovio.Design.Models;

namespace Torrovio.Applications.Design.Models
{
    /// <summary>
    /// Acts as the ViewModel for the ScreenshotTabView which handles things like a collection of ControlModel
    /// objects associated with the ScreenshotTab
    /// </summary>
    public class ScreenshotTab : BaseDesignerTab
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ScreenshotTab()
        {
            this.Header = TabConsts.SCREENSHOT_TAB;
        }
    }
}
