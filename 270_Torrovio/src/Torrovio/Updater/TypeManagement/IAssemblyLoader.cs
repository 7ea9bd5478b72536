/*
 * Declares the assembly loading contract and the flags that control how assemblies are resolved.
 */
using System;
using System.Reflection;

namespace Torrovio.Updater.TypeManagement;

/// <summary>
/// Each flag value is a distinct power of two so they can be combined; for example, 1 | 4 = 5 turns
/// on resolution with subfolder priority.
/// </summary>
[Flags]
public enum AssemblyResolverFlag
{
    None = 0,
    AssemblyResolution = 1,
    UseLog4net = 2,
    PrioritizeSubfolders = 4,
}

public interface IAssemblyLoader : IDisposable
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
