/*
 * Reads, adds and removes the dependency list that a design component stores in its ComponentInfo,
 * and answers whether one dependency is in use. GetDependencies returns the stored ids, optionally
 * filtered to those the component dictionary can resolve. For a scriptlet inside a server-side
 * flow, it adds the flow and drops the global embedded-scriptlets container. Add and delete follow
 * one of two paths. If the component's designer is open, they edit the in-memory list, raise
 * change notifications with undo suspended, and save the designer. Otherwise they find the
 * component's file in the workspace index and let the helper service edit that file by path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using RaltaRix;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using Torrovio.Core;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Design.Services
{
    /// <summary>
    /// Registered as a singleton in the Studio container, so one instance and its injected services
    /// are shared by every caller there.
    /// </summary>
    [Service(typeof(IDesignComponentDependenciesService), ServiceType.Singleton, SupportedContainers.Studio)]
    public class DesignComponentDependenciesService : IDesignComponentDependenciesService
    {
        private readonly ILogger mLogger;
        private readonly IDesignerIndexService mDesignerIndexService;
        private readonly IConnectableDependenciesService mConnectableDependenciesService;
        private readonly IDesignComponentHelperService mDesignComponentHelperService;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IStudioScopedAutomationHelper mScopedAutomationHelper;
        private readonly IComponentInfoService mComponentInfoService;
        private readonly IGlobalContainerHelper mGlobalContainerHelper;
        private readonly IComponentDictionaryService mComponentDictionaryService;
        private readonly Torrovio.RaltaRix.Design.IAssetManager mAssetManager;
        public DesignComponentDependenciesService(ILogger logger, IDesignerIndexService designerIndexService,
            IConnectableDependenciesService connectableDependenciesService, IDesignComponentHelperService designComponentHelperService,
            IWorkspaceIndexService workspaceIndexService, IStudioScopedAutomationHelper scopedAutomationHelper, IComponentInfoService componentInfoService,
            IGlobalContainerHelper globalContainerHelper, IComponentDictionaryService componentDictionaryService, Torrovio.RaltaRix.Design.IAssetManager assetManager)
        {
            mLogger = logger;
            mDesignerIndexService = designerIndexService;
            mConnectableDependenciesService = connectableDependenciesService;
            mDesignComponentHelperService = designComponentHelperService;
            mWorkspaceIndexService = workspaceIndexService;
            mScopedAutomationHelper = scopedAutomationHelper;
            mComponentInfoService = componentInfoService;
            mGlobalContainerHelper = globalContainerHelper;
            mComponentDictionaryService = componentDictionaryService;
            mAssetManager = assetManager;
        }

        /// <summary>
        /// Always validates, so ids the component dictionary cannot resolve are left out of the
        /// result.
        /// </summary>
        public IEnumerable<string> GetDependencies(IDesignComponent designComponent)
        {
            return GetDependencies(designComponent, true);
        }

        public IEnumerable<string> GetDependencies(IDesignComponent designComponent, bool validateDependencies)
        {
            if (designComponent == null)
            {
                throw new ArgumentNullException(nameof(designComponent));
            }

            // A missing ComponentInfo and a missing Dependencies collection are both treated as
            // having no dependencies, so the method returns an empty sequence instead of throwing.
            ICollection<DesignComponentDependency> Dependencies = designComponent.ComponentInfo?.Dependencies;
            //if Dependencies hasn't been defined
            if (Dependencies == null)
            {
                return Enumerable.Empty<string>();
            }

            List<string> depenedencies;

            if (validateDependencies)
            {
                // With validation on, a stored dependency is kept only when the component
                // dictionary resolves its Id; unresolvable ids are dropped silently. Each kept id
                // is returned through ComponentIdentity.ToString.
                depenedencies = new List<string>(Dependencies
                                                .Where(d => mComponentDictionaryService.TryGet(d.Id, out IComponent _))
                                                .Select(id => id.Id.ToString()));
            }
            else
            {
                depenedencies = new List<string>(Dependencies.Select(id => id.Id.ToString()));
            }

            // Only scriptlets get the extra container handling below; every other kind returns
            // just the stored ids.
            if (mComponentInfoService.IsDesignComponentKind(designComponent, DesignComponentKind.Scriptlet))
            {
                var dependency = mComponentInfoService.GetUniqueId(designComponent);

                // try first to get the containing SSF from the name of the scriptlet
                string scopedContainerId = mScopedAutomationHelper.GetScopedContainerId(dependency.ToString());

                // if the containing SSF was not found, try the actual parent component
                bool isContainerConnectable = !string.IsNullOrEmpty(scopedContainerId)
                    && mComponentInfoService.IsDesignComponentKind(new ComponentIdentity(scopedContainerId), DesignComponentKind.ServerSideFlow);

                // The flow is added only when the scoped lookup gave a non-empty id and that id is
                // a server-side flow; otherwise the list stays as read from ComponentInfo.
                if (isContainerConnectable)
                {
                    depenedencies.Add(scopedContainerId);

                    // The global container is looked up for this component first. If that gives
                    // nothing, the call with throwOnError: true is used, so a missing global
                    // container ends in an exception rather than a null id.
                    var globalEmbeddedScriptletsContainer = mGlobalContainerHelper.GetGlobalContainerId(designComponent.Id);
                    if (ComponentIdentity.IsNullOrEmpty(globalEmbeddedScriptletsContainer))
                    {
                        globalEmbeddedScriptletsContainer = mGlobalContainerHelper.GetGlobalContainerId(throwOnError: true);
                    }

                    // With the global embedded-scriptlets container taken out, a scriptlet that
                    // lives in a flow lists the flow instead of the global container.
                    depenedencies.Remove(globalEmbeddedScriptletsContainer.ToString());
                }
            }

            // Removes repeats. For example, if the flow id was already stored and was also added
            // above, it appears only once.
            return depenedencies.Distinct();
        }
        /// <summary>
        /// Add new dependencies for interoperability
        /// </summary>
        public bool AddDependencies(IDesignComponent designComponent, IEnumerable<string> ids)
        {
            // Each string becomes a DependencyInfo with a null path, so GetProjectId gives null
            // and the new entries carry no project id. A null ids sequence stays null and makes
            // the overload below return false.
            return AddDependencies(designComponent, ids?.Select(i => new DependencyInfo(i, null)));
        }

        /// <summary>
        /// Add new dependencies for interoperability
        /// </summary>
        public bool AddDependencies(IDesignComponent designComponent, IEnumerable<DependencyInfo> dependencies)
        {
            if (designComponent == null)
            {
                throw new ArgumentNullException(nameof(designComponent));
            }

            if (dependencies == null)
            {
                return false;
            }

            // Each entry's path is turned into a project id, which is null when the path is empty
            // or is not a project asset. Every new entry starts with isUsed false.
            List<DesignComponentDependency> addList = dependencies.Select(d =>
            {
                var id = GetProjectId(d.Path);
                return new DesignComponentDependency(new ComponentIdentity(id, d.Id), isUsed: false);
            }).ToList();

            if (addList.Count == 0)
            {
                return false;
            }

            bool hasChanged = false;

            // An open designer owns the live ComponentInfo, so edits go to that object. A closed
            // one is edited through its file instead.
            if (mDesignerIndexService.IsDesignerOpen(designComponent.Id.ToString()))
            {
                string projectPath = designComponent.Site.GetService<IDesignerPathService>(true).Path;
                string projectIdStr = GetProjectId(projectPath);
                // The comparison below uses the project of the designer that hosts this component,
                // not the project of each added entry. An empty project id becomes null.
                ComponentIdentity projectId = string.IsNullOrEmpty(projectIdStr) ? null : new ComponentIdentity(projectIdStr);

                ICollection<DesignComponentDependency> Dependencies = designComponent.ComponentInfo.Dependencies;
                foreach (DesignComponentDependency dependencyToAdd in addList)
                {
                    // An entry is skipped if an existing dependency already has the same Id and
                    // this ProjectId. Adds take effect inside the loop, so a repeat within addList
                    // is skipped as well. For example, adding [A, A] to an empty list adds A once
                    // and sets hasChanged.
                    if (!Dependencies.Any(d => d.ProjectId == projectId
                                            && d.Id == dependencyToAdd.Id))
                    {
                        mLogger.LogInformation<DesignComponentDependenciesService>(StudioLoggerConsts.DESIGN,
                            $"Added {dependencyToAdd.Id} dependency to '{designComponent.Name}'");
                        Dependencies.Add(dependencyToAdd);
                        hasChanged = true;
                    }
                }

                if (hasChanged)
                {
                    // Saving happens only when at least one entry was actually added, so a call
                    // that adds nothing leaves the designer untouched.
                    SaveDesignComponent(designComponent);
                }
            }
            else
            {
                // Returns false when the index has no file for this id, the path is blank, or the
                // file is not a design component.
                var designFileInfo = mWorkspaceIndexService.GetFileById(designComponent.Id.ToString());
                if (string.IsNullOrWhiteSpace(designFileInfo?.Path) || designFileInfo.Type != DesignerType.DesignComponent)
                {
                    return false;
                }

                hasChanged = mDesignComponentHelperService.AddDependencies(designFileInfo.Path, addList);
            }

            return hasChanged;
        }

        public bool DeleteDependencies(IDesignComponent designComponent, IEnumerable<string> ids)
        {
            if (designComponent == null)
            {
                throw new ArgumentNullException(nameof(designComponent));
            }

            if (ids == null)
            {
                return false;
            }

            // The ids are copied into a list once, so the empty check, the loop and the lazy
            // Select below all see the same items.
            List<string> deleteList = ids.ToList();
            if (deleteList.Count == 0)
            {
                return false;
            }

            bool hasChanged = false;

            if (mDesignerIndexService.IsDesignerOpen(designComponent.Id.ToString()))
            {
                ICollection<DesignComponentDependency> Dependencies = designComponent.ComponentInfo.Dependencies;
                foreach (string id in deleteList)
                {
                    ComponentIdentity dependencyId = new ComponentIdentity(id);
                    // Matching is by Id only, regardless of ProjectId. For each given id, the
                    // first matching entry is removed; ids that are not present are skipped
                    // without error.
                    DesignComponentDependency dependencyToRemove = Dependencies.FirstOrDefault(d => d.Id == dependencyId);
                    if (dependencyToRemove != null)
                    {
                        mLogger.LogInformation<DesignComponentDependenciesService>(StudioLoggerConsts.DESIGN,
                            $"Removed {dependencyId} dependency from '{designComponent.Name}'");
                        Dependencies.Remove(dependencyToRemove);
                        hasChanged = true;
                    }
                }

                if (hasChanged)
                {
                    SaveDesignComponent(designComponent);
                }
            }
            else
            {
                var designFileInfo = mWorkspaceIndexService.GetFileById(designComponent.Id.ToString());
                if (string.IsNullOrWhiteSpace(designFileInfo?.Path) || designFileInfo.Type != DesignerType.DesignComponent)
                {
                    return false;
                }

                // Closed designer: each id is wrapped in a DesignComponentDependency, and the
                // helper's result is returned unchanged.
                hasChanged = mDesignComponentHelperService.RemoveDependencies(designFileInfo.Path,
                    deleteList.Select(i => new DesignComponentDependency(i)));
            }

            return hasChanged;
        }
        /// <summary>
        /// Throws for a null component or a null or empty id. Otherwise it asks the connectable
        /// dependencies service whether any connectable host depends on that id.
        /// </summary>
        public bool IsDependencyUsed(IDesignComponent designComponent, string id)
        {
            if (designComponent == null)
            {
                throw new ArgumentNullException(nameof(designComponent));
            }

            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException(nameof(id));
            }

            return mConnectableDependenciesService.HasDependentConnectableHosts(designComponent, new ComponentIdentity(id));
        }

        /// <summary>
        /// Undo is turned off around the change notification and its old state restored afterwards,
        /// so editing the dependency list does not create an undo step. The Changing/Changed pair
        /// names the ComponentInfo property and passes the same object as old and new value. The
        /// designer is then saved through the index.
        /// </summary>
        private void SaveDesignComponent(IDesignComponent designComponent)
        {
            IUndoEngineService undoEngineService = designComponent.Site.GetService<IUndoEngineService>(true);
            bool oldUndoEnabled = undoEngineService.Enabled;
            undoEngineService.Enabled = false;

            IComponentChangeService changeService = designComponent.Site.GetService<IComponentChangeService>(true);

            var prop = TypeDescriptor.GetProperties(designComponent)["ComponentInfo"];

            changeService.OnComponentChanging(designComponent, prop);
            changeService.OnComponentChanged(designComponent, prop, designComponent.ComponentInfo, designComponent.ComponentInfo);

            undoEngineService.Enabled = oldUndoEnabled;

            mDesignerIndexService.SaveDesigner(designComponent.Id.ToString());
        }

        /// <summary>
        /// Returns null for an empty path or one the asset manager does not treat as a project
        /// asset item. Otherwise it returns the asset's Id.
        /// </summary>
        private string GetProjectId(string path)
        {
            if (string.IsNullOrEmpty(path) || !mAssetManager.IsProjectAssetItem(path))
            {
                return null;
            }
            var info = mAssetManager.GetAssetInfo(path);
            return info.Id;
        }
    }
}
