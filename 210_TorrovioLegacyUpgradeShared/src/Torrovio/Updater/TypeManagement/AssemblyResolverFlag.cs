/*
 * These are bit flags that can be combined, for example AssemblyResolution | PrioritizeSubfolders
 * equals 5.
 */
using System;

namespace Torrovio.Updater.TypeManagement
{
    [Flags]
    internal enum AssemblyResolverFlag
    {
        None = 0,
        AssemblyResolution = 0x0001,
        UseLog4net = 0x0002,
        PrioritizeSubfolders = 0x0004
    }
}
