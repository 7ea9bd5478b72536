using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Torrovio.RpaService.Common
{
    /// <summary>
    /// Windows API declarations used by the RPA service, its scheduler and tools (logon and tokens,
    /// processes, named events, terminal-services sessions, the secure attention sequence, windows).
    /// </summary>
    public static class InteropHelper
    {
        public static class Advapi32
        {
            public const int LOGON32_LOGON_INTERACTIVE = 2;
            public const int LOGON32_PROVIDER_DEFAULT = 0;

            public const uint TOKEN_DUPLICATE = 0x0002;
            public const uint TOKEN_QUERY = 0x0008;
            public const uint MAXIMUM_ALLOWED = 0x02000000;

            public const uint CREATE_UNICODE_ENVIRONMENT = 0x00000400;

            public enum SECURITY_IMPERSONATION_LEVEL
            {
                SecurityAnonymous,
                SecurityIdentification,
                SecurityImpersonation,
                SecurityDelegation
            }

            public enum TOKEN_TYPE
            {
                TokenPrimary = 1,
                TokenImpersonation
            }

            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            public struct STARTUPINFO
            {
                public int cb;
                public string lpReserved;
                public string lpDesktop;
                public string lpTitle;
                public int dwX;
                public int dwY;
                public int dwXSize;
                public int dwYSize;
                public int dwXCountChars;
                public int dwYCountChars;
                public int dwFillAttribute;
                public int dwFlags;
                public short wShowWindow;
                public short cbReserved2;
                public IntPtr lpReserved2;
                public IntPtr hStdInput;
                public IntPtr hStdOutput;
                public IntPtr hStdError;
            }

            [StructLayout(LayoutKind.Sequential)]
            public struct PROCESS_INFORMATION
            {
                public IntPtr hProcess;
                public IntPtr hThread;
                public int dwProcessId;
                public int dwThreadId;
            }

            [DllImport("advapi32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool RevertToSelf();

            [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
            public static extern int LogonUser(string lpszUserName, string lpszDomain, string lpszPassword, int dwLogonType, int dwLogonProvider, ref IntPtr phToken);

            [DllImport("advapi32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool DuplicateToken(IntPtr existingTokenHandle, SECURITY_IMPERSONATION_LEVEL impersonationLevel, out IntPtr duplicateTokenHandle);

            [DllImport("advapi32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool OpenProcessToken(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle);

            [DllImport("advapi32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool DuplicateTokenEx(IntPtr existingToken, uint desiredAccess, IntPtr tokenAttributes, SECURITY_IMPERSONATION_LEVEL impersonationLevel, TOKEN_TYPE tokenType, out IntPtr newToken);

            [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool CreateProcessAsUser(IntPtr token, string applicationName, string commandLine, IntPtr processAttributes, IntPtr threadAttributes,
                bool inheritHandles, uint creationFlags, IntPtr environment, string currentDirectory, ref STARTUPINFO startupInfo, out PROCESS_INFORMATION processInformation);
        }

        public static class Userenv
        {
            [DllImport("userenv.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool CreateEnvironmentBlock(out IntPtr environment, IntPtr token, bool inherit);

            [DllImport("userenv.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool DestroyEnvironmentBlock(IntPtr environment);
        }

        public static class Kernel32
        {
            private const uint EVENT_MODIFY_STATE = 0x0002;
            private const uint SYNCHRONIZE = 0x00100000;

            [DllImport("kernel32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool CloseHandle(IntPtr handle);

            [DllImport("kernel32.dll")]
            public static extern int WTSGetActiveConsoleSessionId();

            [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
            private static extern IntPtr OpenEvent(uint desiredAccess, bool inheritHandle, string name);

            [DllImport("kernel32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            private static extern bool PulseEvent(IntPtr eventHandle);

            /// <summary>
            /// A named Windows event opened by another process.
            /// </summary>
            public class Win32Event : IDisposable
            {
                private IntPtr mHandle = IntPtr.Zero;

                public void Open(string name)
                {
                    mHandle = OpenEvent(EVENT_MODIFY_STATE | SYNCHRONIZE, false, name);
                    if (mHandle == IntPtr.Zero)
                    {
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    }
                }

                public void Pulse()
                {
                    if (!PulseEvent(mHandle))
                    {
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    }
                }

                public void Dispose()
                {
                    if (mHandle != IntPtr.Zero)
                    {
                        CloseHandle(mHandle);
                        mHandle = IntPtr.Zero;
                    }
                }
            }
        }

        public static class Wtsapi32
        {
            public static readonly IntPtr WTS_CURRENT_SERVER_HANDLE = IntPtr.Zero;

            public const int WTS_SESSIONSTATE_LOCK = 0;

            public enum WTS_INFO_CLASS
            {
                WTSUserName = 5,
                WTSDomainName = 7,
                WTSSessionInfoEx = 25
            }

            /// <summary>
            /// The start of WTSINFOEX with its level-1 data (aligned to 8 bytes after the level).
            /// </summary>
            [StructLayout(LayoutKind.Explicit)]
            public struct WTSINFOEX_LEVEL1_HEADER
            {
                [FieldOffset(0)] public int Level;
                [FieldOffset(8)] public int SessionId;
                [FieldOffset(12)] public int SessionState;
                [FieldOffset(16)] public int SessionFlags;
            }

            [DllImport("wtsapi32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool WTSLogoffSession(IntPtr hServer, int sessionId, [MarshalAs(UnmanagedType.Bool)] bool bWait);

            [DllImport("wtsapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool WTSQuerySessionInformation(IntPtr hServer, int sessionId, WTS_INFO_CLASS infoClass, out IntPtr buffer, out int bytesReturned);

            [DllImport("wtsapi32.dll")]
            public static extern void WTSFreeMemory(IntPtr memory);
        }

        public static class Sas
        {
            /// <summary>
            /// Sends the secure attention sequence (Ctrl+Alt+Del); a service passes false.
            /// </summary>
            [DllImport("sas.dll")]
            public static extern void SendSAS([MarshalAs(UnmanagedType.Bool)] bool asUser);
        }

        public static class User32
        {
            public const int WM_NCHITTEST = 0x0084;
            public const int HTCLIENT = 1;
            public const int HTCAPTION = 2;

            public enum ScrollBarConstants
            {
                SbHorz = 0
            }

            public enum SpecialWindowHandles
            {
                HWND_TOPMOST = -1
            }

            [Flags]
            public enum SetWindowPosFlags : uint
            {
                SWP_NOSIZE = 0x0001,
                SWP_NOMOVE = 0x0002
            }

            [DllImport("user32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool BringWindowToTop(IntPtr hWnd);

            [DllImport("user32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool SetForegroundWindow(IntPtr hWnd);

            [DllImport("user32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool ShowScrollBar(IntPtr hWnd, int wBar, [MarshalAs(UnmanagedType.Bool)] bool bShow);

            [DllImport("user32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, SetWindowPosFlags uFlags);
        }
    }
}
