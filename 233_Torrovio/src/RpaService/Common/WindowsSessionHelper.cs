using Microsoft.Win32;

namespace Torrovio.RpaService.Common
{
    /// <summary>
    /// Windows session settings of this machine.
    /// </summary>
    public static class WindowsSessionHelper
    {
        private const string TERMINAL_SERVER_KEY = @"SYSTEM\CurrentControlSet\Control\Terminal Server";
        private const string DENY_TS_CONNECTIONS = "fDenyTSConnections";

        /// <summary>
        /// True if Remote Desktop connections to this machine are allowed.
        /// </summary>
        public static bool IsRemoteDesktopServiceEnabled()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(TERMINAL_SERVER_KEY))
            {
                return key?.GetValue(DENY_TS_CONNECTIONS) is int deny && deny == 0;
            }
        }
    }
}
