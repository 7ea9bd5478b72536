using System;

namespace Torrovio.Updater.TypeManagement;

/// <summary>
/// Represents configuration options used by the <see cref="IAssemblyLoader"/>.
/// </summary>
[Flags]
internal enum AssemblyResolverFlag
{
    /// <summary>
    /// No special assembly loading behavior options enabled.
    /// </summary>
    None = 0,

    /// <summary>
    /// Enables assembly resolution behavior.
    /// </summary>
    AssemblyResolution = 1 << 0,

    /// <summary>
    /// Enables the use of log4net.
    /// </summary>
    UseLog4net = 1 << 1,

    /// <summary>
    /// Indicates whether the <see cref="IAssemblyLoader"/> should prioritize assemblies located in product subfolders.
    /// </summary>
    PrioritizeSubfolders = 1 << 2
}
