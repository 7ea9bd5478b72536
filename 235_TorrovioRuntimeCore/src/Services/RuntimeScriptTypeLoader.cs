/*
 * Loads the package's script assemblies into memory on delayed initialization and then answers
 * script type lookups from them. Initialize acts only in a Runtime container and picks .dll
 * Assembly entries whose parent directory is the scripts folder. Each is loaded from bytes,
 * registered as an in-memory assembly and stored under its file name without extension, the id
 * that GetScriptTypes(containerId) expects. Lookups made before Initialize, or in other container
 * types, find no assemblies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Torrovio.Core;
using Torrovio.Core.AssemblyServices;
using Torrovio.Core.Services;
using Torrovio.Deployment;
using Torrovio.Deployment.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Scripting;
using Torrovio.Scripting.Services;
using Torrovio.Shared;
using IAssembly = Torrovio.RaltaRix.Services.IAssembly;

namespace Torrovio.Runtime.Core.Services
{
    [Service(typeof(IScriptTypeLoader), ServiceType.Singleton, SupportedContainers.Runtime)]
    public class RuntimeScriptTypeLoader : IScriptTypeLoader, IDelayedInitialization
    {
        private readonly IProjectContentService mProjectContentService;
        private readonly IAssemblyLoaderService mAssemblyLoader;
        private readonly IContainerTypeService mContainerTypeService;
        private readonly IRuntimePackage mRuntimePackage;
        private readonly IScriptAssemblyHelper mScriptAssemblyHelper;
        private readonly IInMemoryAssemblyRegistrationService mInMemoryAssemblyRegistrationService;
        private readonly ILogger mLogger;
        /// <summary>
        /// Keys compare with case, since the default comparer is used; for example,
        /// "A\\B\\Game.dll" is stored as "Game".
        /// </summary>
        private readonly Dictionary<string, IAssembly> mScriptAssemblies = new Dictionary<string, IAssembly>();

        public RuntimeScriptTypeLoader(IProjectContentService projectContentService, IAssemblyLoaderService assemblyLoader, IContainerTypeService containerTypeService, IRuntimePackage runtimePackage, IScriptAssemblyHelper scriptAssemblyHelper, IInMemoryAssemblyRegistrationService inMemoryAssemblyRegistrationService, ILogger logger)
        {
            mProjectContentService = projectContentService;
            mAssemblyLoader = assemblyLoader;
            mContainerTypeService = containerTypeService;
            mRuntimePackage = runtimePackage;
            mScriptAssemblyHelper = scriptAssemblyHelper;
            mInMemoryAssemblyRegistrationService = inMemoryAssemblyRegistrationService;
            mLogger = logger;
        }

        public void Initialize()
        {
            // In any container other than Runtime nothing is loaded, so every lookup below returns
            // null or an empty result.
            if (mContainerTypeService.GetContainerType() != ContainerType.Runtime)
                return;

            var assemblies = mRuntimePackage
                .GetManifest(true)
                .Files
                .Where(f => f.FileType == PackageFileType.Assembly && ".dll".Equals(Path.GetExtension(f.File), StringComparison.OrdinalIgnoreCase));

            var scriptAssemblies = assemblies.Where(f => ScriptingConsts.SCRIPTS_ASSEMBLY_NAME.Equals(Path.GetFileName(Path.GetDirectoryName(f.File))));
            foreach (var assembly in scriptAssemblies)
            {
                // Entries whose bytes cannot be read are skipped without logging.
                if (mProjectContentService.TryGetContent(assembly.File, out byte[] data))
                {
                    // A failed load or registration, or a second assembly with the same file name
                    // making Add throw, is logged, and the loop goes on with the next file.
                    try
                    {
                        var torrovioAssembly = mAssemblyLoader.LoadBytes(data);
                        mInMemoryAssemblyRegistrationService.RegisterInMemoryAssembly(torrovioAssembly, data);

                        var name = Path.GetFileNameWithoutExtension(assembly.File);
                        mScriptAssemblies.Add(name, torrovioAssembly);
                        mLogger.LogDebug<RuntimeScriptTypeLoader>(RuntimeLoggerConsts.RUNTIME, "Scripts assembly loaded.");
                    }
                    catch (Exception exc)
                    {
                        mLogger.LogError<RuntimeScriptTypeLoader>(RuntimeLoggerConsts.RUNTIME, exc, "Error loading scripts assembly.");
                    }
                }
            }
        }

        /// <summary>
        /// Asks the helper about each loaded assembly in turn and returns the first type found, or
        /// null when no assembly yields one.
        /// </summary>
        public Type GetScriptType(string scriptId, bool throwIfInvalid = true)
        {
            if (string.IsNullOrEmpty(scriptId))
                throw new ArgumentNullException(nameof(scriptId));

            foreach (var scriptAssembly in mScriptAssemblies.Values)
            {
                var scriptType = mScriptAssemblyHelper.GetScriptType(scriptId, scriptAssembly);
                if (scriptType != null) return scriptType;
            }
            
            return null;
        }

        /// <summary>
        /// Collects every type from every loaded script assembly into one list.
        /// </summary>
        public IEnumerable<Type> GetScriptTypes()
        {
            var types = new List<Type>();
            foreach (var scriptAssembly in mScriptAssemblies.Values)
            {
                types.AddRange(scriptAssembly.GetTypes());
            }

            return types;
        }

        /// <summary>
        /// An unknown container id yields an empty sequence.
        /// </summary>
        public IEnumerable<Type> GetScriptTypes(string containerId, bool throwIfInvalid = true)
        {
            if (string.IsNullOrEmpty(containerId))
                throw new ArgumentNullException(nameof(containerId));

            if (!mScriptAssemblies.TryGetValue(containerId, out var asm))
                return Enumerable.Empty<Type>();

            return asm.GetTypes();
        }
    }
}
