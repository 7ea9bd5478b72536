/*
 * Picks out the browser top-level window that corresponds to a BrowserWindowDescriptor.
 * GetExistingBrowserWindows enumerates the top-level windows and keeps those whose class,
 * visibility and owning process name fit the subclass's settings. FindBrowserWindow optionally
 * drops windows already seen on the previous call, then FindBrowserWindowByDescriptor tests each
 * remaining candidate with IsMatch. A match needs the same minimized state and, for non-minimized
 * windows, the same maximized state, a rectangle equal within five pixels after scaling, and an
 * equal title once the browser's suffix is stripped. Subclass constructors must set the four
 * protected configuration fields before any lookup; the cached window list is the only state that
 * changes between calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;
using RaltaRix.Adapters.Web.Universal.Chrome;
using RaltaRix.Adapters.Web.Universal.Service;
using RaltaRix.Adapters.Web.Universal.Edge;
using RaltaRix.Adapters.Web.WebBase;
using RaltaRix.Interop.External.Windows;
using RaltaRix.Adapters.Windows;

namespace RaltaRix.Adapters.Web.Universal.Common
{
    public abstract class BrowserWindowFinder : IBrowserWindowFinder
    {
        private const string ClassName = "BrowserWindowFinder";

        /// <summary>
        /// Used in trace messages and to turn on the Edge-only title fallback in
        /// GetStrippedWindowTitle.
        /// </summary>
        protected BrowserType mBrowserType;

        // CLASS NAME OF EXISTING/TOP-LEVEL BROWSER WINDOW IN WINDOWING SYSTEM
        protected string mMainBrowserWindowClass;

        // NAME OF WINDOW IN PROCESS LIST
        protected string mBrowserProcessName;

        // WINDOW TITLE PATTERNS
        protected string[] mBrowserTitlesAppendText;

        protected readonly TraceDelegate mTracingHandler;

        private readonly bool mUseWindowCaching;

        /// <summary>
        /// When true, rectangle matching compares only width and height and ignores the window's
        /// left and top.
        /// </summary>
        private bool mIgnoreWindowPosition;


        // Use window caching (true) for attach only scenarios.  Do not use for Chrome launching by application
        // Query user32.dll for a list of existing browser windows before launching new one.  The next request
        // for existing browser window will match the first window which did not appear in the previous list.
        private List<IntPtr> mBrowserWindowList = new List<IntPtr>();

        #region Constructor

        protected BrowserWindowFinder(TraceDelegate traceEventHandler, bool useWindowCaching, bool ignoreWindowPosition)
        {
            mTracingHandler = traceEventHandler;
            mUseWindowCaching = useWindowCaching;
            mIgnoreWindowPosition = ignoreWindowPosition;
        }

        #endregion constructor

        /// <summary>
        /// Returns null for any browser type other than Chrome and Edge, so callers must check the
        /// result.
        /// </summary>
        public static IBrowserWindowFinder GetBrowserWindowFinder(BrowserType browserType, TraceDelegate traceEventHandler, bool useWindowCaching, bool ignoreWindowPosition)
        {
            BrowserWindowFinder retVal = null;
            switch (browserType)
            {
                case BrowserType.Chrome:
                    retVal = new ChromeWindowFinder(traceEventHandler, useWindowCaching, ignoreWindowPosition);
                    break;

                case BrowserType.Edge:
                    retVal = new EdgeWindowFinder(traceEventHandler, useWindowCaching, ignoreWindowPosition);
                    break;
            }

            return retVal;
        }

        #region Public Methods
        public IntPtr FindBrowserWindow(BrowserWindowDescriptor windowDescriptor)
        {
            const string MethodMessageDesc = ClassName + ".FindBrowserWindow";
            IntPtr retVal = IntPtr.Zero;

            // Query OS for list of existing browser windows, before matching
            // against window descriptor method will return all matching windows
            List<IntPtr> existingWindows = GetExistingBrowserWindows();
            // A copy, so removing known windows from it leaves existingWindows intact for storing
            // as the new cache.
            List<IntPtr> unfamiliarWindows = new List<IntPtr>(existingWindows);

            // get the last known list of existing windows and remove them from list of what
            // we'll consider as candidates.  any windows remaining will be new windows

            // Get existing browser windows
            if (mUseWindowCaching)
            {
                // Example: the cache holds A and B and the OS now reports A, B and C, so only C
                // stays a candidate and A, B, C become the cache for the next call. The first
                // call, with an empty cache, treats every window as new.
                foreach (IntPtr win in existingWindows)
                {
                    if (mBrowserWindowList.Contains(win))
                    {
                        unfamiliarWindows.Remove(win);
                    }
                }

                mBrowserWindowList = existingWindows;
            }

            if (unfamiliarWindows.Count > 0)
            {
                retVal = FindBrowserWindowByDescriptor(unfamiliarWindows, windowDescriptor);
            }
            else
            {
                // With caching, no candidates means no window appeared since the last call, traced
                // as a warning; without caching it means no browser window exists at all, traced
                // as an error. Either way the method returns IntPtr.Zero.
                bool isWarning = mUseWindowCaching;
                String msg = String.Format(
                    "{0}: No new {1} top-level visible windows found.  There should be at least 1 new window", MethodMessageDesc, mBrowserType);
                if (isWarning)
                {
                    mTracingHandler?.Invoke(TraceLevel.Warning, msg);
                }
                else
                {
                    mTracingHandler?.Invoke(TraceLevel.Error, String.Format(
                        "{0}: No {1} top-level visible form windows found to match against", MethodMessageDesc, mBrowserType));
                }
            }

            return retVal;
        }

        public List<IntPtr> GetExistingBrowserWindows()
        {
            List<IntPtr> BrowserWindowList = new List<IntPtr>();
            // Enumerate the list of windows that already exist, before launching new browser
            User.EnumWindows(delegate (IntPtr hwnd, int lParam)
            {
                if (IsBrowserWindow(hwnd))
                {
                    BrowserWindowList.Add(hwnd);
                }

                return true;
            }, 0);

            return BrowserWindowList;
        }

        public bool IsBrowserWindow(IntPtr hwnd)
        {
            const string MethodMessageDesc = ClassName + ".IsBrowserWindow";
            bool retVal = false;

            StringBuilder sb = new StringBuilder(256);
            // GetClassName returns the number of characters copied, so zero signals failure; that
            // case is traced with the last Win32 error and the window is rejected.
            int result = User.GetClassName(hwnd, sb, sb.Capacity);
            if (result == 0)
            {
                mTracingHandler?.Invoke(
                    TraceLevel.Error, String.Format("{0}: {1} for {2} Hwnd {3:X8} ", MethodMessageDesc, Common.MethodNames.GetClassName, mBrowserType, hwnd.ToInt32()) +
                        String.Format("returned 0. LastError=0x{0:X}", Kernel.GetLastError()));
                return false;
            }

            string currentClass = sb.ToString();
            // The class comparison is exact and case-sensitive, and hidden windows are excluded
            // before the process lookup.
            if (currentClass == mMainBrowserWindowClass && User.IsWindowVisible(hwnd))
            {
                int theProcessId = 0;
                User.GetWindowThreadProcessId(hwnd, ref theProcessId);
                return IsBrowserProcess(theProcessId);
            }

            return retVal;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Compares the owning process's name with mBrowserProcessName, ignoring case. Any
        /// exception, for example when the process has exited since enumeration, is traced at
        /// verbose level and yields false.
        /// </summary>
        private bool IsBrowserProcess(int processId)
        {
            bool retVal = false;

            try
            {
                Process theProcess = Process.GetProcessById(processId);
                String theName = theProcess.ProcessName;
                if (theName.Equals(mBrowserProcessName, StringComparison.InvariantCultureIgnoreCase))
                {
                    retVal = true;
                }
            }
            catch (Exception e)
            {
                mTracingHandler?.Invoke(TraceLevel.Verbose, String.Format("{0}.{1}: {2} exception examining process Id {3} for {4}",
                    ClassName, MethodNames.IsBrowserProcess, e.GetType(), processId, mBrowserType));
            }

            return retVal;
        }

        /// <summary>
        /// Sizes are always compared; positions only when mIgnoreWindowPosition is false.
        /// </summary>
        private bool AreRectanglesSameWithScaling(Rectangle scaled, Rectangle unscaled)
        {
            if (mIgnoreWindowPosition)
            {
                mTracingHandler?.Invoke(
                    TraceLevel.Info, String.Format("{0}.{1}: for {2} ", ClassName, MethodNames.AreRectanglesSameWithScaling, mBrowserType) +
                        "ignore window position is true will NOT compare window positions by scale.");
                return AreSizesSameWithScaling(scaled, unscaled);
            }
            return AreSizesSameWithScaling(scaled, unscaled) && ArePositionsSameWithScaling(scaled, unscaled);
        }

        private bool ArePositionsSameWithScaling(Rectangle scaled, Rectangle unscaled)
        {
            // Left and Width use the horizontal factor, Top and Height the vertical one, each with
            // a tolerance of five pixels.
            return AreDimensionsSameWithScaling(scaled.Left, unscaled.Left, true, 5) && AreDimensionsSameWithScaling(scaled.Top, unscaled.Top, false, 5);
        }

        private bool AreSizesSameWithScaling(Rectangle scaled, Rectangle unscaled)
        {
            return AreDimensionsSameWithScaling(scaled.Width, unscaled.Width, true, 5) && AreDimensionsSameWithScaling(scaled.Height, unscaled.Height, false, 5);
        }

        /// <summary>
        ///  Compare a scaled dimension with an unscaled one using the combined scale factor
        /// </summary>
        /// <param name="scaled"></param>
        /// <param name="unscaled"></param>
        /// <param name="horizontal"></param>
        /// <returns></returns>
        protected virtual bool AreDimensionsSameWithScaling(int scaled, int unscaled, bool horizontal, int tolerance)
        {
            // Virtual so a subclass can supply another scale factor; this default reads
            // WindowHelper.CombinedScaleFactor on every call.
            Point scaleFactor = WindowHelper.CombinedScaleFactor;
            return AreDimensionsSameWithScaling_Internal(scaled, unscaled, horizontal, tolerance, scaleFactor);
        }

        /// <summary>
        /// Check if the scaled dimension is within the given tolerance of the scaled unscaled dimension
        /// </summary>
        /// <param name="scaled"></param>
        /// <param name="unscaled"></param>
        /// <param name="horizontal"></param>
        /// <returns></returns>
        protected bool AreDimensionsSameWithScaling_Internal(int scaled, int unscaled, bool horizontal, int tolerance, Point scaleFactor)
        {
            // The factor is in ten-thousandths. With unscaled 1000 and a factor of 15000 the
            // expected value is 1000 * 15000 / 10000 = 1500, and a tolerance of 5 accepts scaled
            // values from 1495 to 1505 inclusive. The product and division are done in int
            // arithmetic before the conversion to double.
            double actualScaledValue = unscaled * (horizontal ? scaleFactor.X : scaleFactor.Y) / 10000;

            bool matchWithTolerance = (scaled >= actualScaledValue - tolerance) && (scaled <= actualScaledValue + tolerance);
            return matchWithTolerance;
        }

        /// <summary>
        /// Tests every candidate instead of stopping at the first hit, so ambiguity can be
        /// reported. With several matches the first in enumeration order is returned; with none the
        /// result is IntPtr.Zero.
        /// </summary>
        private IntPtr FindBrowserWindowByDescriptor(List<IntPtr> win32Candidates, BrowserWindowDescriptor windowDescriptor)
        {
            const string MethodMessageDesc = ClassName + ".FindBrowserWindowByDescriptor";
            List<IntPtr> MatchedBrowserWindows = new List<IntPtr>();
            foreach(var hwnd in win32Candidates)
            {
                if (IsMatch(hwnd, windowDescriptor))
                {
                    MatchedBrowserWindows.Add(hwnd);
                }
            }

            IntPtr retVal = IntPtr.Zero;
            if (MatchedBrowserWindows.Count == 1)   // expected
            {
                retVal = MatchedBrowserWindows[0];
                mTracingHandler?.Invoke(
                    TraceLevel.Info, String.Format(
                        "{0}: Found HWND for {1} window with title '{2}': {3:X}", MethodMessageDesc, mBrowserType, windowDescriptor.ActiveTabTitle, retVal.ToInt32()));
            }
            else if (MatchedBrowserWindows.Count > 1)   // unexpected
            {
                // Builds a comma-separated hex list of all matching handles for the error trace.
                StringBuilder builder = new StringBuilder();
                int count = 0;
                foreach (var hwnd in MatchedBrowserWindows)
                {
                    if (count > 0)
                    {
                        builder.Append(", ");
                    }

                    builder.Append(String.Format("{0:X}", hwnd.ToInt32()));
                    count++;
                }

                retVal = MatchedBrowserWindows[0];
                mTracingHandler?.Invoke(TraceLevel.Error, String.Format(
                    "{0}: Found {1} HWNDs for {2} window with title '{3}': {4}.  Returning first in list ({5:X})",
                    MethodMessageDesc, count, mBrowserType, windowDescriptor.ActiveTabTitle, builder, retVal.ToInt32()));
            }
            else
            {
                mTracingHandler?.Invoke(
                    TraceLevel.Error, String.Format(
                        "{0}: Found no HWNDs for {1} window with title '{2}'", MethodMessageDesc, mBrowserType, windowDescriptor.ActiveTabTitle));
            }

            return retVal;
        }

        /// <summary>
        /// Virtual hook. The default passes true for useCombinedScaleFactor, which in
        /// IsMatch_Internal only affects the rectangle shown in the failure trace, not the match
        /// itself.
        /// </summary>
        protected virtual bool IsMatch(IntPtr hwnd, BrowserWindowDescriptor windowDescriptor)
        {
            return IsMatch_Internal(hwnd, windowDescriptor, true);
        }

        /// <summary>
        /// Compare specified browser window properties with the browser window descriptor
        /// </summary>
        protected bool IsMatch_Internal(IntPtr hwnd, BrowserWindowDescriptor windowDescriptor, bool useCombinedScaleFactor)
        {
            bool retVal;
            const string MethodMessageDesc = ClassName + ".IsMatch";

            // GetWindowRect does account for window scaling
            Rectangle screenRect = WindowHelper.GetScreenRectangle(hwnd);
            bool isMinimized = WindowHelper.IsMinimized(hwnd);
            bool isMaximized = WindowHelper.IsMaximized(hwnd);
            string title = WindowHelper.GetWindowText(hwnd, 512);
            try
            {
                // Minimized windows cannot be compared by rect and will not be maximized.
                // For minimized windows, disable the match by rect and isMaximized, but consider IsMinimize.
                if (!windowDescriptor.IsMinimized)
                {
                    // A non-minimized descriptor needs a non-minimized window with the same
                    // maximized flag and a rectangle within tolerance. A minimized descriptor is
                    // satisfied by any minimized window, whatever its size.
                    retVal = !isMinimized && AreRectanglesSameWithScaling(screenRect, windowDescriptor.ScreenRectangle) &&
                        (windowDescriptor.IsMaximized == isMaximized);
                }
                else
                {
                    retVal = isMinimized;
                }

                // Match title.  Compare window descriptor title with remaining window title (stripping off browser specified suffix)...

                // Also, when a title in window was default no stripped title should be "" which should match

                //... If stripping failed, retVal was not updated. Block title match if any matching has failed.
                string strippedWindowTitle = GetStrippedWindowTitle(title);
                // Example: a window titled exactly with the bare suffix strips to an empty title
                // and so matches on geometry alone, whatever the descriptor's title. A title with
                // no known suffix is compared in full.
                if (retVal && !String.IsNullOrEmpty(strippedWindowTitle))
                {
                    retVal &= (strippedWindowTitle == windowDescriptor.ActiveTabTitle);
                }

                if (retVal)
                {
                    mTracingHandler?.Invoke(
                        TraceLevel.Verbose, String.Format("{0}: Match successful for {1}: ", MethodMessageDesc, mBrowserType) +
                            String.Format("ScreenRectangle {0}, IsMinimized {1}, ", SafeRectangleDescription(screenRect), isMinimized) +
                            String.Format("IsMaximized {0}, Title '{1}'", isMaximized, title));
                }
                else
                {
                    mTracingHandler?.Invoke(
                        TraceLevel.Verbose, $"{MethodMessageDesc}: Failed. Descriptor: {mBrowserType,7} " +
                            $"ScreenRectangle {SafeRectangleDescription(windowDescriptor.ScreenRectangle),-38}, " +
                            $"IsMinimized {windowDescriptor.IsMinimized}, IsMaximized {windowDescriptor.IsMaximized}, " +
                            $"Title '{windowDescriptor.ActiveTabTitle}'");

                    // The window's rectangle is reduced by the scale factor only for this trace,
                    // so it can be read next to the descriptor's unscaled rectangle.
                    Rectangle reducedRect = screenRect;
                    WindowHelper.ReduceByScalingFactor(ref reducedRect, useCombinedScaleFactor);
                    mTracingHandler?.Invoke(
                        TraceLevel.Verbose, $"{MethodMessageDesc}:      Hwnd {hwnd.ToInt32():X8}: " +
                            $"Reduced ScreenRectangle {SafeRectangleDescription(reducedRect),-38}, " +
                            $"IsMinimized {isMinimized}, IsMaximized {isMaximized}, Title '{strippedWindowTitle}'");
                }
            }
            catch (Exception e)
            {
                mTracingHandler?.Invoke(
                    TraceLevel.Error, String.Format(
                        "{0}: {1} exception while reading {2} browser window properties: {3}", MethodMessageDesc, e.GetType(), mBrowserType, e.Message));
                // Any exception while comparing makes this window a non-match instead of aborting
                // the search over the other candidates.
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Returns the title without its browser suffix. With suffix S, "News - S" gives "News",
        /// "News and 2 more pages - S" gives "News", and a title equal to S gives an empty string.
        /// A title carrying none of the suffixes is returned unchanged, except for Edge as below.
        /// </summary>
        private string GetStrippedWindowTitle(string browserWindowTitle)
        {
            String strippedWindowTitle = browserWindowTitle;
            bool goodMatch = false;

            // Only consulted after a suffix has been removed, and it needs the page-count phrase
            // at the very end of what remains.
            Regex pageCountRegex = new Regex(@".*and (\d+) more page(s?)$");

            foreach (string theText in mBrowserTitlesAppendText)
            {
                string fullAppendText = " - " + theText;

                if (browserWindowTitle == theText)
                {
                    strippedWindowTitle = "";
                    goodMatch = true;
                }
                else if (browserWindowTitle.EndsWith(fullAppendText, StringComparison.Ordinal))
                {
                    strippedWindowTitle = browserWindowTitle.Substring(0, browserWindowTitle.Length - fullAppendText.Length);
                    if (pageCountRegex.IsMatch(strippedWindowTitle))
                    {
                        // Removes every " and N more page(s)" phrase, with its leading space, from
                        // the stripped title.
                        strippedWindowTitle = Regex.Replace(
                            strippedWindowTitle, $" and (\\d+) more page(s?)", string.Empty);
                        mTracingHandler?.Invoke(TraceLevel.Verbose, "Stripped title is " + strippedWindowTitle);
                    }

                    goodMatch = true;
                }

                if (goodMatch)
                {
                    break;
                }
            }

            // Return stripped title if found match
            // Otherwise, edge retry with its unique regex to allow partial matches
            if (mBrowserType == BrowserType.Edge && !goodMatch)
            {
                // Takes the part of each suffix after its first "- " and accepts any title that
                // contains it anywhere. It then returns an empty title, so IsMatch_Internal skips
                // the title comparison.
                Regex regex = new Regex(@"(?<=\- ).*");
                foreach (string theText in mBrowserTitlesAppendText)
                {
                    string theAppendedText = regex.Match(theText).ToString();

                    if (browserWindowTitle.Contains(theAppendedText))
                    {
                        strippedWindowTitle = "";
                        goodMatch = true;
                    }

                    if (goodMatch)
                    {
                        break;
                    }
                }
            }

            return strippedWindowTitle;
        }

        /// <summary>
        /// Swaps the braces of Rectangle.ToString for square brackets before the text is embedded
        /// in trace messages.
        /// </summary>
        private string SafeRectangleDescription(Rectangle rectangle) => rectangle.ToString().Replace("{", "[").Replace("}", "]");
        #endregion
    }
}
