/*
 * Declares queries about the host machine: program files location, drive details as DriveInfo or
 * through out values, OS name, build, details and bitness, physical and virtual memory as ulong,
 * last boot time, device name and local IP address.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Torrovio.Core.Shared.Services
{
    public interface ISystemInformationService
    {
        string GetProgramFilesLocation();
        DriveInfo GetDriveInformation(string drive);
        void GetDriveInformation(DriveInfo drive, out string driveName, out double driveTotalSpace, out double driveAvailableSpace);
        void GetDriveInformation(string drive, out string driveName, out double driveTotalSpace, out double driveAvailableSpace);

        /// <summary>
        /// Returns a whole machine summary in one call through out parameters, with drive, screen
        /// and IP details given as strings.
        /// </summary>
        void GetSystemInformation(out string machineName, out string osVersion, out string osType,
            out int processorCount, out double systemMemory, out string driveInfo, out string screenInfo,
            out string ipAddress);

        string LocalIpAddress();

        DateTime GetLastBootUpTime();

        ulong GetAvailablePhysicalMemory();

        ulong GetAvailableVirtualMemory();

        ulong GetTotalPhysicalMemory();

        ulong GetTotalVirtualMemory();

        bool Is64BitOS();

        string GetOSName();

        string GetOSBuild();

        IReadOnlyDictionary<string, string> GetOSDetails();

        string GetDeviceName();
    }
}
