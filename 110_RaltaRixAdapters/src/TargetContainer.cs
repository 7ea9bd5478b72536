/*
 * Keeps a set of run-time targets for one parent component, gives each target a site, and forwards
 * service calls to the service container passed in. Targets come in through CreateTarget, which
 * creates an instance of a type and then calls Add, or through Add directly. Remove raises
 * TargetDestroyed and clears the site. Other target containers can be attached with AddContainer:
 * their targets then appear in All, and their created and destroyed events are raised again from
 * this container. The collections, the lock object and the event list are created on first use,
 * and Dispose drops them all.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Collections.Generic;
using System.Collections;

namespace RaltaRix.Adapters {
    /// <summary>
    /// Manages a list of ITargets instantiated at run-time.
    /// </summary>
    public class TargetContainer : IContainer, ITargetContainer
    {
        #region Data Members

        /// <summary>
        /// Static keys for the event handler list. Only their identity matters, so one pair serves
        /// every instance.
        /// </summary>
        protected static readonly object TargetCreatedEvent = new object();
        protected static readonly object TargetDestroyedEvent = new object();

        /// <summary>
        /// Used as a set: each target is both key and value, so lookup and removal use the target's
        /// own equality.
        /// </summary>
        private Dictionary<ITarget, ITarget> mTargets;
        private IComponent mParent;
        private object mSyncRoot;
        private EventHandlerList mEvents;
        /// <summary>
        /// Every service call goes here. It is set in the constructor and cleared by Dispose.
        /// </summary>
        private IServiceContainer mContainer;
        /// <summary>
        /// Attached containers whose targets are added to All and whose events are passed on.
        /// </summary>
        private List<ITargetContainer> mContainers;

        #endregion

        #region Constructors

        public TargetContainer(IComponent parent, IServiceContainer container) {
            if (parent == null)
                throw new ArgumentNullException("parent", "Parent cannot be null.");
            if (container == null) throw new ArgumentNullException("container", "Container cannot be null.");
            mParent = parent;
            mContainer = container;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Yields this container's targets first, then each attached container's targets in the
        /// order they were attached. Because this is an iterator, the lock is taken on the first
        /// MoveNext and held until enumeration ends or the enumerator is disposed. Callers must not
        /// add or remove targets of this container while enumerating, because the dictionary
        /// enumerator throws when the collection changes.
        /// </summary>
        public IEnumerable<ITarget> All {
            get {
                lock (SyncRoot) {
                    foreach (ITarget target in Targets.Values) {
                        yield return target;
                    }

                    foreach (ITargetContainer extendedContainer in Containers) {
                        // Recurses into the attached container, so a chain of attached containers
                        // is flattened depth first.
                        foreach (ITarget target in extendedContainer.All) {
                            yield return target;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Created when a handler is first added or an event is first raised. After Dispose, a new
        /// empty list is created on next use.
        /// </summary>
        protected EventHandlerList Events {
            get {
                if (mEvents == null) {
                    mEvents = new EventHandlerList();
                }
                return mEvents;
            }
        }

        protected IList<ITargetContainer> Containers {
            get {
                if (mContainers == null) {
                    mContainers = new List<ITargetContainer>();
                }
                return mContainers;
            }
        }

        /// <summary>
        /// Lock object shared by All, AddContainer, RemoveContainer, Add and Remove.
        /// </summary>
        protected object SyncRoot {
            get {
                if (mSyncRoot == null) {
                    mSyncRoot = new object();
                }
                return mSyncRoot;
            }
        }

        protected Dictionary<ITarget, ITarget> Targets {
            get {
                if (mTargets == null) {
                    mTargets = new Dictionary<ITarget, ITarget>();
                }
                return mTargets;
            }
        }

        #endregion

        #region Virtual Methods

        /// <summary>
        /// Raises TargetCreated with this container as sender. An override can act before
        /// subscribers are notified, or skip notifying them.
        /// </summary>
        protected virtual void OnTargetCreated(TargetEventArgs args) {
            TargetEventHandler handler = (TargetEventHandler)Events[TargetCreatedEvent];
            if (handler != null) {
                handler(this, args);
            }
        }

        /// <summary>
        /// Raises TargetDestroyed with this container as sender, in the same way as the created
        /// event.
        /// </summary>
        protected virtual void OnTargetDestroyed(TargetEventArgs args) {
            TargetEventHandler handler = (TargetEventHandler)Events[TargetDestroyedEvent];
            if (handler != null) {
                handler(this, args);
            }
        }

        #endregion

        #region Event Callbacks

        /// <summary>
        /// AddContainer attaches this handler to other containers' events. It drops the original
        /// sender and raises the event again through the virtual method, so subscribers here always
        /// see this container as the sender.
        /// </summary>
        protected void OnTargetCreated(object sender, TargetEventArgs args) {
            OnTargetCreated(args);
        }

        protected void OnTargetDestroyed(object sender, TargetEventArgs args) {
            OnTargetDestroyed(args);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Creates a target at run-time.
        /// </summary>
        public virtual ITarget CreateTarget(Type targetClass) {
            if (targetClass == null) {
                throw new ArgumentNullException("targetClass", "TargetClass cannot be null.");
            }

            ITarget target;

            try {
                // Activator.CreateInstance needs a public parameterless constructor. The cast
                // fails with InvalidCastException when the type does not implement ITarget, and
                // that is reported as NotSupportedException.
                target = (ITarget)Activator.CreateInstance(targetClass);
            } catch (InvalidCastException ex) {
                throw new NotSupportedException("Could not create target from type. Type does not implement ITarget.", ex);
            } catch (Exception ex) {
                // Any other failure, such as an abstract type, a missing constructor or a
                // constructor that throws, is wrapped in the application exception.
                throw new Torrovio.Exceptions.BaseApplicationException("Could not create target from type.", ex);
            }
            // Add sites and stores the new instance, and throws if its constructor already gave it
            // a site. The event is raised only after that, so handlers already find the target in
            // All and Components.
            Add(target, null);
            OnTargetCreated(new TargetEventArgs(target));
            return target;
        }

        #endregion

        #region ITargetContainer Members

        /// <summary>
        /// Adds a container to the global list of targets.
        /// </summary>
        public void AddContainer(ITargetContainer container) {
            // Only the list change is locked, so that enumerations of All on other threads are not
            // disturbed.
            lock (SyncRoot) {
                Containers.Add(container);
            }
            // Passes the attached container's events on through this container. Both lines name
            // the same handler overloads, just written differently.
            container.TargetCreated += new TargetEventHandler(OnTargetCreated);
            container.TargetDestroyed += new TargetEventHandler(this.OnTargetDestroyed);
        }

        /// <summary>
        /// Removes a container from the list of global targets.
        /// </summary>
        public void RemoveContainer(ITargetContainer container) {
            lock (SyncRoot) {
                Containers.Remove(container);
            }
            // Removal works because delegates compare equal when they wrap the same method on the
            // same instance. These newly built delegates therefore match the ones AddContainer
            // added.
            container.TargetCreated -= new TargetEventHandler(OnTargetCreated);
            container.TargetDestroyed -= new TargetEventHandler(OnTargetDestroyed);
        }
        
        #endregion

        #region IServiceProvider Members

        /// <summary>
        /// Handlers are stored in the EventHandlerList under the static key, which combines several
        /// subscribers into one delegate.
        /// </summary>
        public event TargetEventHandler TargetCreated {
            add {
                Events.AddHandler(TargetCreatedEvent, value);
            }
            remove {
                Events.RemoveHandler(TargetCreatedEvent, value);
            }
        }

        public event TargetEventHandler TargetDestroyed {
            add {
                Events.AddHandler(TargetDestroyedEvent, value);
            }
            remove {
                Events.RemoveHandler(TargetDestroyedEvent, value);
            }
        }

        /// <summary>
        /// Gets the parent component of this container.
        /// If this container is not being used, this property will be
        /// <see langword='null'/>.
        /// </summary>
        public IComponent Parent
        {
            get
            {
                return mParent;
            }
        }

        /// <summary>
        /// Gets the service object of the specified type.
        /// </summary>
        /// <param name="serviceType">The type of service to retrieve.</param>
        /// <returns>
        /// An <see cref="T:System.Object"/> that implements
        /// the requested service, or null if the service can not be found.
        /// </returns>
        [System.Diagnostics.DebuggerStepThrough]
        public object GetService(Type serviceType)
        {
            // After Dispose, the service container is gone and requests return null instead of
            // throwing. The other service members forward without this check.
            if (mContainer == null) {
                return null;
            }

            return mContainer.GetService(serviceType);
        }

        /// <summary>
        /// Removes the specified service.
        /// </summary>
        /// <param name="serviceType">The type of service to remove.</param>
        /// <param name="promote">true if this service should be promoted to parent containers</param>
        public void RemoveService(Type serviceType, bool promote)
        {
            mContainer.RemoveService(serviceType, promote);
        }

        /// <summary>
        /// Removes the specified service.
        /// </summary>
        /// <param name="serviceType">The type of service to remove.</param>
        public void RemoveService(Type serviceType)
        {
            mContainer.RemoveService(serviceType);
        }

        /// <summary>
        /// Adds the specified service to the service container.
        /// </summary>
        /// <param name="serviceType">The type of service to add.</param>
        /// <param name="callback">A callback object that is used
        ///     to create the service. This allows a service to be declared
        ///     as available, but delays creation of the object until the
        ///     service is requested.</param>
        /// <param name="promote">true if this service should be promoted to parent containers</param>
        public void AddService(Type serviceType, ServiceCreatorCallback callback, bool promote)
        {
            mContainer.AddService(serviceType, callback, promote);
        }

        /// <summary>adds the service.</summary>
        /// <param name="serviceType">The type of service to add.</param>
        /// <param name="callback">A callback object that is used
        ///     to create the service. This allows a service to be declared
        ///     as available, but delays creation of the object until the
        ///     service is requested.</param>
        public void AddService(Type serviceType, ServiceCreatorCallback callback)
        {
            mContainer.AddService(serviceType, callback);
        }

        /// <summary>Adds the service.
        /// </summary>
        /// <param name="serviceType">The type of service to add.</param>
        /// <param name="serviceInstance">An instance of the service type to add.
        ///     This object must implement or inherit from the type
        ///    indicated by the serviceType parameter.</param>
        /// <param name="promote">true if this service should be promoted to parent containers</param>
        public void AddService(Type serviceType, object serviceInstance, bool promote)
        {
            mContainer.AddService(serviceType, serviceInstance, promote);
        }

        /// <summary>Adds the service.
        /// </summary>
        /// <param name="serviceType">The type of service to add.</param>
        /// <param name="serviceInstance">An instance of the service type to add.
        ///     This object must implement or inherit from the type
        ///    indicated by the serviceType parameter.</param>
        public void AddService(Type serviceType, object serviceInstance)
        {
            mContainer.AddService(serviceType, serviceInstance);
        }

        #endregion

        #region IContainer Members

        /// <summary>Adds the specified component to the
        /// <see cref='TargetContainer'/>.</summary>
        /// <param name="component">The <see cref="IComponent"/> to add.</param>
        public void Add(IComponent component)
        {
            Add(component, null);
        }

        /// <summary>Adds the specified component to the
        /// <see cref='TargetContainer'/>. Targets cannot be named, so the
        /// name must be null.
        /// </summary>
        /// <param name="component">The <see cref="IComponent"/> to add.</param>
        /// <param name="name">Must be null.</param>
        public void Add(IComponent component, string name)
        {
            if (component == null) {
                throw new ArgumentNullException("component");
            }

            ITarget globalTarget = component as ITarget;
            if (globalTarget == null) {
                throw new InvalidCastException("Component does not implement ITarget.");
            }

            // A target that is already in the set is accepted silently, even when a name is
            // passed, so adding it twice has no effect.
            if (!Targets.ContainsKey(globalTarget)) {
                if (name != null) {
                    throw new ArgumentException("Target cannot be named.");
                }

                // A component that already has a site belongs elsewhere. Remove clears the site,
                // so a removed target can be added again.
                if (component.Site != null) {
                    throw new ArgumentException("Target cannot already be sited.");
                }
                
                // The site's design-mode flag is copied from the parent's site at this moment, and
                // is false when the parent has no site. Later changes to the parent are not
                // reflected.
                globalTarget.Site = new TargetSite(globalTarget, this, Parent.Site != null && Parent.Site.DesignMode);
                
                lock (SyncRoot) {
                    Targets.Add(globalTarget, globalTarget);
                }
            }
        }

        /// <summary>Removes the specified component from the <see cref='TargetContainer'/>.</summary>
        /// <param name="component">The <see cref="IComponent"/> to remove.</param>
        public virtual void Remove(IComponent component)
        {
            // Null, components that are not targets, and targets not held here are ignored without
            // error.
            if (component == null) return;

            ITarget target = component as ITarget;
            if (target == null) return;

            if (!Targets.ContainsKey(target)) return;

            // The event fires before removal, so handlers still find the target in the set with
            // its site in place.
            OnTargetDestroyed(new TargetEventArgs(target));
            lock (SyncRoot) {
                Targets.Remove(target);
            }
            // Clearing the site lets Add accept the target again later.
            target.Site = null;
        }

        /// <summary>
        /// Gets all the components in the <see cref='TargetContainer'/>.
        /// </summary>
        /// <returns><see cref="ComponentCollection"/>
        /// containing the <see cref="IComponent"/> instances in the
        /// <see cref='TargetContainer'/>.</returns>
        public ComponentCollection Components {
            get {
                // Takes a snapshot of this container's own targets only, unlike All, which also
                // includes attached containers. ToArray with typeof(IComponent) builds a typed
                // IComponent array, so the as cast succeeds.
                ArrayList targets = new ArrayList(Targets.Values);
                return new ComponentCollection(targets.ToArray(typeof(IComponent)) as IComponent[]);
            }
        }

        #endregion

        #region IDispose Members

        /// <summary>
        /// Drops every reference and disposes the event list, which removes all subscribers.
        /// Afterwards the lazy properties hand out fresh empty collections, GetService returns null
        /// and Parent is null.
        /// </summary>
        public void Dispose() {
            mParent = null;
            mContainer = null;
            mContainers = null;
            mTargets = null;
            if (mEvents != null) {
                mEvents.Dispose();
                mEvents = null;
            }
        }

        #endregion
    }
}
