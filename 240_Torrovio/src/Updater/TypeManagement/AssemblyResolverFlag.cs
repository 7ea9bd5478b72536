/*
 * Combinable option bits: members are 1, 2 and 4, and None is 0.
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
        PrioritizeSubfolders = 1 << 2
    }
}
