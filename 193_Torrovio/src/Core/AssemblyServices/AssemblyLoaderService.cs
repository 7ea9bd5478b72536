/*
 * Loads assemblies by name, by absolute file path or from raw bytes, and every path returns an
 * AssemblyWrapper around the result. Loading by name goes through an IAssemblyLoadByNameService
 * when the DI provider can supply one, and otherwise falls back to Assembly.Load. TryLoadByName
 * wraps that same path and turns load failures into a false result.
 */
using System;
using System.Reflection;
using RaltaRix.Utils;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;

namespace Torrovio.Core.AssemblyServices
{
    [Service(typeof(IAssemblyLoaderService), ServiceType.Singleton, SupportedContainers.Runtime | SupportedContainers.Studio)]
    public class AssemblyLoaderService : IAssemblyLoaderService
    {
        private readonly ILogger mLogger;
        private readonly IDIProvider mDIProvider;

        public AssemblyLoaderService(ILogger logger, IDIProvider diProvider)
        {
            mLogger = logger;
            mDIProvider = diProvider;
        }

        public IAssembly LoadByName(string assemblyString)
        {
            if (string.IsNullOrWhiteSpace(assemblyString))
            {
                throw new ArgumentNullException(nameof(assemblyString));
            }
            // The lookup runs on every call rather than in the constructor, so a loader registered
            // after this singleton is built is still picked up.
            var assemblyLoadByNameService = mDIProvider.TryGetInstance<IAssemblyLoadByNameService>();
            var assembly = assemblyLoadByNameService != null ? assemblyLoadByNameService.Load(assemblyString) : Assembly.Load(assemblyString);
            return new AssemblyWrapper(assembly);
        }

        public bool TryLoadByName(string assemblyString, out IAssembly assembly)
        {
            // Blank input still throws here, outside the try. Only failures from the load itself
            // become a false return with a debug log entry.
            if (string.IsNullOrWhiteSpace(assemblyString))
            {
                throw new ArgumentNullException(nameof(assemblyString));
            }
            assembly = null;
            try
            {
                assembly = LoadByName(assemblyString);
                return true;
            }
            catch (Exception e)
            {
                mLogger.LogDebug(SharedLoggerConsts.CONFIGURATION, e, $"Error loading {assemblyString}");
                return false;
            }
        }

        public IAssembly LoadFile(string assemblyFile)
        {
            if (string.IsNullOrWhiteSpace(assemblyFile))
            {
                throw new ArgumentNullException(nameof(assemblyFile));
            }
            // Assembly.LoadFile rejects relative paths itself; checking first gives a clear
            // message before the path is passed to GetSecureFileName.
            if (!System.IO.Path.IsPathRooted(assemblyFile))
            {
                throw new ArgumentException(@"Assembly file path must be a fully qualified absolute path.", nameof(assemblyFile));
            }
            assemblyFile = SecurityUtils.GetSecureFileName(assemblyFile, true);
            var assembly = Assembly.LoadFile(assemblyFile);
            return new AssemblyWrapper(assembly);
        }

        public IAssembly LoadBytes(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            // The bytes must hold a complete assembly image; an invalid image makes Assembly.Load
            // throw rather than return null.
            var assembly = Assembly.Load(data);
            return new AssemblyWrapper(assembly);
        }
    }
}
