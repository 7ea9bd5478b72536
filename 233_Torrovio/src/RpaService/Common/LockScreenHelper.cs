using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Torrovio.RpaService.Common
{
    /// <summary>
    /// Tells whether a Windows session is locked, and brings up its logon screen.
    /// </summary>
    public static class LockScreenHelper
    {
        /// <summary>
        /// True if the session (the active console session when none is given) is locked.
        /// </summary>
        public static bool IsScreenLocked(int? sessionId = null)
        {
            int id = sessionId ?? InteropHelper.Kernel32.WTSGetActiveConsoleSessionId();

            if (!InteropHelper.Wtsapi32.WTSQuerySessionInformation(InteropHelper.Wtsapi32.WTS_CURRENT_SERVER_HANDLE, id,
                InteropHelper.Wtsapi32.WTS_INFO_CLASS.WTSSessionInfoEx, out IntPtr buffer, out int _))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            try
            {
                var info = (InteropHelper.Wtsapi32.WTSINFOEX_LEVEL1_HEADER)Marshal.PtrToStructure(buffer, typeof(InteropHelper.Wtsapi32.WTSINFOEX_LEVEL1_HEADER));
                return info.SessionFlags == InteropHelper.Wtsapi32.WTS_SESSIONSTATE_LOCK;
            }
            finally
            {
                InteropHelper.Wtsapi32.WTSFreeMemory(buffer);
            }
        }

        /// <summary>
        /// Sends the secure attention sequence, so that the locked session shows its logon screen.
        /// </summary>
        /// <param name="asUser">False when called from a service.</param>
        public static void UnlockScreen(bool asUser)
        {
            InteropHelper.Sas.SendSAS(asUser);
        }
    }
}
