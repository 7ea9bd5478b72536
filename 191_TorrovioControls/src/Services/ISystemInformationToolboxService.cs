/*
 * Declares one contract for reading host facts: free and total memory, drive space, operating
 * system name and build, boot time, program files location and local IP address. Drive queries
 * take either a drive name or a DriveInfo, and GetSystemInformation returns a whole summary
 * through out parameters.
 */
using System;
using System.IO;

namespace Torrovio.Controls.Services {

    public interface ISystemInformationToolboxService {
        ulong GetAvailablePhysicalMemory();
        ulong GetAvailableVirtualMemory();
        DriveInfo GetDriveInformation(string drive);
        void GetDriveInformation(DriveInfo drive, out string driveName, out double driveTotalSpace, out double driveAvailableSpace);
        void GetDriveInformation(string drive, out string driveName, out double driveTotalSpace, out double driveAvailableSpace);
        DateTime GetLastBootUpTime();
        string GetOSBuild();
        string GetOSName();
        string GetProgramFilesLocation();
        void GetSystemInformation(out string machineName, out string osVersion, out string osType, out int processorCount, out double systemMemory, out string driveInfo, out string screenInfo, out string ipAddress);
        ulong GetTotalPhysicalMemory();
        ulong GetTotalVirtualMemory();
        bool Is64BitOS();
        string LocalIpAddress();
    }
}
