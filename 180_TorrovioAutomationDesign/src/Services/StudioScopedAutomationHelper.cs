/*
 * Answers questions about where automations sit in the workspace's container hierarchy: which
 * automations a container or asset scopes, what a component's dotted scope-qualified name is,
 * which container id scopes it, and whether it belongs to a given container. Answers come from the
 * workspace container service, the workspace index and the asset manager, with names and kinds
 * read from component info. A container that behaves as a folder never counts as a scope, so its
 * members report no container id.
 */
using System.ComponentModel;
using System.IO;
using Torrovio.RaltaRix;
using RaltaRix.Design;
using Torrovio.Core;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using Torrovio.RaltaRix.Design;
using Torrovio.Container.Design;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;

namespace Torrovio.Automation.Design.Services
{
    [Service(typeof(IScopedAutomationHelper), ServiceType.Transient, SupportedContainers.Studio)]
    [Service(typeof(IStudioScopedAutomationHelper), ServiceType.Transient, SupportedContainers.Studio | SupportedContainers.Designer)]
    public class StudioScopedAutomationHelper : IStudioScopedAutomationHelper, IScopedAutomationHelper
    {
        #region Fields
        private readonly IWorkspaceContainerService mWorkspaceContainerService;
        private readonly ICapabilitiesService mCapabilitiesService;
        private readonly IComponentInfoService mComponentInfoService;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IComponentDictionaryService mComponentDictionary;
        private readonly IAssetManager mAssetManager;

        #endregion

        public StudioScopedAutomationHelper(
            IWorkspaceContainerService workspaceContainerService,
            ICapabilitiesService capabilitiesService,
            IComponentInfoService componentInfoService,
            IWorkspaceIndexService workspaceIndexService,
            IComponentDictionaryService componentDictionary,
            IAssetManager assetManager)
        {
            mWorkspaceContainerService = workspaceContainerService;
            mCapabilitiesService = capabilitiesService;
            mComponentInfoService = componentInfoService;
            mWorkspaceIndexService = workspaceIndexService;
            mComponentDictionary = componentDictionary;
            mAssetManager = assetManager;
        }

        #region IScopedAutomationHelper

        /// <summary>
        /// Resolves the component's unique id and defers to the string overload, so both overloads
        /// follow the same rules.
        /// </summary>
        public IEnumerable<string> GetScopedAutomationIds(IComponent designComponent, bool includePrivate)
        {
            if (designComponent is null)
            {
                throw new ArgumentNullException(nameof(designComponent));
            }

            var uniqueId = mComponentInfoService.GetUniqueId(designComponent);

            return GetScopedAutomationIds(uniqueId.ToString(), includePrivate);
        }

        /// <summary>
        /// Two cases: when the id names a container, its automation files are listed; otherwise, if
        /// the file is an asset item, the automation files of that asset are listed, and anything
        /// else yields an empty array. With includePrivate false, only ids whose design component
        /// is marked external are kept.
        /// </summary>
        public IEnumerable<string> GetScopedAutomationIds(string designComponentId, bool includePrivate)
        {
            var containerFile = mWorkspaceContainerService.GetContainerFile(designComponentId);

            // Also true when no container file is found, since a null containerFile gives a null
            // Id.
            if (containerFile?.Id != designComponentId)
            {
                var fileInfo = mWorkspaceIndexService.GetFileById(designComponentId);
                if (fileInfo != null && mAssetManager.IsAssetItem(fileInfo.Path))
                {
                    var allFiles = mAssetManager.GetAllAssetFiles(fileInfo.Path, KnownFileType.Automation);
                    // Paths the index doesn't know are dropped instead of yielding null ids.
                    var ids = allFiles.Select((p) => mWorkspaceIndexService.GetFile(p)).
                        Where(f => f != null).Select(f => f.Id);

                    // The filters are deferred LINQ queries, so the index and the component
                    // dictionary are consulted each time the caller enumerates the result, not
                    // here.
                    if (!includePrivate)
                        return ids.Where((id) => mComponentDictionary.GetDesignComponent(new ComponentIdentity(id), true).ComponentInfo.IsExternal);

                    return ids;
                }
                else
                {
                    return Array.Empty<string>();
                }
            }

            var path = containerFile.Path;

            var ids2 = mWorkspaceIndexService.GetContainerFiles(path).
                     Where(f => f.Type == DesignerType.Automation).Select(f => f.Id);

            // Files typed as automations are checked again against the component kind, so an index
            // entry whose component isn't an automation is skipped.
            var scopedAutomationIds = ids2.Where(id => mComponentInfoService.IsDesignComponentKind(new ComponentIdentity(id), DesignComponentKind.Automation));

            if (!includePrivate)
                return scopedAutomationIds.Where((id) => mComponentDictionary.GetDesignComponent(new ComponentIdentity(id), true).ComponentInfo.IsExternal);

            return scopedAutomationIds;
        }

