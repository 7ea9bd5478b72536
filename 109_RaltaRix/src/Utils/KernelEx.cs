using System;
using System.Runtime.InteropServices;
using RaltaRix.Interop.External.Windows;

namespace RaltaRix.Utils
{
    /// <summary>
    /// The file-mapping functions of kernel32.dll.
    /// </summary>
    public static class KernelEx
    {
        private const string KERNEL32 = "kernel32.dll";

        /// <summary>The file handle that makes a mapping backed by the paging file.</summary>
        public static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        public const uint PAGE_READWRITE = 0x04;

        [DllImport(KERNEL32, SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hObject);

        [DllImport(KERNEL32, SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr CreateFileMapping(IntPtr hFile, IntPtr lpAttributes, uint flProtect, int dwMaximumSizeHigh, uint dwMaximumSizeLow, string lpName);

        [DllImport(KERNEL32, SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr CreateFileMapping(IntPtr hFile, ref SECURITY_ATTRIBUTES lpAttributes, uint flProtect, int dwMaximumSizeHigh, uint dwMaximumSizeLow, string lpName);

        [DllImport(KERNEL32, SetLastError = true)]
        public static extern IntPtr MapViewOfFile(IntPtr hFileMappingObject, uint dwDesiredAccess, int dwFileOffsetHigh, int dwFileOffsetLow, UIntPtr dwNumberOfBytesToMap);

        [DllImport(KERNEL32, SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr OpenFileMapping(uint dwDesiredAccess, bool bInheritHandle, string lpName);

        [DllImport(KERNEL32, SetLastError = true)]
        public static extern bool UnmapViewOfFile(IntPtr lpBaseAddress);
    }
}
