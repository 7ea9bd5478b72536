/*
 * Serves script types from assemblies that are already compiled and stored as asset files, loading
 * each assembly from its bytes. Each assembly's types are indexed by script id, and the assembly
 * is also indexed by container id when it is not a project asset. Every query first calls
 * UpdateDictionary, which scans all asset script assembly files under a lock and loads those not
 * yet indexed. Closing the workspace index empties both dictionaries, so the next query rebuilds
 * them from the assets. Initialize must run once: it registers the provider through the base class
 * and subscribes to the close event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrovio.Core.AssemblyServices;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Services;
using Torrovio.Scripting.Design.Services;
using Torrovio.Scripting.Services;
using Torrovio.Studio.Shared;

namespace Torrovio.Scripting.Design.ScriptProviders
{
    [Service(typeof(IAssetScriptProvider), ServiceType.Studio, SupportedContainers.Design)]
    public class AssetScriptProvider : BasePreCompiledScriptProvider, IAssetScriptProvider
    {
        #region Members
        /// <summary>
        /// Stops a second Initialize call from registering the provider again and from adding a
        /// second Closed handler.
        /// </summary>
        private bool mInitialized;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IAssemblyLoaderService mAssemblyLoader;
        private readonly IAssetManager mAssetManager;
        private readonly IScriptAssemblyHelper mScriptAssemblyHelper;

        /// <summary>
        /// Held by UpdateDictionary, the Closed handler and GetScriptCount. The lookups that run
        /// after UpdateDictionary read the dictionaries without holding it.
        /// </summary>
        private readonly object mDictionaryLock = new object();
        /// <summary>
        /// Maps a container id to its loaded assembly, with ids compared case-insensitively.
        /// Project assets never get an entry here.
        /// </summary>
        private readonly Dictionary<string, IAssembly> mAssembliesByContainerId = new Dictionary<string, IAssembly>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Maps a script id to its type across every loaded assembly. Keys use the default
        /// case-sensitive comparison, and the first type found for an id keeps the slot.
        /// </summary>
        private readonly Dictionary<string, Type> mScriptTypeDictionary = new Dictionary<string, Type>();
        #endregion

        public AssetScriptProvider(IScriptProviderManager scriptProviderManager,
            IWorkspaceIndexService workspaceIndexService,
            IAssemblyLoaderService assemblyLoader,
            IAssetManager assetManager,
            IScriptAssemblyHelper scriptAssemblyHelper) : base(scriptProviderManager)
        {
            this.mWorkspaceIndexService = workspaceIndexService;
            this.mAssemblyLoader = assemblyLoader;
            this.mAssetManager = assetManager;
            this.mScriptAssemblyHelper = scriptAssemblyHelper;
        }

        #region IStartupInitialization
        public override void Initialize()
        {
            if (this.mInitialized)
            {
                return;
            }

            base.Initialize();

            // After a workspace close, the handler empties both dictionaries and the next query
            // reloads everything from the asset files.
            this.mWorkspaceIndexService.Closed += this.WorkspaceIndexService_Closed;

            // Fills the dictionaries up front. Every later query still rescans the asset list.
            UpdateDictionary();
            this.mInitialized = true;
        }
        #endregion

        #region IScriptProvider
        public override bool OwnsScript(string scriptId)
        {
            // Returns false for a null or empty id instead of letting GetScriptType throw.
            return string.IsNullOrEmpty(scriptId) ? false : GetScriptType(scriptId) != null;
        }

        public override bool OwnsContainerScripts(string containerId)
        {
            if (String.IsNullOrEmpty(containerId))
            {
                return false;
            }

            // Refreshes first, so an assembly for a container added since the last call is found.
            UpdateDictionary();

            return (GetContainerAssembly(containerId) != null);
        }

        public override Type GetScriptType(string scriptId)
        {
            if (string.IsNullOrEmpty(scriptId))
            {
                throw new ArgumentNullException(nameof(scriptId));
            }

            UpdateDictionary();

            // An unknown id yields null rather than an exception.
            if (this.mScriptTypeDictionary.TryGetValue(scriptId, out var scriptType))
            {
                return scriptType;
            }

            return null;
        }

        public override IEnumerable<Type> GetScriptTypes()
        {
            UpdateDictionary();
            // Returns the dictionary's live Values view rather than a copy. A later refresh or
            // workspace close changes what the caller sees.
            return this.mScriptTypeDictionary.Values;
        }

        public override IEnumerable<Type> GetScriptTypes(string containerId)
        {
            if (String.IsNullOrEmpty(containerId))
            {
                return Enumerable.Empty<Type>();
            }

            UpdateDictionary();

            var assembly = GetContainerAssembly(containerId);

            if (assembly == null)
            {
                return Enumerable.Empty<Type>();
            }

            // Returns every type in the container's assembly, including types that have no script
            // id mapping.
            return assembly.GetTypes();
        }
        #endregion

        #region private
        /// <summary>
        /// Walks all asset script assembly files. For each file it decides a container id, skips
        /// containers already indexed, loads the bytes as an assembly and records script-id-to-type
        /// pairs. The whole scan runs under mDictionaryLock.
        /// </summary>
        private void UpdateDictionary()
        {
            lock (this.mDictionaryLock)
            {
                var allScriptAssemblyAssets = this.mAssetManager.GetAllAssetScriptAssemblyFiles(false);
                foreach (string path in allScriptAssemblyAssets)
                {
                    var file = this.mAssetManager.GetAssetFile(path);

                    string containerId;
                    // A project asset gets a null container id, so the skip check below never
                    // applies to it. Its bytes are read and loaded on every refresh, though only
                    // script ids not yet present are added.
                    if (this.mAssetManager.IsProjectAsset(file, out _, out _))
                    {
                        containerId = null;
                    }
                    else
                    {
                        var info = this.mAssetManager.GetAssetInfo(file);
                        containerId = info.Id;
                    }

                    // A container already indexed keeps its first assembly, so it is loaded only
                    // once per workspace session.
                    if (containerId != null && this.mAssembliesByContainerId.ContainsKey(containerId))
                    {
                        continue;
                    }

                    // for new scripts, load assembly
                    byte[] bytes = this.mAssetManager.ReadAllBytes(path);

                    var assembly = this.mAssemblyLoader.LoadBytes(bytes);
                    if (containerId != null)
                    {
                        this.mAssembliesByContainerId.Add(containerId, assembly);
                    }

                    // Only types for which the helper yields a script id are mapped. An id already
                    // present keeps its earlier type.
                    foreach (Type type in assembly.GetTypes())
                    {
                        // map the script id to its type
                        if (this.mScriptAssemblyHelper.TryGetScriptIdForType(type, out string scriptId) && !this.mScriptTypeDictionary.ContainsKey(scriptId))
                        {
                            this.mScriptTypeDictionary.Add(scriptId, type);
                        }
                    }
                }
            }
        }

        private IAssembly GetContainerAssembly(string containerId)
        {
            // Relies on UpdateDictionary having run first and reads without the lock. An unknown
            // container gives null.
            this.mAssembliesByContainerId.TryGetValue(containerId, out var assembly);
            return assembly;
        }

        /// <summary>
        /// Forgets every loaded assembly and type mapping, so the next query reloads them from the
        /// asset bytes.
        /// </summary>
        private void WorkspaceIndexService_Closed(object sender, EventArgs e)
        {
            lock (this.mDictionaryLock)
            {
                this.mAssembliesByContainerId.Clear();
                this.mScriptTypeDictionary.Clear();
            }
        }
        #endregion

        #region protected
        /// <summary>
        /// Reads the count under the same lock the refresh uses, so it never sees a scan half done.
        /// </summary>
        protected internal int GetScriptCount()
        {
            lock (this.mDictionaryLock)
            {
                return this.mScriptTypeDictionary.Count;
            }
        }
        #endregion

    }
}
