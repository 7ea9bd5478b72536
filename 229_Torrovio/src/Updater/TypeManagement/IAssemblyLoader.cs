/*
 * Declares how the updater loads, classifies and inspects assemblies. Implementations are
 * disposable, and callers register resolve and loaded callbacks through SubscribeToDomainEvents.
 * The other members load by name or path, sort assemblies into product or third-party, list
 * references for a given tfm, and read public key tokens.
 */
using System;
using System.Reflection;

namespace Torrovio.Updater.TypeManagement;

internal interface IAssemblyLoader : IDisposable
{
    /// <summary>
    /// assemblyResolve gets an assembly name string and returns the Assembly to use for it;
    /// assemblyLoaded gets each Assembly reported as loaded.
    /// </summary>
    void SubscribeToDomainEvents(Func<string, Assembly> assemblyResolve, Action<Assembly> assemblyLoaded);

    /// <summary>
    /// Loads or returns a loaded <see cref="Assembly"/> with the specified name.
    /// </summary>
    /// <param name="assemblyName">
    /// The <see cref="AssemblyName.Name"/> of the assembly to load.
    /// </param>
    /// <returns>
    /// Loaded Assembly.
    /// </returns>
    /// <exception cref="BadImageFormatException">
    /// The Name parameter contains a file extension, punctuation other than that required by the culture, or an embedded colon.
    /// </exception>
    /// <exception cref="FileNotFoundException">
    /// The assembly cannot be found.
    /// </exception>
    Assembly Load(string assemblyName);

    /// <summary>
    /// Loads or returns a loaded <see cref="Assembly"/> located at the specified path.
    /// </summary>
    /// <param name="assemblyFileName">The path of the assembly to load.</param>
    /// <returns>
    /// Loaded Assembly.
    /// </returns>
    /// <exception cref="NotSupportedException">
    /// In .NET Core, an attempt is made to load an assembly multiple times using different paths.
    /// </exception>
    Assembly LoadFrom(string assemblyFileName);

    /// <summary>
    /// Determines whether the specified file is a qualifiable product assembly.
    /// </summary>
    /// <param name="assemblyFileName">Path of an assembly.</param>
    /// <returns>
    ///   <c>true</c> if the specified file is a qualified product assembly; otherwise, <c>false</c>.
    /// </returns>
    bool IsQualifiedProductAssembly(string assemblyFileName);

    /// <summary>
    /// Determines whether the specified <see cref="AssemblyName"/> is a qualifiable product assembly.
    /// </summary>
    /// <param name="assemblyName">Assembly name.</param>
    /// <returns>
    ///   <c>true</c> if the specified assembly name is a qualified product assembly; otherwise, <c>false</c>.
    /// </returns>
    bool IsQualifiedProductAssembly(AssemblyName assemblyName);
    /// <summary>
    /// Takes only an AssemblyName, unlike the product check, which also has an overload for a file
    /// path.
    /// </summary>
    bool IsThirdPartyAssembly(AssemblyName assemblyName);

    /// <summary>
    /// Determines the references the specified assembly uses.
    /// </summary>
    /// <param name="assemblyFileName">An absolute path of an assembly.</param>
    /// <returns>
    /// List of associated references.
    /// </returns>
    /// <exception cref="BadImageFormatException">
    /// The assembly at <paramref name="assemblyFileName"/> is not a valid assembly.
    /// </exception>
    string[] GetAssemblyReferences(string assemblyFileName, string tfm);

    /// <summary>
    /// Tokens come back as byte arrays, so comparing two of them needs element-wise equality such
    /// as SequenceEqual, not ==.
    /// </summary>
    byte[] GetExecutingAssemblyPublicKeyToken();
    /// <summary>
    /// Takes an Assembly object rather than a path, so the assembly must already be loaded.
    /// </summary>
    byte[] GetPublicKeyToken(Assembly assembly);
}
