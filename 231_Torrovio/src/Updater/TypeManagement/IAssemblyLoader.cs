using System;
using System.Reflection;

namespace Torrovio.Updater.TypeManagement
{
    /// <summary>
    /// Loads assemblies with a default assembly resolution strategy and resolve conflicts based on policy defined in the family manifests.
    /// </summary>
    /// <remarks>
    /// This interface is created to enable swappable default assembly resolution and uploading strategies(legacy vs. none legacy). By having this interface available product teams can call a common interface method to perform assembly loading with a specific strategy.
    /// </remarks>
    internal interface IAssemblyLoader : IDisposable
    {
        /// <summary>
        /// Subscribes to domain events for assembly resolution.
        /// </summary>
        /// <param name="assemblyResolve">A function to handle assembly resolution.</param>
        /// <param name="assemblyLoaded">An action to handle assembly loading.</param>
        void SubscribeToDomainEvents(Func<string, Assembly> assemblyResolve, Action<Assembly> assemblyLoaded);

        /// <summary>
        /// Loads an assembly with the specified name.
        /// </summary>
        /// <param name="assemblyName">The name of the assembly to load.</param>
        /// <returns>The loaded <see cref="Assembly"/>.</returns>
        Assembly Load(string assemblyName);

        /// <summary>
        /// Loads an assembly from a specified file path.
        /// </summary>
        /// <param name="assemblyFileName">The file path of the assembly to load.</param>
        /// <returns>The loaded <see cref="Assembly"/>.</returns>
        Assembly LoadFrom(string assemblyFileName);

        /// <summary>
        /// Determines if an assembly is a qualified product assembly.
        /// </summary>
        /// <param name="assemblyFileName">The file name of the assembly.</param>
        /// <returns>True if the assembly is a qualified product assembly, otherwise false.</returns>
        bool IsQualifiedProductAssembly(string assemblyFileName);

        /// <summary>
        /// Determines if an assembly name is a qualified product assembly.
        /// </summary>
        /// <param name="assemblyName">The name of the assembly to check.</param>
        /// <returns>True if the assembly name is a qualified product assembly, otherwise false.</returns>
        bool IsQualifiedProductAssembly(AssemblyName assemblyName);

        /// <summary>
        /// Determines if an assembly name is a third-party assembly.
        /// </summary>
        /// <param name="assemblyName">The name of the assembly to check.</param>
        /// <returns>True if the assembly is a third-party assembly, otherwise false.</returns>
        bool IsThirdPartyAssembly(AssemblyName assemblyName);

        /// <summary>
        /// Returns the names of assemblies referenced by the given assembly file, for the given
        /// tfm.
        /// </summary>
        string[] GetAssemblyReferences(string assemblyFileName, string tfm);
        /// <summary>
        /// Returns the public key token of the executing assembly. A strong-name public key token
        /// is 8 bytes, derived from the public key.
        /// </summary>
        byte[] GetExecutingAssemblyPublicKeyToken();
        /// <summary>
        /// Returns the public key token of the given loaded assembly.
        /// </summary>
        byte[] GetPublicKeyToken(Assembly assembly);
    }
}