        /// <summary>
        /// Builds a dotted name from the enclosing containers plus the component's name; an id that
        /// isn't a design component gets its file name without extension, or an empty string when
        /// the index has no such file.
        /// </summary>
        public string GetScopeQualifiedName(string componentId)
        {
            if (string.IsNullOrEmpty(componentId))
            {
                throw new ArgumentNullException(nameof(componentId));
            }

            var id = new ComponentIdentity(componentId);
            if (!mComponentInfoService.IsDesignComponent(id))
            {
                var fileInfo = mWorkspaceIndexService.GetFileById(componentId);
                if (fileInfo != null)
                {
                    return Path.GetFileNameWithoutExtension(fileInfo.Path);
                }
                else
                {
                    return string.Empty;
                }
            }

            var name = mComponentInfoService.GetName(id);
            var parentTypes = GetScopedContainerNames(componentId);
            if (!parentTypes.Any())
            {
                return name;
            }

            // Container names come nearest first, so a component "Login" inside container "Flows",
            // which sits in "App", yields "Flows.App.Login".
            return string.Join(".", parentTypes) + '.' + name;
        }

        /// <summary>
        /// Walks upward from the component's file path, adding each parent container's name, so the
        /// list runs from the nearest container outward; an unknown id gives an empty array.
        /// </summary>
        public IEnumerable<string> GetScopedContainerNames(string componentId)
        {
            if (string.IsNullOrEmpty(componentId))
            {
                throw new ArgumentNullException(nameof(componentId));
            }

            var fileInfo = mWorkspaceIndexService.GetFileById(componentId);
            if (fileInfo == null)
            {
                return Array.Empty<string>();
            }

            var containerNames = new List<string>();
            var searchedPath = fileInfo.Path;

            while (true)
            {
                var containerPath = mWorkspaceContainerService.GetParentContainerPath(searchedPath);
                if (string.IsNullOrEmpty(containerPath))
                {
                    break;
                }

                // Each container path becomes the next search start, so the loop ends only when
                // the container service reports no parent.
                containerNames.Add(GetContainerName(containerPath));
                searchedPath = containerPath;
            }

            return containerNames;
        }

        /// <summary>
        /// Returns the id of the component's container file, or null when there is none or when
        /// that container behaves as a folder.
        /// </summary>
        public string GetScopedContainerId(string componentId)
        {
            if (string.IsNullOrEmpty(componentId))
            {
                throw new ArgumentNullException(nameof(componentId));
            }

            var containerFileInfo = mWorkspaceContainerService.GetContainerFile(componentId);
            if (containerFileInfo == null)
            {
                return null;
            }

            var containerPath = containerFileInfo.Path;
            if (mCapabilitiesService.ContainerBehavesAsFolder(containerPath))
                return null;

            return containerFileInfo.Id;
        }

        /// <summary>
        /// Tries the normal container first. Failing that, it treats the component as an asset item
        /// and returns the id of the first automation-set file among the asset's files, or null if
        /// the component isn't an asset or no such file is indexed.
        /// </summary>
        public string GetAssetScopedContainerId(IDesignComponent designComponent)
        {
            if (designComponent is null)
            {
                throw new ArgumentNullException(nameof(designComponent));
            }

            var containerId = GetScopedContainerId(designComponent.Id.ToString());
            if (!string.IsNullOrEmpty(containerId))
                return containerId;

            // It could be an asset: find the root asset container
            var assetInfo = mWorkspaceIndexService.GetFileById(designComponent.Id.ToString());
            if (assetInfo is null
                ||
                !mAssetManager.IsAssetItem(assetInfo.Path))
            {
                return null;
            }

            var assetRoot = mAssetManager.GetAllAssetFiles(assetInfo.Path, KnownFileType.AutomationSet).FirstOrDefault();
            if (string.IsNullOrEmpty(assetRoot))
            {
                return null;
            }

            return mWorkspaceIndexService.GetFile(assetRoot)?.Id;
        }

