using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

using RaltaRix.Interop.External.Windows;

namespace RaltaRix.Adapters.Windows
{
    /// <summary>
    /// Helpers over the window functions of user32.dll.
    /// </summary>
    public static class WindowHelper
    {
        /// <summary>The scale factor unit: 10000 stands for 100 %.</summary>
        private const int SCALE_UNIT = 10000;
        private const int DEFAULT_DPI = 96;
        private const int MAX_CLASS_NAME = 256;

        [DllImport("user32.dll")]
        private static extern bool IsZoomed(IntPtr hWnd);

        /// <summary>
        /// The screen's scaling (horizontal in X, vertical in Y) in units of 1/10000:
        /// 10000 for 100 %, 15000 for 150 %.
        /// </summary>
        public static Point CombinedScaleFactor
        {
            get
            {
                using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
                {
                    return new Point((int)Math.Round(graphics.DpiX * SCALE_UNIT / DEFAULT_DPI),
                                     (int)Math.Round(graphics.DpiY * SCALE_UNIT / DEFAULT_DPI));
                }
            }
        }

        /// <summary>
        /// The window's handle as text, e.g. HWND:001DF402.
        /// </summary>
        public static string HwndToString(IntPtr hwnd)
        {
            return string.Format("HWND:{0:X8}", hwnd.ToInt64());
        }

        /// <summary>
        /// The process id as text, e.g. PID:4711.
        /// </summary>
        public static string PidToString(int pid)
        {
            return string.Format("PID:{0}", pid);
        }

        public static int GetProcessIdByHandle(IntPtr hwnd)
        {
            int processId = 0;
            User.GetWindowThreadProcessId(hwnd, ref processId);
            return processId;
        }

        /// <summary>
        /// The window's rectangle in screen coordinates.
        /// </summary>
        public static Rectangle GetScreenRectangle(IntPtr hwnd)
        {
            var rect = new RECT();
            if (!User.GetWindowRect(hwnd, ref rect))
                return Rectangle.Empty;
            return Rectangle.FromLTRB(rect.Left, rect.Top, rect.Right, rect.Bottom);
        }

        public static bool IsMinimized(IntPtr hwnd)
        {
            return User.IsIconic(hwnd);
        }

        public static bool IsMaximized(IntPtr hwnd)
        {
            return IsZoomed(hwnd);
        }

        public static string GetWindowText(IntPtr hwnd, int maxLength)
        {
            var text = new StringBuilder(maxLength + 1);
            User.GetWindowText(hwnd, text, text.Capacity);
            return text.ToString();
        }

        public static string GetWindowClassName(IntPtr hwnd)
        {
            var className = new StringBuilder(MAX_CLASS_NAME);
            User.GetClassName(hwnd, className, className.Capacity);
            return className.ToString();
        }

        /// <summary>
        /// The top-level window that holds the window (the window itself when it has no parent).
        /// </summary>
        public static IntPtr GetTopParentForm(IntPtr hwnd)
        {
            IntPtr top = hwnd;
            for (IntPtr parent = User.GetParent(hwnd); parent != IntPtr.Zero; parent = User.GetParent(parent))
                top = parent;
            return top;
        }

        /// <summary>
        /// Divides the rectangle by the screen's scale factor (see <see cref="CombinedScaleFactor"/>);
        /// without the combined factor the rectangle stays as it is.
        /// </summary>
        public static void ReduceByScalingFactor(ref Rectangle rectangle, bool useCombinedScaleFactor)
        {
            if (!useCombinedScaleFactor)
                return;
            Point factor = CombinedScaleFactor;
            rectangle = Rectangle.FromLTRB(
                rectangle.Left * SCALE_UNIT / factor.X,
                rectangle.Top * SCALE_UNIT / factor.Y,
                rectangle.Right * SCALE_UNIT / factor.X,
                rectangle.Bottom * SCALE_UNIT / factor.Y);
        }

        /// <summary>
        /// Divides the point by the screen's scale factor, as the rectangle overload does.
        /// </summary>
        public static void ReduceByScalingFactor(ref Point point, bool useCombinedScaleFactor)
        {
            if (!useCombinedScaleFactor)
                return;
            Point factor = CombinedScaleFactor;
            point = new Point(point.X * SCALE_UNIT / factor.X, point.Y * SCALE_UNIT / factor.Y);
        }

