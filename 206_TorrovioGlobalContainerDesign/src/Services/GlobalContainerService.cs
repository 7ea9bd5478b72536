using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using RaltaRix.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.Design;
using Torrovio.GlobalContainer.Design.Models;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared.Extensions;
using ServiceType = Torrovio.RaltaRix.ServiceType;

namespace Torrovio.GlobalContainer.Design.Services
{
    [Service(typeof (IGlobalContainerService), ServiceType.Transient, RaltaRix.SupportedContainers.Popup)]
    public class GlobalContainerService : IGlobalContainerService
    {
        public GlobalContainerService(IGlobalContainerLoaderService loaderService, IComponentInfoService componentInfoService, IHierarchyHelperService hierarchyHelperService)
        {
            this.mLoaderService = loaderService;
            this.mComponentInfoService = componentInfoService;
            this.mHierarchyHelperService = hierarchyHelperService;
        }

        /// <inheritdoc />
        public GlobalContainerModel Model { get; private set; }

        /// <inheritdoc />
        public void Initialize(IDesignComponent designComponent)
        {
            this.Model = this.mLoaderService.GetModel(designComponent);
        }

        /// <inheritdoc />
        public GlobalContainerComponentModel GetComponentModel(IComponent component)
        {
            return this.Model.FindItem(component);
        }

        /// <inheritdoc />
        public void AddComponent(IComponent component)
        {
            this.AddComponent(component, this.Model);
        }

        /// <inheritdoc />
        public void AddComponent(IComponent component, IGlobalContainerItemOwner owner)
        {
            if (component == null)
            {
                throw new ArgumentNullException(nameof(component));
            }

            if (owner == null)
            {
                throw new ArgumentNullException(nameof(owner));
            }

            this.mComponentInfoService.TryGetName(component, out string name);
            this.mComponentInfoService.TryGetUniqueId(component, out ComponentIdentity id);
            var model = new GlobalContainerComponentModel(id, name, this.mComponentInfoService.GetComponentTypeName(component), component, owner);
            owner.Items.Add(model);

            // Below a folder the component also joins the folder's controls.
            if (owner != this.Model)
            {
                IList controls = this.mHierarchyHelperService.GetHierarchyControlList(owner.Component);
                if (!controls.Contains(component))
                {
                    controls.Add(component);
                }
            }
        }

        /// <inheritdoc />
        public void RemoveComponent(IComponent component)
        {
            GlobalContainerComponentModel model = this.GetComponentModel(component);
            model?.Parent.Items.Remove(model);
        }

        /// <inheritdoc />
        public bool ComponentExists(IComponent component)
        {
            return this.GetComponentModel(component) != null;
        }

        /// <inheritdoc />
        public bool ComponentNameExists(string name)
        {
            return this.Model.Items.Flatten(i => i.Items).Any(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <inheritdoc />
        public string GetUniqueFolderName(string baseName)
        {
            int index = 1;
            while (this.ComponentNameExists(baseName + index))
            {
                index++;
            }

            return baseName + index;
        }

        /// <inheritdoc />
        public void SelectComponent(IComponent component)
        {
            GlobalContainerComponentModel model = this.GetComponentModel(component);
            if (model == null)
            {
                return;
            }

            for (var parent = model.Parent as GlobalContainerComponentModel; parent != null; parent = parent.Parent as GlobalContainerComponentModel)
            {
                parent.IsExpanded = true;
            }

            model.IsSelected = true;
        }

        private readonly IGlobalContainerLoaderService mLoaderService;
        private readonly IComponentInfoService mComponentInfoService;
        private readonly IHierarchyHelperService mHierarchyHelperService;
    }
}
