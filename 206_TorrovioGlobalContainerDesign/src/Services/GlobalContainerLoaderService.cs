/*
 * Builds a tree model of a global container's design component and its descendants, and later
 * refreshes the name of a single node. GetModel creates the root GlobalContainerModel and walks
 * the hierarchy helper's children depth first. It creates one GlobalContainerComponentModel per
 * component, owned by its parent node. UpdateComponentModelName finds a node by id and sets its
 * name from the component info service. When no node matches, it logs an error instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using RaltaRix.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.Design;
using Torrovio.GlobalContainer.Design.Models;
using Torrovio.GlobalContainer.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using ServiceType = Torrovio.RaltaRix.ServiceType;

namespace Torrovio.GlobalContainer.Design.Services
{
    [Service(typeof (IGlobalContainerLoaderService), ServiceType.Transient, RaltaRix.SupportedContainers.Popup)]
    public class GlobalContainerLoaderService : IGlobalContainerLoaderService
    {
        public GlobalContainerLoaderService(IComponentInfoService componentInfoService, IHierarchyHelperService hierarchyHelperService, ILogger logger)
        {
            this.mComponentInfoService = componentInfoService;
            this.mHierarchyHelperService = hierarchyHelperService;
            this.mLogger = logger;
        }

        /// <inheritdoc />
        public GlobalContainerModel GetModel(IDesignComponent designComponent)
        {
            if (designComponent == null)
            {
                throw new ArgumentNullException(nameof(designComponent));
            }

            var model = new GlobalContainerModel()
                        {
                            Component = designComponent
                        };

            // Recursive
            this.GetItemsRecursive(model, this.mHierarchyHelperService.GetChildren(designComponent));
            return model;
        }

        /// <inheritdoc />
        public void UpdateComponentModelName(GlobalContainerModel model, ComponentIdentity compId)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            if (ComponentIdentity.IsNullOrEmpty(compId))
            {
                throw new ArgumentNullException(nameof(compId));
            }

            GlobalContainerComponentModel child = model.FindItem(compId);
            if (child == null)
            {
                this.mLogger.LogError<GlobalContainerLoaderService>(StudioLoggerConsts.GLOBAL_CONTAINER, $"Failed to update component name.  Model for ComponentId: {compId} not found.");
                return;
            }

            string name = this.mComponentInfoService.GetName(compId);
            child.UpdateName(name);
        }

        private void GetItemsRecursive(IGlobalContainerItemOwner owner, IEnumerable<IComponent> components)
        {
            foreach (IComponent childComponent in components)
            {
                // The TryGet results are ignored, so the name and id are used however these calls
                // leave them. Only a null type name aborts the load, with an ApplicationException
                // that names both.
                this.mComponentInfoService.TryGetName(childComponent, out string name);
                this.mComponentInfoService.TryGetUniqueId(childComponent, out ComponentIdentity id);
                var type = this.mComponentInfoService.GetComponentTypeName(childComponent);
                if (type == null)
                {
                    throw new ApplicationException($"Cannot get Type for component '{name}' Unique ID: '{id}'.");
                }

                // The owner is the parent node, or the root model for top-level components.
                var componentModel = new GlobalContainerComponentModel(id, name, type, childComponent, owner);

                // Recursive
                this.GetItemsRecursive(componentModel, this.mHierarchyHelperService.GetChildren(childComponent));
                owner.Items.Add(componentModel);
            }
        }

        private readonly IComponentInfoService mComponentInfoService;
        private readonly IHierarchyHelperService mHierarchyHelperService;
        private readonly ILogger mLogger;
    }
}
