/*
 * Bit flags for assembly resolver options; each value is a distinct power of two, so they combine
 * with |.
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
        PrioritizeSubfolders = 4
    }
}
