using System;
using System.Reflection;

namespace Torrovio.Updater.TypeManagement
{
    /// <summary>
    /// Defines the interface for loading assemblies with support for resolution and event subscriptions.
    /// </summary>
    internal interface IAssemblyLoader : IDisposable
    {
        /// <summary>
        /// Subscribes to assembly resolution and load events.
        /// </summary>
        /// <param name="assemblyResolve">The handler for resolving assemblies.</param>
        /// <param name="assemblyLoaded">The handler for loaded assemblies.</param>
        void SubscribeToDomainEvents(Func<string, Assembly> assemblyResolve, Action<Assembly> assemblyLoaded);
        
        /// <summary>
        /// Loads an assembly by name.
        /// </summary>
        /// <param name="assemblyName">The name of the assembly to load.</param>
        /// <returns>The loaded assembly.</returns>
        Assembly Load(string assemblyName);
        
        /// <summary>
        /// Loads an assembly from the specified file.
        /// </summary>
        /// <param name="assemblyFileName">The full path to the assembly file.</param>
        /// <returns>The loaded assembly.</returns>
        Assembly LoadFrom(string assemblyFileName);

        /// <summary>
        /// Determines whether the specified assembly file is a qualified product assembly.
        /// </summary>
        /// <param name="assemblyFileName">The full path to the assembly file.</param>
        /// <returns><c>true</c> if the file is a qualified product assembly; otherwise, <c>false</c>.</returns>
        bool IsQualifiedProductAssembly(string assemblyFileName);

        /// <summary>
        /// Determines whether the specified assembly name is a qualified product assembly.
        /// </summary>
        /// <param name="assemblyName">The assembly name to check.</param>
        /// <returns><c>true</c> if the assembly is a qualified product assembly; otherwise, <c>false</c>.</returns>
        bool IsQualifiedProductAssembly(AssemblyName assemblyName);
        
        /// <summary>
        /// Determines whether the specified assembly name is a third-party assembly.
        /// </summary>
        /// <param name="assemblyName">The assembly name to check.</param>
        /// <returns><c>true</c> if the assembly is a third-party assembly; otherwise, <c>false</c>.</returns>
        bool IsThirdPartyAssembly(AssemblyName assemblyName);
        
        /// <summary>
        /// Gets the assembly references for the specified assembly.
        /// The referenced assemblies that are being installed are placed at the beginning of the list.
        /// </summary>
        /// <param name="assemblyFileName">The full path to the assembly file.</param>
        /// <param name="tfm">The target framework moniker (e.g., "net8.0").</param>
        /// <returns>An array of assembly reference paths or manifest names.</returns>
        string[] GetAssemblyReferences(string assemblyFileName, string tfm);
        
        /// <summary>
        /// Gets the public key token for the executing assembly.
        /// </summary>
        /// <returns>The public key token.</returns>
        byte[] GetExecutingAssemblyPublicKeyToken();
        
        /// <summary>
        /// Gets the public key token for the specified assembly.
        /// </summary>
        /// <param name="assembly">The assembly to get the public key token for.</param>
        /// <returns>The public key token.</returns>
        byte[] GetPublicKeyToken(Assembly assembly);
    }
}
