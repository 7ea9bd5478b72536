/*
 * Wraps user32 window functions to walk windows, map a window to its thread and process, and
 * detect windows that stop handling messages. IsWindowUnresponsive probes a window with a message
 * and a timeout, while IsWindowHung and CheckSpecialWindows rely on the system's hung-window test.
 * CheckSpecialWindows walks a parent's child windows, logs each one and reports hung Internet
 * Explorer_Server windows.
 */
using Torrovio.Diagnostics.Common.Startup.Services;
using Torrovio.Core.Shared;
using Torrovio.Shared;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Text;

namespace Torrovio.Diagnostics.Common.Services
{
    [Registration(RegistrationType.Singleton, typeof(IUserWindowService))]
    [ExcludeFromCodeCoverage]
    public class UserWindowService : IUserWindowService
    {
        private const string CLASS_NAME = "UserWindowService";
        private readonly IFileLoggerService mFileLoggerService;

        [DllImport(@"user32.dll", SetLastError = true)]
        private static extern IntPtr SendMessageTimeout(
           [In] IntPtr hWnd,
           [In] UInt32 msg,
           [In] UIntPtr wParam,
           [In] IntPtr lParam,
           [In] SendMessageTimeoutFlags fuFlags,
           [In] UInt32 uTimeout,
           out UIntPtr lpdwResult);

        [DllImport(@"user32.dll", SetLastError = true)]
        private static extern IntPtr GetTopWindow([In] IntPtr hWnd);

        [DllImport(@"user32.dll", SetLastError = true)]
        private static extern IntPtr GetWindow([In] IntPtr hWnd, [In] int wCmd);

        [DllImport(@"user32.dll", SetLastError = true)]
        private static extern bool IsHungAppWindow([In] IntPtr hWnd);

        [DllImport(@"user32.dll", SetLastError = true)]
        private static extern int GetClassName(
                [In] IntPtr hWnd,
                [Out] StringBuilder lpClassName,
                [In] int nMaxCount);

        [DllImport(@"user32.dll")]
        private static extern UInt32 GetWindowThreadProcessId(
                [In] IntPtr hWnd,
                out int lpdwProcessId);

        [Flags]
        private enum SendMessageTimeoutFlags : uint
        {
            SMTO_NORMAL = 0x0,
            SMTO_BLOCK = 0x1,
            SMTO_ABORTIFHUNG = 0x2,
            SMTO_NOTIMEOUTIFNOTHUNG = 0x8
        }

        /// <summary>
        /// Values are passed unchanged to GetWindow as its command, so they must keep these
        /// numbers; CheckSpecialWindows uses the values of Child and Next directly.
        /// </summary>
        public enum WindowRelation
        {
            First = 0,
            Last = 1,
            Next = 2,
            Prev = 3,
            Owner = 4,
            Child = 5,
            EnablePopup = 6
        }

        public UserWindowService(IFileLoggerService fileLoggerService)
        {
            mFileLoggerService = fileLoggerService;
        }

        public bool IsWindowUnresponsive(IntPtr hWnd)
        {
            // SMTO_BLOCK makes the calling thread wait up to 3000 ms for the window's thread to
            // handle the message. A zero result means the send timed out or failed, and either
            // case counts as unresponsive.
            var ret = SendMessageTimeout(hWnd, 0, UIntPtr.Zero, IntPtr.Zero, SendMessageTimeoutFlags.SMTO_BLOCK, 3000, out UIntPtr _);
            return ret == IntPtr.Zero;
        }

        /// <summary>
        /// Only the direct children of hWndParent are visited: the first child, then each next
        /// sibling until GetWindow returns zero. Windows without a resolvable process are skipped,
        /// and the walk continues.
        /// </summary>
        public void CheckSpecialWindows(IntPtr hWndParent)
        {
            var hWnd = GetWindow(hWndParent, 5);
            while (hWnd != IntPtr.Zero)
            {
                var process = GetProcessByHwnd(hWnd, out uint tid);
                if (process == null)
                {
                    hWnd = GetWindow(hWnd, 2);
                    continue;
                }

                var className = GetWindowClassName(hWnd);
                mFileLoggerService.Debug($@"{nameof(CheckSpecialWindows)}: [{className}], hWnd:{hWnd.ToInt64():X8} pid:{process.Id} threadId:{tid:X8}");
                // Only this class is tested for hanging; every other child is only logged at debug
                // level.
                if (className == @"Internet Explorer_Server")
                {
                    if (IsHungAppWindow(hWnd))
                    {
                        mFileLoggerService.Info($@"{nameof(CheckSpecialWindows)}: Found hung {className} window, hWnd:{hWnd.ToInt64():X8} pid:{process.Id} threadId:{tid:X8}");
                    }
                }

                hWnd = GetWindow(hWnd, 2);
            }
        }

        public IntPtr GetUserWindowTop(IntPtr hWnd)
        {
            return GetTopWindow(hWnd);
        }

        public IntPtr GetUserWindow(IntPtr hWnd, WindowRelation windowRelation)
        {
            return GetWindow(hWnd, (int)windowRelation);
        }

        public bool IsWindowHung(IntPtr hWnd)
        {
            return IsHungAppWindow(hWnd);
        }

        /// <summary>
        /// Returns the thread that created the window and passes the owning process id out through
        /// pid.
        /// </summary>
        public uint GetUserWindowThreadProcessId(IntPtr hWnd, out int pid)
        {
            var tid = GetWindowThreadProcessId(hWnd, out int pidInternal);
            pid = pidInternal;
            return tid;
        }

        /// <summary>
        /// threadId is always set. Null is returned, after a warning, when the window yields
        /// process id zero.
        /// </summary>
        public System.Diagnostics.Process GetProcessByHwnd(IntPtr hWnd, out uint threadId)
        {
            var procName = nameof(UserWindowService) + @"." + nameof(GetProcessByHwnd);

            threadId = GetUserWindowThreadProcessId(hWnd, out int pid);
            var process = System.Diagnostics.Process.GetProcessById(pid);
            if (pid == 0)
            {
                mFileLoggerService.Warn($@"{procName}: Failed to get process id for hWnd:{hWnd.ToInt32():X8}");
                return null;
            }

            return process;
        }

        private string GetWindowClassName(IntPtr hWnd)
        {
            // Class names longer than the 256-character buffer are cut short, and the call's
            // return value is ignored.
            var className = new StringBuilder(256);
            _ = GetClassName(hWnd, className, 256);
            return className.ToString();
        }
    }
}
