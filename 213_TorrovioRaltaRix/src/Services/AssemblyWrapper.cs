/*
 * Wraps a System.Reflection.Assembly behind IAssembly, passing most members straight through.
 * GetTypes differs: when some types fail to load, it returns only those that loaded and whose
 * interface list resolves, using Loads as a probe, instead of throwing. The resource helpers
 * validate names, then read either through a ResourceManager or the manifest resource stream.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Resources;

namespace Torrovio.RaltaRix.Services
{
    /// <summary>
    /// Shallow wrapper to the underlying <see cref="Assembly"/> instance, providing a basic abstraction over common notions.
    /// </summary>
    [DebuggerDisplay("{FullName}")]
    public class AssemblyWrapper : IAssembly
    {
        private readonly Assembly mAssembly;
        /// <inheritdoc cref="IAssembly" />
        public string FullName
        {
            get
            {
                return mAssembly.FullName;
            }
        }
        /// <inheritdoc cref="IAssembly" />
        public Assembly Assembly
        {
            get
            {
                return mAssembly;
            }
        }
        /// <inheritdoc cref="IAssembly" />
        public string Location
        {
            get
            {
                return mAssembly.Location;
            }
        }
        /// <summary>
        /// Instantiates a new <see cref="AssemblyWrapper"/> instance around the supplied <paramref name="assembly"/>.
        /// </summary>
        /// <param name="assembly">The assembly to wrap.</param>
        public AssemblyWrapper(Assembly assembly)
        {
            // A null assembly is refused here, so every member can use mAssembly without checks.
            mAssembly = assembly ?? throw new ArgumentNullException(nameof(assembly));
        }
        /// <inheritdoc cref="IAssembly" />
        public AssemblyName GetName()
        {
            return mAssembly.GetName();
        }
        /// <inheritdoc cref="IAssembly" />
        public IEnumerable<Type> GetTypes()
        {
            try
            {
                // When every type loads, this array is returned as is.
                return mAssembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // Types built on an assembly this machine has not (WPF under Mono) cannot load: the others are returned.
                return Array.FindAll(ex.Types, t => t != null && Loads(t));
            }
        }

        // A type whose fields name a type that cannot load fails when first asked what it implements.
        private static bool Loads(Type type)
        {
            // Asking whether IDisposable is assignable from the type forces its interfaces to
            // resolve. The answer is discarded; only whether the check throws matters.
            try
            {
                typeof(IDisposable).IsAssignableFrom(type);
                return true;
            }
            catch (TypeLoadException)
            {
                // Types that throw TypeLoadException here are dropped from the GetTypes result.
                return false;
            }
        }
        /// <inheritdoc cref="IAssembly" />
        public Type GetType(string typeName)
        {
            // Whitespace-only names are refused along with null and empty ones.
            if (string.IsNullOrWhiteSpace(typeName))
                throw new ArgumentNullException(nameof(typeName));
            // Passing false makes a missing type return null instead of throwing.
            return mAssembly.GetType(typeName, false);
        }
        /// <inheritdoc cref="IAssembly" />
        public IEnumerable<AssemblyName> GetReferencedAssemblies()
        {
            return mAssembly.GetReferencedAssemblies();
        }
        /// <inheritdoc cref="IAssembly" />
        public IEnumerable<string> GetResourceNames()
        {
            return mAssembly.GetManifestResourceNames();
        }
        /// <inheritdoc cref="IAssembly" />
        [ExcludeFromCodeCoverage]
        public string GetResourceString(string resourceFileName, string resourceName)
        {
            if (string.IsNullOrEmpty(resourceFileName))
                throw new ArgumentNullException(nameof(resourceFileName));
            if (string.IsNullOrEmpty(resourceName))
                throw new ArgumentNullException(nameof(resourceName));
            // A new ResourceManager is built on every call, with resourceFileName as its base name
            // looked up in this assembly; GetString returns null when the name is absent.
            var resManager = new ResourceManager(resourceFileName, Assembly);
            return resManager.GetString(resourceName);
        }
        /// <inheritdoc cref="IAssembly" />
        public Stream GetResourceStream(string resourceName)
        {
            if (string.IsNullOrEmpty(resourceName))
                throw new ArgumentNullException(nameof(resourceName));
            // Returns null when no manifest resource has this name.
            return mAssembly.GetManifestResourceStream(resourceName);
        }
    }
}
