using System;

namespace Torrovio.Updater.TypeManagement
{
    /// <summary>
    /// Assembly resolve configuration (AssemblyResolver and/or AppDomain).
    /// To support CSharpAssemblyLoadContext, its resolution is managed independently, and applied on top of this ruleset.
    /// </summary>
    [Flags]
    internal enum AssemblyResolverFlag
    {
        /// <summary>
        /// Do not reference product assemblies.
        /// </summary>
        None = 0,

        /// <summary>
        /// Enable resolution of referenced product assemblies.
        /// </summary>
        AssemblyResolution = 0x01,

        /// <summary>
        /// Use log4net to log errors and issues
        /// </summary>
        UseLog4net = 0x02,

        /// <summary>
        /// Prioritize sub folders.
        /// </summary>
        PrioritizeSubfolders = 0x04,
    }
}