        /// <summary>
        /// Waits until the process shows a visible top-level window and gives its title and class.
        /// </summary>
        /// <exception cref="InvalidOperationException">The process exited first.</exception>
        /// <exception cref="TimeoutException">No such window within the timeout.</exception>
        public static void WaitForToplevelVisible(Process process, out string windowTitle, out string windowClass, int timeoutMs, int pollIntervalMs)
        {
            if (process == null)
                throw new ArgumentNullException(nameof(process));
            var watch = Stopwatch.StartNew();
            while (true)
            {
                process.Refresh();
                if (process.HasExited)
                    throw new InvalidOperationException(string.Format("Process {0} exited before it showed a window.", PidToString(process.Id)));
                IntPtr hwnd = process.MainWindowHandle;
                if (hwnd != IntPtr.Zero && User.IsWindowVisible(hwnd))
                {
                    windowTitle = GetWindowText(hwnd, 512);
                    windowClass = GetWindowClassName(hwnd);
                    return;
                }
                if (watch.ElapsedMilliseconds >= timeoutMs)
                    throw new TimeoutException(string.Format("No visible window of process {0} within {1} ms.", PidToString(process.Id), timeoutMs));
                Thread.Sleep(pollIntervalMs);
            }
        }

        private const int GWL_STYLE = -16;
        private const int GWL_EXSTYLE = -20;
        private const int WS_POPUP = unchecked((int)0x80000000);
        private const int WS_VISIBLE = 0x10000000;
        private const int WS_EX_TOPMOST = 0x00000008;
        private const int WS_EX_TOOLWINDOW = 0x00000080;
        private const int GW_HWNDPREV = 3;
        private const int GW_OWNER = 4;
        private const int WM_CLOSE = 0x0010;
        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_CLOSE = 0xF060;
        private const int SMTO_ABORTIFHUNG = 0x0002;
        /// <summary>How long (ms) a forced close request may wait for the window to take WM_CLOSE.</summary>
        private const int CLOSE_REQUEST_TIMEOUT = 5000;
        private const string MenuClassName = "#32768";

        /// <summary>The window styles (GWL_STYLE).</summary>
        public static int GetStyle(IntPtr hwnd)
        {
            return User.GetWindowLong(hwnd, GWL_STYLE);
        }

        /// <summary>The extended window styles (GWL_EXSTYLE).</summary>
        public static int GetExtendedStyle(IntPtr hwnd)
        {
            return User.GetWindowLong(hwnd, GWL_EXSTYLE);
        }

        public static bool IsVisible(IntPtr hwnd)
        {
            return User.IsWindowVisible(hwnd);
        }

        /// <summary>
        /// The place of the window in the z-order among its siblings: 0 for the topmost, growing downwards.
        /// </summary>
        public static int GetZOrder(IntPtr hwnd)
        {
            int z = 0;
            for (IntPtr above = GetWindow(hwnd, GW_HWNDPREV); above != IntPtr.Zero; above = GetWindow(above, GW_HWNDPREV))
                z++;

            return z;
        }

        public static bool IsPopUp(IntPtr hwnd)
        {
            return (GetStyle(hwnd) & WS_POPUP) != 0;
        }

        /// <summary>True when the window's own style carries WS_VISIBLE (whatever its parents' visibility).</summary>
        public static bool VisibleStyle(IntPtr hwnd)
        {
            return (GetStyle(hwnd) & WS_VISIBLE) != 0;
        }

        /// <summary>True for the window of a popup menu (class #32768).</summary>
        public static bool IsSysMenu(IntPtr hwnd)
        {
            return GetWindowClassName(hwnd) == MenuClassName;
        }

        /// <summary>True for the drop down list of a combo box, native or of a browser.</summary>
        public static bool IsDropdown(IntPtr hwnd)
        {
            string className = GetWindowClassName(hwnd);
            return className == "ComboLBox" || className == "Internet Explorer_TridentLstBox";
        }

        public static bool IsTopMost(IntPtr hwnd)
        {
            return (GetExtendedStyle(hwnd) & WS_EX_TOPMOST) != 0;
        }

        public static bool IsToolWindow(IntPtr hwnd)
        {
            return (GetExtendedStyle(hwnd) & WS_EX_TOOLWINDOW) != 0;
        }

        public static IntPtr GetParent(IntPtr hwnd)
        {
            return User.GetParent(hwnd);
        }

        /// <summary>The owner of a top level window, IntPtr.Zero if it has none.</summary>
        public static IntPtr GetOwner(IntPtr hwnd)
        {
            return GetWindow(hwnd, GW_OWNER);
        }

        public static bool GetEnabled(IntPtr hwnd)
        {
            return IsWindowEnabled(hwnd);
        }

        /// <summary>Brings the window to the foreground, restoring it first if it is minimized.</summary>
        public static bool SetForegroundWindow(IntPtr hwnd)
        {
            if (IsMinimized(hwnd))
                User.OpenIcon(hwnd);

            return User.SetForegroundWindow(hwnd);
        }

