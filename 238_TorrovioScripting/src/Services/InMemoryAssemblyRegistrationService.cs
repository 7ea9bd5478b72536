/*
 * Keeps a map from name to bytes for assemblies that exist only in memory. Plain names and
 * IAssembly full names are both cut at the first comma. Entries are therefore keyed by short name,
 * versions are not told apart, and registering the same short name again replaces the stored
 * bytes. IsRegistered and GetAssemblyBytes look up by that same short name. GetAssemblyBytes
 * returns null rather than throwing when nothing is registered.
 */
using System;
using System.Collections.Generic;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;

namespace Torrovio.Scripting.Services
{
    /// <summary>
    /// Service for keeping track of in-memory assemblies.
    /// </summary>
    [RaltaRix.Service(typeof(IInMemoryAssemblyRegistrationService), RaltaRix.ServiceType.Instance, SupportedContainers.All)]
    public class InMemoryAssemblyRegistrationService : IInMemoryAssemblyRegistrationService
    {
        /// <summary>
        /// Whether or not the assembly is registered in memory.
        /// </summary>
        /// <param name="assembly">The assembly to check</param>
        /// <returns>True if the assembly is registered in memory, False otherwise.</returns>
        public bool IsRegistered(IAssembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException("assembly");
            }

            return mInMemoryAssemblies.ContainsKey(ParseAssemblyShortName(assembly));
        }

        /// <summary>
        /// Registers an assembly in memory.
        /// </summary>
        /// <param name="assemblyName">Assembly name to use. Only the short name (without the version) is kept.</param>
        /// <param name="assemblyData">The actual bytes in the assembly</param>
        public void RegisterInMemoryAssembly(string assemblyName, byte[] assemblyData)
        {
            if (String.IsNullOrWhiteSpace(assemblyName))
            {
                throw new ArgumentNullException("assemblyName");
            }

            if (assemblyData == null)
            {
                throw new ArgumentNullException("assemblyData");
            }

            // The indexer adds or overwrites, so a second registration with the same short name
            // never throws.
            mInMemoryAssemblies[ParseAssemblyShortName(assemblyName)] = assemblyData;
        }

        /// <summary>
        /// Registers an assembly in memory.
        /// </summary>
        /// <param name="assembly">The assembly that describes the name.</param>
        /// <param name="assemblyData">The actual bytes in the assembly</param>
        public void RegisterInMemoryAssembly(IAssembly assembly, byte[] assemblyData)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException("assembly");
            }

            if (assemblyData == null)
            {
                throw new ArgumentNullException("assemblyData");
            }

            mInMemoryAssemblies[ParseAssemblyShortName(assembly)] = assemblyData;
        }

        /// <summary>
        /// Gets an in-memory assembly given an IAssembly
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        /// <returns>The bytes for the assembly, null if it's not registered.</returns>
        public byte[] GetAssemblyBytes(IAssembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException("assembly");
            }

            if (!IsRegistered(assembly))
            {
                return null;
            }

            // Reached only after IsRegistered found the key, so the indexer cannot throw
            // KeyNotFoundException here.
            return mInMemoryAssemblies[ParseAssemblyShortName(assembly)];
        }

        private string ParseAssemblyShortName(IAssembly assembly)
        {
            // A full name without a comma is used whole as the key.
            if (assembly.FullName.IndexOf(",") >= 0)
            {
                return assembly.FullName.Substring(0, assembly.FullName.IndexOf(','));
            }

            return assembly.FullName;
        }

        private string ParseAssemblyShortName(string assemblyName)
        {
            if (assemblyName.IndexOf(",") >= 0)
            {
                // Example: "Lib, Culture=neutral" becomes "Lib". "Lib" alone stays "Lib".
                return assemblyName.Substring(0, assemblyName.IndexOf(","));
            }

            return assemblyName;
        }

        /// <summary>
        /// Uses the default string comparer, so short names match case-sensitively.
        /// </summary>
        private Dictionary<string, byte[]> mInMemoryAssemblies = new Dictionary<string, byte[]>();
    }
}
