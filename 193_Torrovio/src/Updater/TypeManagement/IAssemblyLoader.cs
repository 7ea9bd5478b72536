/*
 * Declares a disposable loader that hooks AppDomain resolve and load events through caller
 * callbacks, loads assemblies by name or path, and inspects their references and public key
 * tokens.
 */
using System;
using System.Reflection;

namespace Torrovio.Updater.TypeManagement;

/// <summary>
/// Provides methods for loading assemblies and subscribing to domain assembly events
/// within a configurable loading context.
/// </summary>
internal interface IAssemblyLoader : IDisposable
{
    /// <summary>
    /// Subscribes to assembly resolution and loading events within the current <see cref="AppDomain"/>.
    /// </summary>
    /// <param name="assemblyResolve">
    /// A callback invoked when an assembly cannot be resolved normally, allowing custom assembly resolution.
    /// </param>
    /// <param name="assemblyLoaded">
    /// A callback invoked after an assembly has been successfully loaded.
    /// </param>
    void SubscribeToDomainEvents(Func<string, Assembly> assemblyResolve, Action<Assembly> assemblyLoaded);

    /// <summary>
    /// Loads an assembly using its full display name or simple assembly name within the current loading context.
    /// </summary>
    Assembly Load(string assemblyName);

    /// <summary>
    /// Loads an assembly from the specified file path within the current loading context.
    /// </summary>
    Assembly LoadFrom(string assemblyFileName);

    /// <summary>
    /// Qualification can be checked from a file path or, in the overload below, from an
    /// AssemblyName.
    /// </summary>
    bool IsQualifiedProductAssembly(string assemblyFileName);

    bool IsQualifiedProductAssembly(AssemblyName assemblyName);

    bool IsThirdPartyAssembly(AssemblyName assemblyName);

    /// <summary>
    /// A target framework moniker is passed with the path, so references are looked up for that
    /// framework.
    /// </summary>
    string[] GetAssemblyReferences(string assemblyFileName, string tfm);
    /// <summary>
    /// Tokens are raw byte arrays, so comparing two of them needs an element-by-element comparison,
    /// not reference equality.
    /// </summary>
    byte[] GetExecutingAssemblyPublicKeyToken();
    byte[] GetPublicKeyToken(Assembly assembly);
}
