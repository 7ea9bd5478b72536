using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Torrovio.Updater.TypeManagement
{
    /// <summary>
    /// Wraps a way of loading assemblies. Used to be AppDomain, that's why there are things like
    /// ReferencesAppDomainCreated/CreateReferencesAppDomain below. This could do with a redesign.
    /// In any case on most platforms we will always succeed in creating what we used to know as the
    /// ReferencesAppDomain. This is because all our assemblies are built by Visual Studio as non-friendly
    /// assemblies except in those few cases where we're explicitly doing something naughty.
    /// </summary>
    internal interface IAssemblyLoader : IDisposable
    {
        /// <summary>Subscribes to domain events.</summary>
        void SubscribeToDomainEvents(Func<string, _Assembly> assemblyResolve, Action<_Assembly> assemblyLoaded, Action domainUnload);

        /// <summary>Gets a value indicating whether the reference hub has been created.</summary>
        bool ReferencesAppDomainCreated { get; }

        /// <summary>Creates the reference hub.</summary>
        /// <remarks>Only applies to AppDomain based implementations.</remarks>
        void CreateReferencesAppDomain();

        /// <summary>Loads the specified assembly name.</summary>
        /// <param name="assemblyName">product search location.</param>
        /// <returns>loaded object.</returns>
        _Assembly Load(string assemblyName);

        /// <summary>Loads the specified assembly file name.</summary>
        /// <param name="assemblyFileName">product search location.</param>
        /// <returns>loaded object.</returns>
        _Assembly LoadFrom(string assemblyFileName);

        /// <summary>Determines whether the file name is a qualified product assembly.</summary>
        /// <param name="assemblyFileName">product search location.</param>
        /// <returns><c>true</c> if assembly file name is a qualified product assembly; otherwise, <c>false</c>.</returns>
        bool IsQualifiedProductAssembly(string assemblyFileName);

        /// <summary>Determines whether the assembly name is a qualified product assembly name.</summary>
        /// <param name="assemblyName">product search location.</param>
        /// <returns><c>true</c> if assembly name is a qualified product assembly name; otherwise, <c>false</c>.</returns>
        bool IsQualifiedProductAssembly(AssemblyName assemblyName);

        /// <summary>Determines whether the assembly name is a third party assembly.</summary>
        /// <param name="assemblyName">product search location.</param>
        /// <returns><c>true</c> if third party; otherwise, <c>false</c>.</returns>
        bool IsThirdPartyAssembly(AssemblyName assemblyName);

        /// <summary>Gets the assembly references.</summary>
        /// <param name="assemblyFileName">product search location.</param>
        /// <param name="tfm">Target framework.</param>
        /// <returns>array of assembly references.</returns>
        string[] GetAssemblyReferences(string assemblyFileName, string tfm);

        /// <summary>Gets the executing assembly public key token.</summary>
        /// <returns>executing assembly public key token.</returns>
        byte[] GetExecutingAssemblyPublicKeyToken();

        /// <summary>Gets the public key token.</summary>
        /// <param name="assembly">The assembly.</param>
        /// <returns>public key token.</returns>
        byte[] GetPublicKeyToken(_Assembly assembly);
    }
}
