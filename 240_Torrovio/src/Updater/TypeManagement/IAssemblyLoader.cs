/*
 * Declares a disposable assembly loader that subscribes callbacks to resolve and loaded events and
 * loads assemblies by name or file. It also classifies assemblies as product or third-party, lists
 * a file's references for a given tfm, and reads public key tokens.
 */
using System;
using System.Reflection;

namespace Torrovio.Updater.TypeManagement
{
    internal interface IAssemblyLoader : IDisposable
    {
        void SubscribeToDomainEvents(Func<string, Assembly> assemblyResolve, Action<Assembly> assemblyLoaded);

        Assembly Load(string assemblyName);
        Assembly LoadFrom(string assemblyFileName);

        bool IsQualifiedProductAssembly(string assemblyFileName);
        bool IsQualifiedProductAssembly(AssemblyName assemblyName);
        bool IsThirdPartyAssembly(AssemblyName assemblyName);

        string[] GetAssemblyReferences(string assemblyFileName, string tfm);

        byte[] GetExecutingAssemblyPublicKeyToken();
        byte[] GetPublicKeyToken(Assembly assembly);
    }
}
