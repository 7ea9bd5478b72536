using System;
using System.Runtime.InteropServices;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Windows.Remoting
{
    /// <summary>
    /// Lets processes of another integrity level (the browser's messaging host, the brokers) send this process the
    /// messages the adapters receive from them: the broker messages WM_OS_MSG_RECEIVED .. WM_OS_ADAPTER_REQUEST
    /// and WM_COPYDATA. Written from its use by the universal web sharing service (ChangeWindowMessageFilters(MSGFLT_ALLOW)).
    /// </summary>
    public static class ProcessLevelIntegrity
    {
        public const uint MSGFLT_ADD = 1;
        public const uint MSGFLT_REMOVE = 2;

        /// <summary>Allows the messages (same value as MSGFLT_ADD).</summary>
        public const uint MSGFLT_ALLOW = MSGFLT_ADD;

        /// <summary>Blocks the messages again (same value as MSGFLT_REMOVE).</summary>
        public const uint MSGFLT_DISALLOW = MSGFLT_REMOVE;

        private const int WM_COPYDATA = 0x004A;
        private const int FirstBrokerMessage = 0x8001;   // WM_OS_MSG_RECEIVED
        private const int LastBrokerMessage = 0x800F;    // WM_OS_ADAPTER_REQUEST

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool ChangeWindowMessageFilter(uint message, uint flag);

        /// <summary>
        /// Adds (MSGFLT_ALLOW) or removes (MSGFLT_DISALLOW) the broker messages and WM_COPYDATA from the process'
        /// message filter; false if one of them could not be changed.
        /// </summary>
        public static bool ChangeWindowMessageFilters(uint flag)
        {
            bool changed = ChangeFilter(WM_COPYDATA, flag);
            for (int message = FirstBrokerMessage; message <= LastBrokerMessage; message++)
            {
                changed &= ChangeFilter(message, flag);
            }
            return changed;
        }

        private static bool ChangeFilter(int message, uint flag)
        {
            try
            {
                if (ChangeWindowMessageFilter((uint)message, flag))
                    return true;

                Diagnostic.TraceWarning(TraceCategory.ADAPTERS, $"ProcessLevelIntegrity: message filter of 0x{message:X} not changed, error {Marshal.GetLastWin32Error()}.");
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                Diagnostic.TraceWarning(TraceCategory.ADAPTERS, $"ProcessLevelIntegrity: no message filter on this system ({ex.GetType().Name}).");
            }
            return false;
        }
    }
}
