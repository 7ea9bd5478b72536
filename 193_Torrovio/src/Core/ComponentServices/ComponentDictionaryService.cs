/*
 * Keeps a registry of components for each design component, so callers can add, look up, replace
 * and remove components by ComponentIdentity. Each design component's ID keys one
 * DesignComponentDictionary in a concurrent map and one ReaderWriterLockSlim. Adds, removes and
 * replaces hold the write lock for that ID, and lookups hold the upgradeable read lock. A per-ID
 * user count lets a lock be disposed once its design component is removed and no thread is waiting
 * on it. A lookup for a design component that is not registered asks IDesignComponentProvider for
 * it, registers it with its child components and retries. Initialize must run before any member
 * that resolves IDs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Core.Shared;

namespace Torrovio.Core.ComponentServices
{
    /// <summary>
    /// Singleton registry of components grouped by design component. It resolves component IDs,
    /// component types and owning design components through IComponentInfoService. It gets child
    /// components from IHierarchyHelperService and registers cloneable roots with the
    /// cloned-instance broker.
    /// </summary>
    [Service(typeof(IComponentDictionaryService), ServiceType.Singleton, SupportedContainers.Designer | SupportedContainers.Studio)]
    public class ComponentDictionaryService : IComponentDictionaryService, IStartupInitialization
    {
        protected ILogger Logger { get; private set; }

        /// <summary>
        /// Used only by Initialize, to resolve mCompInfoService.
        /// </summary>
        private readonly IDIProvider mDIProvider;
        private readonly IHierarchyHelperService mHierarchyHelperService;
        private readonly global::RaltaRix.Automation.IClonedInstanceBroker mClonedInstanceBrokerService;
        private readonly IDesignComponentProvider mDesignComponentProvider;
        private readonly Torrovio.Core.Services.IProjectContentService mProjectContentService;
        /// <summary>
        /// One recursive reader/writer lock per design component ID, created on first use by
        /// GetLock. This dictionary is also the monitor that guards both itself and
        /// mDesignComponentLockUsers.
        /// </summary>
        private readonly Dictionary<ComponentIdentity, ReaderWriterLockSlim> mDesignComponentLocks = new Dictionary<ComponentIdentity, ReaderWriterLockSlim>();
        /// <summary>
        /// Counts the threads that have asked for, or currently hold, each lock. TrackLock adds 1
        /// before a thread waits on the lock and subtracts 1 after it releases it. ExitWriteLock
        /// disposes a lock only when this count is zero, so a thread blocked on the lock is never
        /// left holding a disposed one.
        /// </summary>
        private readonly Dictionary<ComponentIdentity, int> mDesignComponentLockUsers = new Dictionary<ComponentIdentity, int>();
        /// <summary>
        /// Maps a design component ID to the dictionary of that design component's components.
        /// TryGetInternal can return a design component by its own ID only if the design component
        /// was added as an entry here.
        /// </summary>
        private readonly ConcurrentDictionary<ComponentIdentity, DesignComponentDictionary> mDictionaries = new ConcurrentDictionary<ComponentIdentity, DesignComponentDictionary>();
        /// <summary>
        /// Null until Initialize runs, so members that resolve IDs fail with a
        /// NullReferenceException before then.
        /// </summary>
        private IComponentInfoService mCompInfoService;

        public ComponentDictionaryService(IDIProvider dIProvider, IHierarchyHelperService hierarchyHelperService, global::RaltaRix.Automation.IClonedInstanceBroker clonedInstanceBrokerService, IDesignComponentProvider designComponentProvider, Torrovio.Core.Services.IProjectContentService projectContentService, ILogger logger)
        {
            mDIProvider = dIProvider;
            mHierarchyHelperService = hierarchyHelperService;
            mDesignComponentProvider = designComponentProvider;
            mProjectContentService = projectContentService;
            mClonedInstanceBrokerService = clonedInstanceBrokerService;
            Logger = logger;
        }

        /// <summary>
        /// All these events are raised inside the write lock of the affected design component, so
        /// handlers run while other threads wait on it. A handler may read back through this
        /// service on the same thread, because the locks allow recursion.
        /// </summary>
        public event EventHandler<global::RaltaRix.Design.DesignComponentEventArgs> DesignComponentAdded;
        public event EventHandler<global::RaltaRix.Design.ComponentDictionaryEventArgs> ComponentAdded;
        public event EventHandler<global::RaltaRix.Design.ComponentDictionaryEventArgs> ComponentRemoving;
        public event EventHandler<global::RaltaRix.Design.ComponentIdDictionaryEventArgs> ComponentRemoved;
        public event EventHandler<global::RaltaRix.Design.ComponentIdDictionaryEventArgs> DesignComponentRemoved;
        public event EventHandler<global::RaltaRix.Design.DesignComponentEventArgs> DesignComponentReplaced;



        /// <summary>
        /// Adds one component under its design component, and throws ArgumentNullException for
        /// null. A design component is passed to AddDesignComponent without replacement, which also
        /// registers its children. Otherwise three IDs are resolved in turn: the component's, its
        /// design component's, and that design component's. Any failure along the way is logged and
        /// returns false.
        /// </summary>
        public bool Add(IComponent comp)
        {
            if (comp == null)
            {
                throw new ArgumentNullException("comp");
            }

            var designComp = comp as global::RaltaRix.Design.IDesignComponent;
            if (designComp != null)
            {
                return AddDesignComponent(designComp, false);
            }

            ComponentIdentity uniqueId;
            if (!mCompInfoService.TryGetUniqueId(comp, out uniqueId))
            {
                Logger.LogError<ComponentDictionaryService>(RuntimeLoggerConsts.RUNTIME, "ComponentDictionaryService - Cannot add Component.  Unable to resolve Id.");
                return false;
            }
            
            designComp = mCompInfoService.GetDesignComponent(comp);
            if (designComp == null)
            {
                Logger.LogError<ComponentDictionaryService>(RuntimeLoggerConsts.RUNTIME, $"{nameof(ComponentDictionaryService)} - Cannot add Component (ID: {uniqueId}).  Unable to resolve design component.");
                return false;
            }

            ComponentIdentity designCompId;
            if (!mCompInfoService.TryGetUniqueId(designComp, out designCompId))
            {
                Logger.LogError<ComponentDictionaryService>(RuntimeLoggerConsts.RUNTIME, $"{nameof(ComponentDictionaryService)} - Cannot add Component (ID: {uniqueId}).  Unable to resolve design component's ID.");
                return false;
            }

            // The lock is keyed on the design component's ID, not the component's, so all changes
            // to one design component's dictionary are serialized.
            EnterWriteLock(designCompId);
            try
            {
                // Get or create dictionary.
                DesignComponentDictionary dictionary = GetOrCreateDictionary(designCompId, designComp, true);

                // Reject the component if Id has already been added.
                // This is an indication that code is parsing the design source incorrectly or checking for existing comp incorrectly
                if (dictionary.ContainsKey(uniqueId))
                {
                    Logger.LogError<ComponentDictionaryService>(RuntimeLoggerConsts.RUNTIME, $"{nameof(ComponentDictionaryService)} - Cannot add Component (ID: {uniqueId}).  Component with that ID has already been added.");
                    return false;
                }

                // A component whose type cannot be resolved is not added, and no log entry is
                // written. The early return still passes through the finally block that releases
                // the lock.
                var type = mCompInfoService.GetComponentType(comp);
                if (type is null)
                {
                    return false;
                }
                dictionary.Add(uniqueId, comp);
                // ComponentAdded is raised only after the entry is in the dictionary. If
                // GetOrCreateDictionary had to create the dictionary, it already raised
                // DesignComponentAdded while that dictionary was still empty.
                ComponentAdded?.Invoke(this, new global::RaltaRix.Design.ComponentDictionaryEventArgs(comp, uniqueId, type));
            }
            finally
            {
                ExitWriteLock(designCompId);
            }

            return true;
        }
        /// <summary>
        /// Registers a design component and every component IHierarchyHelperService returns for it.
        /// With replaceIfExists false, an ID that is already registered logs a warning and returns
        /// false. With true, the existing dictionary object is emptied and refilled, and
        /// DesignComponentReplaced is raised instead of DesignComponentAdded.
        /// </summary>
        public bool AddDesignComponent(global::RaltaRix.Design.IDesignComponent designComp, bool replaceIfExists)
        {
            if (designComp == null)
            {
                throw new ArgumentNullException("designComp");
            }

            ComponentIdentity uniqueId;
            if (!mCompInfoService.TryGetUniqueId(designComp, out uniqueId))
            {
                Logger.LogError<ComponentDictionaryService>(RuntimeLoggerConsts.RUNTIME, "ComponentDictionaryService - Cannot add Design Component.  Unable to resolve Id.");
                return false;
            }

            EnterWriteLock(uniqueId);
            try
            {
                bool raiseReplacedEvent = false;

                DesignComponentDictionary dictionary;
                if (mDictionaries.TryGetValue(uniqueId, out dictionary))
                {
                    if (replaceIfExists)
                    {
                        Logger.LogDebug<ComponentDictionaryService>(RuntimeLoggerConsts.RUNTIME, $"{nameof(ComponentDictionaryService)} - Replacing Design component with ID: {uniqueId}.");
                        // Clear comps in the dictionary, but use the same dictionary.  
                        // This way we don't have to worry about reinitializing the Dictionary's references.
                        dictionary.Clear();
                        // Clear also set the dictionary's DesignComponent to null. It is set again
                        // only when a refilled entry is an IDesignComponent.
                        raiseReplacedEvent = true;
                    }
                    else
                    {
                        Logger.LogWarning<ComponentDictionaryService>(RuntimeLoggerConsts.RUNTIME, $"{nameof(ComponentDictionaryService)} - Design component with ID: {uniqueId} is already added.");
                        return false;
                    }
                }
                else
                {
                    // Create the dictionary.
                    dictionary = GetOrCreateDictionary(uniqueId, designComp, false);
                }

                // A child whose ID is already present is skipped without error, so a duplicate in
                // the hierarchy is stored once. A cloneable root is registered with the broker
                // only on its first occurrence. Children whose ID cannot be resolved are logged
                // and skipped.
                foreach (var comp in mHierarchyHelperService.GetComponents(designComp))
                {
                    ComponentIdentity compId;
                    if (mCompInfoService.TryGetUniqueId(comp, out compId))
                    {
                        IComponent existing;
                        if (!dictionary.TryGetValue(compId, out existing))
                        {
                            dictionary.Add(compId, comp);
                            if (mHierarchyHelperService.IsCloneableRoot(comp))
                            {
                                mClonedInstanceBrokerService.RegisterInstance(comp);
                            }
                        }
                    }
                    else
                    {
                        Logger.LogWarning<ComponentDictionaryService>(RuntimeLoggerConsts.RUNTIME, "ComponentDictionaryService - Unable add child component.  Could not resolve ID.");
                    }
                }

                // The added event is raised here rather than from GetOrCreateDictionary, which was
                // called with raiseAdded false, so handlers see the dictionary already filled. The
                // flag passed to either event is true when designComp is a ComponentTypeInfo.
                if (raiseReplacedEvent)
                {
                    DesignComponentReplaced?.Invoke(this, new global::RaltaRix.Design.DesignComponentEventArgs(designComp is global::RaltaRix.Reflection.ComponentTypeInfo, designComp));
                }
                else
                {
                    OnDesignComponentAdded(designComp is global::RaltaRix.Reflection.ComponentTypeInfo, designComp);
                }
            }
            finally
            {
                ExitWriteLock(uniqueId);
            }
            return true;
        }
        /// <summary>
        /// Resolves the component's ID and defers to Remove(ComponentIdentity). An unresolvable ID
        /// is logged and returns false.
        /// </summary>
        public bool Remove(IComponent comp)
        {
            if (comp == null)
            {
                throw new ArgumentNullException("comp");
            }

            ComponentIdentity uniqueId;
            if (!mCompInfoService.TryGetUniqueId(comp, out uniqueId))
            {
                Logger.LogError<ComponentDictionaryService>(RuntimeLoggerConsts.RUNTIME, "ComponentDictionaryService - Cannot remove component.  Unable to resolve Id.");
                return false;
            }

            return Remove(uniqueId);
        }

        /// <summary>
        /// Removes one entry, or the whole design component when uniqueId is the design component's
        /// own ID. A null or empty ID throws ArgumentNullException. A missing dictionary or entry
        /// logs a warning and returns false.
        /// </summary>
        public bool Remove(ComponentIdentity uniqueId)
        {
            if (ComponentIdentity.IsNullOrEmpty(uniqueId))
            {
                throw new ArgumentNullException("uniqueId");
            }

            // The design component's ID selects both the dictionary and the lock.
            var designCompId = mCompInfoService.GetDesignComponentId(uniqueId);

            EnterWriteLock(designCompId);
            try
            {
                DesignComponentDictionary dictionary;
                if (!mDictionaries.TryGetValue(designCompId, out dictionary))
                {
                    Logger.LogWarning<ComponentDictionaryService>(RuntimeLoggerConsts.RUNTIME, $"{nameof(ComponentDictionaryService)} - Cannot remove component (ID: {uniqueId}). Unable to resolve design component. May already be removed.");
                    return false;
                }
                Type type;
                if (uniqueId.Equals(designCompId))
                {
                    // RemoveDesignComponent takes the same write lock again, which the recursive
                    // lock allows, and releases it with dispose requested. Tracing the user count:
                    // it is 1 here and 2 inside. After the inner exit it is back to 1 and the
                    // write lock is still held, so nothing is disposed. The finally block below
                    // brings it to 0 and disposes the lock.
                    return RemoveDesignComponent(designCompId);
                }
                else
                {
                    IComponent comp;
                    if (dictionary.TryGetValue(uniqueId, out comp))
                    {
                        // Get runs TryGetInternal on this thread while the write lock is held, and
                        // the recursive lock lets it take the upgradeable read lock. It returns
                        // the entry just found, since the dictionary exists and cannot change
                        // meanwhile.
                        var component = Get(uniqueId);
                        type = mCompInfoService.GetComponentType(component);
                        // ComponentRemoving is raised while the entry is still in the dictionary,
                        // so handlers can still look it up. ComponentRemoved follows once the
                        // entry is gone.
                        ComponentRemoving?.Invoke(this, new global::RaltaRix.Design.ComponentDictionaryEventArgs(component, uniqueId, type));
                        dictionary.Remove(uniqueId);
                    }
                    else
                    {
                        Logger.LogWarning<ComponentDictionaryService>(RuntimeLoggerConsts.RUNTIME, $"{nameof(ComponentDictionaryService)} - Cannot remove component (ID: {uniqueId}).  Associated design component does not exist.");
                        return false;
                    }

                    if (ComponentRemoved != null)
                    {
                        ComponentRemoved?.Invoke(this, new global::RaltaRix.Design.ComponentIdDictionaryEventArgs(uniqueId, type));
                    }
                }
            }
            finally
            {
                // Disposal is requested only when the removed ID was the design component itself,
                // because only then is its dictionary gone.
                ExitWriteLock(designCompId, uniqueId == designCompId);
            }
            return true;
        }

        /// <summary>
        /// Resolves the design component's ID and defers to
        /// RemoveDesignComponent(ComponentIdentity).
        /// </summary>
        public bool RemoveDesignComponent(global::RaltaRix.Design.IDesignComponent designComponent)
        {
            if (designComponent == null)
            {
                throw new ArgumentNullException("designComponent");
            }

            ComponentIdentity uniqueId;
            if (!mCompInfoService.TryGetUniqueId(designComponent, out uniqueId))
            {
                Logger.LogError<ComponentDictionaryService>(RuntimeLoggerConsts.RUNTIME, "ComponentDictionaryService - Cannot remove design component.  Unable to resolve Id.");
                return false;
            }

            return RemoveDesignComponent(uniqueId);
        }

        /// <summary>
        /// Removes a design component and all its entries, then raises ComponentRemoved followed by
        /// DesignComponentRemoved, both carrying the design component's type. An ID with no
        /// dictionary logs a warning and returns false without taking the lock.
        /// </summary>
        public bool RemoveDesignComponent(ComponentIdentity designCompId)
        {
            if (ComponentIdentity.IsNullOrEmpty(designCompId))
            {
                throw new ArgumentNullException("designCompId");
            }

            DesignComponentDictionary dictionary;
            if (!mDictionaries.TryGetValue(designCompId, out dictionary))
            {
                Logger.LogWarning<ComponentDictionaryService>(RuntimeLoggerConsts.RUNTIME, $"{nameof(ComponentDictionaryService)} - Cannot remove design component (ID: {designCompId}). Has not previously been added.");
                return false;
            }

            EnterWriteLock(designCompId);
            try
            {
                // The type is read before Clear, because afterwards the design component can no
                // longer be found. Get throws ApplicationException if the design component is not
                // an entry of its own dictionary; the dictionary then stays registered and
                // unchanged.
                var type = mCompInfoService.GetComponentType(Get(designCompId));
                dictionary.Clear();
                DesignComponentDictionary removed;

                mDictionaries.TryRemove(designCompId, out removed);

                ComponentRemoved?.Invoke(this, new global::RaltaRix.Design.ComponentIdDictionaryEventArgs(designCompId, type));
                DesignComponentRemoved?.Invoke(this, new global::RaltaRix.Design.ComponentIdDictionaryEventArgs(designCompId, type));
            }
            finally
            {
                // Disposes the lock only if no other thread holds it or waits for it; see
                // ExitWriteLock.
                ExitWriteLock(designCompId, true);
            }

            return true;
        }

        /// <summary>
        /// This lookup may dynamically load the owning design component and then run OnDynamicLoad.
        /// A null or empty ID returns false rather than throwing.
        /// </summary>
        public bool TryGet(ComponentIdentity uniqueId, out IComponent comp)
        {
            return TryGetInternal(uniqueId, false, out comp);
        }

        /// <summary>
        /// Returns true only when the component is found and is a T. A component of another type
        /// gives false and default(T).
        /// </summary>
        public bool TryGet<T>(ComponentIdentity uniqueId, out T comp) where T : IComponent
        {
            bool ret = TryGetInternal(uniqueId, false, out IComponent component);
            if (component is T t)
            {
                comp = t;
            }
            else
            {
                comp = default;
            }
            return ret && comp != null;
        }

        /// <summary>
        /// Unlike TryGet, this uses uniqueId.ParentId as the design component ID instead of asking
        /// the component info service. It never loads a design component, so an unloaded design
        /// component gives false.
        /// </summary>
        public bool Contains(ComponentIdentity uniqueId)
        {
            if (ComponentIdentity.IsNullOrEmpty(uniqueId))
            {
                throw new ArgumentNullException("uniqueId");
            }

            EnterReadLock(uniqueId.ParentId);
            try
            {
                DesignComponentDictionary dictionary;
                if (!mDictionaries.TryGetValue(uniqueId.ParentId, out dictionary))
                {
                    return false;
                }

                return dictionary.ContainsKey(uniqueId);
            }
            finally
            {
                ExitReadLock(uniqueId.ParentId);
            }
        }

        /// <summary>
        /// Gets a component by its <see cref="ComponentIdentity"/>.  If not found, optionally can throw an exception.
        /// </summary>
        /// <param name="uniqueId">The <see cref="ComponentIdentity"/> to find the component.</param>
        /// <param name="throwIfNotFound">Indicates whether to throw an exception if the component is not found.</param>
        /// <returns>The <see cref="IComponent"/>.  Null if none is found and indicated to no throw.</returns>
        /// <exception cref="ApplicationException">Thrown if Component not found and indicated to throw.</exception>
        public IComponent Get(ComponentIdentity uniqueId, bool throwIfNotFound = true)
        {
            IComponent ret;
            // TryGet can dynamically load the owning design component, so this call may register a
            // design component and raise DesignComponentAdded.
            if (TryGet(uniqueId, out ret))
            {
                return ret;
            }

            if (throwIfNotFound)
            {
                throw new ApplicationException($"Component not found.  Id: {uniqueId}");
            }

            return null;
        }
        /// <summary>
        /// Works like Get but is typed through TryGet&lt;T&gt;. A component of the wrong type
        /// counts as not found: it throws when throwIfNotFound is true, and otherwise returns
        /// whatever GetDefaultValue gives for T.
        /// </summary>
        public T Get<T>(ComponentIdentity uniqueId, bool throwIfNotFound = true) where T : IComponent
        {
            if (TryGet(uniqueId, out T component))
            {
                return component;
            }

            if (throwIfNotFound)
            {
                throw new ApplicationException($"Component not found.  Id: {uniqueId}");
            }

            return (T)typeof(T).GetDefaultValue();
        }

        /// <summary>
        /// Skips TryAlternativeGet, but still loads the design component through the provider when
        /// it is not registered. Unlike Get, a null or empty ID throws.
        /// </summary>
        public IComponent GetNoAlternative(ComponentIdentity uniqueId, bool throwIfNotFound = true)
        {
            if (ComponentIdentity.IsNullOrEmpty(uniqueId))
            {
                throw new ArgumentNullException("uniqueId");
            }

            IComponent ret;
            if (this.TryGetInternal(uniqueId, false, out ret, true))
            {
                return ret;
            }

            if (throwIfNotFound)
            {
                throw new ApplicationException($"Component not found.  Id: {uniqueId}");
            }

            return null;
        }

        /// <summary>
        /// The base class always throws. This overload only works in a subclass that overrides it.
        /// </summary>
        public virtual IComponent Get(string projectId, ComponentIdentity uniqueId, bool throwIfNotFound = true)
        {
            throw new NotImplementedException("Not available at design-time.");
        }

        /// <summary>
        /// Swaps the component stored under its resolved ID. Only an existing entry of a registered
        /// design component can be replaced; misses are logged at debug level and return false. No
        /// event is raised. If comp is an IDesignComponent, it also becomes the dictionary's
        /// DesignComponent.
        /// </summary>
        public bool Replace(IComponent comp)
        {
            if (comp == null)
            {
                throw new ArgumentNullException("comp");
            }

            ComponentIdentity uniqueId;
            if (!mCompInfoService.TryGetUniqueId(comp, out uniqueId))
            {
                Logger.LogError<ComponentDictionaryService>(RuntimeLoggerConsts.RUNTIME, "ComponentDictionaryService - Cannot replace component.  Unable to resolve ID.");
                return false;
            }

            var designCompId = mCompInfoService.GetDesignComponentId(uniqueId);

            EnterWriteLock(designCompId);
            try
            {
                DesignComponentDictionary dictionary;
                if (!mDictionaries.TryGetValue(designCompId, out dictionary))
                {
                    Logger.LogDebug<ComponentDictionaryService>(RuntimeLoggerConsts.RUNTIME, $"{nameof(ComponentDictionaryService)} - Cannot replace component (ID: {uniqueId}).  Design component has not been added.");
                    return false;
                }

                if (!dictionary.ContainsKey(uniqueId))
                {
                    Logger.LogDebug<ComponentDictionaryService>(RuntimeLoggerConsts.RUNTIME, $"{nameof(ComponentDictionaryService)} - Cannot replace component (ID: {uniqueId}).  Component with that ID does not exist.");
                    return false;
                }

                dictionary.Replace(uniqueId, comp);
                return true;
            }
            finally
            {
                ExitWriteLock(designCompId);
            }
        }

        /// <summary>
        /// Copies into a new list, so the caller can enumerate it while dictionaries are added or
        /// removed. The dictionaries are read without taking any per-ID lock.
        /// </summary>
        public IEnumerable<global::RaltaRix.Design.IDesignComponent> GetDesignComponents()
        {
            var components = new List<global::RaltaRix.Design.IDesignComponent>();
            foreach (var dictionary in mDictionaries.Values)
            {
                components.Add(dictionary.DesignComponent);
            }

            return components;
        }

        /// <summary>
        /// Gets the <see cref="T:RaltaRix.Design.IDesignComponent"/> by its Id.
        /// </summary>
        /// <param name="designCompId">The <see cref="T:RaltaRix.Design.IDesignComponent"/> identifier.</param>
        /// <param name="throwIfNotFound">Indicates whether to throw if the component is not found.</param>
        /// <returns>The <see cref="T:RaltaRix.Design.IDesignComponent"/> or null if not found and indicated to not throw.</returns>
        public global::RaltaRix.Design.IDesignComponent GetDesignComponent(ComponentIdentity designCompId, bool throwIfNotFound = true)
        {
            return this.GetDesignComponent<global::RaltaRix.Design.IDesignComponent>(designCompId, throwIfNotFound);
        }

        /// <summary>
        /// Finds a design component by file name: the first project path whose name without
        /// extension matches designCompName, ignoring case. For example, "Main" matches a path
        /// ending in "folder/Main.ext". That path's ID is then resolved through GetDesignComponent.
        /// It returns null when no path matches or the path has no ID, whatever throwIfNotFound
        /// says; only the final lookup can throw.
        /// </summary>
        public global::RaltaRix.Design.IDesignComponent GetDesignComponent(string designCompName, bool throwIfNotFound = false)
        {
            if (string.IsNullOrEmpty(designCompName)) throw new ArgumentNullException(nameof(designCompName));
            mProjectContentService.TryGetFilePaths(out var rasterDefPaths);
            var result = rasterDefPaths.FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).Equals(designCompName, StringComparison.OrdinalIgnoreCase));
            if (result is null) return null;
            if (mProjectContentService.TryGetIdByPath(result, out var id))
            {
                var compId = new ComponentIdentity(id);
                return GetDesignComponent(compId, throwIfNotFound);
            }

            return null;
        }

        public T GetDesignComponent<T>(ComponentIdentity designCompId, bool throwIfNotFound = true) where T : global::RaltaRix.Design.IDesignComponent
        {
            return GetDesignComponentInternal<T>(designCompId, throwIfNotFound, false);
        }

        /// <summary>
        /// Searches a snapshot of the registered design components one by one, comparing names with
        /// EqualsIgnoreCase. It never loads a design component, so an unregistered one is not
        /// found.
        /// </summary>
        public global::RaltaRix.Design.IDesignComponent GetDesignComponentByRaslName(string raslName, bool throwIfNotFound = false)
        {
            if (string.IsNullOrEmpty(raslName)) throw new ArgumentNullException(nameof(raslName));
            
            var result = GetDesignComponents().FirstOrDefault(dc => raslName.EqualsIgnoreCase(dc.RaslName));
            if (result is null && throwIfNotFound) throw new ApplicationException($"Design Component not found.  Rasl name: {raslName}");
            return result;
        }

        /// <summary>
        /// Same lookup as GetDesignComponent, except that a design component loaded on demand is
        /// not passed to OnDynamicLoad.
        /// </summary>
        public global::RaltaRix.Design.IDesignComponent GetDesignComponentNoStart(ComponentIdentity designCompId, bool throwIfNotFound = true)
        {
            return GetDesignComponentInternal<global::RaltaRix.Design.IDesignComponent>(designCompId, throwIfNotFound, true);
        }

        public T GetDesignComponentNoStart<T>(ComponentIdentity designCompId, bool throwIfNotFound = true) where T : global::RaltaRix.Design.IDesignComponent
        {
            return GetDesignComponentInternal<T>(designCompId, throwIfNotFound, true);
        }

        /// <summary>
        /// Empties and drops every dictionary, then disposes and forgets every per-ID lock. No
        /// per-ID lock is taken and no event is raised.
        /// </summary>
        public void Clear()
        {
            foreach (var dictionary in mDictionaries.Values)
            {
                dictionary.Clear();
            }
            mDictionaries.Clear();
            mDesignComponentLocks.ForEach(kvp => kvp.Value.Dispose());
            mDesignComponentLocks.Clear();
        }

        /// <summary>
        /// Matches with IsInstanceOfType, so subclasses and implementers of type are included. Each
        /// dictionary is read through its snapshot array without locking.
        /// </summary>
        public IComponent[] GetComponentsOfType(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            var comps = new List<IComponent>();
            foreach (var dictionary in mDictionaries.Values)
            {
                var dictComps = dictionary.GetAllComponents();
                comps.AddRange(dictComps.Where(comp => type.IsInstanceOfType(comp)));
            }

            return comps.ToArray();
        }

        /// <summary>
        /// Re-keys a component that is already registered under another ID. The entry holding this
        /// same object is found, removed and added again under the ID the component info service
        /// now resolves. Nothing happens when the ID cannot be resolved or the object is not in the
        /// dictionary, and no event is raised.
        /// </summary>
        public void ForceSetId(IComponent comp)
        {

            if (comp == null)
            {
                throw new ArgumentNullException("comp");
            }

            ComponentIdentity id;
            if (!mCompInfoService.TryGetUniqueId(comp, out id))
            {
                return;
            }

            // The lock and the dictionary are chosen by the new ID's ParentId, so the component is
            // only searched for within the design component that ID names.
            var designCompId = id.ParentId;

            EnterWriteLock(designCompId);
            try
            {
                var designComp = mCompInfoService.GetDesignComponent(comp);
                if (designComp == null)
                {
                    Logger.LogError<ComponentDictionaryService>(RuntimeLoggerConsts.RUNTIME, $"{nameof(ComponentDictionaryService)} - Cannot force set ID for Component (ID: {id}).  Unable to resolve design component.");
                    return;
                }

                ComponentIdentity compId = null;
                // With raiseAdded false, this may create and register an empty dictionary without
                // raising an event. In that case the search below finds nothing and the method
                // returns.
                var theDictionary = GetOrCreateDictionary(designCompId, designComp, false);

                foreach (ComponentIdentity currentCompId in theDictionary.GetAllComponentIds())
                {
                    IComponent testComp;
                    theDictionary.TryGetValue(currentCompId, out testComp);
                    // This is a reference comparison, so an equal but different object does not
                    // match.
                    if (testComp == comp)
                    {
                        compId = currentCompId;
                        break;
                    }
                }

                // Comp not added.
                if (compId == null)
                {
                    return;
                }

                theDictionary.Remove(compId);
                // Dictionary.Add throws ArgumentException if another entry already uses the new
                // ID, and by then the old entry has already been removed.
                theDictionary.Add(id, comp);
            }
            finally
            {
                ExitWriteLock(designCompId);
            }
        }

        /// <summary>
        /// Runs at startup and must come before any member that resolves IDs.
        /// </summary>
        public void Initialize()
        {
            mCompInfoService = mDIProvider.GetInstance<IComponentInfoService>();
        }

        /// <summary>
        /// Called after a design component is loaded on demand, unless bypassDynamicStart is set.
        /// The base implementation only logs.
        /// </summary>
        protected virtual void OnDynamicLoad(global::RaltaRix.Design.IDesignComponent designComponent)
        {
            Logger.LogInformation<ComponentDictionaryService>(RuntimeLoggerConsts.RUNTIME, $"{nameof(ComponentDictionaryService)} - dynamically loaded design component. Name: {designComponent.FullName} Id: {designComponent.UniqueId}");
        }

        /// <summary>
        /// Hook tried first when a design component is not registered. The base finds nothing, so
        /// the lookup falls through to dynamic loading.
        /// </summary>
        protected virtual bool TryAlternativeGet(ComponentIdentity uniqueId, out IComponent comp)
        {
            comp = null;
            return false;
        }

        protected void OnDesignComponentAdded(bool isTypeInfo, global::RaltaRix.Design.IDesignComponent designComponent)
        {
            DesignComponentAdded?.Invoke(this, new global::RaltaRix.Design.DesignComponentEventArgs(isTypeInfo, designComponent));
        }

        /// <summary>
        /// Returns the registered dictionary, or creates one with no entries and DesignComponent
        /// set to designComp. DesignComponentAdded is raised only when raiseAdded is true and this
        /// call's TryAdd succeeded.
        /// </summary>
        DesignComponentDictionary GetOrCreateDictionary(ComponentIdentity designCompId, global::RaltaRix.Design.IDesignComponent designComp, bool raiseAdded)
        {
            DesignComponentDictionary dictionary;
            if (mDictionaries.TryGetValue(designCompId, out dictionary))
            {
                return dictionary;
            }

            dictionary = new DesignComponentDictionary(designCompId, designComp);
            if (mDictionaries.TryAdd(designCompId, dictionary))
            {
                if (raiseAdded)
                {
                    DesignComponentAdded?.Invoke(this, new global::RaltaRix.Design.DesignComponentEventArgs(designComp is global::RaltaRix.Reflection.ComponentTypeInfo, designComp));
                }
            }
            return dictionary;
        }

        /// <summary>
        /// Core lookup used by all getters. It maps the ID to its design component ID. If no
        /// dictionary exists, it tries TryAlternativeGet unless ignoreAlternatives is set, and
        /// otherwise asks the provider for the design component. It then registers it, initializes
        /// it if the provider says to, calls OnDynamicLoad unless bypassDynamicStart is set, and
        /// re-reads the map. Finally it looks the ID up directly, then under its deprecated form.
        /// </summary>
        private bool TryGetInternal(ComponentIdentity uniqueId, bool bypassDynamicStart, out IComponent comp, bool ignoreAlternatives = false)
        {

            comp = null;
            if (ComponentIdentity.IsNullOrEmpty(uniqueId))
            {
                return false;
            }

            var designCompId = mCompInfoService.GetDesignComponentId(uniqueId);

            // Use upgradeable lock to allow for multiple readers while still prevent Removes.
            EnterUpgradeableReadLock(designCompId);
            try
            {
                DesignComponentDictionary dictionary;
                if (!mDictionaries.TryGetValue(designCompId, out dictionary))
                {
                    // Try to retrieve the component by alternative means.
                    if (!ignoreAlternatives && TryAlternativeGet(uniqueId, out comp))
                    {
                        Logger.LogDebug<ComponentDictionaryService>(RuntimeLoggerConsts.RUNTIME, $"{nameof(ComponentDictionaryService)} - retrieved component with {nameof(TryAlternativeGet)}.  Id: {uniqueId}");
                        return true;
                    }

                    // Attempt to dynamically get the comp if design component has not been loaded.
                    global::RaltaRix.Design.IDesignComponent dynamicDesignComp;
                    bool shouldInitAfter;
                    if (!mDesignComponentProvider.TryGet(designCompId, out dynamicDesignComp, out shouldInitAfter))
                    {
                        return false;
                    }

                    Logger.LogDebug<ComponentDictionaryService>(RuntimeLoggerConsts.RUNTIME, $"{nameof(ComponentDictionaryService)} - dynamically loaded Design Comp Id: {designCompId}, because CompId: {uniqueId} was requested.");
                    // AddDesignComponent enters the write lock for the loaded design component's
                    // ID. When that ID equals designCompId, this upgrades the upgradeable read
                    // lock held here and blocks until other readers leave. A false return from
                    // AddDesignComponent is ignored; the map is simply read again below.
                    AddDesignComponent(dynamicDesignComp, false);

                    if (shouldInitAfter)
                    {
                        // Runs only when the provider asks for it, and only after the design
                        // component and its children are registered.
                        mDesignComponentProvider.Initialize(dynamicDesignComp);
                    }

                    if (!bypassDynamicStart)
                    {
                        OnDynamicLoad(dynamicDesignComp);
                    }

                    // Get the dictionary now that it has been modified.
                    if (!mDictionaries.TryGetValue(designCompId, out dictionary))
                    {
                        // Reached when the loaded design component was registered under a
                        // different ID, or could not be added.
                        return false;
                    }
                }

                if (dictionary.TryGetValue(uniqueId, out comp))
                {
                    return true;
                }

                // Fallback - Try to get the component from within the design component using the deprecated Unique ID.
                // This is for backward compatibility with Rpl files created before 6.7, when we changed how Unique Ids were resolved.
                // Applications created in 6.7 or later may exhibit unexpected results with this fallback since the IDs will not match the new schema.
                if (ExtendedProperty.GetDeprecatedUniqueId(uniqueId, out ComponentIdentity deprecatedId) && dictionary.TryGetValue(deprecatedId, out comp))
                {
                    Logger.LogInformation<ComponentDictionaryService>(RuntimeLoggerConsts.RUNTIME, $"{nameof(ComponentDictionaryService)} - found deprecated component with Id: {deprecatedId}.");
                    return true;
                }

                return false;
            }
            finally
            {
                ExitUpgradeableReadLock(designCompId);
            }
        }

        /// <summary>
        /// Creates locks on demand with recursion enabled, which the nested calls in this class
        /// rely on, for example Remove calling Get or RemoveDesignComponent while holding the write
        /// lock. TrackLock already holds the monitor when it calls this, and the monitor is
        /// re-entrant.
        /// </summary>
        private ReaderWriterLockSlim GetLock(ComponentIdentity designCompId)
        {
            lock (mDesignComponentLocks)
            {
                ReaderWriterLockSlim lockObj;
                if (!mDesignComponentLocks.TryGetValue(designCompId, out lockObj))
                {
                    lockObj = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
                    mDesignComponentLocks.Add(designCompId, lockObj);
                }
                return lockObj;
            }

        }

        /// <summary>
        /// Adjusts the user count and returns the lock inside one monitor section, so
        /// ExitWriteLock's disposal check cannot run between the two. For example, two threads call
        /// EnterWriteLock on the same ID, and the count goes 0 to 1 to 2 before either holds the
        /// lock. When the first exits with dispose, the count is 1 and the lock survives for the
        /// second.
        /// </summary>
        private ReaderWriterLockSlim TrackLock(ComponentIdentity designCompId, int delta)
        {
            lock (mDesignComponentLocks)
            {
                mDesignComponentLockUsers.TryGetValue(designCompId, out int users);
                mDesignComponentLockUsers[designCompId] = users + delta;
                return GetLock(designCompId);
            }
        }

        /// <summary>
        /// The enter helpers count the caller before blocking on the lock, and the exit helpers
        /// release the lock before uncounting the caller.
        /// </summary>
        private void EnterReadLock(ComponentIdentity designCompId)
        {
            TrackLock(designCompId, 1).EnterReadLock();
        }

        private void ExitReadLock(ComponentIdentity designCompId)
        {
            GetLock(designCompId).ExitReadLock();
            TrackLock(designCompId, -1);
        }

        private void EnterUpgradeableReadLock(ComponentIdentity designCompId)
        {
            TrackLock(designCompId, 1).EnterUpgradeableReadLock();
        }

        private void ExitUpgradeableReadLock(ComponentIdentity designCompId)
        {
            GetLock(designCompId).ExitUpgradeableReadLock();
            TrackLock(designCompId, -1);
        }

        private void EnterWriteLock(ComponentIdentity designCompId)
        {
            TrackLock(designCompId, 1).EnterWriteLock();
        }

        /// <summary>
        /// Releases the write lock. If dispose is true, it also disposes and forgets the lock and
        /// its count, but only when the calling thread holds no read or write lock on it and the
        /// count is zero or absent. IsReadLockHeld and IsWriteLockHeld describe only the calling
        /// thread, so other threads are covered by the count.
        /// </summary>
        private void ExitWriteLock(ComponentIdentity designCompId, bool dispose = false)
        {
            GetLock(designCompId).ExitWriteLock();
            TrackLock(designCompId, -1);
            if (dispose)
            {
                lock (mDesignComponentLocks)
                {
                    ReaderWriterLockSlim lockObj;
                    if (mDesignComponentLocks.TryGetValue(designCompId, out lockObj))
                    {
                        if (!lockObj.IsReadLockHeld && !lockObj.IsWriteLockHeld
                            && (!mDesignComponentLockUsers.TryGetValue(designCompId, out int users) || users == 0))
                        {
                            lockObj.Dispose();
                            mDesignComponentLocks.Remove(designCompId);
                            mDesignComponentLockUsers.Remove(designCompId);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Returns null when nothing is found and throwIfNotFound is false. A found entry that is
        /// not an IDesignComponent is treated as not found. A design component that is not a T
        /// makes the cast throw InvalidCastException.
        /// </summary>
        private T GetDesignComponentInternal<T>(ComponentIdentity designCompId, bool throwIfNotFound, bool bypassDynamicStart) where T : global::RaltaRix.Design.IDesignComponent
        {
            if (ComponentIdentity.IsNullOrEmpty(designCompId))
            {
                throw new ArgumentNullException("designCompId");
            }

            IComponent result;
            TryGetInternal(designCompId, bypassDynamicStart, out result);

            var designComp = result as global::RaltaRix.Design.IDesignComponent;
            if (designComp == null && throwIfNotFound)
            {
                throw new ApplicationException($"Did not find design component. Id: {designCompId}");
            }

            return (T)designComp;
        }

        /// <summary>
        /// Holds the components of one design component keyed by ID, together with that design
        /// component. It is backed by a plain Dictionary, and the outer class's changes to it are
        /// made under the per-ID write lock.
        /// </summary>
        private class DesignComponentDictionary
        {
            /// <summary>
            /// Gets the unique identifier.
            /// </summary>
            /// <value>
            /// The unique identifier.
            /// </value>
            public ComponentIdentity Id { get; }

            /// <summary>
            /// Gets the design component.
            /// </summary>
            /// <value>
            /// The design component.
            /// </value>
            public global::RaltaRix.Design.IDesignComponent DesignComponent { get; private set; }

            private readonly Dictionary<ComponentIdentity, IComponent> mDictionary = new Dictionary<ComponentIdentity, IComponent>(10);
            /// <summary>
            /// Initializes a new instance of the <see cref="DesignComponentDictionary"/> class.
            /// </summary>
            /// <param name="id">The unique identifier.</param>
            /// <param name="designComponent">The design component.</param>
            public DesignComponentDictionary(ComponentIdentity id, global::RaltaRix.Design.IDesignComponent designComponent)
            {
                Id = id;
                DesignComponent = designComponent;
            }

            public void Add(ComponentIdentity id, IComponent comp)
            {
                // Throws an exception if Id has already been added.
                // This is an indication that code is parsing the design source incorrectly or checking for existing comp incorrectly
                mDictionary.Add(id, comp);

                // Mark the DesignComponent
                if (comp is global::RaltaRix.Design.IDesignComponent designComp)
                {
                    // Whichever IDesignComponent was added last becomes DesignComponent, replacing
                    // the one given to the constructor.
                    DesignComponent = designComp;
                }
            }
            public bool Remove(ComponentIdentity id)
            {
                return mDictionary.Remove(id);
            }

            public bool TryGetValue(ComponentIdentity id, out IComponent comp)
            {
                return mDictionary.TryGetValue(id, out comp);
            }

            public bool ContainsKey(ComponentIdentity compId)
            {
                return mDictionary.ContainsKey(compId);
            }

            /// <summary>
            /// DesignComponent becomes null, so GetDesignComponents yields null for a dictionary
            /// that is cleared but still registered, as during a replace in AddDesignComponent.
            /// </summary>
            public void Clear()
            {
                mDictionary.Clear();
                DesignComponent = null;
            }

            public void Replace(ComponentIdentity id, IComponent comp)
            {
                mDictionary[id] = comp;

                // Mark the DesignComponent
                if (comp is global::RaltaRix.Design.IDesignComponent designComp)
                {
                    DesignComponent = designComp;
                }
            }

            /// <summary>
            /// Returns a copy, so callers can enumerate it while the dictionary changes.
            /// </summary>
            public IComponent[] GetAllComponents()
            {
                return mDictionary.Values.ToArray();
            }

            public ComponentIdentity[] GetAllComponentIds()
            {
                return mDictionary.Keys.ToArray();
            }
        }
    }
}
