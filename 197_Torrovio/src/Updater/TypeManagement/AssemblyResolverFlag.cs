/*
 * Bit flags: the values 1, 2 and 4 combine, so for example 5 sets AssemblyResolution and
 * PrioritizeSubfolders.
 */
using System;

namespace Torrovio.Updater.TypeManagement
{
    [Flags]
    internal enum AssemblyResolverFlag
    {
        None = 0,
        AssemblyResolution = 1,
        UseLog4net = 2,
        PrioritizeSubfolders = 4,
    }
}
