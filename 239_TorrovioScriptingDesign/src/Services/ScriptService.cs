/*
 * Compiles script source into in-memory assemblies and hands out the resulting types. It keeps one
 * record per script id holding committed and uncommitted compiled bytes, syntax trees and the
 * loaded assembly. An edit goes through Validate, which compiles into the uncommitted slot, then
 * CommitValidatedChanges or DiscardValidatedChanges. Committing clears the loaded assembly and
 * type, so GetTypeFromScriptInfo later reloads them and reports the old-to-new assembly swap.
 * Scripts owned by a pre-compiled provider skip compilation and take their type from that
 * provider. Type lists per container, and across all scripts, are cached and emptied on any code
 * change, discard, C# file addition or workspace close.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.CodeAnalysis;
using Torrovio.Core.AssemblyServices;
using Torrovio.Core.Shared;
using Torrovio.Design;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Scripting.Design.ScriptProviders;
using Torrovio.Scripting.Services;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Scripting.Design.Services
{
    [Service(typeof(IScriptService), ServiceType.Studio, SupportedContainers.Design | SupportedContainers.Studio)]
    [Service(typeof(IScriptValidatorService), ServiceType.Studio, SupportedContainers.Design)]
    [Service(typeof(IScriptTypeLoader), ServiceType.Studio, SupportedContainers.Design | SupportedContainers.Studio)]
    public class ScriptService : IScriptService, IScriptTypeLoader, IStartupInitialization, IScriptValidatorService
    {
        /// <summary>
        /// Keyed by container id. A null or empty container uses the default name, and the list
        /// from the parameterless GetScriptTypes uses the global name.
        /// </summary>
        private readonly ConcurrentDictionary<string, IEnumerable<Type>> mScriptTypeCache = new ConcurrentDictionary<string, IEnumerable<Type>>();
        private const string DEFAULT_CONTAINER_CACHE_NAME = "_default_";
        private const string GLOBAL_CACHE_NAME = "_global_";

        private readonly ICompilationService mCompilationService;
        private readonly ILogger mLogger;
        private readonly IDisabledAssemblyService mDisabledAssemblyService;
        private readonly IScriptProjectReferencesService mScriptProjectReferencesService;
        private readonly IAssemblyLoaderService mAssemblyLoader;
        private readonly IScriptProviderManager mScriptProviderManager;
        private readonly IAssemblyChangedService mAssemblyChangedService;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;

        /// <summary>
        /// One record per script id. The dictionary itself is also the lock object for every read
        /// and write of the records.
        /// </summary>
        private readonly Dictionary<string, ScriptInfo> mScriptDictionary = new Dictionary<string, ScriptInfo>();

        public ScriptService(
            ICompilationService compilationService,
            IAssemblyLoaderService assemblyLoader,
            IScriptProviderManager scriptProviderManager,
            IAssemblyChangedService assemblyChangedService,
            IWorkspaceIndexService workspaceIndexService,
            ILogger logger,
            IDisabledAssemblyService disabledAssemblyService,
            IScriptProjectReferencesService scriptProjectReferencesService)
        {
            this.mCompilationService = compilationService;
            this.mLogger = logger;
            this.mDisabledAssemblyService = disabledAssemblyService;
            this.mScriptProjectReferencesService = scriptProjectReferencesService;
            this.mAssemblyLoader = assemblyLoader;
            this.mScriptProviderManager = scriptProviderManager;
            this.mAssemblyChangedService = assemblyChangedService;
            this.mWorkspaceIndexService = workspaceIndexService;
        }

        public void Initialize()
        {
            // Subscribed here, not in the constructor. Until Initialize runs, the caches are not
            // cleared on workspace close or on C# file addition.
            this.mWorkspaceIndexService.Closed += this.WorkspaceIndexService_Closed;
            this.mWorkspaceIndexService.FileAdded += this.WorkspaceIndexService_FileAdded;
        }

        /// <summary>
        /// Raised only from CommitValidatedChanges, and only when the script's type had been loaded
        /// before the commit.
        /// </summary>
        public event EventHandler<ScriptChangeEventArgs> ScriptModified;

        /// <summary>
        /// Sets a script's committed code baseline without compiling, creating the record if
        /// needed. Blank code clears all compiled state. Other code resets compiled state only when
        /// its parsed tree differs from the stored one, so repeating the same code keeps the loaded
        /// assembly and type. Any pending validated change is dropped in both cases.
        /// </summary>
        public void InitializeScript(string scriptId, string code)
        {
            if (string.IsNullOrEmpty(scriptId))
            {
                throw new ArgumentNullException(nameof(scriptId));
            }

            lock (this.mScriptDictionary)
            {
                ScriptInfo scriptInfo;
                if (!this.mScriptDictionary.TryGetValue(scriptId, out scriptInfo))
                {
                    scriptInfo = new ScriptInfo(scriptId);
                    this.mScriptDictionary.Add(scriptId, scriptInfo);
                }

                scriptInfo.UncommittedSyntaxTree = null;
                scriptInfo.UncommittedAssemblyData = null;

                if (string.IsNullOrWhiteSpace(code))
                {
                    scriptInfo.ScriptType = null;
                    scriptInfo.SyntaxTree = null;
                    scriptInfo.AssemblyData = null;
                    scriptInfo.Assembly = null;
                }
                else
                {
                    // check if the code has changed
                    var tree = this.mCompilationService.Parse(code);
                    // An equivalent tree keeps the current assembly and type. A different one
                    // drops them and empties every cached type list, since those lists may hold
                    // the old type.
                    if (!tree.IsEquivalentTo(scriptInfo.SyntaxTree))
                    {
                        scriptInfo.SyntaxTree = tree;
                        this.ClearScriptTypeCache();
                        scriptInfo.ScriptType = null;
                        scriptInfo.AssemblyData = null;
                        scriptInfo.Assembly = null;
                    }
                }
            }
        }

        /// <summary>
        /// Compiles the code into a freshly named assembly while holding the lock, so other script
        /// calls wait for the compile. On success the bytes and tree become the script's
        /// uncommitted change; committed state is untouched. On failure any earlier uncommitted
        /// change stays as it was. Both out values are set before the success test, and warnings is
        /// true when any diagnostic is a warning, even on success.
        /// </summary>
        public bool Validate(string scriptId, string code, out IEnumerable<IDiagnosticInfo> diagnosticInfos, out bool warnings)
        {
            if (string.IsNullOrEmpty(scriptId))
            {
                throw new ArgumentNullException(nameof(scriptId));
            }

            if (string.IsNullOrWhiteSpace(code))
            {
                throw new ArgumentNullException(nameof(code));
            }

            lock (this.mScriptDictionary)
            {
                ScriptInfo scriptInfo;
                if (!this.mScriptDictionary.TryGetValue(scriptId, out scriptInfo))
                {
                    scriptInfo = new ScriptInfo(scriptId);
                    this.mScriptDictionary.Add(scriptId, scriptInfo);
                }

                // get the assembly data for the updated code
                SyntaxTree syntaxTree;
                var result = this.GetAssemblyData(code, out syntaxTree);

                diagnosticInfos = result.DiagnosticInfos;
                warnings = diagnosticInfos.Any(d => d.Severity == DiagnosticSeverity.Warning);

                // return true if compilation succeeds
                if (result.Success)
                {
                    scriptInfo.UncommittedAssemblyData = result.AssemblyData;
                    scriptInfo.UncommittedSyntaxTree = syntaxTree;
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Reports committed bytes through the return value and pending validated bytes through the
        /// out value. An unknown id gives false and false and adds no record.
        /// </summary>
        public bool HasAssemblyData(string scriptId, out bool uncommittedChanges)
        {
            if (string.IsNullOrEmpty(scriptId))
            {
                throw new ArgumentNullException(nameof(scriptId));
            }

            lock (this.mScriptDictionary)
            {
                ScriptInfo scriptInfo;
                if (this.mScriptDictionary.TryGetValue(scriptId, out scriptInfo))
                {
                    uncommittedChanges = scriptInfo.UncommittedAssemblyData != null;
                    return (scriptInfo.AssemblyData != null);
                }

                uncommittedChanges = false;
                return false;
            }
        }

        public bool HasUncommittedChanges(string scriptId)
        {
            if (string.IsNullOrEmpty(scriptId))
            {
                throw new ArgumentNullException(nameof(scriptId));
            }

            lock (this.mScriptDictionary)
            {
                ScriptInfo scriptInfo;
                if (this.mScriptDictionary.TryGetValue(scriptId, out scriptInfo))
                {
                    return scriptInfo.UncommittedAssemblyData != null;
                }

                return false;
            }
        }

        /// <summary>
        /// Moves the validated bytes and tree into the committed slots and keeps the loaded
        /// assembly as PreviousAssembly for the next load to report. An unknown id throws. A known
        /// id with nothing pending only logs a warning.
        /// </summary>
        public void CommitValidatedChanges(string scriptId)
        {
            if (string.IsNullOrEmpty(scriptId))
            {
                throw new ArgumentNullException(nameof(scriptId));
            }

            lock (this.mScriptDictionary)
            {
                ScriptInfo scriptInfo;
                if (this.mScriptDictionary.TryGetValue(scriptId, out scriptInfo))
                {
                    if (scriptInfo.UncommittedAssemblyData != null)
                    {
                        // Captured before the reset below, because the event needs the old type
                        // and the old tree.
                        var scriptType = scriptInfo.ScriptType;
                        var oldSyntaxTree = scriptInfo.SyntaxTree;

                        // Kept until GetTypeFromScriptInfo loads the new bytes and passes both
                        // assemblies to OnAssemblyChanged.
                        scriptInfo.PreviousAssembly = scriptInfo.Assembly;
                        scriptInfo.AssemblyData = scriptInfo.UncommittedAssemblyData;
                        scriptInfo.SyntaxTree = scriptInfo.UncommittedSyntaxTree;
                        scriptInfo.UncommittedAssemblyData = null;
                        scriptInfo.UncommittedSyntaxTree = null;

                        // clear assembly and type so they are reloaded next time they are needed
                        scriptInfo.Assembly = null;
                        scriptInfo.ScriptType = null;

                        this.ClearScriptTypeCache();

                        if (scriptType != null)
                        {
                            // Raised while the dictionary lock is held, so handlers run before
                            // this method returns. A handler that calls back on another thread
                            // would wait for the lock.
                            this.ScriptModified?.Invoke(this, new ScriptChangeEventArgs(scriptId, oldSyntaxTree, scriptInfo.SyntaxTree, scriptType));
                        }
                    }
                    else
                    {
                        mLogger.LogWarning<ScriptService>(StudioLoggerConsts.SCRIPT, $"No uncommitted changes to commit.  ScriptId: {scriptId}");
                    }
                }
                else
                {
                    throw new ApplicationException("Could not find script with Id: " + scriptId);
                }
            }
        }

        /// <summary>
        /// Clears only the pending bytes. The pending tree stays set, but CommitValidatedChanges
        /// tests only the bytes, and the next successful Validate overwrites the tree. An unknown
        /// id throws.
        /// </summary>
        public void DiscardValidatedChanges(string scriptId)
        {
            if (string.IsNullOrEmpty(scriptId))
            {
                throw new ArgumentNullException(nameof(scriptId));
            }

            lock (this.mScriptDictionary)
            {
                ScriptInfo scriptInfo;
                if (this.mScriptDictionary.TryGetValue(scriptId, out scriptInfo))
                {
                    scriptInfo.UncommittedAssemblyData = null;
                }
                else
                {
                    throw new ApplicationException("Could not find script with Id: " + scriptId);
                }
            }
        }

        /// <summary>
        /// Removes the record and empties every cached type list. If an assembly had been loaded,
        /// it is reported as replaced by null. An unknown id is ignored.
        /// </summary>
        public void DiscardScript(string scriptId)
        {
            if (string.IsNullOrWhiteSpace(scriptId))
            {
                throw new ArgumentNullException(nameof(scriptId));
            }

            lock (this.mScriptDictionary)
            {
                if (this.mScriptDictionary.ContainsKey(scriptId))
                {
                    var scriptInfo = this.mScriptDictionary[scriptId];
                    this.mScriptDictionary.Remove(scriptId);
                    this.ClearScriptTypeCache();

                    if (scriptInfo.Assembly != null)
                    {
                        this.mAssemblyChangedService.OnAssemblyChanged(scriptInfo.Assembly, null);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the reference list passed to every compile: the locations of the script project's
        /// referenced assemblies, plus the assemblies that define ScriptIdAttribute and
        /// ServiceAttribute. A new list is built on each call.
        /// </summary>
        public IEnumerable<string> GetReferencedAssemblies()
        {
            // build list of referenced assemblies
            List<string> referencedAssemblies = this.mScriptProjectReferencesService.GetReferencedAssemblies().Select(a => a.Location).ToList();
            referencedAssemblies.Add(typeof(ScriptIdAttribute).Assembly.Location);
            referencedAssemblies.Add(typeof(ServiceAttribute).Assembly.Location);
            return referencedAssemblies;
        }

        /// <summary>
        /// Creates an empty record for an unknown id, then resolves its type lazily. With
        /// throwIfInvalid false, blank source or a failed compile gives null instead of an
        /// exception. The new record stays in the dictionary either way.
        /// </summary>
        public Type GetScriptType(string scriptId, bool throwIfInvalid = true)
        {
            if (string.IsNullOrWhiteSpace(scriptId))
            {
                throw new ArgumentNullException(nameof(scriptId));
            }

            lock (this.mScriptDictionary)
            {
                ScriptInfo scriptInfo;
                if (!this.mScriptDictionary.TryGetValue(scriptId, out scriptInfo))
                {
                    scriptInfo = new ScriptInfo(scriptId);
                    this.mScriptDictionary.Add(scriptId, scriptInfo);
                }

                var type = this.GetTypeFromScriptInfo(scriptInfo);
                if (throwIfInvalid && type == null)
                {
                    throw new ApplicationException("Compilation failed. ScriptId: " + scriptInfo.ScriptId);
                }

                return type;
            }
        }

        public IEnumerable<Type> GetScriptTypes()
        {
            // Until a cache clear, every call returns the same cached array.
            if (TryGetGlobalCachedScriptTypes(out var cachedTypes))
            {
                return cachedTypes;
            }

            List<Type> scriptTypes = new List<Type>();
            lock (this.mScriptDictionary)
            {
                // Only records with committed bytes take part. A record with bytes that still
                // yields no type throws, whatever the caller wants.
                foreach (ScriptInfo scriptInfo in this.mScriptDictionary.Values)
                {
                    if (scriptInfo.AssemblyData != null)
                    {
                        var type = this.GetTypeFromScriptInfo(scriptInfo);
                        if (type == null)
                        {
                            throw new ApplicationException("Compilation failed. ScriptId: " + scriptInfo.ScriptId);
                        }
                        scriptTypes.Add(type);
                    }
                }
            }

            // get types from pre-compiled script providers
            foreach (var preCompiledScriptProvider in this.mScriptProviderManager.GetPreCompiledProviders())
            {
                scriptTypes.AddRange(preCompiledScriptProvider.GetScriptTypes());
            }

            // Distinct drops a type that came both from a record and from a pre-compiled provider.
            cachedTypes = scriptTypes.Distinct().ToArray();
            CacheGlobalScriptTypes(cachedTypes);

            return cachedTypes;
        }

        /// <summary>
        /// An empty id is treated as null, so both share the default cache entry. When a
        /// pre-compiled provider owns the container, its list is returned directly and not cached.
        /// Otherwise, script ids come from every source provider, and each script is compiled
        /// through GetScriptType.
        /// </summary>
        public IEnumerable<Type> GetScriptTypes(string containerId, bool throwIfInvalid = true)
        {
            if (containerId == string.Empty)
            {
                containerId = null;
            }

            if (TryGetCachedScriptTypes(containerId, out var cachedTypes))
            {
                return cachedTypes;
            }

            // check for pre-compiled provider
            var preCompiledProvider = mScriptProviderManager.GetPreCompiledProviderForContainer(containerId);
            if (preCompiledProvider != null)
            {
                return preCompiledProvider.GetScriptTypes();
            }

            // get scripts owned by all script providers
            List<string> scriptIds = new List<string>();
            foreach (var provider in this.mScriptProviderManager.GetProviders())
            {
                // A script is included when it belongs to this container or is not associated with
                // a component. For example, with container A, an unassociated script in container
                // B is included, but an associated script in B is not.
                scriptIds.AddRange(provider.GetAllScriptInformation(false).Where(s => s.ContainerId == containerId || !s.AssociatedWithComponent).Select(s => s.ScriptId));
            }

            // get types for all scripts for the given container
            var containerAssemblyTypes = new List<Type>();
            foreach (string scriptId in scriptIds)
            {
                // Each call takes the dictionary lock on its own. With throwIfInvalid false,
                // scripts that fail to compile are left out of the list.
                var scriptType = this.GetScriptType(scriptId, throwIfInvalid);
                if (scriptType != null)
                {
                    containerAssemblyTypes.Add(scriptType);
                }
            }

            // Cached even when failing scripts were left out, so they stay missing until something
            // clears the cache.
            CacheScriptTypes(containerId, containerAssemblyTypes);

            return containerAssemblyTypes;
        }

        // validate script without saving it
        public bool Validate(string code, out IEnumerable<string> errors)
        {
            // Compiles only to check the code: no record is created or changed. The errors value
            // is a lazy projection of the diagnostic messages.
            if (string.IsNullOrWhiteSpace(code))
            {
                throw new ArgumentNullException(nameof(code));
            }

            // get the assembly data for the updated code
            var result = GetAssemblyData(code, out var syntaxTree);
            errors = result.DiagnosticInfos.Select(info => info.Message);

            // return true if compilation succeeds
            return result.Success;
        }

        #region protected
        /// <summary>
        /// Get the assembly as a byte array.
        /// </summary>
        protected internal byte[] GetAssemblyData(string scriptId)
        {
            // Returns committed bytes only. Gives null for an unknown id or a script that has not
            // been compiled.
            lock (this.mScriptDictionary)
            {
                ScriptInfo scriptInfo;
                if (this.mScriptDictionary.TryGetValue(scriptId, out scriptInfo))
                {
                    return scriptInfo.AssemblyData;
                }

                return null;
            }
        }
        #endregion

        #region private
        private bool TryGetCachedScriptTypes(string containerId, out IEnumerable<Type> scriptTypes)
        {
            // A null or empty id maps to the default key. The global name passes through
            // unchanged.
            if (string.IsNullOrEmpty(containerId))
            {
                containerId = DEFAULT_CONTAINER_CACHE_NAME;
            }

            return mScriptTypeCache.TryGetValue(containerId, out scriptTypes);
        }

        private bool TryGetGlobalCachedScriptTypes(out IEnumerable<Type> scriptTypes)
        {
            return TryGetCachedScriptTypes(GLOBAL_CACHE_NAME, out scriptTypes);
        }

        private void CacheScriptTypes(string containerId, IEnumerable<Type> scriptTypes)
        {
            if (string.IsNullOrEmpty(containerId))
            {
                containerId = DEFAULT_CONTAINER_CACHE_NAME;
            }
            // Replaces any list already stored for the key.
            mScriptTypeCache.AddOrUpdate(containerId, scriptTypes, (key, oldTypes) => scriptTypes);
        }

        private void CacheGlobalScriptTypes(IEnumerable<Type> scriptTypes)
        {
            CacheScriptTypes(GLOBAL_CACHE_NAME, scriptTypes);
        }

        private void ClearScriptTypeCache()
        {
            // Drops every container list and the global list together; no single entry is ever
            // removed alone.
            mScriptTypeCache.Clear();
        }

        /// <summary>
        /// A new Guid string with its hyphens turned into underscores gives each compilation its
        /// own assembly name.
        /// </summary>
        private string GetAssemblyName()
        {
            // create
            return Guid.NewGuid().ToString().Replace('-', '_').Replace('\\', '_');
        }

        /// <summary>
        /// Compiles with debug optimization against GetReferencedAssemblies. A failure logs a
        /// general error and then each diagnostic. The result is returned in both cases, so callers
        /// can read success and diagnostics.
        /// </summary>
        private ICompileResult GetAssemblyData(string code, out SyntaxTree syntaxTree)
        {
            // build list of referenced assemblies
            var referencedAssemblies = GetReferencedAssemblies();

            // get unique assembly name
            var assemblyName = GetAssemblyName();

            var result = this.mCompilationService.Emit(assemblyName, code, referencedAssemblies, OptimizationLevel.Debug, out syntaxTree);
            if (!result.Success)
            {
                this.mLogger.LogError<ScriptService>(StudioLoggerConsts.SCRIPT, "Error compiling script assembly.");
                this.mCompilationService.LogDiagnostics(result.DiagnosticInfos);
            }

            return result;
        }

        /// <summary>
        /// Resolves a type in this order: the cached type; then a pre-compiled provider that owns
        /// the id, whose answer is not stored on the record; then compiling the provider's source
        /// when no committed bytes exist; then loading the bytes once. Callers hold the dictionary
        /// lock.
        /// </summary>
        private Type GetTypeFromScriptInfo(ScriptInfo scriptInfo)
        {
            if (scriptInfo.ScriptType != null)
            {
                return scriptInfo.ScriptType;
            }

            // if the script is owned by a pre-compiled provider, get the script type from the provider
            var preCompiledProvider = mScriptProviderManager.GetPreCompiledProvider(scriptInfo.ScriptId);
            if (preCompiledProvider != null)
            {
                return preCompiledProvider.GetScriptType(scriptInfo.ScriptId);
            }

            if (scriptInfo.AssemblyData == null)
            {
                // get the source from the script provider
                var provider = mScriptProviderManager.GetProvider(scriptInfo.ScriptId);
                var source = provider.GetSource(scriptInfo.ScriptId);

                // check for empty source
                if (string.IsNullOrWhiteSpace(source))
                {
                    return null;
                }

                // get assembly data for source
                var result = GetAssemblyData(source, out var syntaxTree);

                // Blank source or a failed compile returns null and stores nothing, so the next
                // call tries again.
                if (!result.Success)
                {
                    return null;
                }

                scriptInfo.SyntaxTree = syntaxTree;
                // Stored as committed, so later calls skip recompiling this source.
                scriptInfo.AssemblyData = result.AssemblyData;
            }

            if (scriptInfo.Assembly == null)
            {
                // limiting the assembly loading to when the script type is needed
                scriptInfo.Assembly = this.mAssemblyLoader.LoadBytes(scriptInfo.AssemblyData);
                // Only the first public class becomes the script type. If there is none, the type
                // stays null, and because Assembly is now set, later calls return null without
                // loading again.
                scriptInfo.ScriptType = scriptInfo.Assembly.GetTypes().FirstOrDefault(t => t.IsClass && t.IsPublic);

                // Happens only after a commit replaced a loaded assembly; a first load has no
                // previous assembly to report.
                if (scriptInfo.PreviousAssembly != null)
                {
                    // notify that the assembly has changed (e.g. when the script has changed)
                    this.mAssemblyChangedService.OnAssemblyChanged(scriptInfo.PreviousAssembly, scriptInfo.Assembly);
                }
            }

            return scriptInfo.ScriptType;
        }

        // a code file added (a UI connector, a script) is a script the types of the containers did not hold
        private void WorkspaceIndexService_FileAdded(object sender, FileInformationEventArgs e)
        {
            // Only C# code files count. The script records are left alone, so compiled assemblies
            // survive and only the type lists are rebuilt.
            if (e.FileInfo.Type == DesignerType.CSharpCode)
            {
                ClearScriptTypeCache();
            }
        }

        private void WorkspaceIndexService_Closed(object sender, EventArgs e)
        {
            // clear the dictionary when the workspace closed
            lock (mScriptDictionary)
            {
                // Every loaded script assembly is passed to the disabled assembly service before
                // its record is dropped.
                foreach (var scriptInfo in mScriptDictionary.Values)
                {
                    if (scriptInfo.Assembly != null)
                    {
                        // make sure assembly is disabled
                        this.mDisabledAssemblyService.Disable(scriptInfo.Assembly.Assembly);
                    }
                }
                mScriptDictionary.Clear();
            }
            // Runs after the lock is released; the type cache is a concurrent dictionary and needs
            // no outer lock.
            ClearScriptTypeCache();
        }
        #endregion

        #region Nested Types
        /// <summary>
        /// Holds one script's committed and pending compiled state, plus its lazily loaded assembly
        /// and type. It is read and written only under the mScriptDictionary lock.
        /// </summary>
        [DebuggerDisplay("{ScriptId,nq}, {ScriptType}")]
        private class ScriptInfo
        {
            public string ScriptId { get; }

            // compiled dll in bytes to be saved with script
            public byte[] AssemblyData { get; set; }

            // compiled dll in bytes for uncommitted changes
            public byte[] UncommittedAssemblyData { get; set; }

            // syntax tree used to detect code changes.
            public SyntaxTree SyntaxTree { get; set; }

            /// <summary>
            /// Set together with UncommittedAssemblyData by a successful Validate, and moved into
            /// SyntaxTree on commit.
            /// </summary>
            public SyntaxTree UncommittedSyntaxTree { get; set; }

            // dll generated from script
            public IAssembly Assembly { get; set; }

            // previous dll generated from script (used when script is modified, but the dll is still loaded in the app domain)
            public IAssembly PreviousAssembly { get; set; }

            /// <summary>
            /// Null until the first successful load. Set back to null whenever the code or the
            /// committed bytes change.
            /// </summary>
            public Type ScriptType { get; set; }

            public ScriptInfo(string scriptId)
            {
                this.ScriptId = scriptId;
            }
        }
        #endregion
    }
}
