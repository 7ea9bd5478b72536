/*
 * Keeps the property viewer's model in step with designer changes after it is loaded once for a
 * root component. The constructor subscribes to the global component add and remove events;
 * Initialize stores the root and builds Model through the loader, and until then both handlers do
 * nothing. Each incoming component must pass the viewer's show check and share a parent with the
 * root before the model is touched, and the service's own events fire only when the collection
 * actually changed. Dispose detaches from the global events and drops the model and root.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using RaltaRix.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.PropertyViewer.Models;

namespace Torrovio.PropertyViewer.Services
{
    [Service(typeof(IPropertyViewerService), ServiceType.Singleton, SupportedContainers.Layout)]
    public class PropertyViewerService : IPropertyViewerService, IDisposable
    {
        private readonly IPropertyViewerLoaderService mPropertyViewerLoaderService;
        private readonly IHierarchyHelperService mHierarchyHelperService;
        private readonly IComponentInfoService mComponentInfoService;
        /// <summary>
        /// Not readonly because Dispose clears it, which also makes a second Dispose skip the
        /// unsubscribe.
        /// </summary>
        private IGlobalComponentChangeService mGlobalComponentChangeService;
        private IComponent mComponent;
        /// <summary>
        /// Set once by Initialize and never reset, so later Initialize calls are ignored even for
        /// another component.
        /// </summary>
        private bool mInitialized;

        public PropertyViewerService(
            IPropertyViewerLoaderService propertyViewerLoaderService,
            IGlobalComponentChangeService globalComponentChangeService,
            IHierarchyHelperService hierarchyHelperService,
            IComponentInfoService componentInfoService)
        {
            mPropertyViewerLoaderService = propertyViewerLoaderService;
            mGlobalComponentChangeService = globalComponentChangeService;
            mHierarchyHelperService = hierarchyHelperService;
            mComponentInfoService = componentInfoService;

            // Subscribing here means events can arrive before Initialize; the mInitialized checks
            // in the handlers cover that gap.
            mGlobalComponentChangeService.ComponentAdded += OnComponentAdded;
            mGlobalComponentChangeService.ComponentRemoved += OnComponentRemoved;
        }

        public void Dispose()
        {
            Model = null;
            mComponent = null;

            if (mGlobalComponentChangeService != null)
            {
                mGlobalComponentChangeService.ComponentAdded -= OnComponentAdded;
                mGlobalComponentChangeService.ComponentRemoved -= OnComponentRemoved;
                mGlobalComponentChangeService = null;
            }
        }

        public PropertyViewerData Model
        {
            get;
            private set;
        }

        public event ComponentEventHandler ComponentAdded;

        public event ComponentEventHandler ComponentRemoved;

        public void Initialize(IComponent component)
        {
            if (component == null)
            {
                throw new ArgumentNullException("component");
            }

            // Repeat calls return here, after the null check, keeping the first root and model.
            if (mInitialized)
            {
                return;
            }

            mInitialized = true;
            mComponent = component;
            Model = this.mPropertyViewerLoaderService.GetModel(component);
        }

        /// <summary>
        /// Handles the event when a component is added to the designer.
        /// </summary>
        /// <param name="sender">The object that is sending the event.</param>
        /// <param name="e">The event arguments.</param>
        protected internal void OnComponentAdded(object sender, ComponentEventArgs e)
        {
            if (!mInitialized)
            {
                return;
            }

            if (!VerifyComponent(e.Component))
            {
                return;
            }

            // IComponent has no overloaded equality, so == matches the same component instance;
            // this keeps an already listed component from being added twice.
            var model = Model.Components.FirstOrDefault(c => c.Component == e.Component);
            if (model == null)
            {
                Model.Components.Add(new PropertyViewerItemModel()
                {
                    Component = e.Component
                });

                // A fresh args object carries only the component to this service's own
                // subscribers.
                ComponentAdded?.Invoke(this, new ComponentEventArgs(e.Component));
            }
        }

        /// <summary>
        /// Handles the event when a component is removed from the designer.
        /// </summary>
        /// <param name="sender">The object that is sending the event.</param>
        /// <param name="e">The event arguments.</param>
        protected internal void OnComponentRemoved(object sender, ComponentEventArgs e)
        {
            if (!mInitialized)
            {
                return;
            }

            if (!VerifyComponent(e.Component))
            {
                return;
            }

            // Removal also looks the item up by reference; an unknown component raises no event.
            var model = Model.Components.FirstOrDefault(c => c.Component == e.Component);
            if (model != null)
            {
                Model.Components.Remove(model);

                ComponentRemoved?.Invoke(this, new ComponentEventArgs(e.Component));
            }
        }

        /// <summary>
        /// Gets a value indicating whether a component should be handled.
        /// </summary>
        /// <param name="component">The component.</param>
        /// <returns>True if the component should be handled by this service; otherwise, false.</returns>
        protected internal bool VerifyComponent(IComponent component)
        {
            if (component == null)
            {
                return false;
            }

            var cs = this.mHierarchyHelperService;
            // The same show rule the loader uses, so handlers admit only components the loader
            // would have listed.
            if (!cs.CanShow(component, ShowType.PropertyViewer))
            {
                return false;
            }

            ComponentIdentity selectedUId;
            // The root's identity is looked up again on every event rather than stored at
            // Initialize.
            if (!this.mComponentInfoService.TryGetUniqueId(mComponent, out selectedUId))
            {
                return false;
            }

            // If either component has no identity the event is ignored; otherwise only components
            // whose ParentId equals the root's ParentId pass.
            ComponentIdentity uid;
            if (!this.mComponentInfoService.TryGetUniqueId(component, out uid))
            {
                return false;
            }

            // Check to see if the parent is the same as that of the selected component.
            return selectedUId.ParentId == uid.ParentId;
        }
    }
}
