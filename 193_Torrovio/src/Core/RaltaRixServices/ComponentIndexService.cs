namespace Torrovio.Core.RaltaRixServices
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using RaltaRix;
    using global::RaltaRix.Design;
    using Torrovio.RaltaRix;

    /// <summary>
    /// The component identity service.
    /// <para>
    /// This service ensures a component has a unique and
    /// valid identity value for the duration of its lifetime within a design
    /// environment, it provides access to the ComponentIdentityDictionary for
    /// indexing components within a design library, and it provides access to
    /// the factory.
    /// </para>
    /// </summary>
    [Service(typeof(IComponentIndexService), ServiceType.Singleton, SupportedContainers.DesignTimeApplication | SupportedContainers.Studio)]
    public class ComponentIndexService : IComponentIndexService, IStartupInitialization, IDisposable
    {
        /// <summary>
        /// Not readonly because Dispose sets it to null. After Dispose, every member that goes
        /// through this field throws NullReferenceException.
        /// </summary>
        private Core.ComponentServices.IComponentDictionaryService mCompDictionaryService;
        private readonly Core.ComponentServices.IComponentInfoService mCompInfoService;

        /// <summary>
        /// The constructor only stores the services. Event subscription waits for Initialize so
        /// that construction has no side effects on the dictionary service.
        /// </summary>
        public ComponentIndexService(Core.ComponentServices.IComponentDictionaryService compDictionaryService, Core.ComponentServices.IComponentInfoService componentInfoService)
        {
            this.mCompDictionaryService = compDictionaryService;
            this.mCompInfoService = componentInfoService;
        }

        /// <summary>
        /// The initialize.
        /// </summary>
        public void Initialize()
        {
            // Both removal events are forwarded through this service. Call Initialize once only: a
            // second call subscribes again and every removal is then raised twice.
            this.mCompDictionaryService.ComponentRemoved += this.OnComponentRemoved;
            this.mCompDictionaryService.DesignComponentRemoved += this.OnDesignComponentRemoved;
        }

        /// <summary>
        /// Dispose the component. This operation removes all event subscriptions.
        /// </summary>
        public void Dispose()
        {
            // The null check makes a repeated Dispose a no-op, because the first call clears the
            // field.
            if (this.mCompDictionaryService != null)
            {
                mCompDictionaryService.ComponentRemoved -= this.OnComponentRemoved;
                mCompDictionaryService.DesignComponentRemoved -= this.OnDesignComponentRemoved;
                mCompDictionaryService = null;
            }
        }

        /// <summary>
        /// Occurs when a component is removed from the dictionary.
        /// </summary>
        public event EventHandler<ComponentIdDictionaryEventArgs> ComponentRemoved;

        /// <summary>
        /// Occurs when a design component is removed from the dictionary.
        /// </summary>
        public event EventHandler<ComponentIdDictionaryEventArgs> DesignComponentRemoved;

        #region IComponentIndexService Members

        /// <summary>
        /// Adds the specified component to the indexing dictionary.
        /// 
        /// </summary>
        /// <param name="component"></param>
        /// <returns>True if successfully added.</returns>
        /// <exception cref="ArgumentNullException">If component is null.</exception>
        /// <exception cref="ArgumentException">If component identity is null or empty.</exception>
        public bool Add(IComponent component)
        {
            // Straight pass-through. No validation is done here before the dictionary service sees
            // the component.
            return mCompDictionaryService.Add(component);
        }

        /// <summary>
        /// Removes the specified component from the indexing dictionary 
        /// and the design environment. If you are managing components this
        /// method should be used to remove a component from a design
        /// environment (for example, a component's remove context menu).
        /// 
        /// </summary>
        /// <param name="component">The Component to remove.</param>
        /// <exception cref="ArgumentNullException">If component is null.</exception>
        public void Remove(IComponent component)
        {
            mCompDictionaryService.Remove(component);
        }

        /// <summary>
        /// Remove the component with the specified identity from the 
        /// dictionary. If you are implementing a factory or 
        /// performing any operations that will require the
        /// design-time environment to cleanup component resources you should
        /// not use this function otherwise you will invalidate
        /// collections and leave component references dangling. You must use/call
        /// the IComponent overload of remove first to
        /// ensure the designer gets a chance to cleanup component references.
        /// 
        /// </summary>
        /// <param name="uniqueId">The ID of the component to remove.</param>
        public void Remove(ComponentIdentity uniqueId)
        {
            // An identity not in the dictionary is silently ignored. The dictionary is only asked
            // to remove an identity it already holds.
            IComponent component;
            if (mCompDictionaryService.TryGet(uniqueId, out component))
            {
                mCompDictionaryService.Remove(uniqueId);
            }
        }

        /// <summary>
        /// Gets the component instance (null if not found) with the specified component identity.
        /// 
        /// </summary>
        /// <param name="uniqueId">The component identity to look up.</param>
        /// <returns>Component instance if component is in dictionary, null otherwise.</returns>
        public IComponent GetInstance(ComponentIdentity uniqueId)
        {
            // The result is whatever TryGet writes to the out parameter. The documented null on a
            // miss depends on TryGet assigning null.
            IComponent component;
            mCompDictionaryService.TryGet(uniqueId, out component);
            return component;
        }

        /// <summary>
        /// Gets the component instance with the specified component identity.
        /// 
        /// </summary>
        /// <param name="uniqueId">The component identity to look up.</param>
        /// <param name="throwIfNotFound">Throw exception if not found.</param>
        /// <returns>Component instance if component is in dictionary, null otherwise.</returns>
        public IComponent GetInstance(ComponentIdentity uniqueId, bool throwIfNotFound)
        {
            return mCompDictionaryService.Get(uniqueId, throwIfNotFound);
        }

        /// <summary>
        /// Gets the component instance with the specified component identity from the specified project <paramref name="projectId"/>
        /// </summary>
        /// <param name="projectId">The project id that holds the component instance</param>
        /// <param name="uniqueId">The component identity to look for.</param>
        /// <returns>The component instance if it exists.</returns>
        public IComponent GetInstance(string projectId, ComponentIdentity uniqueId)
        {
            // Always passes false for the throw flag, so this overload never asks the dictionary
            // to throw when the component is missing.
            return mCompDictionaryService.Get(projectId, uniqueId, false);
        }

        /// <summary>
        /// An unknown identity yields String.Empty, not null. For a found component, whatever
        /// TryGetName writes to name is returned, whatever TryGetName itself returns.
        /// </summary>
        public string GetName(ComponentIdentity uniqueId)
        {
            IComponent component;
            if (mCompDictionaryService.TryGet(uniqueId, out component))
            {
                string name;
                mCompInfoService.TryGetName(component, out name);
                return name;
            }
            return String.Empty;
        }

        /// <summary>
        /// Same lookup as GetName. An unknown identity yields String.Empty.
        /// </summary>
        public string GetFullName(ComponentIdentity uniqueId)
        {
            IComponent component;
            if (mCompDictionaryService.TryGet(uniqueId, out component))
            {
                string name;
                mCompInfoService.TryGetName(component, out name);
                return name;
            }
            return String.Empty;
        }

        /// <summary>
        /// Returns the component's type.
        /// </summary>
        /// <param name="uniqueId">The component identity to look up.</param>
        /// <returns>The component's type, or null if the component is not in the dictionary.</returns>
        public Type GetType(ComponentIdentity uniqueId)
        {
            // This is an overload, not a replacement: the parameterless GetType() still returns
            // this service's own runtime type.
            IComponent component;
            if (mCompDictionaryService.TryGet(uniqueId, out component))
            {
                return mCompInfoService.GetComponentType(component);
            }
            return null;
        }

        /// <summary>
        /// Pass-through to the dictionary service.
        /// </summary>
        public IComponent[] GetComponentsOfType(Type type)
        {
            return mCompDictionaryService.GetComponentsOfType(type);
        }

        /// <summary>
        /// Force sets the component identity to the specified value without 
        /// validation or update and addition/removal from the imamge 
        /// collections. It is highly recommended that this function NOT
        /// be used except in error cases such as corrupted data.
        /// 
        /// </summary>
        /// <param name="component"></param>
        /// <exception cref="ArgumentNullException">If component is null.</exception>
        public void ForceSetId(IComponent component)
        {
            // Pass-through. Identity checks are skipped, so keep this for recovery paths.
            mCompDictionaryService.ForceSetId(component);
        }

        /// <summary>
        /// Method to get all the IDesignComponent instances from the factory.
        /// Used by the designer when it needs to process DesignComponents
        /// during LoadComplete phases and when housekeeping on components
        /// needs to be performed.
        /// 
        /// </summary>
        /// <returns>IEnumerable`1 <see cref="IDesignComponent" /></returns>
        public IEnumerable<IDesignComponent> GetDesignComponents()
        {
            return mCompDictionaryService.GetDesignComponents();
        }

        /// <summary>
        /// The on component removed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void OnComponentRemoved(object sender, ComponentIdDictionaryEventArgs e)
        {
            // Re-raised with this service as sender, so subscribers never see the dictionary
            // service. With no subscribers, nothing happens.
            ComponentRemoved?.Invoke(this, e);
        }

        /// <summary>
        /// The on design component remove.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void OnDesignComponentRemoved(object sender, ComponentIdDictionaryEventArgs e)
        {
            // Same forwarding as OnComponentRemoved, for design components.
            DesignComponentRemoved?.Invoke(this, e);
        }

        #endregion
    }
}
