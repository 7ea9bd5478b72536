/*
 * Loads assemblies for inspection only, through a single MetadataLoadContext that is created on
 * first use and kept until Dispose. Building that context also fills Files, the list of paths the
 * resolver may use. Files holds the runtime folder's DLLs, then the Windows Desktop runtime's DLLs
 * when they are found, then the DLLs beside the first assembly path asked for.
 * mSystemAssemblyIndex records where that local part starts. LoadFrom turns a loaded assembly into
 * an IReflectionOnlyAssembly taken from the DI provider and initialized through
 * IReflectionOnlyAssemblyInitialize. Most failures end in a logged warning or error and a null
 * result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Torrovio.Shared;
using ITorrovioLogger = Torrovio.Shared.ILogger;

namespace Torrovio.Core.ReflectionOnly
{
    public class ReflectionOnlyAssemblyLoader : IReflectionOnlyAssemblyLoader, IDisposable
    {
        private readonly ITorrovioLogger mLogger;
        private readonly IDIProvider mDIProvider;
        private readonly IFileService mFileService;

        public ReflectionOnlyAssemblyLoader(IDIProvider diProvider, ITorrovioLogger logger, IFileService fileService)
        {
            mDIProvider = diProvider;
            mLogger = logger;
            mFileService = fileService;
        }

        /// <summary>
        /// Created lazily by GetReflectionOnlyLoadContext. Its resolver's path list is fixed at
        /// creation, so later calls with other paths reuse the same search list.
        /// </summary>
        private MetadataLoadContext mReflectionOnlyLoadContext;

        /// <summary>
        /// Set once, the first time a context is built, and kept across Dispose. A rebuilt context
        /// therefore reuses the same files, including the local folder of the first assembly path.
        /// </summary>
        public IList<string> Files { get; private set; }

        /// <summary>
        /// Count of the runtime and desktop entries at the front of Files. It stays -1 until Files
        /// is built, and in that state GetAssemblyNames(true) returns the full list.
        /// </summary>
        private int mSystemAssemblyIndex = -1;

        /// <summary>
        /// Loads an <see cref="IReflectionOnlyAssembly"/> given an <paramref name="assemblyName"/>.
        /// </summary>
        /// <param name="assemblyName">The assembly name, without the .dll extension.</param>
        public IReflectionOnlyAssembly LoadByName(string assemblyName)
        {
            if (string.IsNullOrWhiteSpace(assemblyName))
            {
                throw new ArgumentNullException(nameof(assemblyName));
            }

            // Only the application base folder is searched; for example, assemblyName Foo becomes
            // <base>/Foo.dll.
            var assemblyPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"{assemblyName}.dll");

            return LoadFrom(assemblyPath);
        }

        /// <summary>
        /// Loads an <see cref="IReflectionOnlyAssembly"/> given an <paramref name="assemblyPath"/>.
        /// </summary>
        /// <param name="assemblyPath">The path to the assembly to load.</param>
        public IReflectionOnlyAssembly LoadFrom(string assemblyPath)
        {
            if (string.IsNullOrWhiteSpace(assemblyPath))
            {
                throw new ArgumentNullException(nameof(assemblyPath));
            }

            // A missing file gives a warning and a null result, not an exception.
            if (!mFileService.FileExists(assemblyPath))
            {
                mLogger.LogWarning<ReflectionOnlyAssemblyLoader>(RuntimeLoggerConsts.RUNTIME, $"Assembly not found: {assemblyPath}");
                return null;
            }

            bool initializationFailed = false;

            try
            {
                var loadContext = GetReflectionOnlyLoadContext(assemblyPath);
                var loadedAssembly = loadContext.LoadFromAssemblyPath(assemblyPath);

                var assembly = mDIProvider.GetInstance<IReflectionOnlyAssembly>();

                // From here on, a FileLoadException comes from Initialize and is rethrown below.
                // Before this line, the same exception means loading failed, and the result is
                // null.
                initializationFailed = true;

                ((IReflectionOnlyAssemblyInitialize)assembly).Initialize(loadedAssembly);

                return assembly;
            }
            catch (BadImageFormatException ex)
            {
                mLogger.LogWarning<ReflectionOnlyAssemblyLoader>(RuntimeLoggerConsts.RUNTIME, ex, $"Unable to assembly by name: {assemblyPath}. This is not a .NET assembly.");
                return null;
            }
            catch (FileLoadException ex)
            {
                mLogger.LogError<ReflectionOnlyAssemblyLoader>(RuntimeLoggerConsts.RUNTIME, ex, $"Error loading assembly by name: {assemblyPath}");
                if (initializationFailed)
                {
                    throw;
                }
                return null;
            }
            catch (Exception ex)
            {
                // Any other failure, including one thrown during Initialize, is logged and yields
                // null.
                mLogger.LogError<ReflectionOnlyAssemblyLoader>(RuntimeLoggerConsts.RUNTIME, ex, $"Error loading assembly by name: {assemblyPath}");
                return null;
            }
        }

        public IEnumerable<string> GetAssemblyNames()
        {
            try
            {
                // Called only so that Files gets filled. When no context exists yet, this loader's
                // own assembly location decides which local folder is included.
                GetReflectionOnlyLoadContext(GetType().Assembly.Location);
                return Files;
            }
            catch (Exception ex)
            {
                mLogger.LogError<ReflectionOnlyAssemblyLoader>(RuntimeLoggerConsts.RUNTIME, ex, "Error retrieving assembly names");
                return Enumerable.Empty<string>();
            }
        }

        public IEnumerable<string> GetAssemblyNames(bool systemAssembliesOnly)
        {
            try
            {
                // ToList copies Files, so the RemoveRange below never changes the list held in
                // Files.
                var list = GetAssemblyNames().ToList();
                if (systemAssembliesOnly && mSystemAssemblyIndex >= 0)
                {
                    // Keeps only the entries before mSystemAssemblyIndex. For example, 150 runtime
                    // DLLs, 40 desktop DLLs and 12 local ones give a list of 202 and an index of
                    // 190. RemoveRange(190, 12) then leaves the 190 system entries.
                    list.RemoveRange(mSystemAssemblyIndex, list.Count - mSystemAssemblyIndex);
                }
                return list;
            }
            catch (Exception ex)
            {
                mLogger.LogError<ReflectionOnlyAssemblyLoader>(RuntimeLoggerConsts.RUNTIME, ex, "Error retrieving assembly names");
                return Enumerable.Empty<string>();
            }
        }

        public void Dispose()
        {
            if (mReflectionOnlyLoadContext != null)
            {
                mReflectionOnlyLoadContext.Dispose();
                // Setting the field to null lets the next load build a fresh context, while Files
                // and mSystemAssemblyIndex are kept.
                mReflectionOnlyLoadContext = null;
            }
        }

        private MetadataLoadContext GetReflectionOnlyLoadContext(string assemblyPath)
        {
            if (mReflectionOnlyLoadContext != null)
            {
                return mReflectionOnlyLoadContext;
            }

            // The requested assembly's file name goes first, ahead of every entry from Files.
            var assemblyPaths = new List<string>
            {
                Path.GetFileName(assemblyPath)
            };

            if (Files == null)
            {
                // CLR runtime path.
                var runtimeFiles = new List<string>();
                var runtimeFolder = System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory();
                
                // Fetching the version of .NET in use. This is needed to locate the correct Windows Desktop runtime folder.
                var dotnetRuntimeFolder = runtimeFolder.Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries).Last();
                
                // Set the root Program Files path.
                var netFolderTemp = Path.Combine(runtimeFolder, "..", "..");
                // Goes two levels up from the runtime folder and takes the first folder whose name
                // contains WindowsDesktop.App. The result is null when no such folder exists.
                var netFolderPath = Directory.GetDirectories(netFolderTemp, "*WindowsDesktop.App*", SearchOption.TopDirectoryOnly).FirstOrDefault();
                // .NET Framework has no Windows Desktop runtime: its WPF assemblies stand in the framework folder's WPF subfolder.
                var desktopFolder = netFolderPath != null ? Path.Combine(Path.GetFullPath(netFolderPath), dotnetRuntimeFolder) : Path.Combine(runtimeFolder, "WPF");

                runtimeFiles.AddRange(Directory.GetFiles(runtimeFolder, "*.dll"));
                // Add the Windows Desktop runtime files to the list of files to load.
                if (Directory.Exists(desktopFolder))
                {
                    runtimeFiles.AddRange(Directory.GetFiles(desktopFolder, "*.dll"));
                }
                // Recorded before the local files are added, so it marks the boundary between
                // system and local entries.
                mSystemAssemblyIndex = runtimeFiles.Count();

                // Local path.
                runtimeFiles.AddRange(Directory.GetFiles(Path.GetDirectoryName(assemblyPath), "*.dll"));

                Files = runtimeFiles;
            }

            assemblyPaths.AddRange(Files);

            var resolver = new PathAssemblyResolver(assemblyPaths);
            // The core assembly is named after the running runtime's object type. A file of that
            // name must be among the resolver paths, or loading through the context fails.
            mReflectionOnlyLoadContext = new MetadataLoadContext(resolver, typeof(object).Assembly.GetName().Name);

            return mReflectionOnlyLoadContext;
        }
    }
}
