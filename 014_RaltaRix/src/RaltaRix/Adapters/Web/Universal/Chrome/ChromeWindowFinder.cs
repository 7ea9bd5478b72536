/*
 * Configures the shared BrowserWindowFinder for Chrome by setting its browser type, exact
 * top-level window class, process name and single window-title suffix; all matching logic stays in
 * the base class.
 */
using RaltaRix.Adapters.Web.Universal.Common;
using RaltaRix.Adapters.Web.Universal.Service;
using RaltaRix.Adapters.Web.WebBase;

namespace RaltaRix.Adapters.Web.Universal.Chrome
{
    public class ChromeWindowFinder : BrowserWindowFinder
    {
        public ChromeWindowFinder(TraceDelegate traceEventHandler, 
            bool useWindowCaching,
            bool ignoreWindowPosition) :
            base(traceEventHandler, useWindowCaching, ignoreWindowPosition)
        {
            mBrowserType = BrowserType.Chrome;
            mMainBrowserWindowClass = ChromeHelper.MAIN_CHROME_BROWSER_WINDOW_CLASS;
            mBrowserProcessName = ChromeHelper.CHROME_BASE_PROCESS_NAME;
            mBrowserTitlesAppendText = new string[] { "Google Chrome" };     // WINDOW TITLE PATTERNS
        }
    }
}
