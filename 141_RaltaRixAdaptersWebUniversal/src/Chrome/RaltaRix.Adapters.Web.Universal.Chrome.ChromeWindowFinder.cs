/*
 * Adapts the shared browser window finder to Chrome. The constructor runs the base constructor
 * first and then fills the base fields for browser type, main window class, process name and title
 * suffix. The inherited search logic uses these fields to pick Chrome windows.
 */
using RaltaRix.Adapters.Web.Universal.Common;
using RaltaRix.Adapters.Web.Universal.Service;
using RaltaRix.Adapters.Web.WebBase;

namespace RaltaRix.Adapters.Web.Universal.Chrome
{
    /// <summary>
    /// Class used to aid in finding windows for Chrome
    /// </summary>
    public class ChromeWindowFinder : BrowserWindowFinder
    {

        /// <summary>
        /// Creates a new ChromeWindowFinder given the specified trace event handler and whether or not to use caching
        /// to cache found windows.
        /// </summary>
        /// <param name="traceEventHandler"></param>
        /// <param name="useWindowCaching"></param>
        /// <param name="ignoreWindowPosition"></param>
        public ChromeWindowFinder(TraceDelegate traceEventHandler, bool useWindowCaching,
                                        bool ignoreWindowPosition)

            : base(traceEventHandler, useWindowCaching, ignoreWindowPosition)
        {
            mBrowserType = BrowserType.Chrome;
            // Uses the full class name ending in 1, not the prefix that
            // ChromeHelper.IsChromeRunning passes.
            mMainBrowserWindowClass = ChromeHelper.MAIN_CHROME_BROWSER_WINDOW_CLASS; 
            mBrowserProcessName = ChromeHelper.CHROME_BASE_PROCESS_NAME;

            // Title text for Chrome is "WindowTitleText - Google Chrome"
            mBrowserTitlesAppendText = new[] { "Google Chrome" };
        }

    }
}
