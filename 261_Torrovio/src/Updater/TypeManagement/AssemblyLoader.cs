/*
 * Declares a contract for loading assemblies, hooking application-domain resolve, load and unload
 * callbacks, sorting assemblies into product or third-party, and reading their references and
 * public key tokens. It also defines a flags enum of resolver options. The loader is IDisposable,
 * so whoever creates it is responsible for releasing it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.InteropServices;
using Torrovio.Updater.Configuration;

namespace Torrovio.Updater.TypeManagement
{
    public interface IAssemblyLoader : IDisposable
    {
        void SubscribeToDomainEvents(Func<string, _Assembly> assemblyResolve, Action<_Assembly> assemblyLoaded, Action domainUnload);
        bool ReferencesAppDomainCreated { get; }
        void CreateReferencesAppDomain();
        _Assembly Load(string assemblyName);
        _Assembly LoadFrom(string assemblyFileName);
        bool IsQualifiedProductAssembly(string assemblyfileName);
        bool IsQualifiedProductAssembly(AssemblyName assemblyName);
        bool IsThirdPartyAssembly(AssemblyName assemblyName);
        string[] GetAssemblyReferences(string assemblyFileName);
        byte[] GetExecutingAssemblyPublicKeyToken();
        byte[] GetPublicKeyToken(_Assembly assembly);
    }

    /// <summary>
    /// Each member is its own bit, so members combine: 3 means both AssemblyResolution and
    /// UseLog4net, and None (0) is the empty set.
    /// </summary>
    [Flags]
    public enum AssemblyResolverFlag
    {
        None = 0,
        AssemblyResolution = 1,
        UseLog4net = 2
    } //AssemblyResolverFlag
}
