using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Torrovio.RaltaRix;

namespace Torrovio.Shared.System.Services
{
    /// <summary>
    /// The operating system and the memory of this machine, and the bitness of this process. The name and build come
    /// from the Windows version key (the product name; the build with its update revision), where there is none from
    /// the version the runtime reports. The memory figures are in bytes, as GlobalMemoryStatusEx gives them; the
    /// virtual ones are those of this process's address space.
    /// </summary>
    [Service(typeof(ISystemInformation), ServiceType.Singleton, SupportedContainers.All)]
    public class SystemInformation : ISystemInformation
    {
        private const string WINDOWS_VERSION_KEY = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        public string GetOSName()
        {
            return ReadVersionValue("ProductName") as string ?? Environment.OSVersion.VersionString;
        }

        public string GetOSBuild()
        {
            var build = ReadVersionValue("CurrentBuildNumber") as string;
            if (string.IsNullOrEmpty(build))
            {
                return Environment.OSVersion.Version.Build.ToString();
            }

            return ReadVersionValue("UBR") is int revision ? build + "." + revision : build;
        }

        public bool Is64BitOS()
        {
            return Environment.Is64BitOperatingSystem;
        }

        public bool Is64BitProcess()
        {
            return Environment.Is64BitProcess;
        }

        public bool Is32BitProcess()
        {
            return !Environment.Is64BitProcess;
        }

        public Torrovio.Shared.ProcessBitness ProcessBitness()
        {
            return Environment.Is64BitProcess ? Torrovio.Shared.ProcessBitness.Bitness64 : Torrovio.Shared.ProcessBitness.Bitness32;
        }

        public ulong GetAvailablePhysicalMemory()
        {
            return GetMemoryStatus().ullAvailPhys;
        }

        public ulong GetTotalPhysicalMemory()
        {
            return GetMemoryStatus().ullTotalPhys;
        }

        public ulong GetAvailableVirtualMemory()
        {
            return GetMemoryStatus().ullAvailVirtual;
        }

        public ulong GetTotalVirtualMemory()
        {
            return GetMemoryStatus().ullTotalVirtual;
        }

        private static object ReadVersionValue(string name)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(WINDOWS_VERSION_KEY))
            {
                return key?.GetValue(name);
            }
        }

        private static MEMORYSTATUSEX GetMemoryStatus()
        {
            var status = new MEMORYSTATUSEX { dwLength = (uint)Marshal.SizeOf(typeof(MEMORYSTATUSEX)) };
            if (!GlobalMemoryStatusEx(ref status))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            return status;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MEMORYSTATUSEX
        {
            public uint dwLength;
            public uint dwMemoryLoad;
            public ulong ullTotalPhys;
            public ulong ullAvailPhys;
            public ulong ullTotalPageFile;
            public ulong ullAvailPageFile;
            public ulong ullTotalVirtual;
            public ulong ullAvailVirtual;
            public ulong ullAvailExtendedVirtual;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GlobalMemoryStatusEx(ref MEMORYSTATUSEX buffer);
    }
}
