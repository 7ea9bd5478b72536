/*
 * Reports which design-component containers own scripts and builds assembly bytes for any one of
 * them. GetAssemblyIds returns the ids of workspace DesignComponent files that own at least one
 * script from any provider. It adds a sentinel id when some script has a null ContainerId.
 * GetAssemblyData maps that sentinel back to null before asking the deployment creator for bytes,
 * so every id returned by GetAssemblyIds can be passed straight back in. The class holds no
 * mutable state beyond its injected services.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrovio.Core.Shared;
using Torrovio.Design.Models;
using Torrovio.RaltaRix;
using Torrovio.Scripting.Services;
using Torrovio.Studio.Shared;
using AutomationLib = RaltaRix;
using IExSvc = Torrovio.Design.Services;

namespace Torrovio.Scripting.Design.Services {
    [Service(typeof(IScriptAssemblyProvider), ServiceType.Singleton, SupportedContainers.Designer)]
    public class ScriptAssemblyProvider : IScriptAssemblyProvider {
        #region Fields 

        private const string DEFAULT_CONTEXT = "_default_";
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IScriptProviderManager mScriptProviderManager;
        private readonly IExSvc.IDeploymentScriptAssemblyCreator mScriptAssemblyCreator;

        #endregion

        #region Constructors 

        /// <summary>    
        /// Initializes a new instance of the <see cref="ScriptAssemblyProvider"/> class.
        /// </summary>
        /// <param name="workspaceIndexService">The <see cref="IWorkspaceIndexService"/> to use.</param>
        /// <param name="scriptProviderManager">The <see cref="IScriptProviderManager"/> to use.</param>
        /// <param name="scriptAssemblyCreator">The <see cref="IExSvc.IDeploymentScriptAssemblyCreator"/> to use.</param>
        public ScriptAssemblyProvider(IWorkspaceIndexService workspaceIndexService, IScriptProviderManager scriptProviderManager, IExSvc.IDeploymentScriptAssemblyCreator scriptAssemblyCreator) {
            this.mWorkspaceIndexService = workspaceIndexService;
            this.mScriptProviderManager = scriptProviderManager;
            this.mScriptAssemblyCreator = scriptAssemblyCreator;
        }

        #endregion

        #region Methods 

        /// <summary>    
        /// Gets the unique identifiers of all the assemblies that is provided.
        /// </summary>
        /// <returns>The string Unique identifiers of the assemblies that is provided.</returns>
        public List<string> GetAssemblyIds() {
            var assemblyIds = new List<string>();
            // The query is lazy, and HasScripts runs once per component id, walking every provider
            // each time, so cost grows with components times providers times scripts.
            var container = this.mWorkspaceIndexService.GetAllFiles().Where(f => f.Type == DesignerType.DesignComponent).Select(f => f.Id);
            assemblyIds.AddRange(container.Where(c => HasScripts(c)));
            // Check for global container scripts.
            if (HasScripts(null)) {
                assemblyIds.Add(DEFAULT_CONTEXT);
            }

            return assemblyIds;
        }

        /// <summary>    
        /// Gets the assembly data for the specified assembly identifier.
        /// </summary>
        /// <param name="assemblyId">The string Identifier of the assembly whose data is to be retrieved</param>
        /// <returns>Array of bytes which holds the specified assembly information.</returns>
        public byte[] GetAssemblyData(string assemblyId) {
            // An empty id throws ArgumentNullException as well, so the only way to reach the null
            // container is through DEFAULT_CONTEXT.
            if (String.IsNullOrEmpty(assemblyId)) {
                throw new ArgumentNullException("assemblyId");
            }

            // Turns the sentinel back into the null container id that HasScripts matched, so the
            // creator builds the assembly for unowned scripts.
            if (assemblyId == DEFAULT_CONTEXT) {
                assemblyId = null;
            }

            return this.mScriptAssemblyCreator.CreateScriptAssembly(assemblyId, false);
        }

        /// <summary>
        /// Returns true at the first provider that has any script whose ContainerId equals
        /// containerId, using string ==, so null matches only null; with no providers or no
        /// matching scripts it returns false.
        /// </summary>
        private bool HasScripts(string containerId) {
            foreach (var provider in this.mScriptProviderManager.GetProviders()) {
                if (provider.GetAllScriptInformation(true).Any(s => s.ContainerId == containerId)) {
                    return true;
                }
            }

            return false;
        }

        #endregion
    }
}
