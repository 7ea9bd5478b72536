/*
 * Contract that reports the operating system's name and build, the bitness of the OS and process,
 * and memory figures as ulong values.
 */
namespace Torrovio.Shared
{
    public interface ISystemInformation
    {
        string GetOSName();
        string GetOSBuild();

        bool Is64BitOS();
        bool Is64BitProcess();
        bool Is32BitProcess();
        ProcessBitness ProcessBitness();

        ulong GetAvailablePhysicalMemory();
        ulong GetTotalPhysicalMemory();

        ulong GetAvailableVirtualMemory();
        ulong GetTotalVirtualMemory();
    }

    /// <summary>
    /// Each member's value equals its bit width, so casting to int gives 32 or 64 directly.
    /// </summary>
    public enum ProcessBitness
    {
        Bitness32 = 32,
        Bitness64 = 64
    }
}
