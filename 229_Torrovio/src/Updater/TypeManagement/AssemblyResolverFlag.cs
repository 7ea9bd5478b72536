/*
 * Bit flags that combine; e.g. AssemblyResolution | PrioritizeSubfolders is 0b101, which is 5.
 */
using System;

namespace Torrovio.Updater.TypeManagement
{
    [Flags]
    internal enum AssemblyResolverFlag
    {
        None = 0,
        AssemblyResolution  = 0b001,
        UseLog4net          = 0b010,
        PrioritizeSubfolders= 0b100,
    }
}