        /// <summary>
        /// Closes the window and waits up to timeoutSeconds for it to go: forced, WM_CLOSE is sent; otherwise the
        /// close of the system menu is posted, as the user would choose it. Returns whether the window is gone.
        /// </summary>
        public static bool CloseWindowSync(IntPtr hwnd, bool forceClose, int timeoutSeconds)
        {
            int timeout = timeoutSeconds * 1000;
            if (forceClose)
                SendMessageTimeout(hwnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero, SMTO_ABORTIFHUNG, timeout, out IntPtr result);
            else
                User.PostMessage(hwnd, WM_SYSCOMMAND, new IntPtr(SC_CLOSE), IntPtr.Zero);

            Stopwatch watch = Stopwatch.StartNew();
            while (User.IsWindow(hwnd) && watch.ElapsedMilliseconds < timeout)
                Thread.Sleep(50);

            return !User.IsWindow(hwnd);
        }

        /// <summary>
        /// Asks a top-level window of the adapter's application to close and does not wait for it: forced, WM_CLOSE
        /// is sent (given up if the window hangs); otherwise the close of the system menu is posted, as the user would
        /// choose it. Returns whether the request reached the window; the caller checks whether it went.
        /// </summary>
        public static bool AdvancedCloseWindow(IntPtr hwnd, bool forceClose, RaltaRix.Adapters.IAdapter adapter)
        {
            if (!User.IsWindow(hwnd))
                return false;

            bool sent = forceClose
                ? SendMessageTimeout(hwnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero, SMTO_ABORTIFHUNG, CLOSE_REQUEST_TIMEOUT, out IntPtr result) != IntPtr.Zero
                : User.PostMessage(hwnd, WM_SYSCOMMAND, new IntPtr(SC_CLOSE), IntPtr.Zero);
            if (!sent)
                RaltaRix.Diagnostics.Diagnostic.TraceWarning(RaltaRix.Diagnostics.TraceCategory.ADAPTERS, adapter,
                    string.Format("WindowHelper.AdvancedCloseWindow - the close request did not reach window {0:X8}", hwnd.ToInt64()));
            return sent;
        }

        /// <summary>
        /// The window at the point (screen coordinates).
        /// </summary>
        public static IntPtr WindowFromPoint(Point point)
        {
            return RaltaRix.Utils.UserEx.WindowFromPoint(new POINT { x = point.X, y = point.Y });
        }

        /// <summary>
        /// The parent of the window (not its owner); IntPtr.Zero for a top-level window.
        /// </summary>
        public static IntPtr GetAncestorParent(IntPtr hwnd)
        {
            return GetAncestor(hwnd, GA_PARENT);
        }

        /// <summary>
        /// The root owner of the window: its top-level window, followed up the chain of owners.
        /// </summary>
        public static IntPtr GetOwningAncestor(IntPtr hwnd)
        {
            return GetAncestor(hwnd, GA_ROOTOWNER);
        }

        /// <summary>
        /// Whether the window belongs to one of the processes the adapter hooks; with useOwningAncestor, the
        /// window's root owner is looked at instead (a dialog owned by a window of the adapter's process).
        /// </summary>
        public static bool WindowIsInAdapterProcess(IntPtr hwnd, IWindowsAdapter adapter, bool useOwningAncestor)
        {
            if (hwnd == IntPtr.Zero || adapter == null)
                return false;

            IntPtr window = useOwningAncestor ? GetOwningAncestor(hwnd) : hwnd;
            int processId = GetProcessIdByHandle(window);
            return processId != 0 && adapter.ContainsProcess(processId);
        }

        /// <summary>
        /// The executable, command line and id of the process the window belongs to; false when the
        /// window has no process or the process is not found.
        /// </summary>
        public static bool GetExeAndCmdLine(IntPtr hwnd, out string exePath, out string commandLine, out int processId)
        {
            exePath = null;
            commandLine = null;
            processId = GetProcessIdByHandle(hwnd);
            if (processId == 0)
                return false;

            try
            {
                using (var searcher = new System.Management.ManagementObjectSearcher($"SELECT ExecutablePath, CommandLine FROM Win32_Process WHERE ProcessId = {processId}"))
                using (System.Management.ManagementObjectCollection results = searcher.Get())
                {
                    foreach (System.Management.ManagementBaseObject process in results)
                    {
                        exePath = process["ExecutablePath"] as string;
                        commandLine = process["CommandLine"] as string;
                    }
                }
            }
            catch (System.Management.ManagementException)
            {
                return false;
            }
            return exePath != null;
        }

        private const uint GA_PARENT = 1;
        private const uint GA_ROOTOWNER = 3;

        [DllImport("user32.dll")]
        private static extern IntPtr GetAncestor(IntPtr hWnd, uint gaFlags);

        [DllImport("user32.dll")]
        private static extern IntPtr GetWindow(IntPtr hWnd, int uCmd);

        [DllImport("user32.dll")]
        private static extern bool IsWindowEnabled(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "SendMessageTimeoutW")]
        private static extern IntPtr SendMessageTimeout(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, int flags, int timeout, out IntPtr result);
    }
}
