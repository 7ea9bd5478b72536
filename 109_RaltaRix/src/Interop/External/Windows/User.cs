using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace RaltaRix.Interop.External.Windows
{
    /// <summary>
    /// Functions of user32.dll.
    /// </summary>
    public static class User
    {
        private const string USER32 = "user32.dll";

        public const int WM_MOUSEMOVE = 0x0200;
        public const int WM_LBUTTONDOWN = 0x0201;
        public const int WM_LBUTTONUP = 0x0202;
        public const int WM_RBUTTONUP = 0x0205;
        public const int WM_MOUSEWHEEL = 0x020A;

        public const uint RDW_INVALIDATE = 0x0001;
        public const uint RDW_UPDATENOW = 0x0100;
        public const uint RDW_FRAME = 0x0400;

        /// <summary>The parent of message-only windows.</summary>
        public static readonly IntPtr HWND_MESSAGE = new IntPtr(-3);

        public delegate bool EnumWindowsProc(IntPtr hwnd, int lParam);

        [DllImport(USER32)]
        public static extern bool AttachThreadInput(int idAttach, int idAttachTo, int fAttach);

        [DllImport(USER32)]
        public static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, int lParam);

        [DllImport(USER32, CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport(USER32)]
        public static extern int GetActiveWindow();

        [DllImport(USER32, CharSet = CharSet.Unicode)]
        public static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport(USER32)]
        public static extern int GetClientRect(IntPtr hWnd, ref RECT lpRect);

        [DllImport(USER32)]
        public static extern bool GetCursorPos(out POINT lpPoint);

        [DllImport(USER32)]
        public static extern IntPtr GetDesktopWindow();

        [DllImport(USER32)]
        public static extern IntPtr GetForegroundWindow();

        [DllImport(USER32)]
        public static extern bool GetKeyboardState(byte[] lpKeyState);

        [DllImport(USER32)]
        public static extern IntPtr GetMenu(IntPtr hWnd);

        [DllImport(USER32)]
        public static extern IntPtr GetParent(IntPtr hWnd);

        [DllImport(USER32)]
        public static extern int GetSystemMetrics(SystemMetric nIndex);

        [DllImport(USER32)]
        public static extern IntPtr GetWindowDC(IntPtr hWnd);

        [DllImport(USER32)]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport(USER32)]
        public static extern bool GetWindowRect(IntPtr hWnd, ref RECT lpRect);

        [DllImport(USER32, CharSet = CharSet.Unicode)]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport(USER32, CharSet = CharSet.Unicode)]
        public static extern int GetWindowTextLength(IntPtr hWnd);

        [DllImport(USER32)]
        public static extern int GetWindowThreadProcessId(IntPtr hWnd, ref int lpdwProcessId);

        [DllImport(USER32)]
        public static extern bool InvertRect(IntPtr hDC, ref RECT lprc);

        [DllImport(USER32)]
        public static extern bool IsIconic(IntPtr hWnd);

        [DllImport(USER32)]
        public static extern bool IsWindow(IntPtr hWnd);

        [DllImport(USER32)]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport(USER32)]
        public static extern int MapVirtualKey(int uCode, int uMapType);

        [DllImport(USER32)]
        public static extern int MapWindowPoints(IntPtr hWndFrom, IntPtr hWndTo, ref System.Drawing.Point lpPoints, int cPoints);

        [DllImport(USER32)]
        public static extern bool MessageBeep(int uType);

        [DllImport(USER32, CharSet = CharSet.Unicode)]
        public static extern int MessageBox(IntPtr hWnd, string lpText, string lpCaption, int uType);

        [DllImport(USER32)]
        public static extern bool MoveWindow(IntPtr hWnd, int x, int y, int nWidth, int nHeight, bool bRepaint);

        [DllImport(USER32)]
        public static extern bool OpenIcon(IntPtr hWnd);

        [DllImport(USER32)]
        public static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport(USER32)]
        public static extern bool RedrawWindow(IntPtr hWnd, IntPtr lprcUpdate, IntPtr hrgnUpdate, uint flags);

        [DllImport(USER32)]
        public static extern bool RedrawWindow(IntPtr hWnd, ref RECT lprcUpdate, IntPtr hrgnUpdate, RedrawWindowFlags flags);

        [DllImport(USER32)]
        public static extern int RegisterHotKey(IntPtr hWnd, int id, int fsModifiers, int vk);

        [DllImport(USER32, CharSet = CharSet.Unicode)]
        public static extern int RegisterWindowMessage(string lpString);

        [DllImport(USER32)]
        public static extern bool ReleaseCapture();

        [DllImport(USER32)]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport(USER32)]
        public static extern int SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

        [DllImport(USER32)]
        public static extern int SendMessage(IntPtr hWnd, int msg, int wParam, IntPtr lParam);

        [DllImport(USER32)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport(USER32, CharSet = CharSet.Unicode)]
        public static extern int SendMessage(IntPtr hWnd, uint msg, int wParam, string lParam);

        [DllImport(USER32)]
        public static extern int SendMessage(IntPtr hWnd, WM msg, int wParam, IntPtr lParam);

        [DllImport(USER32)]
        public static extern IntPtr SendMessage(IntPtr hWnd, WM msg, IntPtr wParam, IntPtr lParam);

        [DllImport(USER32)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport(USER32, SetLastError = true)]
        public static extern nint SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport(USER32)]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport(USER32)]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport(USER32)]
        public static extern void SwitchToThisWindow(IntPtr hWnd, bool fAltTab);

        [DllImport(USER32)]
        public static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        /// <summary>
        /// The process that owns the window, or null when the window has none.
        /// </summary>
        public static Process GetWindowProcessesByHandle(IntPtr hWnd)
        {
            int processId = 0;
            GetWindowThreadProcessId(hWnd, ref processId);
            if (processId == 0)
                return null;
            try
            {
                return Process.GetProcessById(processId);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
