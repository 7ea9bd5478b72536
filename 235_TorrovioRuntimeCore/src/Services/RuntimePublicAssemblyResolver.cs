/*
 * Resolves public assemblies by name for the runtime. It loads their bytes from the package's
 * public-assemblies folder or, failing that, from child packages. It caches both loaded assemblies
 * and names that could not be found, each in a concurrent dictionary keyed case-insensitively by
 * simple name, so repeated requests skip the package lookups.
 */
using Torrovio.Core;
using Torrovio.Core.AssemblyServices;
using Torrovio.Core.Services;
using Torrovio.Deployment;
using Torrovio.Deployment.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;

namespace Torrovio.Runtime.Core.Services
{
    [Service(typeof(IPublicAssemblyResolver), ServiceType.Singleton, SupportedContainers.Runtime)]
    public class RuntimePublicAssemblyResolver : IPublicAssemblyResolver
    {
        private readonly IProjectContentService mProjectContentService;
        private readonly IAssemblyLoaderService mAssemblyLoader;
        private readonly IChildPackageProvider mChildPackageProvider;
        private readonly ILogger mLogger;
        /// <summary>
        /// Holds successful loads, keyed by simple assembly name.
        /// </summary>
        private readonly ConcurrentDictionary<string, Assembly> mResolvedAssemblies = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Holds names already searched without finding bytes; only the key matters, the byte value
        /// carries no meaning.
        /// </summary>
        private readonly ConcurrentDictionary<string, byte> mNotFoundCache = new(StringComparer.OrdinalIgnoreCase);

        public RuntimePublicAssemblyResolver(IProjectContentService projectContentService, IAssemblyLoaderService assemblyLoader, IChildPackageProvider childPackageProvider, ILogger logger)
        {
            mProjectContentService = projectContentService;
            mAssemblyLoader = assemblyLoader;
            mChildPackageProvider = childPackageProvider;
            mLogger = logger;
        }
        public Assembly ResolveAssembly(AssemblyName assemblyName)
        {
            if (assemblyName == null)
                throw new ArgumentNullException(nameof(assemblyName));

            var name = assemblyName.Name;
            // A nameless request returns null without touching either cache.
            if (string.IsNullOrWhiteSpace(assemblyName.Name))
                return null;

            if (mResolvedAssemblies.TryGetValue(name, out var cachedAssembly))
                return cachedAssembly;

            if (mNotFoundCache.ContainsKey(name))
                return null;

            // For the name "Foo" this tries PUBLIC_ASSEMBLIES followed by "\\Foo.dll", and then
            // the same path ending in ".exe".
            var relativePath = KnownFolderConsts.PUBLIC_ASSEMBLIES + $"\\{name}";
            var dllPath = relativePath + ".dll";
            if (!mProjectContentService.TryGetContent(dllPath, out byte[] assemblyData))
            {
                dllPath = relativePath + ".exe";
                mProjectContentService.TryGetContent(dllPath, out assemblyData);
            }

            // Child packages are searched only for the .dll path, among their Assembly-type
            // manifest entries. The first match whose bytes can be read ends both loops.
            if (assemblyData == null || assemblyData.Length == 0)
            {
                var childFound = false;
                var childFilePath = relativePath + ".dll";

                foreach (var childPackage in mChildPackageProvider.GetAllChildPackages())
                {
                    try
                    {
                        var manifest = childPackage.GetManifest(true);
                        var childAssemblies = manifest.Files.Where(f => f.FileType == PackageFileType.Assembly).ToList();
                        foreach (var childAssembly in childAssemblies)
                        {
                            if (string.Equals(childAssembly.File, childFilePath, StringComparison.OrdinalIgnoreCase) &&
                                childPackage.TryGetBinaryContentById(childAssembly.Id, out assemblyData))
                            {
                                mLogger.LogInformation<RuntimePublicAssemblyResolver>(RuntimeLoggerConsts.RUNTIME, $"Found '{childFilePath}' in '{childPackage.Name}'");
                                childFound = true;
                                break;
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        // An exception from one child package is logged and the search moves on to
                        // the next package.
                        mLogger.LogError<RuntimePublicAssemblyResolver>(RuntimeLoggerConsts.RUNTIME, exc, $"Error processing child package '{childPackage.Name}' while resolving assembly: {assemblyName.FullName}");
                        continue;
                    }

                    if (childFound)
                        break;
                }
            }
            
            if (assemblyData != null && assemblyData.Length > 0)
            {
                try
                {
                    // The loaded wrapper's Assembly is cached and returned. A load failure is
                    // logged and returns null without caching, so the next call for this name
                    // searches again.
                    var assembly = mAssemblyLoader.LoadBytes(assemblyData);
                    var coreAssembly = assembly.Assembly;
                    mResolvedAssemblies.TryAdd(name, coreAssembly);
                    return coreAssembly;
                }
                catch (Exception exc)
                {
                    mLogger.LogError<RuntimePublicAssemblyResolver>(RuntimeLoggerConsts.RUNTIME, exc, $"Error loading public assembly: {assemblyName.FullName}");
                    return null;
                }
            }
            else
            {
                // After this, later calls for the same name return null at once, without
                // searching.
                mNotFoundCache.TryAdd(name, 0);
                return null;
            }
        }
    }
}
