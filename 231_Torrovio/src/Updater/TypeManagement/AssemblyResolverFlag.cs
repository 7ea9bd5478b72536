/*
 * Combinable resolver option bits; for example, AssemblyResolution | PrioritizeSubfolders equals
 * 5.
 */
using System;

namespace Torrovio.Updater.TypeManagement
{
    [Flags]
    internal enum AssemblyResolverFlag
    {
        None = 0,
        AssemblyResolution = 1 << 0,
        UseLog4net = 1 << 1,
        PrioritizeSubfolders = 1 << 2,
    }
}
