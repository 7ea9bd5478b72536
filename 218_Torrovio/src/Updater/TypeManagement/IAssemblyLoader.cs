/*
 * Declares an assembly loader that loads assemblies by name or file and can create a separate app
 * domain for references. It subscribes callbacks to resolve, load and unload events, classifies
 * assemblies as product or third-party, and reads references and public key tokens.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Torrovio.Updater.TypeManagement
{
    /// <summary>
    /// Each value is a single bit, so both flags together are 1 | 2 = 3, and None is 0.
    /// </summary>
    [Flags]
    public enum AssemblyResolverFlag
    {
        None = 0,
        AssemblyResolution = 1 << 0,    //AssemblyResolve event handler on the AppDomain
        UseLog4net = 1 << 1             //Use log4net to log the loading of each assembly
    }

    /// <summary> The interface for the class that loads assemblies using domains
    /// </summary>
    public interface IAssemblyLoader : IDisposable
    {
        void SubcribeToDomainEvents(Func<string, _Assembly> assemblyResolve, Action<_Assembly> assemblyLoaded, Action domainUnload);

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
}
