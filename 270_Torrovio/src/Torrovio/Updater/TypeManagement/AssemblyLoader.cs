/*
 * Handles assembly loading for the updater: plain loads by name or path, hooks on the current
 * AppDomain's AssemblyResolve and AssemblyLoad events that forward to caller-supplied delegates,
 * and reflection-only inspection of an assembly's references. The reflection side uses
 * MetadataLoadContext instances cached per target framework key and resolved against a
 * process-wide list of framework, desktop and product DLLs. Name checks separate system assemblies
 * from product ones, and RaltaRix/Torrovio assemblies from third-party ones. Dispose detaches the
 * events and disposes the cached contexts, after which subscription and reference lookups can
 * start again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Torrovio.Updater.TypeManagement
{
    internal class AssemblyLoader : IAssemblyLoader, IDisposable
    {
        /// <summary>
        /// True while both domain handlers are attached; it blocks double subscription and tells
        /// Dispose whether to detach.
        /// </summary>
        private bool mDomainEvents = false;

        /// <summary>
        /// mAssemblyResolve and mAssemblyLoaded are set only by SubscribeToDomainEvents, called
        /// only from the domain handlers, and cleared on Dispose.
        /// </summary>
        private Func<string, Assembly> mAssemblyResolve;
        private Action<Assembly> mAssemblyLoaded;

        // reflection-only loading
        private Dictionary<string, MetadataLoadContext> mReflectionOnlyLoadContexts;
        /// <summary>
        /// Static, so it is filled once per process, from the folder of the first assembly
        /// inspected, and every later context of any instance reuses it unchanged.
        /// </summary>
        private static List<string> mQualifiedFiles;

        // special files
        private const string SYSTEM_ASSEMBLY_PREFIX = "System.";
        private const string MICROSOFT_ASSEMBLY_PREFIX = "Microsoft.";
        private const string WINDOWS_ASSEMBLY_PREFIX = "Windows";
        private const string SYSTEM_ASSEMBLY = "System";
        private const string MSCORLIB_ASSEMBLY = "mscorlib";
        private const string RALTARIX_ASSEMBLY = "RaltaRix";
        private const string RALTARIX_ASSEMBLY_PREFIX = "RaltaRix.";
        private const string TORROVIO_ASSEMBLY_PREFIX = "Torrovio.";

        // ------------------------------ IDisposable ------------------------------
        /// <inheritdoc />
        public void Dispose()
        {
            // - unsubscribe from domain
            if (mDomainEvents)
            {
                var appDomain = AppDomain.CurrentDomain;
                // Handlers are detached before the delegates are cleared, so no event reaches a
                // handler whose delegate is already null.
                appDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;
                appDomain.AssemblyLoad -= CurrentDomain_AssemblyLoad;

                mAssemblyResolve = null;
                mAssemblyLoaded = null;
                mDomainEvents = false;
            }

            // - dispose of reflection-only contexts
            try
            {
                // ToList copies the values before disposing them, and any exception thrown while
                // disposing is swallowed.
                mReflectionOnlyLoadContexts?.Values?.ToList().ForEach(context => context.Dispose());
            }
            catch
            {
                // silently fail
            }
            finally
            {
                // Clearing in finally means the next GetAssemblyReferences builds new contexts
                // even if disposal failed.
                mReflectionOnlyLoadContexts?.Clear();
            }
        }

        // ------------------------------ IAssemblyLoader ------------------------------

        /// <inheritdoc />
        public void SubscribeToDomainEvents(Func<string, Assembly> assemblyResolve, Action<Assembly> assemblyLoaded)
        {
            // validations
            if (assemblyResolve == null)
            {
                throw new ArgumentNullException(nameof(assemblyResolve));
            }
            if (assemblyLoaded == null)
            {
                throw new ArgumentNullException(nameof(assemblyLoaded));
            }

            // - subscribe - only once
            if (mDomainEvents)
            {
                // A second call returns here without replacing the delegates, so the first pair
                // stays in force until Dispose.
                return;
            }

            // - subscribe handlers
            mAssemblyResolve = assemblyResolve;
            mAssemblyLoaded = assemblyLoaded;

            var appDomain = AppDomain.CurrentDomain;
            appDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
            appDomain.AssemblyLoad += CurrentDomain_AssemblyLoad;
            mDomainEvents = true;

            System.Diagnostics.Trace.WriteLine("Resolver: subscribed to '" + appDomain.FriendlyName + "' app domain events");
        }

        /// <inheritdoc />
        public Assembly Load(string assemblyName)
        {
            // - validations
            if (string.IsNullOrEmpty(assemblyName))
            {
                throw new ArgumentNullException(nameof(assemblyName));
            }

            return Assembly.Load(assemblyName);
        }

        /// <inheritdoc />
        public Assembly LoadFrom(string assemblyFileName)
        {
            // - validations
            if (string.IsNullOrEmpty(assemblyFileName))
            {
                throw new ArgumentNullException(nameof(assemblyFileName));
            }

            return Assembly.LoadFrom(assemblyFileName);
        }

        /// <inheritdoc />
        public bool IsQualifiedProductAssembly(string assemblyFileName)
        {
            // - validations
            if (string.IsNullOrEmpty(assemblyFileName))
            {
                throw new ArgumentNullException(nameof(assemblyFileName));
            }

            // The string is tested as given against the system prefixes, with no folder or
            // extension stripped.
            return IsQualifiedProductAssemblyFile(assemblyFileName);
        }

        /// <inheritdoc />
        public bool IsQualifiedProductAssembly(AssemblyName assemblyName)
        {
            // - validations
            if (assemblyName == null)
            {
                throw new ArgumentNullException(nameof(assemblyName));
            }

            return IsQualifiedProductAssemblyName(assemblyName);
        }

        /// <inheritdoc />
        public bool IsThirdPartyAssembly(AssemblyName assemblyName)
        {
            // - validations
            if (assemblyName == null)
            {
                throw new ArgumentNullException(nameof(assemblyName));
            }

            // - check against Torrovio/RaltaRix
            string name = assemblyName.Name;
            // Only names starting with "RaltaRix." or "Torrovio.", or exactly "RaltaRix", count as
            // own assemblies; the test ignores case, so "torrovio.core" is not third party while
            // "Newtonsoft.Json" is.
            if (name.StartsWith(RALTARIX_ASSEMBLY_PREFIX, StringComparison.OrdinalIgnoreCase) ||
                name.StartsWith(TORROVIO_ASSEMBLY_PREFIX, StringComparison.OrdinalIgnoreCase) ||
                name.Equals(RALTARIX_ASSEMBLY, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // - passed - 3rd party
            return true;
        }

        /// <inheritdoc />
        public string[] GetAssemblyReferences(string assemblyFileName, string tfm)
        {
            // - validations
            if (string.IsNullOrEmpty(assemblyFileName))
            {
                throw new ArgumentNullException(nameof(assemblyFileName));
            }

            List<string> references = new();

            // - load up a reflection-only context of everything within the folder
            MetadataLoadContext mlc = GetReflectionOnlyLoadContext(Path.GetDirectoryName(assemblyFileName), tfm);
            // Contexts are cached by tfm alone, so a later call for a file in another folder with
            // the same tfm reuses the context built for the first folder.
            try
            {
                // - load assembly and get it's referenced assemblies
                Assembly assembly = mlc.LoadFromAssemblyPath(assemblyFileName);
                // Only names are collected, with System, Microsoft and Windows references filtered
                // out, so the result lists product and third-party dependencies.
                foreach (AssemblyName reference in assembly.GetReferencedAssemblies())
                {
                    // - check only for qualified product assemblies
                    if (IsQualifiedProductAssemblyName(reference))
                    {
                        // - get just the name
                        references.Add(reference.Name);
                    }
                }
            }
            catch (BadImageFormatException)
            {
                // Native DLLs fail this way; they are treated as having no references rather than
                // as an error.
                System.Diagnostics.Trace.TraceInformation("Resolver: reflection application context - unable to load unmanaged file '" + assemblyFileName + "'");
                return new string[] { };
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.TraceError($"Resolver: reflection application context - load error '{exception.Message}' for '{assemblyFileName}'");
                throw;
            }

            return references.ToArray();
        }

        /// <inheritdoc />
        public byte[] GetExecutingAssemblyPublicKeyToken()
        {
            return Assembly.GetExecutingAssembly().GetName().GetPublicKeyToken();
        }

        /// <inheritdoc />
        public byte[] GetPublicKeyToken(Assembly assembly)
        {
            // - validations
            if (assembly == null)
            {
                throw new ArgumentNullException(nameof(assembly));
            }

            var assemblyName = assembly.GetName();
            return assemblyName?.GetPublicKeyToken();
        }

        // ------------------------------ PRIVATE ------------------------------

        // clients - general load event
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CurrentDomain_AssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
            // Runs for every assembly the domain loads, not only product ones; the delegate is set
            // here because the handler is attached only after both delegates are stored.
            mAssemblyLoaded.Invoke(args.LoadedAssembly);
        }

        // - catch-all for when an assembly is requested
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // - invoke resolver
            Assembly assembly = mAssemblyResolve.Invoke(args.Name);

            // - return
            return assembly;
        }

        /// <summary>
        /// Returns the context stored under tfm, or under "default" when tfm is blank, building it
        /// on first use. A new context resolves against the static qualified-file list and takes
        /// the name of the assembly holding object as its core assembly, so it follows the running
        /// framework.
        /// </summary>
        private MetadataLoadContext GetReflectionOnlyLoadContext(string assemblyPath, string tfm)
        {
            // determine the key
            string key = string.IsNullOrWhiteSpace(tfm) ? "default" : tfm;

            // check for existing load context
            mReflectionOnlyLoadContexts ??= new Dictionary<string, MetadataLoadContext>();
            if (mReflectionOnlyLoadContexts.ContainsKey(key))
            {
                return mReflectionOnlyLoadContexts[key];
            }

            // build list of paths to install a path-based resolver for
            if (mQualifiedFiles == null)
            {
                mQualifiedFiles = new List<string>();

                // Get the runtime framework folder (latest if there are many)
                var latestNetCoreVersion = RuntimeEnvironment.GetRuntimeDirectory();
                // The runtime directory ends in a version folder, as in
                // ...\shared\Microsoft.NETCore.App\<version>\, and dotnetName keeps that last
                // segment so the matching desktop runtime folder can be found.
                var dotnetName = latestNetCoreVersion.Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries).Last();

                // Get the windows dektop folder
                var windowsDesktopRoot = Path.Combine(latestNetCoreVersion, "..", "..");
                // Two levels above the runtime directory is the folder holding sibling runtimes;
                // the first folder matching *WindowsDesktop.App* is taken and the same version
                // folder appended to it.
                string latestWindowsDesktop = Directory.GetDirectories(windowsDesktopRoot, "*WindowsDesktop.App*", SearchOption.TopDirectoryOnly).FirstOrDefault();
                // .NET Framework has no Windows Desktop runtime: its WPF assemblies stand in the framework folder's WPF subfolder.
                string desktopFolder = latestWindowsDesktop != null ? Path.Combine(Path.GetFullPath(latestWindowsDesktop), dotnetName) : Path.Combine(latestNetCoreVersion, "WPF");

                // Add the assemblies from the framework folder + windows desktop (so we can load winforms, wpf, etc.) to the reflection only context
                mQualifiedFiles.AddRange(Directory.GetFiles(latestNetCoreVersion, "*.dll"));
                // The desktop folder may be absent, in which case only framework and product DLLs
                // are listed.
                if (Directory.Exists(desktopFolder))
                    mQualifiedFiles.AddRange(Directory.GetFiles(desktopFolder, "*.dll"));

                // Also add the assemblies from the assembly path folder
                mQualifiedFiles.AddRange(Directory.GetFiles(Path.GetDirectoryName(assemblyPath), "*.dll"));
            }

            // create resolver
            var paths = new List<string>() { Path.GetFileName(assemblyPath) };
            paths.AddRange(mQualifiedFiles);
            var resolver = new PathAssemblyResolver(paths);

            // create load context and store
            mReflectionOnlyLoadContexts.Add(key, new MetadataLoadContext(resolver, typeof(object).Assembly.GetName().Name));
            // The new context stays in the dictionary until Dispose disposes it.
            return mReflectionOnlyLoadContexts[key];
        }

        // - helpers
        protected static bool IsQualifiedProductAssemblyName(AssemblyName assemblyName) => IsQualifiedProductAssemblyFile(assemblyName.Name);
        /// <summary>
        /// Anything not recognised as System, Microsoft or Windows, ignoring case, is qualified,
        /// third-party names included. "Windows" has no trailing dot, so "WindowsBase" and
        /// "Windows.Foundation" are both excluded, while "System" and "mscorlib" are excluded only
        /// as exact names; "netstandard" and "Newtonsoft.Json" are qualified.
        /// </summary>
        protected static bool IsQualifiedProductAssemblyFile(string assemblyFileName)
        {
            // - ignore system and microsoft
            if (assemblyFileName.StartsWith(SYSTEM_ASSEMBLY_PREFIX, StringComparison.OrdinalIgnoreCase) ||
               assemblyFileName.StartsWith(MICROSOFT_ASSEMBLY_PREFIX, StringComparison.OrdinalIgnoreCase) ||
               assemblyFileName.StartsWith(WINDOWS_ASSEMBLY_PREFIX, StringComparison.OrdinalIgnoreCase) ||
               assemblyFileName.Equals(SYSTEM_ASSEMBLY, StringComparison.OrdinalIgnoreCase) ||
               assemblyFileName.Equals(MSCORLIB_ASSEMBLY, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // - qualified
            return true;
        }
    }
}
