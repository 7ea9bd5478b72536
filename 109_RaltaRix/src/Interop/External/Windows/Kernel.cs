using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Interop.External.Windows
{
    /// <summary>
    /// Functions of kernel32.dll.
    /// </summary>
    public static class Kernel
    {
        private const string KERNEL32 = "kernel32.dll";

        [DllImport(KERNEL32)]
        public static extern int GetCurrentProcessId();

        [DllImport(KERNEL32, CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int GetShortPathName(string lpszLongPath, System.Text.StringBuilder lpszShortPath, int cchBuffer);

        [DllImport(KERNEL32)]
        public static extern int GetCurrentThreadId();

        [DllImport(KERNEL32)]
        public static extern int GetLastError();

        [DllImport(KERNEL32)]
        public static extern uint GetThreadLocale();

        [DllImport(KERNEL32, SetLastError = true)]
        public static extern IntPtr OpenProcess(int dwDesiredAccess, int bInheritHandle, int dwProcessId);
    }

    /// <summary>
    /// Registry functions of advapi32.dll.
    /// </summary>
    public static class AdvApi
    {
        private const string ADVAPI32 = "advapi32.dll";

        [DllImport(ADVAPI32)]
        public static extern int RegCloseKey(UIntPtr hKey);

        [DllImport(ADVAPI32, CharSet = CharSet.Unicode)]
        public static extern int RegOpenKeyEx(UIntPtr hKey, string subKey, int ulOptions, int samDesired, ref UIntPtr hkResult);

        [DllImport(ADVAPI32, CharSet = CharSet.Unicode)]
        public static extern int RegQueryValueEx(UIntPtr hKey, string lpValueName, int lpReserved, out uint lpType, byte[] lpData, ref uint lpcbData);

        [DllImport(ADVAPI32, CharSet = CharSet.Ansi)]
        public static extern int RegQueryValueEx(UIntPtr hKey, string lpValueName, int lpReserved, out uint lpType, IntPtr lpData, ref uint lpcbData);
    }

    /// <summary>
    /// Constants of the registry and memory-section functions.
    /// </summary>
    public static class NativeMethods
    {
        public const int ERROR_SUCCESS = 0;

        public const int KEY_QUERY_VALUE = 0x0001;
        public const int KEY_WOW64_64KEY = 0x0100;
        public const int KEY_WOW64_32KEY = 0x0200;

        public const uint REG_SZ = 1;
        public const uint REG_EXPAND_SZ = 2;
        public const uint REG_BINARY = 3;
        public const uint REG_DWORD = 4;
        public const uint REG_LINK = 6;
        public const uint REG_MULTI_SZ = 7;
        public const uint REG_QWORD = 11;

        public const uint SECTION_ALL_ACCESS = 0x000F001F;

        [Flags]
        public enum PageProtection : uint
        {
            PAGE_NOACCESS = 0x01,
            PAGE_READONLY = 0x02,
            PAGE_READWRITE = 0x04,
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SECURITY_ATTRIBUTES
    {
        public int nLength;
        public IntPtr lpSecurityDescriptor;
        public int bInheritHandle;
    }
}
