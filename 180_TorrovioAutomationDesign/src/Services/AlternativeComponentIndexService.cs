/*
 * Keeps an index of the components of one design session, keyed by the id each component reports
 * through GetUniqueId, and sits in front of a base component index service. Initialize subscribes
 * to the designer's component add and remove events and seeds the index with the designer host's
 * root component. Dispose detaches those handlers and empties the index. Name, instance and type
 * lookups check the local dictionary first. An id whose ParentId equals the design component id is
 * treated as part of this design, so a local miss returns empty or null instead of asking the base
 * index, while any other id is forwarded. Removing an entry raises one of two events before the
 * entry is deleted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using RaltaRix;
using RaltaRix.Design;
using RaltaRix.Reflection;
using Torrovio.Core.Extensions;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared.Extensions;
using IServiceProvider = System.IServiceProvider;

namespace Torrovio.Automation.Design.Services
{
    /// <summary>
    /// Registered as transient, and Initialize only takes effect once, so each instance is bound to
    /// a single design component id and its own change-service subscription.
    /// </summary>
    [Service(typeof(IAlternativeComponentIndexService), ServiceType.Transient, SupportedContainers.Studio)]
    public class AlternativeComponentIndexService : IAlternativeComponentIndexService
    {
        /// <summary>
        /// Fallback index for ids that are neither held locally nor children of the design
        /// component.
        /// </summary>
        private readonly IComponentIndexService mOriginalComponentIndexService;
        /// <summary>
        /// Maps each id to at most one component. ForceSetId also keeps each component instance
        /// under at most one id.
        /// </summary>
        private readonly Dictionary<ComponentIdentity, IComponent> mComponents = new Dictionary<ComponentIdentity, IComponent>();

        /// <summary>
        /// Kept so Dispose can detach the same handlers Initialize attached. It is null before
        /// Initialize and after Dispose.
        /// </summary>
        private IComponentChangeService mComponentChangeService;
        /// <summary>
        /// Compared with ParentId in every lookup to decide whether a local miss ends the search or
        /// goes on to the base index.
        /// </summary>
        private ComponentIdentity mDesignComponentId;
        private bool mInitialized;

        /// <summary>
        /// Creates a new instance of <see cref="AlternativeComponentIndexService"/>.
        /// </summary>
        /// <param name="componentIndexService">The existing component index service, which will be the base index.</param>
        public AlternativeComponentIndexService(IComponentIndexService componentIndexService)
        {
            this.mOriginalComponentIndexService = componentIndexService;
        }

        /// <summary>
        /// mInitialized is not reset here, so calling Initialize after Dispose returns early
        /// without resubscribing or reseeding the root.
        /// </summary>
        public void Dispose()
        {
            // Only detaches when handlers were attached, so a second Dispose call goes straight to
            // clearing the dictionary.
            if (this.mComponentChangeService != null)
            {
                this.mComponentChangeService.ComponentAdded -= this.ComponentChangeService_ComponentAdded;
                this.mComponentChangeService.ComponentRemoved -= this.ComponentChangeService_ComponentRemoved;
                this.mComponentChangeService = null;
            }

            this.mComponents.Clear();
        }

        public void Initialize(IServiceProvider serviceProvider, ComponentIdentity designCompId)
        {
            // Argument checks come before the initialized guard, so even a repeated call throws on
            // a null provider or an empty id.
            if (serviceProvider == null)
                throw new ArgumentNullException(nameof(serviceProvider));
            if (ComponentIdentity.IsNullOrEmpty(designCompId))
                throw new ArgumentNullException(nameof(designCompId));

            // Later calls keep the first design id and subscriptions and ignore the new arguments.
            if (this.mInitialized)
                return;

            this.mDesignComponentId = designCompId;

            this.mComponentChangeService = serviceProvider.GetService<IComponentChangeService>(true);
            // Handlers are attached before the root is added. Components created from now on enter
            // the index through ComponentAdded.
            this.mComponentChangeService.ComponentAdded += this.ComponentChangeService_ComponentAdded;
            this.mComponentChangeService.ComponentRemoved += this.ComponentChangeService_ComponentRemoved;

            var designerHost = serviceProvider.GetService<IDesignerHost>(true);
            // Only the root is indexed at startup. Other components already in the host are not
            // walked here and appear only through later Add, ForceSetId or change events.
            this.Add(designerHost.RootComponent);

            this.mInitialized = true;
        }

        /// <summary>
        /// Raised by Remove for entries that are not IDesignComponent, before the entry is deleted,
        /// so handlers can still resolve the id through GetInstance.
        /// </summary>
        public event EventHandler<ComponentIdDictionaryEventArgs> ComponentRemoved;
        /// <summary>
        /// Raised by Remove instead of ComponentRemoved when the removed entry is an
        /// IDesignComponent.
        /// </summary>
        public event EventHandler<ComponentIdDictionaryEventArgs> DesignComponentRemoved;
        /// <summary>
        /// The first registration under an id wins, and a later component reporting the same id is
        /// ignored. The method returns true in both cases.
        /// </summary>
        public bool Add(IComponent component)
        {
            if (component == null)
                throw new ArgumentNullException(nameof(component));

            var id = component.GetUniqueId();
            if (!this.mComponents.ContainsKey(id))
                this.mComponents.Add(id, component);
            return true;
        }

        /// <summary>
        /// Adds a component to the index and forcfully recaludates the short id.
        /// </summary>
        /// <param name="component">Component to add.</param>
        public void ForceSetId(IComponent component)
        {
            if (component == null)
                throw new ArgumentNullException(nameof(component));

            // If the component's current id is already a key, nothing changes, even when that key
            // maps to a different instance. Otherwise any older key holding this same instance is
            // dropped and the component is re-added. For example, a component indexed under A that
            // now reports B ends up under B only.
            var id = component.GetUniqueId();
            if (this.mComponents.ContainsKey(id)) return;

            // Linear scan matching by reference equality over all keys, so its cost grows with the
            // index size.
            var existingId = this.mComponents.Keys.FirstOrDefault(cid => this.mComponents[cid] == component);
            if (!ComponentIdentity.IsNullOrEmpty(existingId))
                this.mComponents.Remove(existingId);

            this.mComponents.Add(id, component);
        }

        /// <summary>
        /// Gets all registered components of the given type.
        /// </summary>
        /// <param name="type">Type of components to get.</param>
        /// <returns>An array of instances of the given type.</returns>
        public IComponent[] GetComponentsOfType(Type type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            // Filters on each entry's runtime class. A ComponentTypeInfo or TypeProxy entry
            // matches by its own class, not by the type GetType(ComponentIdentity) reports for it.
            return this.mComponents.Values.Where(c => type.IsAssignableFrom(c.GetType())).ToArray();
        }

        /// <summary>
        /// Gets all registered design components.
        /// </summary>
        /// <returns>A collection of design components.</returns>
        public IEnumerable<IDesignComponent> GetDesignComponents()
        {
            // Only locally indexed components are returned; the base index is never consulted.
            return this.mComponents.Values.Where(c => c is IDesignComponent).Cast<IDesignComponent>();
        }

        /// <summary>
        /// Gets the full name (including parent-child names) of the component with the given id.
        /// </summary>
        public string GetFullName(ComponentIdentity uniqueId)
        {
            if (ComponentIdentity.IsNullOrEmpty(uniqueId))
                return string.Empty;

            // For an id not held locally, design-child ids yield an empty string and all other ids
            // are resolved by the base index.
            if (!this.mComponents.TryGetValue(uniqueId, out var component))
                return uniqueId.ParentId == this.mDesignComponentId ? string.Empty : this.mOriginalComponentIndexService.GetFullName(uniqueId);

            var properties = TypeDescriptor.GetProperties(component);
            var nameDescriptor = properties[ExtendedProperty.Name];
            
            // Name may not have a default value, so we can't use GetValue(component, ExtendedProperty.Name).
            var defaultName = nameDescriptor != null ? nameDescriptor.GetValue(component).ToString() : string.Empty;
            var name = (string)ExtendedProperty.GetValue(component, ExtendedProperty.Name, defaultName);
            
            // A local component whose name comes out empty falls through to the same parent-id
            // rule used for unknown ids.
            if (!string.IsNullOrEmpty(name))
                return name;

            if (uniqueId.ParentId == this.mDesignComponentId)
                return string.Empty;

            return this.mOriginalComponentIndexService.GetFullName(uniqueId);
        }

        public IComponent? GetInstance(ComponentIdentity uniqueId)
        {
            // Non-throwing form; the flag only matters when the lookup reaches the base index.
            return GetInstance(uniqueId, false);
        }

        public IComponent? GetInstance(ComponentIdentity uniqueId, bool throwIfNotFound)
        {
            if (ComponentIdentity.IsNullOrEmpty(uniqueId))
                return null;

            if (this.mComponents.ContainsKey(uniqueId))
                return this.mComponents[uniqueId];

            // A design-child id missing locally returns null even when throwIfNotFound is true,
            // because the flag is only passed on to the base index.
            if (uniqueId.ParentId == this.mDesignComponentId)
                return null;

            return this.mOriginalComponentIndexService.GetInstance(uniqueId, throwIfNotFound)!;
        }

        public IComponent? GetInstance(string projectId, ComponentIdentity uniqueId)
        {
            // projectId plays no part; the lookup is the same as the single-id overload.
            return GetInstance(uniqueId);
        }
        
        /// <summary>
        /// Gets the name of the component with the given id.
        /// </summary>
        /// <param name="uniqueId">Unique id.</param>
        /// <returns>Name of the component.</returns>
        /// <remarks>This is equal to the Name extended property of the component with the given id.</remarks>
        public string GetName(ComponentIdentity uniqueId)
        {
            if (ComponentIdentity.IsNullOrEmpty(uniqueId))
                return string.Empty;

            // Returns exactly what GetFullName returns, so a name and a full name never differ
            // here.
            return this.GetFullName(uniqueId);
        }
        
        /// <summary>
        /// Gets the Type for the component with the given Id.
        /// </summary>
        /// <param name="uniqueId">Component id to find type for.</param>
        /// <returns>The type for the component with the given id or null if no component with the id exists.</returns>
        public Type GetType(ComponentIdentity uniqueId)
        {
            if (ComponentIdentity.IsNullOrEmpty(uniqueId))
                return null;

            if (this.mComponents.ContainsKey(uniqueId))
            {
                var component = this.mComponents[uniqueId];

                // Descriptor entries report the type they stand for rather than their own class.
                if (component is ComponentTypeInfo componentTypeInfo)
                    return componentTypeInfo.Type;

                if (component is TypeProxy proxy)
                    return proxy.ProxiedType;

                return component.GetType();
            }

            if (uniqueId.ParentId == this.mDesignComponentId)
                return null;

            return this.mOriginalComponentIndexService.GetType(uniqueId);
        }

        /// <summary>
        /// Removes a component from the index.
        /// </summary>
        public void Remove(IComponent component)
        {
            if (component == null)
                throw new ArgumentNullException(nameof(component));

            // Uses the id the component reports now, so an entry stored under an older id is not
            // found and stays in the index.
            this.Remove(component.GetUniqueId());
        }

        /// <summary>
        /// Removes the component with the given id from the index.
        /// </summary>
        /// <param name="uniqueId">Unique id of the component to find.</param>
        public void Remove(ComponentIdentity uniqueId)
        {
            // Unlike the lookup methods, which return empty or null for an empty id, removal
            // throws.
            if (ComponentIdentity.IsNullOrEmpty(uniqueId))
                throw new ArgumentNullException(nameof(uniqueId));

            // An unknown id is ignored without raising any event.
            if (!this.mComponents.ContainsKey(uniqueId))
                return;

            var component = this.mComponents[uniqueId];

            // Events are invoked synchronously, before the entry is deleted.
            if (component is IDesignComponent)
                DesignComponentRemoved?.Invoke(this, new ComponentIdDictionaryEventArgs(uniqueId, component.GetType()));
            else
                ComponentRemoved?.Invoke(this, new ComponentIdDictionaryEventArgs(uniqueId, component.GetType()));
            this.mComponents.Remove(uniqueId);
        }

        /// <summary>
        /// Keeps the index in step with components the designer creates after Initialize.
        /// </summary>
        private void ComponentChangeService_ComponentAdded(object sender, ComponentEventArgs e)
        {
            this.Add(e.Component);
        }
        private void ComponentChangeService_ComponentRemoved(object sender, ComponentEventArgs e)
        {
            this.Remove(e.Component);
        }
    }
}
