/*
 * Relays IComponentChangeService events from every loaded design surface through a single set of
 * events and tells the designer index which design component changed. Initialize must run before
 * any forwarding happens. It subscribes to the loader's Initialized event, which attaches handlers
 * to the new component's change service and design surface, and to the index's DesignerClosed
 * event, which detaches them. The dictionary keyed by the design component's unique id string is
 * the shared state, and every handler that touches it locks on it. When a surface unloads, its
 * change service is detached but its entry is kept, so a later close or re-initialization can
 * still find it and finish the cleanup.
 */
namespace Torrovio.Design.Services
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Linq;
    using global::RaltaRix.Design;
    using Torrovio.Core.ComponentServices;
    using Torrovio.Core.Shared;
    using Torrovio.RaltaRix;
    using Torrovio.RaltaRix.Design;
    using Torrovio.Studio.Shared;
    using Torrovio.Shared;
    using global::RaltaRix.Utils.Extensions;

    /// <summary>
    /// Service that relays the component change events of the loaded designers
    /// and notifies the designer index about changed designers.
    /// </summary>
    [Torrovio.RaltaRix.Service(typeof(IGlobalComponentChangeService), ServiceType.Project, SupportedContainers.Studio | SupportedContainers.Designer)]
    public class GlobalComponentChangeService : IGlobalComponentChangeService, IStartupInitialization
    {
        /// <summary>
        /// Pairs the tracked change service with the surface it came from; ComponentChangeService
        /// becomes null once the surface unloads, marking an entry as unloaded but not yet closed.
        /// </summary>
        private class DesignerInfo
        {
            public IComponentChangeService ComponentChangeService { get; set; }
            public DesignSurface DesignSurface { get; set; }
        }

        private readonly IDesignComponentLoader mDesignComponentLoader;
        private readonly IDesignerIndexService mDesignerIndexService;
        private readonly IComponentInfoService mComponentInfoService;
        private readonly ILogger mLogger;
        /// <summary>
        /// Keyed by the design component's UniqueId as a string, and that key is matched against
        /// FileInfo.Id when a designer closes.
        /// </summary>
        private readonly Dictionary<string, DesignerInfo> mDesignerServices = new Dictionary<string, DesignerInfo>();

        public GlobalComponentChangeService(IDesignComponentLoader designComponentLoader, IDesignerIndexService designerIndexService, IComponentInfoService componentInfoService, ILogger logger)
        {
            this.mDesignComponentLoader = designComponentLoader;
            this.mDesignerIndexService = designerIndexService;
            this.mComponentInfoService = componentInfoService;
            this.mLogger = logger;
        }

        public event ComponentEventHandler ComponentAdded;
        public event ComponentEventHandler ComponentAdding;
        public event ComponentChangedEventHandler ComponentChanged;
        public event ComponentChangingEventHandler ComponentChanging;
        public event ComponentEventHandler ComponentRemoved;
        public event ComponentEventHandler ComponentRemoving;
        public event ComponentRenameEventHandler ComponentRename;

        /// <summary>
        /// Raises ComponentChanged for a change reported by a caller rather than by a surface;
        /// unlike the relayed path it does not notify the designer index.
        /// </summary>
        public void OnComponentChanged(object component, MemberDescriptor member, object oldValue, object newValue)
        {
            ComponentChanged?.Invoke(this, new ComponentChangedEventArgs(component, member, oldValue, newValue));
        }

        /// <summary>
        /// Until this runs no surface is ever tracked, so none of the relayed events fire.
        /// </summary>
        public void Initialize()
        {
            this.mDesignComponentLoader.Initialized += this.DesignComponentLoader_Initialized;
            this.mDesignerIndexService.DesignerClosed += this.DesignerIndexService_DesignerClosed;
        }

        private void DesignComponentLoader_Initialized(object sender, DesignComponentEventArgs e)
        {
            // Type info loads are ignored; only design component instances get their change
            // service tracked.
            if (e.IsTypeInfo)
            {
                return;
            }

            lock (this.mDesignerServices)
            {
                // An entry that still has a change service means the handlers are already
                // attached, so the event is logged and ignored to avoid double subscription. An
                // entry whose service was cleared by unloading is replaced, and its old surface
                // handler is removed first.
                if (this.mDesignerServices.TryGetValue(e.DesignComponent.UniqueId.ToString(), out var info))
                {
                    if (info.ComponentChangeService != null)
                    {
                        this.mLogger.LogWarning<GlobalComponentChangeService>(StudioLoggerConsts.DESIGN, $"Received {nameof(IDesignComponentLoader.Initialized)} event but is already listening to that Change Service.  Id: {e.DesignComponent.UniqueId}");
                        return;
                    }

                    info.DesignSurface.Unloading -= this.OnDesignSurfaceUnloading;
                    this.mDesignerServices.Remove(e.DesignComponent.UniqueId.ToString());
                }

                // All seven change events are routed to the private relay handlers below, which
                // re-raise them with this service as the sender.
                var changeService = e.DesignComponent.Site.GetService<IComponentChangeService>(true);
                changeService.ComponentAdding += this.OnComponentAdding;
                changeService.ComponentAdded += this.OnComponentAdded;
                changeService.ComponentChanging += this.OnComponentChanging;
                changeService.ComponentChanged += this.OnComponentChanged;
                changeService.ComponentRemoving += this.OnComponentRemoving;
                changeService.ComponentRemoved += this.OnComponentRemoved;
                changeService.ComponentRename += this.OnComponentRename;

                // The surface is tracked so its Unloading event can detach the change handlers
                // when the designer unloads without a DesignerClosed event.
                var designSurface = e.DesignComponent.Site.GetService<DesignSurface>(true);
                designSurface.Unloading += this.OnDesignSurfaceUnloading;

                this.mDesignerServices.Add(e.DesignComponent.UniqueId.ToString(), new DesignerInfo
                {
                    ComponentChangeService = changeService,
                    DesignSurface = designSurface,
                });
            }
        }

        private void DesignerIndexService_DesignerClosed(object sender, FileInformationEventArgs e)
        {
            lock (this.mDesignerServices)
            {
                // Only global designers are cleaned up here; a close for any other designer type,
                // or with no file info, leaves the dictionary untouched.
                if (e.FileInfo?.Type != DesignerType.Global)
                {
                    return;
                }

                if (!this.mDesignerServices.TryGetValue(e.FileInfo.Id, out var info))
                {
                    this.mLogger.LogError<GlobalComponentChangeService>(StudioLoggerConsts.DESIGN, $"Received {nameof(IDesignerIndexService.DesignerClosed)} but not tracking Change Service.  File: {e.FileInfo.Path}");
                    return;
                }

                // The service is null when the surface already unloaded and its handlers were
                // already removed; only the surface handler and the entry are left to clear.
                if (info.ComponentChangeService != null)
                {
                    info.ComponentChangeService.ComponentAdding -= this.OnComponentAdding;
                    info.ComponentChangeService.ComponentAdded -= this.OnComponentAdded;
                    info.ComponentChangeService.ComponentChanging -= this.OnComponentChanging;
                    info.ComponentChangeService.ComponentChanged -= this.OnComponentChanged;
                    info.ComponentChangeService.ComponentRemoving -= this.OnComponentRemoving;
                    info.ComponentChangeService.ComponentRemoved -= this.OnComponentRemoved;
                    info.ComponentChangeService.ComponentRename -= this.OnComponentRename;
                }

                var designSurface = info.DesignSurface;
                designSurface.Unloading -= this.OnDesignSurfaceUnloading;

                this.mDesignerServices.Remove(e.FileInfo.Id);
            }
        }

        private void OnComponentAdding(object sender, ComponentEventArgs e)
        {
            ComponentAdding?.Invoke(this, e);
        }

        /// <summary>
        /// Added, Changed, Removed and Rename also mark the owning designer as changed after
        /// relaying; Adding, Changing and Removing only relay.
        /// </summary>
        private void OnComponentAdded(object sender, ComponentEventArgs e)
        {
            ComponentAdded?.Invoke(this, e);
            this.UpdateDesignerState(e.Component);
        }

        private void OnComponentChanging(object sender, ComponentChangingEventArgs e)
        {
            ComponentChanging?.Invoke(this, e);
        }

        private void OnComponentChanged(object sender, ComponentChangedEventArgs e)
        {
            ComponentChanged?.Invoke(this, e);

            // Changes whose new value is a delegate, and changes to the "_Match_" or "_UnMatch_"
            // members, are still relayed but do not mark the designer as changed.
            if (e.NewValue != null && typeof(Delegate).IsAssignableFrom(e.NewValue.GetType()))
            {
                return;
            }

            if (e.Member != null)
            {
                if (e.Member.Name == "_Match_" || e.Member.Name == "_UnMatch_")
                {
                    return;
                }
            }

            this.UpdateDesignerState(e.Component as IComponent);
        }

        private void OnComponentRemoving(object sender, ComponentEventArgs e)
        {
            ComponentRemoving?.Invoke(this, e);
        }

        private void OnComponentRemoved(object sender, ComponentEventArgs e)
        {
            ComponentRemoved?.Invoke(this, e);
            this.UpdateDesignerState(e.Component);
        }

        private void OnComponentRename(object sender, ComponentRenameEventArgs e)
        {
            ComponentRename?.Invoke(this, e);
            this.UpdateDesignerState(e.Component as IComponent);
        }

        private void OnDesignSurfaceUnloading(object sender, EventArgs e)
        {
            // The sender is matched by reference against every tracked surface; a sender that is
            // not a tracked DesignSurface finds no entry and nothing is detached.
            var designSurface = sender as DesignSurface;

            lock (this.mDesignerServices)
            {
                var info = this.mDesignerServices.Values.Where(v => v.DesignSurface == designSurface).FirstOrDefault();

                if (info != null)
                {
                    var service = info.ComponentChangeService;

                    service.ComponentAdding -= this.OnComponentAdding;
                    service.ComponentAdded -= this.OnComponentAdded;
                    service.ComponentChanging -= this.OnComponentChanging;
                    service.ComponentChanged -= this.OnComponentChanged;
                    service.ComponentRemoving -= this.OnComponentRemoving;
                    service.ComponentRemoved -= this.OnComponentRemoved;
                    service.ComponentRename -= this.OnComponentRename;

                    // Only the change service is dropped; the entry and its Unloading subscription
                    // stay until DesignerClosed or a new Initialized event for the same id removes
                    // them.
                    info.ComponentChangeService = null;
                }
            }
        }

        /// <summary>
        /// Resolves the component to its design component id and passes that id as a string to
        /// NotifyDesignerChanged.
        /// </summary>
        private void UpdateDesignerState(IComponent component)
        {
            // Components with no site, type info components, and components whose unique id cannot
            // be resolved are skipped without notifying the index.
            if (component == null || component.Site == null || this.mComponentInfoService.IsTypeInfo(component))
            {
                return;
            }

            if (!this.mComponentInfoService.TryGetUniqueId(component, out var dcId, out var instanceUniqueId))
            {
                return;
            }

            this.mDesignerIndexService.NotifyDesignerChanged(dcId.ToString());
        }
    }
}