        public bool IsScoped(string componentId)
        {
            return IsScoped(componentId, out _);
        }

        /// <summary>
        /// Scoped means GetScopedContainerId returned a non-empty id; the id is handed back so
        /// callers avoid a second lookup.
        /// </summary>
        public bool IsScoped(string componentId, out string containerId)
        {
            if (string.IsNullOrEmpty(componentId))
            {
                throw new ArgumentNullException(nameof(componentId));
            }

            containerId = GetScopedContainerId(componentId);

            return !string.IsNullOrEmpty(containerId);
        }

        public bool IsScopedContainer(string designCompId)
        {
            if (string.IsNullOrWhiteSpace(designCompId))
            {
                throw new ArgumentNullException(nameof(designCompId));
            }

            // Checks the component's type for ScopedContainerAttribute, including inherited
            // attributes.
            var type = mComponentInfoService.GetComponentType(new ComponentIdentity(designCompId));

            return type.GetCustomAttributes(typeof(ScopedContainerAttribute), true).Any();
        }

        public bool IsScopedToContainer(IComponent component, string containerId)
        {
            if (component == null)
            {
                throw new ArgumentNullException(nameof(component));
            }

            if (string.IsNullOrWhiteSpace(containerId))
            {
                throw new ArgumentNullException(nameof(containerId));
            }

            // A component without a unique id can't belong to any container, so false is returned
            // instead of throwing.
            if (!(mComponentInfoService.TryGetUniqueId(component, out var componentId)))
            {
                return false;
            }

            return IsScopedToContainer(componentId.ToString(), containerId);
        }

        public bool IsScopedToContainer(string componentId, string containerId)
        {
            if (string.IsNullOrWhiteSpace(componentId))
            {
                throw new ArgumentNullException(nameof(componentId));
            }

            if (string.IsNullOrWhiteSpace(containerId))
            {
                throw new ArgumentNullException(nameof(containerId));
            }

            // Plain string equality: a component with no scoping container gets null, which never
            // matches because containerId was checked to be non-blank.
            return GetScopedContainerId(componentId) == containerId;
        }

        /// <summary>
        /// Returns true when the name ends with the get or set suffix, setting isGet and stripping
        /// the suffix; otherwise parsedName stays null and false is returned. The get suffix is
        /// checked first.
        /// </summary>
        public bool TryParseAdvancedScopedPropertyName(string automationName, out string parsedName, out bool isGet)
        {
            if (string.IsNullOrWhiteSpace(automationName))
            {
                throw new ArgumentNullException(nameof(automationName));
            }
            parsedName = null;

            isGet = automationName.EndsWith(InterfaceConsts.GET_SUFFIX);
            bool isSet = automationName.EndsWith(InterfaceConsts.SET_SUFFIX);
            if (!isSet && !isGet)
                return false;

            var suffixLength = isGet ? InterfaceConsts.GET_SUFFIX.Length : InterfaceConsts.SET_SUFFIX.Length;
            var suffixStartIndex = automationName.IndexOf(isGet ? InterfaceConsts.GET_SUFFIX : InterfaceConsts.SET_SUFFIX, StringComparison.Ordinal);
            parsedName = automationName.Remove(suffixStartIndex, suffixLength);
            return true;
        }

        #endregion

        /// <summary>
        /// Uses the component name of the indexed container file, and falls back to the path's file
        /// name without extension when the path isn't indexed.
        /// </summary>
        private string GetContainerName(string path)
        {
            var fileInfo = mWorkspaceIndexService.GetFile(path);
            return fileInfo == null ? Path.GetFileNameWithoutExtension(path) : mComponentInfoService.GetName(new ComponentIdentity(fileInfo.Id));
        }
    }
}
