/*
 * Locates the workspace's global container design component and answers questions about it. The
 * parameterless GetGlobalContainerId scans the workspace index for global designer files and
 * returns the first whose design component is of the GlobalContainer kind. The overload taking a
 * component id first checks whether that component's container supports assets. If it does, that
 * overload looks for an AssetGlobalContainer among the container's files instead.
 * UsesGlobalContainer and GetGlobalComponents build on these lookups and read components from a
 * design component's site container. No results are cached, so every call queries the index again.
 */
namespace Torrovio.Design.Services
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using global::RaltaRix.Automation;
    using global::RaltaRix.Design;
    using global::RaltaRix.Reflection;
    using Torrovio.Core.ComponentServices;
    using Torrovio.Core.Shared;
    using Torrovio.RaltaRix;
    using Torrovio.Shared;
    using Torrovio.Studio.Exports;
    using Torrovio.Studio.Shared;
    using System.Linq;

    /// <summary>
    /// Provides several services relating to the global component dictionary.
    /// </summary>
    [Torrovio.RaltaRix.Service(typeof(IGlobalContainerHelper), ServiceType.Shared)]
    public class GlobalContainerHelper : IGlobalContainerHelper
    {
        #region Fields

        private readonly ILogger mLogger;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IComponentDictionaryService mComponentDictionaryService;
        private readonly IComponentInfoService mComponentInfoService;
        private readonly IWorkspaceContainerService mWorkspaceContainerService;
        private readonly ICapabilitiesService mCapabilitiesService;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates an instance of <see cref="GlobalContainerHelper"/>.
        /// </summary>
        /// <param name="logger">The <see cref="ILogger"/>.</param>
        /// <param name="workspaceIndexService">The <see cref="IWorkspaceIndexService"/>.</param>
        /// <param name="componentDictionaryService">The <see cref="IComponentDictionaryService"/>.</param>
        /// <param name="componentInfoService">The <see cref="IComponentInfoService"/>.</param>
        /// <param name="workspaceContainerService">The <see cref="IWorkspaceContainerService"/>.</param>
        /// <param name="capabilitiesService">The <see cref="ICapabilitiesService"/>.</param>
        public GlobalContainerHelper(
            ILogger logger,
            IWorkspaceIndexService workspaceIndexService,
            IComponentDictionaryService componentDictionaryService,
            IComponentInfoService componentInfoService,
            IWorkspaceContainerService workspaceContainerService,
            ICapabilitiesService capabilitiesService)
        {
            this.mLogger = logger;
            this.mWorkspaceIndexService = workspaceIndexService;
            this.mComponentDictionaryService = componentDictionaryService;
            this.mComponentInfoService = componentInfoService;
            this.mWorkspaceContainerService = workspaceContainerService;
            this.mCapabilitiesService = capabilitiesService;
        }

        #endregion

        /// <summary>
        /// Gets the <see cref="ComponentIdentity"/> indicating the global container, if found.
        /// </summary>
        /// <param name="throwOnError"><see langword="true"/> to throw exception on component not found; <see langword="false"/> to return an empty identity instead.</param>
        /// <returns>The <see cref="ComponentIdentity"/> of the global component, if found.</returns>
        public ComponentIdentity GetGlobalContainerId(bool throwOnError = true)
        {
            // Files with an empty id are skipped before identities are built; the first remaining
            // id reported as GlobalContainer kind is returned, and FirstOrDefault yields the
            // default identity when none match.
            var dcId = this.mWorkspaceIndexService.GetAllFiles()
                .Where(f => f.Type == DesignerType.Global && !string.IsNullOrEmpty(f.Id))
                .Select(f => new ComponentIdentity(f.Id))
                .FirstOrDefault(dcId => this.mComponentInfoService.IsDesignComponentKind(dcId, DesignComponentKind.GlobalContainer));
            // With throwOnError false an empty identity is returned, and callers check it with
            // ComponentIdentity.IsNullOrEmpty as GetGlobalComponents does.
            if (throwOnError && ComponentIdentity.IsNullOrEmpty(dcId))
            {
                throw new ApplicationException("Global Container is not found.");
            }

            return dcId;
        }

        /// <summary>
        /// Gets the <see cref="ComponentIdentity"/> indicating the global container containing the specified component.
        /// </summary>
        /// <param name="id">The <see cref="ComponentIdentity"/> for design component.</param>
        /// <returns>The <see cref="ComponentIdentity"/> of the global component, if found.</returns>
        public ComponentIdentity GetGlobalContainerId(ComponentIdentity id)
        {
            if (ComponentIdentity.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException(nameof(id));
            }

            // The component must be in the workspace index, because its path is what finds the
            // container file it belongs to.
            var dcValue = this.mWorkspaceIndexService.GetFileById(id.ToString());
            if (dcValue == null)
            {
                throw new ApplicationException($"Designer is not found: {id}");
            }

            var container = this.mWorkspaceContainerService.GetContainerFileByPath(dcValue.Path);
            // For an asset-capable container the result comes only from that container's files and
            // may be the default identity; in that case there is no fallback to the workspace-wide
            // global container.
            if (container != null && this.mCapabilitiesService.ContainerSupportsAssets(container.Path))
            {
                return this.mWorkspaceIndexService.GetAllFiles(container.Path)
                    .Select(f => new ComponentIdentity(f.Id)).FirstOrDefault(dcId => this.mComponentInfoService.IsDesignComponentKind(dcId, DesignComponentKind.AssetGlobalContainer));
            }

            // Without an asset-capable container the workspace-wide lookup runs with throwOnError
            // true, so this path throws when no global container exists.
            return GetGlobalContainerId(throwOnError: true);
        }

        #region Other misc

        /// <summary>
        /// Derives whether the specified automation component depends on
        /// global dictionary component(s).
        /// </summary>
        /// <param name="id">The <see cref="ComponentIdentity"/> for design component.</param>
        /// <returns>The <see cref="bool"/> indicating whether the specified component instance is dependent upon the global container.</returns>
        /// <remarks>
        /// A component is dependent upon the global container if the instance unique ID
        /// of any connectable host in its container has the global container as its
        /// immediate parent.
        /// </remarks>
        public bool UsesGlobalContainer(ComponentIdentity id)
        {
            if (ComponentIdentity.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException(nameof(id));
            }

            // The design component comes from the component dictionary service, while
            // GetGlobalComponents reads through the component info service.
            var dc = this.mComponentDictionaryService.GetDesignComponent(id);
            var globalsId = this.GetGlobalContainerId(id);
            // An empty id can only arrive from the asset-container path of the lookup, because the
            // other path throws instead.
            if (ComponentIdentity.IsNullOrEmpty(globalsId))
            {
                return false;
            }

            // Every component in the design component's site container is examined, but only those
            // whose type implements IConnectableHost are checked for an InstanceUniqueId.
            foreach (IComponent component in dc.Site.Container.Components)
            {
                var componentType = this.mComponentInfoService.GetComponentType(component);
                if (typeof(IConnectableHost).IsAssignableFrom(componentType))
                {
                    if (this.mComponentInfoService.TryGetPropertyValue<ComponentIdentity>(component, "InstanceUniqueId", out var instanceUniqueId))
                    {
                        // The first connectable host whose InstanceUniqueId has the global
                        // container as ParentId makes the result true; a host parented by any
                        // other design component is skipped.
                        if (instanceUniqueId.ParentId != globalsId)
                        {
                            continue;
                        }

                        return true;
                    }
                    else
                    {
                        // A connectable host whose InstanceUniqueId cannot be read is logged and
                        // skipped, so it never makes the result true.
                        string fullName = this.mComponentInfoService.GetFullName(component);
                        this.mLogger.LogError<GlobalContainerHelper>(StudioLoggerConsts.DESIGN, $"Could not get value for property: '{"InstanceUniqueId"}' for component: '{fullName}'");
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Gets whether the project represented by <paramref name="id"/> supports global assets.
        /// </summary>
        /// <param name="id">The <see cref="ComponentIdentity"/> for a given project.</param>
        /// <returns>Whether the project has a valid global asset container.</returns>
        public bool GlobalContainerSupportsAssets(ComponentIdentity id)
        {
            if (ComponentIdentity.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException(nameof(id));
            }

            var dcValue = this.mWorkspaceIndexService.GetFileById(id.ToString());
            if (dcValue == null)
            {
                throw new ApplicationException($"Designer is not found: {id}");
            }

            var container = this.mWorkspaceContainerService.GetContainerFileByPath(dcValue.Path);
            // Uses the same container lookup as GetGlobalContainerId(ComponentIdentity) but only
            // reports whether assets are supported; an empty id or an id missing from the index
            // throws.
            return container != null && this.mCapabilitiesService.ContainerSupportsAssets(container.Path);
        }

        /// <summary>
        /// Gets the collection of component which are defined in the global component.
        /// </summary>
        /// <returns>The components defined in the global component.</returns>
        public IEnumerable<IComponent> GetGlobalComponents()
        {
            // Returns an empty array rather than throwing when the workspace has no global
            // container.
            var globalsId = this.GetGlobalContainerId(throwOnError: false);
            if (ComponentIdentity.IsNullOrEmpty(globalsId))
            {
                return Array.Empty<IComponent>();
            }

            return this.GetGlobalComponents(globalsId);
        }

        /// <summary>
        /// Gets the collection of component which are defined in the specified global component.
        /// </summary>
        /// <param name="globalsId">The <see cref="ComponentIdentity"/> for the global component.</param>
        /// <returns>The components defined in the global component.</returns>
        /// <remarks>This call is somewhat expensive since each time we query the global components we
        /// build a new collection.</remarks>
        public IEnumerable<IComponent> GetGlobalComponents(ComponentIdentity globalsId)
        {
            if (ComponentIdentity.IsNullOrEmpty(globalsId))
            {
                throw new ArgumentNullException(nameof(globalsId));
            }

            // The design component may be a GlobalContainer or a DesignComponentTypeInfo;
            // components come from the GlobalContainer's site container first, and from the type
            // info's only when that is null.
            var dc = this.mComponentInfoService.GetDesignComponent(globalsId);
            var dci = dc as DesignComponentTypeInfo;
            var csd = dc as GlobalContainer;

            var components = csd?.Site?.Container?.Components ??
                       dci?.Site?.Container?.Components;

            // A missing or empty component collection yields an empty array instead of a new list.
            if (components == null || components.Count == 0)
            {
                return Array.Empty<IComponent>();
            }

            IList<IComponent> collection = new List<IComponent>();
            foreach (IComponent component in components)
            {
                // Any component whose unique id equals the global container's own id is left out,
                // so the result holds only the components defined inside it.
                if (this.mComponentInfoService.GetUniqueId(component) == globalsId)
                {
                    continue;
                }

                collection.Add(component);
            }

            // A new list is built on each call, so later changes to the container do not show up
            // in a collection already returned.
            return collection;
        }
        #endregion
    }
}
