/*
 * Finds the top-level window of a running browser that matches a descriptor of expected screen
 * rectangle, minimized and maximized state, and active tab title. It collects visible top-level
 * windows whose class name and owning process name match the values a subclass sets. It can
 * optionally drop windows seen on the previous call, then compares each candidate with the
 * descriptor, allowing for the combined display scale factor and a small pixel tolerance. Titles
 * are compared after the browser's own suffix is stripped. GetBrowserWindowFinder picks the
 * subclass for a browser type.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using Microsoft.Win32;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Web.WebBase;
using RaltaRix.Adapters.Web.Universal.Service;
using RaltaRix.Adapters.Web.Universal.Chrome;
using RaltaRix.Adapters.Web.Universal.Edge;


using RaltaRix.Interop.External.Windows;
using System.Text;

namespace RaltaRix.Adapters.Web.Universal.Common;

#nullable enable
public abstract class BrowserWindowFinder : IBrowserWindowFinder
{
  private const String ClassName = "BrowserWindowFinder";
  /// <summary>
  /// The allowed difference in pixels, applied to left, top, width and height separately.
  /// </summary>
  private const int WindowTolerance = 5;
  protected BrowserType mBrowserType;
  /// <summary>
  /// Set by subclasses. A null class name never matches. The title suffix array is dereferenced
  /// without a null check when titles are stripped, so it must be set before any match.
  /// </summary>
  protected String? mMainBrowserWindowClass;
  protected String? mBrowserProcessName;
  protected string[]? mBrowserTitlesAppendText;
  protected readonly TraceDelegate? mTracingHandler;
  private readonly bool mUseWindowCaching;
  private bool mIgnoreWindowPosition;
  /// <summary>
  /// The full window list from the previous call; used only when caching is on.
  /// </summary>
  private List<IntPtr> mBrowserWindowList = [];

    protected BrowserWindowFinder(TraceDelegate? traceEventHandler, bool useWindowCaching, bool ignoreWindowPosition)
  {
    mTracingHandler = traceEventHandler;
    mUseWindowCaching = useWindowCaching;
    mIgnoreWindowPosition = ignoreWindowPosition;
  }

    public static IBrowserWindowFinder? GetBrowserWindowFinder(BrowserType browserType, TraceDelegate? traceEventHandler, bool useWindowCaching, bool ignoreWindowPosition)
    {
        BrowserWindowFinder? browserWindowFinder = null;
        // Any browser type without a case here returns null.
        switch (browserType)
        {
            case BrowserType.Chrome:
                browserWindowFinder = new ChromeWindowFinder(traceEventHandler, useWindowCaching, ignoreWindowPosition);
                break;
            case BrowserType.Edge:
                browserWindowFinder = new EdgeWindowFinder(traceEventHandler, useWindowCaching, ignoreWindowPosition);
                break;
        }

        return browserWindowFinder;
    }
    public IntPtr FindBrowserWindow(BrowserWindowDescriptor windowDescriptor)
  {
    String methodName = $"{ClassName}.FindBrowserWindow";
    List<IntPtr> beforeIntPtrList = GetExistingBrowserWindows();

    List<IntPtr> win32Candidates = new List<IntPtr>(beforeIntPtrList);
    IntPtr result = IntPtr.Zero;

    // With caching on, only windows absent from the previous call stay candidates, and the stored
    // list is then replaced with the whole current list. For example, previous {A,B} and current
    // {A,B,C} leave only C. On the first call the stored list is empty, so every window is a
    // candidate.
    if (mUseWindowCaching)
    {
      // Remove any chrome browsers which have already been opened in case this is a second new browser.
      // So we compare names and only check full browser list against new browser names.
      foreach (IntPtr winPtr in beforeIntPtrList)
      {
        if (mBrowserWindowList.Contains(winPtr))
        {
          win32Candidates.Remove(winPtr);
        }
      }
      mBrowserWindowList = beforeIntPtrList;
    }

    // With no candidates this returns zero; only the severity of the trace depends on caching.
    if (win32Candidates.Count > 0)
    {
      result = FindBrowserWindowByDescriptor(win32Candidates, windowDescriptor);
    }
    else if (mUseWindowCaching)
    {
      mTracingHandler?.Invoke(TraceLevel.Warning, $"{methodName}: No new {mBrowserType} top-level visible windows found.  There should be at least 1 new window");
    }
    else
    {
      mTracingHandler?.Invoke(TraceLevel.Error, $"{methodName}: No {mBrowserType} top-level visible form windows found to match against");
    }
    return result;
  }

  public List<IntPtr> GetExistingBrowserWindows()
  {
    List<IntPtr> BrowserWindowList = [];
    // The callback always returns true, so every top-level window is visited.
    User.EnumWindows((hwnd, lParam) =>
    {
      if (IsBrowserWindow(hwnd))
      {
        BrowserWindowList.Add(hwnd);
      }
      return true;
    }, 0);

    return BrowserWindowList;
  }

  #region Private Methods
  public bool IsBrowserWindow(IntPtr hwnd)
  {
    string methodName = $"{ClassName}.IsBrowserWindow";
    Int32 retValue;
    StringBuilder sb = new StringBuilder(256);
    // The class name is read into a 256-character buffer and compared exactly and case-sensitively
    // with mMainBrowserWindowClass.
    retValue = User.GetClassName(hwnd, sb, sb.Capacity);
    // A failed class-name read is traced and the window is treated as not belonging to the
    // browser.
    if (retValue == 0)
    {
      mTracingHandler?.Invoke(TraceLevel.Error, $"{methodName}: " +
        $"{nameof(User.GetClassName)} for {mBrowserType} Hwnd {hwnd.ToInt32():X8} " +
        $"returned 0. LastError=0x{Kernel.GetLastError():X}");
    }
    else if (sb.ToString() == mMainBrowserWindowClass && User.IsWindowVisible(hwnd))
    {
      int processId = 0;
      User.GetWindowThreadProcessId(hwnd, ref processId);
      return IsBrowserProcess(processId);
    }
    return false;
  }

  private bool IsBrowserProcess(Int32 processId)
  {
    Boolean isBrowserProcess = false;
    try
    {
      // GetProcessById throws if the process has exited; that is traced at verbose level and
      // counts as not a browser process. ProcessName has no file extension and is compared
      // ignoring case.
      Process proc = Process.GetProcessById(processId);
      string processName = proc.ProcessName;
      if (processName.Equals(mBrowserProcessName, StringComparison.InvariantCultureIgnoreCase))
      {
        isBrowserProcess = true;
      }
    }
    catch (Exception e)
    {
      mTracingHandler?.Invoke(TraceLevel.Verbose, $"{BrowserWindowFinder.ClassName}.{nameof(IsBrowserProcess)}: {e.GetType()} exception examining process Id {processId} for {mBrowserType}");
    }
    return isBrowserProcess;
  }

  /// <summary>
  /// This method will compensate for changes in Window scaling settings on the remote computer.
  /// If the User moves a browser window to a display which is scaled differently, we want the
  /// two windows to match.  This works by scaling both Window rectangles and comparing those.
  /// </summary>
  /// <param name="scaled"></param>
  /// <param name="unscaled"></param>
  /// <returns></returns>
  private bool AreRectanglesSameWithScaling(Rectangle scaled, Rectangle unscaled)
  {
    // When window position is ignored, only width and height are compared.
    if (mIgnoreWindowPosition)
    {
      mTracingHandler?.Invoke(TraceLevel.Info, $"{ClassName}.{nameof(AreRectanglesSameWithScaling)}: for {mBrowserType} " +
        $"ignore window position is true will NOT compare window positions by scale.");
      return AreSizesSameWithScaling(scaled, unscaled);
    }
    return AreSizesSameWithScaling(scaled, unscaled) && ArePositionsSameWithScaling(scaled, unscaled);
  }

  private bool ArePositionsSameWithScaling(Rectangle scaled, Rectangle unscaled)
  {
    return AreDimensionsSameWithScaling(scaled.Left, unscaled.Left, true, WindowTolerance) &&
           AreDimensionsSameWithScaling(scaled.Top, unscaled.Top, false, WindowTolerance);
  }

  private bool AreSizesSameWithScaling(Rectangle scaled, Rectangle unscaled)
  {
    return AreDimensionsSameWithScaling(scaled.Width, unscaled.Width, true, WindowTolerance) &&
           AreDimensionsSameWithScaling(scaled.Height, unscaled.Height, false, WindowTolerance);
  }

  /// <summary>
  /// Virtual so a subclass can supply a different scale factor; by default the combined factor from
  /// WindowHelper is used.
  /// </summary>
  protected virtual bool AreDimensionsSameWithScaling(int scaled, int unscaled, bool horizontal, int tolerance)
  {
    Point scaleFactor = WindowHelper.CombinedScaleFactor;
    return AreDimensionsSameWithScaling_Internal(scaled, unscaled, horizontal, tolerance, scaleFactor);
  }

  protected bool AreDimensionsSameWithScaling_Internal(int scaled, int unscaled, bool horizontal, int tolerance, Point scaleFactor)
  {
    // The factor is stored multiplied by 10000. For example, X=15000 and an unscaled width of 800
    // give 800*15000/10000 = 1200, so a scaled width from 1195 to 1205 matches. The division
    // truncates toward zero.
    int scaling = horizontal ? scaleFactor.X : scaleFactor.Y;

    int scaledUnscaled = unscaled * scaling / 10000;
    bool greaterThanEqualTolerance = (scaled >= scaledUnscaled - tolerance);
    // Equivalent to scaled <= scaledUnscaled + tolerance, so both bounds are inclusive.
    bool lessThanEqualTolerance = !(scaled > scaledUnscaled + tolerance);
    bool matched = greaterThanEqualTolerance && lessThanEqualTolerance;

    return matched;
  }

  private IntPtr FindBrowserWindowByDescriptor(List<IntPtr> win32Candidates, BrowserWindowDescriptor windowDescriptor)
  {
    string methodName = $"{BrowserWindowFinder.ClassName}.{nameof(FindBrowserWindowByDescriptor)}";
    List<IntPtr> matches = [];
    foreach (IntPtr win32Candidate in win32Candidates)
    {
      if (IsMatch(win32Candidate, windowDescriptor))
      {
        matches.Add(win32Candidate);
      }
    }
    IntPtr theHwnd = IntPtr.Zero;
    // One match is returned. Several matches return the first, after an error trace lists all
    // handles in hex. No match returns zero.
    if (matches.Count == 1)
    {
      theHwnd = matches[0];
      mTracingHandler?.Invoke(TraceLevel.Info, $"{methodName}: Found HWND for {mBrowserType} window with title '{windowDescriptor.ActiveTabTitle}': {theHwnd.ToInt32():X}");
    }
    else if (matches.Count > 1)
    {
      var sb = new StringBuilder();
      int i = 0;
      foreach (IntPtr ptr in matches)
      {
        if (i > 0)
        {
          sb.Append(", ");
        }
        sb.Append($"{ptr.ToInt32():X}");
        i++;
      }
      theHwnd = matches[0];
      mTracingHandler?.Invoke(TraceLevel.Error, $"{methodName}: Found {i} HWNDs for {mBrowserType} window with title '{windowDescriptor.ActiveTabTitle}': {sb}.  Returning first in list ({theHwnd.ToInt32():X})");
    }
    else
    {
      mTracingHandler?.Invoke(TraceLevel.Error, $"{methodName}: Found no HWNDs for {mBrowserType} window with title '{windowDescriptor.ActiveTabTitle}'");
    }
    return theHwnd;
  }

  protected virtual bool IsMatch(IntPtr hwnd, BrowserWindowDescriptor windowDescriptor)
  {
    // Passes true so the failure log reduces the live rectangle by the combined scale factor.
    return IsMatch_Internal(hwnd, windowDescriptor, true);
  }

  protected bool IsMatch_Internal(IntPtr hwnd, BrowserWindowDescriptor windowDescriptor, bool useCombinedScaleFactor)
  {
    bool isMatch;
    String methodName = $"{ClassName}.IsMatch";
    Rectangle screenRectangle = WindowHelper.GetScreenRectangle(hwnd);
    bool minimized = WindowHelper.IsMinimized(hwnd);
    bool maximized = WindowHelper.IsMaximized(hwnd);
    string rawWindowTitle = WindowHelper.GetWindowText(hwnd, 512);
    try
    {
      // If the descriptor is not minimized, the window must not be minimized, its live rectangle
      // (passed as "scaled") must match the descriptor's rectangle, and its maximized state must
      // be equal. If the descriptor is minimized, only the window's minimized state is checked and
      // the rectangles are ignored.
      if (!windowDescriptor.IsMinimized)
      {
        isMatch = !minimized &&
          AreRectanglesSameWithScaling(screenRectangle, windowDescriptor.ScreenRectangle) &&
          windowDescriptor.IsMaximized == maximized;
      }
      else
      {
        isMatch = minimized;
      }
      string strippedWindowTitle = GetStrippedWindowTitle(rawWindowTitle);
      // Titles are compared only when the stripped title is non-empty. A window titled with just
      // the browser suffix therefore matches on geometry and state alone.
      if (isMatch && !string.IsNullOrEmpty(strippedWindowTitle))
      {
        isMatch &= (strippedWindowTitle == windowDescriptor.ActiveTabTitle);
      }
      if (isMatch)
      {
        mTracingHandler?.Invoke(TraceLevel.Verbose, $"{methodName}: Match successful for {mBrowserType}: " +
          $"ScreenRectangle {SafeRectangleDescription(screenRectangle)}, IsMinimized {minimized}, " +
          $"IsMaximized {maximized}, Title '{rawWindowTitle}'");
      }
      else
      {
        mTracingHandler?.Invoke(TraceLevel.Verbose, $"{methodName}: Failed. Descriptor: {mBrowserType,7} " +
          $"ScreenRectangle {SafeRectangleDescription(windowDescriptor.ScreenRectangle),-38}, " +
          $"IsMinimized {windowDescriptor.IsMinimized}, IsMaximized {windowDescriptor.IsMaximized}, " +
          $"Title '{windowDescriptor.ActiveTabTitle}'");
        // The reduced rectangle is used only in the trace text.
        Rectangle reducedRectangle = screenRectangle;
        WindowHelper.ReduceByScalingFactor(ref reducedRectangle, useCombinedScaleFactor);
        mTracingHandler?.Invoke(TraceLevel.Verbose, $"{methodName}:      Hwnd {hwnd.ToInt32():X8}: " +
          $"Reduced ScreenRectangle {SafeRectangleDescription(reducedRectangle),-38}, " +
          $"IsMinimized {minimized}, IsMaximized {maximized}, Title '{strippedWindowTitle}'");
      }
    }
    catch (Exception e)
    {
      mTracingHandler?.Invoke(TraceLevel.Error, $"{methodName}: {e.GetType()} exception while reading {mBrowserType} browser window properties: {e.Message}");
      // Any failure while reading window properties counts as no match.
      isMatch = false;
    }
    return isMatch;
  }

  private string GetStrippedWindowTitle(string browserWindowTitle)
  {
    var strippedWindowTitle = browserWindowTitle;
    var matchFound = false;
    // For each configured suffix, a title equal to the suffix becomes empty. A title ending in " -
    // " plus the suffix loses that ending, and then any " and N more page(s)" text is removed. For
    // example, "Inbox and 2 more pages - S" with suffix S becomes "Inbox". The first suffix that
    // matches wins, and the comparison is ordinal.
    var morePagesRegex = new System.Text.RegularExpressions.Regex(@".*and (\d+) more page(s?)$");
    foreach (var titleAppend in mBrowserTitlesAppendText!)
    {
      var appendText = $" - {titleAppend}";
      if (browserWindowTitle == titleAppend)
      {
        strippedWindowTitle = "";
        matchFound = true;
      }
      else if (browserWindowTitle.EndsWith(appendText, StringComparison.Ordinal))
      {
        strippedWindowTitle = browserWindowTitle[..^appendText.Length];
        if (morePagesRegex.IsMatch(strippedWindowTitle))
        {
          strippedWindowTitle =
            System.Text.RegularExpressions.Regex.Replace(strippedWindowTitle, @" and (\d+) more page(s?)", string.Empty);
          mTracingHandler?.Invoke(TraceLevel.Verbose, $"Stripped title is {strippedWindowTitle}");
        }
        matchFound = true;
      }
      if (matchFound)
      {
        break;
      }
    }
    // For BrowserType.Edge only, if no suffix matched, each suffix is cut to the text after its
    // first "- ". A title containing that text anywhere is treated as empty, so that window
    // matches on geometry alone.
    if(mBrowserType == BrowserType.Edge && !matchFound)
    {
      var edgeTitleRegex = new System.Text.RegularExpressions.Regex(@"(?<=\- ).*");
      foreach (var titleWithMore in mBrowserTitlesAppendText)
      {
        var titleAppend = edgeTitleRegex.Match(titleWithMore).ToString();
        if (browserWindowTitle.Contains(titleAppend))
        {
          strippedWindowTitle = "";
          matchFound = true;
        }
        if (matchFound)
        {
          break;
        }
      }
    }
    return strippedWindowTitle;
  }

  private string? SafeRectangleDescription(Rectangle rectangle)
  {
    // Rectangle.ToString braces are replaced with square brackets in the trace text.
    return rectangle.ToString().Replace("{", "[").Replace("}", "]");
  }
  #endregion
  #nullable restore

}
