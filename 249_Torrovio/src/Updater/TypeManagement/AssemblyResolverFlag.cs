using System;
namespace Torrovio.Updater.TypeManagement
{
    /// <summary>
    /// Bit flags meant to be combined, e.g. AssemblyResolution | UseLog4net is 0x3. A new member
    /// needs the next free bit, 0x8.
    /// </summary>
    [Flags]
    internal enum AssemblyResolverFlag
    {
        None = 0,
        /// <summary>
        /// Enable the resolution of the <see cref="AppDomain.AssemblyResolve"/> event.
        /// </summary>
        AssemblyResolution = 0x1,
        /// <summary>
        /// Enable loading assembly references with log4net assemblies.
        /// </summary>
        UseLog4net = 0x2,
        /// <summary>
        /// Enable resolving assemblies from subfolders, when matching with signed assemblies in the parent folder.
        /// </summary>
        PrioritizeSubfolders = 0x4
    }
}
