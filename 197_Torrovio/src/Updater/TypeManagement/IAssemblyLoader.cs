using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;

namespace Torrovio.Updater.TypeManagement
{
    /// <summary>
    /// The AssemblyLoader Interface
    /// </summary>
    internal interface IAssemblyLoader : IDisposable
    {
        /// <summary>
        /// Subscribes to an application domain event
        /// </summary>
        /// <param name="assemblyResolve">Callback that resolves weak references for product assemblies</param>
        /// <param name="assemblyLoaded">Called when product assemblies are loaded</param>
        void SubscribeToDomainEvents(Func<string, Assembly> assemblyResolve, Action<Assembly> assemblyLoaded);

        /// <summary>
        /// Loads .NET assembly. For product assemblies it uses the product loader to resolve strong name reference, for third-party assemblies it uses the normal assembly loading.
        /// </summary>
        /// <param name="assemblyName"></param>
        /// <returns></returns>
        Assembly Load(string assemblyName);

        /// <summary>
        /// Loads .NET assembly from the specified path. For product assemblies it uses the product loader to resolve strong name reference, for third-party assemblies it uses the normal assembly loading.
        /// </summary>
        /// <param name="assemblyFileName"></param>
        /// <returns></returns>
        Assembly LoadFrom(string assemblyFileName);

        /// <summary>
        /// Indicates whether assembly is a product assembly.
        /// </summary>
        /// <param name="assemblyFileName"></param>
        /// <returns>true for product assemblies, else false.</returns>
        bool IsQualifiedProductAssembly(string assemblyFileName);

        /// <summary>
        /// Indicates whether assembly is a product assembly.
        /// </summary>
        /// <param name="assemblyName"></param>
        /// <returns>true for product assemblies, else false.</returns>
        bool IsQualifiedProductAssembly(AssemblyName assemblyName);

        /// <summary>
        /// Indicates whether assembly was compiled by a 3rd party.
        /// </summary>
        /// <param name="assemblyName"></param>
        /// <returns>true for third-party assemblies, else false.</returns>
        bool IsThirdPartyAssembly(AssemblyName assemblyName);

        /// <summary>
        /// Returns .NET assembly references.
        /// </summary>
        /// <param name="assemblyFileName"></param>
        /// <param name="tfm">Target .NET framework</param>
        /// <returns>All the .NET assembly references</returns>
        string[] GetAssemblyReferences(string assemblyFileName, string tfm);

        /// <summary>
        /// Returns the public key token of the executing assembly.
        /// </summary>
        /// <returns>Public key token of the executing assembly</returns>
        byte[] GetExecutingAssemblyPublicKeyToken();

        /// <summary>
        /// Returns the public key or public key token of the assembly.
        /// </summary>
        /// <param name="assembly"></param>
        /// <returns>The public key token, or public key when not available</returns>
        byte[] GetPublicKeyToken(Assembly assembly);
    }
}
