/*
 * Loads assemblies by name or by file and hooks domain resolve and load events through
 * caller-supplied delegates. It also classifies assemblies as product or third-party, reads their
 * references for a target framework, and reads public key tokens.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace Torrovio.Updater.TypeManagement
{
    /// <summary>
    /// The values are distinct powers of two, so they combine with bitwise OR; for example,
    /// AssemblyResolution | PrioritizeSubfolders is 5, and None is 0.
    /// </summary>
    [Flags]
    internal enum AssemblyResolverFlag
    {
        None = 0,
        AssemblyResolution = 1 << 0,
        UseLog4net = 1 << 1,
        PrioritizeSubfolders = 1 << 2
    }

    internal interface IAssemblyLoader : IDisposable
    {
        /// <summary>
        /// The resolve delegate maps a requested assembly name to an Assembly, and the loaded
        /// delegate receives an Assembly.
        /// </summary>
        void SubscribeToDomainEvents(
            Func<string, Assembly> assemblyResolve,
            Action<Assembly> assemblyLoaded);

        Assembly Load(string assemblyName);

        Assembly LoadFrom(string assemblyFileName);

        bool IsQualifiedProductAssembly(string assemblyFileName);

        bool IsQualifiedProductAssembly(AssemblyName assemblyName);

        bool IsThirdPartyAssembly(AssemblyName assemblyName);

        [SuppressMessage("Naming", "CA1716", Justification = "Parameter is a framework required.")]
        [SuppressMessage("Globalization", "CA1308", Justification = "Value needs to be in lowercase.")]
        string[] GetAssemblyReferences(string assemblyFileName, string tfm);

        byte[] GetExecutingAssemblyPublicKeyToken();

        byte[] GetPublicKeyToken(Assembly assembly);
    }
}
