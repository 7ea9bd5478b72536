/*
 * Keeps an in-memory index of which components each design component holds, which connectables are
 * attached to each component instance, and which design component each connectable sits in, so
 * callers can ask whether a component is referenced from another design component. Add and Remove
 * route each incoming component by its runtime type into these maps and raise events as they go.
 * Between BeginChanges and EndChanges on a design component, removals of its live components are
 * deferred: the ids are only marked pending, and EndChanges either drops them or restores them.
 * Reference queries start from a component's attached connectables and look for every design
 * component whose connectable list contains them.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;

using RaltaRix.Design;
using RaltaRix.Automation;
using RaltaRix.Reflection;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;
using RaltaRix.Diagnostics;

namespace RaltaRix.IDE.Services
{
    #region Comment
    /// <summary>
    /// Cache for IConnectableIndexService implementation
    /// </summary>
    #endregion
    internal class ConnectableIndexServiceCache
    {
        #region Declarations

        #region Member Variables

        /// <summary>
        /// Each list holds the ids registered under the design component with addToDesignComponent
        /// true. Entries are not pruned when a single component is removed; they go only when the
        /// whole design component is removed.
        /// </summary>
        private SafeDictionary<ComponentIdentity, ArrayList> mDesignComponents = new SafeDictionary<ComponentIdentity, ArrayList>(CAPACITY_LOW);    // design component id to associated components and connectables
        /// <summary>
        /// Filled by AddConnectable with the id of each connectable whose parent design component
        /// is the key. Its keys are the candidate referencing design components that
        /// IsReferencedComponent scans.
        /// </summary>
        private SafeDictionary<ComponentIdentity, ArrayList> mDesignConnectables = new SafeDictionary<ComponentIdentity, ArrayList>(CAPACITY_LOW); // design component id to associated connectables
        /// <summary>
        /// Keys are component or instance ids. Each list holds the connectable ids attached to that
        /// instance and never the instance's own id, because AddConnectable skips it. A component
        /// with an empty list still counts as known.
        /// </summary>
        private SafeDictionary<ComponentIdentity, ArrayList> mComponents = new SafeDictionary<ComponentIdentity, ArrayList>(CAPACITY_HIGH);    // component id to associated connectables
        /// <summary>
        /// Overwritten on each AddConnectable, so a connectable maps to the last instance it was
        /// registered against.
        /// </summary>
        private SafeDictionary<ComponentIdentity, ComponentIdentity> mConnectables = new SafeDictionary<ComponentIdentity, ComponentIdentity>(CAPACITY_HIGH);    // connectable id to its instance id
        /// <summary>
        /// A key present here means the design component is inside a BeginChanges/EndChanges span.
        /// The value stays null until a removal is deferred, then becomes the mRemoved sentinel so
        /// EndChanges knows it has to commit or roll back.
        /// </summary>
        private SafeDictionary<ComponentIdentity, object> mChangingDesignComponents = new SafeDictionary<ComponentIdentity, object>(CAPACITY_LOW); // design component id to its connectables removal status
        /// <summary>
        /// Only the keys matter, since every value stored is null. Queries treat an id here as
        /// removed until CommitRemovedComponents clears it or AddComponent registers it again.
        /// </summary>
        private SafeDictionary<ComponentIdentity, ComponentIdentity> mRemovedComponents = new SafeDictionary<ComponentIdentity, ComponentIdentity>(CAPACITY_HIGH); // removed connectables
        /// <summary>
        /// AddRange does not check for duplicates, and List.Remove drops only the first occurrence,
        /// so an id added twice stays suppressed after one removal.
        /// </summary>
        private List<ComponentIdentity> mSuppressedIds = new List<ComponentIdentity>(CAPACITY_LOW);    // ids excluded from dependency check
        private IComponentIndexService mComponentIndexService;
        /// <summary>
        /// Sentinel stored in mChangingDesignComponents; only the fact that it is non-null is used.
        /// </summary>
        private object mRemoved = new object();

        #endregion // Member Variables

        #region Constructors/Destructors

        /// <summary>
        /// The index service resolves ids back to live instances, both for parent lookups and in
        /// UpdateConnectable.
        /// </summary>
        public ConnectableIndexServiceCache(IComponentIndexService componentIndexService)
        {
            if (componentIndexService == null)
                throw new ArgumentNullException("componentIndexService");
            mComponentIndexService = componentIndexService;
        }

        #endregion // Constructors/Destructors

        #endregion // Declarations

        #region Events

        /// <summary>
        /// Added and Removed fire at the start of Add and Remove, right after the null check, and
        /// Cleared fires at the end of Clear, whether or not anything gets indexed. The connectable
        /// events fire only for live IConnectableHost instances.
        /// </summary>
        public event EventHandler Added;
        public event EventHandler Removed;
        public event EventHandler Cleared;
        public event ConnectableEventHandler ConnectableAdded;
        public event ConnectableEventHandler ConnectableRemoved;

        #endregion // Events

        #region Public

        #region Comment
        /// <summary>
        /// Suppress dependency check for specified component ids
        /// </summary>
        /// <param name="uniqueIds">Component ids</param>
        #endregion
        public void SuppressDependencyCheck(IEnumerable<ComponentIdentity> uniqueIds)
        {
            // Suppressed ids make IsReferenced return false and GetConnectableIds return empty. An
            // id stops being suppressed when it is removed or when Clear runs.
            mSuppressedIds.AddRange(uniqueIds);
        }

        /// <summary>
        /// Resets every map, including pending removals and suppressions, then raises Cleared;
        /// event subscribers are kept.
        /// </summary>
        public void Clear()
        {
            mDesignComponents.Clear();
            mDesignConnectables.Clear();
            mComponents.Clear();
            mConnectables.Clear();
            mChangingDesignComponents.Clear();
            mRemovedComponents.Clear();
            mSuppressedIds.Clear();
            FireCleared();
        }

        public void Add(IComponent component)
        {
            if (component == null)
                throw new ArgumentNullException("component");

            // Fired before the type dispatch, so handlers see it even for components that end up
            // ignored because of an empty id or no parent design component.
            FireAdded();

            // The type tests run in this order and the first match wins, so a type that matches
            // several branches is handled by the earliest one.
            if (component is DesignComponentTypeInfo)
            {
                AddDesignComponent((DesignComponentTypeInfo)component);
                return;
            }

            if (component is IDesignComponent)
            {
                AddDesignComponent((IDesignComponent)component);
                return;
            }

            if (component is ComponentTypeInfo)
            {
                ComponentTypeInfo componentTypeInfo = (ComponentTypeInfo)component;
                // A type info that describes a connectable host is indexed as a connectable
                // against the instance id held in its metadata. It is skipped when that entry is
                // missing or empty, and unlike the live-host branch it raises no ConnectableAdded.
                if (typeof(IConnectableHost).IsAssignableFrom(componentTypeInfo.FundamentalType))
                {
                    ComponentIdentity instanceId = componentTypeInfo.GetExtendedMetaData("InstanceUniqueId") as ComponentIdentity;
                    if ((instanceId != null) && (instanceId != ComponentIdentity.Empty))
                        AddConnectable(instanceId, componentTypeInfo);
                }
                else
                {
                    AddComponent(component);
                }
                return;
            }

            if (component is IConnectableHost)
            {
                IConnectableHost connectableHost = (IConnectableHost)component;
                AddConnectable(connectableHost.InstanceUniqueId, connectableHost);
                FireConnectableAdded(connectableHost.GetUniqueId(), connectableHost.InstanceUniqueId);
                return;
            }

            AddComponent(component);
        }

        public void Remove(IComponent component)
        {
            if (component == null)
                throw new ArgumentNullException("component");

            // As in Add, the event comes before dispatch. An IDesignComponent that is not a
            // DesignComponentTypeInfo reaches the final RemoveComponent call and is handled as an
            // ordinary component.
            FireRemoved();

            if (component is DesignComponentTypeInfo)
            {
                RemoveDesignComponent((DesignComponentTypeInfo)component);
                return;
            }

            if (component is IConnectableHost)
            {
                IConnectableHost connectableHost = (IConnectableHost)component;
                RemoveConnectable(connectableHost);
                // The event reports the host's current InstanceUniqueId, the same key
                // RemoveConnectable used to detach it.
                FireConnectableRemoved(connectableHost.GetUniqueId(), connectableHost.InstanceUniqueId);
                return;
            }

            RemoveComponent(component);
        }

        /// <summary>
        /// Moves a connectable from one instance to another. It detaches the connectable from the
        /// old instance's list and makes sure the new instance has an entry, which also cancels any
        /// pending removal of that instance. It re-registers the connectable through AddConnectable
        /// only when it is not already attached and its live instance can be resolved.
        /// </summary>
        public void UpdateConnectable(ComponentIdentity uniqueId, ComponentIdentity oldInstanceId, ComponentIdentity newInstanceId)
        {
            ArrayList connectables = mComponents[oldInstanceId];
            if (connectables != null)
                connectables.Remove(uniqueId);
            // Passing false leaves the design component lists untouched, so the null parent id is
            // never used.
            connectables = AddComponent(null, newInstanceId, false);
            if (!connectables.Contains(uniqueId))
            {
                IComponent instance = mComponentIndexService.GetInstance(uniqueId);
                if (instance != null)
                    AddConnectable(newInstanceId, instance);
            }
        }

        /// <summary>
        /// Example: component C has connectable K attached (mComponents[C] = [K]) and K is listed
        /// in mDesignConnectables[B]. IsReferenced(C, true) returns true when C's own design
        /// component is not B. With selfCheck, a K found only in C's own design component does not
        /// count.
        /// </summary>
        public bool IsReferenced(ComponentIdentity uniqueId, bool selfCheck)
        {
            if (mSuppressedIds.Contains(uniqueId))
                return false;

            bool isConnectable = mConnectables.ContainsKey(uniqueId);
            bool isComponent = mComponents.ContainsKey(uniqueId);
            // An id known both as a connectable and as a component is checked as a component. One
            // known only as a connectable is never reported as referenced.
            if (isConnectable && isComponent)
                return IsReferencedComponent(uniqueId, selfCheck);
            if (isConnectable)
                return false;
            // A design component counts as referenced if any of its registered components, or its
            // own entry, is referenced from another design component.
            if (mDesignComponents.ContainsKey(uniqueId))
                return IsReferencedDesignComponent(uniqueId);
            return IsReferencedComponent(uniqueId, selfCheck);
        }

        /// <summary>
        /// Returns the ids of the other design components that reference uniqueId. With deepCheck,
        /// uniqueId is treated as a design component and the components registered under it are
        /// checked too. Components pending removal are excluded by this overload.
        /// </summary>
        public ComponentIdentityCollection GetReferencedIds(ComponentIdentity uniqueId, bool deepCheck, bool selfCheck)
        {
            return GetReferencedDesignComponentIds(uniqueId, deepCheck, selfCheck, false);
        }

        public ComponentIdentityCollection GetReferencedIds(ComponentIdentity uniqueId, bool deepCheck, bool selfCheck, bool includeDeletedComponents)
        {
            return GetReferencedDesignComponentIds(uniqueId, deepCheck, selfCheck, includeDeletedComponents);
        }

        /// <summary>
        /// Lists the connectables attached to component uniqueId that sit in design component
        /// parentDcId, leaving out uniqueId itself and duplicates. The result is empty when the
        /// component is pending removal, suppressed or unknown, or when the design component has no
        /// connectables.
        /// </summary>
        public ComponentIdentityCollection GetConnectableIds(ComponentIdentity uniqueId, ComponentIdentity parentDcId)
        {
            ComponentIdentityCollection connectableIds = new ComponentIdentityCollection();
            if (!mRemovedComponents.ContainsKey(uniqueId) && !mSuppressedIds.Contains(uniqueId))
            {
                ArrayList components = mComponents[uniqueId];
                if (components != null)
                {
                    ArrayList designConnectables = mDesignConnectables[parentDcId];
                    if (designConnectables != null)
                    {
                        foreach (ComponentIdentity id in components)
                        {
                            if (id == uniqueId)
                                continue;
                            if (designConnectables.Contains(id))
                                if (!connectableIds.Contains(id))
                                    connectableIds.Add(id);
                        }
                    }
                }
            }
            return connectableIds;
        }

        /// <summary>
        /// Opens a deferral span: while the key is present, RemoveComponent only marks this design
        /// component's live components as pending. Calling it again during a span resets the marker
        /// to null, so EndChanges then skips CommitRemovedComponents.
        /// </summary>
        public void BeginChanges(IDesignComponent component)
        {
            if (component == null)
                throw new ArgumentNullException("component");

            ComponentIdentity uniqueId = component.UniqueId;
            mChangingDesignComponents[uniqueId] = null;
        }

        /// <summary>
        /// A null component is ignored here, unlike in BeginChanges. If removals were deferred,
        /// commit true drops them for good, and commit false restores them by clearing the pending
        /// marks. Closing ends the span; otherwise the span stays open with a fresh null marker.
        /// </summary>
        public void EndChanges(IDesignComponent component, bool commit, bool closing)
        {
            if (component == null)
                return;
            
            ComponentIdentity uniqueId = component.UniqueId;
            if (mChangingDesignComponents.ContainsKey(uniqueId))
            {
                object changes = mChangingDesignComponents[uniqueId];
                if (changes != null)
                    CommitRemovedComponents(uniqueId, commit);

                if (closing)
                {
                    mChangingDesignComponents.Remove(uniqueId);
                }
                else
                {
                    mChangingDesignComponents[uniqueId] = null;
                }
            }
        }

        #endregion // Public

        #region Private

        #region Event Handlers

        private void FireConnectableAdded(ComponentIdentity connectableId, ComponentIdentity instanceUniqueId)
        {
            if (ConnectableAdded != null)
                ConnectableAdded(this, new ConnectableEventArgs(connectableId, instanceUniqueId));
        }

        private void FireConnectableRemoved(ComponentIdentity connectableId, ComponentIdentity instanceUniqueId)
        {
            if (ConnectableRemoved != null)
                ConnectableRemoved(this, new ConnectableEventArgs(connectableId, instanceUniqueId));
        }

        #endregion // Event Handlers

        private void FireAdded()
        {
            if (Added != null)
                Added(this, EventArgs.Empty);
        }

        private void FireRemoved()
        {
            if (Removed != null)
                Removed(this, EventArgs.Empty);
        }

        private void FireCleared()
        {
            if (Cleared != null)
                Cleared(this, EventArgs.Empty);
        }

        /// <summary>
        /// Type infos carry their parent design component directly; anything else is resolved
        /// through HierarchyHelper. Returns ComponentIdentity.Empty when neither yields a parent,
        /// which callers treat as a reason not to index.
        /// </summary>
        private ComponentIdentity GetParentDesignComponentId(IComponent component)
        {
            ComponentIdentity uniqueId;
            if ((component is ComponentTypeInfo) && (((ComponentTypeInfo)component).DesignComponentParent != null))
            {
                uniqueId = ((ComponentTypeInfo)component).DesignComponentParent.UniqueId;
            }
            else
            {
                IDesignComponent designComponent = HierarchyHelper.GetDesignComponentForInstance(component);
                if (designComponent != null)
                    uniqueId = designComponent.UniqueId;
                else
                    uniqueId = ComponentIdentity.Empty;
            }
            return uniqueId;
        }

        /// <summary>
        /// Resolves the live instance first. It traces a warning and returns Empty when the index
        /// service has no instance or no parent is found. IsReferencedComponent uses it lazily when
        /// no design component id was supplied.
        /// </summary>
        private ComponentIdentity GetParentDesignComponentId(ComponentIdentity uniqueId)
        {
            IComponent component = mComponentIndexService.GetInstance(uniqueId);
            if (component == null)
            {
                Diagnostic.TraceWarning(TraceCategory.CONNECTABLE_INDEX_SERVICE, string.Format(NO_INSTANCE, uniqueId));
                return ComponentIdentity.Empty;
            }

            ComponentIdentity parentUniqueId = GetParentDesignComponentId(component);
            if (parentUniqueId == ComponentIdentity.Empty)
            {
                Diagnostic.TraceWarning(TraceCategory.CONNECTABLE_INDEX_SERVICE, string.Format(NO_PARENT_DC_ID, component));
            }
            return parentUniqueId;
        }

        private void AddDesignComponent(DesignComponentTypeInfo designComponent)
        {
            AddDesignComponent(designComponent.UniqueId);
        }

        private void AddDesignComponent(IDesignComponent designComponent)
        {
            AddDesignComponent(designComponent.UniqueId);
        }

        /// <summary>
        /// Get-or-create: returns the existing component list, or a new empty one stored under
        /// dcId, so callers can append to it directly.
        /// </summary>
        private ArrayList AddDesignComponent(ComponentIdentity dcId)
        {
            ArrayList components;
            if (!mDesignComponents.ContainsKey(dcId))
            {
                components = new ArrayList(CAPACITY_HIGH);
                mDesignComponents[dcId] = components;
            }
            else
            {
                components = mDesignComponents[dcId];
            }
            return components;
        }

        /// <summary>
        /// Components with an empty id or no resolvable parent design component are left out of the
        /// index without any trace.
        /// </summary>
        private void AddComponent(IComponent component)
        {
            ComponentIdentity uniqueId = component.GetUniqueId();
            if (uniqueId != ComponentIdentity.Empty)
            {
                ComponentIdentity parentDcId = GetParentDesignComponentId(component);
                if (parentDcId != ComponentIdentity.Empty)
                    AddComponent(parentDcId, uniqueId, true);
            }
        }

        /// <summary>
        /// Returns the component's connectable list, creating it if needed. Registering an id again
        /// removes it from the pending-removal set, so a component removed and added back inside a
        /// BeginChanges span survives EndChanges even with commit true.
        /// </summary>
        private ArrayList AddComponent(ComponentIdentity parentDcId, ComponentIdentity uniqueId, bool addToDesignComponent)
        {
            ArrayList connectables;
            if (addToDesignComponent)
            {
                ArrayList components = AddDesignComponent(parentDcId);
                if (!components.Contains(uniqueId))
                    components.Add(uniqueId);
            }

            if (mRemovedComponents.ContainsKey(uniqueId))
                mRemovedComponents.Remove(uniqueId);
            
            if (!mComponents.ContainsKey(uniqueId))
            {
                connectables = new ArrayList(CAPACITY_LOW);
                mComponents[uniqueId] = connectables;
            }
            else
            {
                connectables = mComponents[uniqueId];
            }
            return connectables;
        }

        /// <summary>
        /// An empty instance id is traced as an error, while an empty connectable id or unresolved
        /// parent returns silently. The connectable is listed under its own parent design
        /// component, and the instance's entry is created without adding it to any design
        /// component's list. The connectable is then attached to that instance unless it is the
        /// instance itself.
        /// </summary>
        private void AddConnectable(ComponentIdentity instanceUniqueId, IComponent component)
        {
            if (instanceUniqueId == ComponentIdentity.Empty)
            {
                    Diagnostic.TraceError(TraceCategory.CONNECTABLE_INDEX_SERVICE, string.Format(NO_INSTANCE_ID, component));
                    return;
            }

            ComponentIdentity connectableId = component.GetUniqueId();
            if (connectableId == ComponentIdentity.Empty)
                return;

            ComponentIdentity parentDcId = GetParentDesignComponentId(component);
            if (parentDcId == ComponentIdentity.Empty)
                return;

            ArrayList connectables;
            if (!mDesignConnectables.ContainsKey(parentDcId))
            {
                connectables = new ArrayList(CAPACITY_HIGH);
                mDesignConnectables[parentDcId] = connectables;
            }
            else
            {
                connectables = mDesignConnectables[parentDcId];
            }
            if (!connectables.Contains(connectableId))
                connectables.Add(connectableId);

            // The instance may belong to another design component. This link from instance to
            // connectable, together with the connectable's listing under parentDcId, is what
            // IsReferencedComponent follows to find cross references.
            ArrayList components = AddComponent(parentDcId, instanceUniqueId, false);
            if ((instanceUniqueId != connectableId) && (!components.Contains(connectableId)))
                components.Add(connectableId);
            mConnectables[connectableId] = instanceUniqueId;
        }

        /// <summary>
        /// Removes the design component immediately, without deferral, even if a BeginChanges span
        /// is open for it. Its registered components are then removed by id, which drops their
        /// connectables from mConnectables but leaves any mRemovedComponents marks in place.
        /// </summary>
        private void RemoveDesignComponent(DesignComponentTypeInfo designComponent)
        {
            ComponentIdentity dcId = designComponent.UniqueId;
            ArrayList components = null;
            if (mDesignComponents.ContainsKey(dcId))
            {
                components = mDesignComponents[dcId];
                mDesignComponents.Remove(dcId);
            }

            if (mDesignConnectables.ContainsKey(dcId))
                mDesignConnectables.Remove(dcId);

            if (mSuppressedIds.Contains(dcId))
                mSuppressedIds.Remove(dcId);

            if (components != null)
            {
                // RemoveComponent(ComponentIdentity) does not modify this list, so the removals do
                // not invalidate the enumeration.
                foreach (ComponentIdentity id in components)
                {
                    RemoveComponent(id);
                }
            }
        }

        /// <summary>
        /// Type infos are removed at once. A live component is also removed at once unless its
        /// parent design component is in a change span; then it is only marked pending and its
        /// design component is flagged. A live component with no resolvable parent is not removed
        /// at all.
        /// </summary>
        private void RemoveComponent(IComponent component)
        {
            ComponentIdentity uniqueId = component.GetUniqueId();
            if (uniqueId == ComponentIdentity.Empty)
                return;

            bool commitRemoval;
            if (component is ComponentTypeInfo)
            {
                commitRemoval = true;
            }
            else
            {

                ComponentIdentity parentId = GetParentDesignComponentId(component);
                if (parentId == ComponentIdentity.Empty)
                    return;

                if (mChangingDesignComponents.ContainsKey(parentId))
                {
                    mChangingDesignComponents[parentId] = mRemoved;
                    mRemovedComponents[uniqueId] = null;
                    commitRemoval = false;
                }
                else
                {
                    commitRemoval = true;
                }
            }

            if (commitRemoval)
                RemoveComponent(uniqueId);
        }

        /// <summary>
        /// Drops the component's entry and detaches its connectables from the
        /// connectable-to-instance map. The connectable ids stay listed in mDesignConnectables, and
        /// the component id stays in its design component's list.
        /// </summary>
        private void RemoveComponent(ComponentIdentity uniqueId)
        {
            ArrayList components = mComponents[uniqueId];
            if (components != null)
            {
                foreach (ComponentIdentity id in components)
                {
                    mConnectables.Remove(id);
                }
            }
            mComponents.Remove(uniqueId);

            if (mSuppressedIds.Contains(uniqueId))
                mSuppressedIds.Remove(uniqueId);
        }

        /// <summary>
        /// An empty connectable id is traced as an error, while an unresolved parent returns
        /// silently. The connectable is detached from the list of the host's current
        /// InstanceUniqueId, so an instance it was registered under earlier keeps it unless
        /// UpdateConnectable moved it.
        /// </summary>
        private void RemoveConnectable(IConnectableHost connectableHost)
        {
            ComponentIdentity connectableId = connectableHost.GetUniqueId();
            if (connectableId == ComponentIdentity.Empty)
            {
                Diagnostic.TraceError(TraceCategory.CONNECTABLE_INDEX_SERVICE, string.Format(NO_CONNECTABLE_ID, connectableHost));
                return;
            }

            ComponentIdentity parentDcId = GetParentDesignComponentId(connectableHost);
            if (parentDcId == ComponentIdentity.Empty)
                return;

            ArrayList connectables = mDesignConnectables[parentDcId];
            if (connectables != null)
                connectables.Remove(connectableId);

            ArrayList components = mComponents[connectableHost.InstanceUniqueId];
            if (components != null)
                components.Remove(connectableId);
            mConnectables.Remove(connectableId);

            if (mSuppressedIds.Contains(connectableId))
                mSuppressedIds.Remove(connectableId);
        }

        /// <summary>
        /// Walks only the components registered under this design component, clearing each pending
        /// mark and, when commit is true, removing the component for good. It stops early once no
        /// pending marks remain anywhere; marks that belong to other design components are left for
        /// their own EndChanges.
        /// </summary>
        private void CommitRemovedComponents(ComponentIdentity uniqueId, bool commit)
        {
            ArrayList components = mDesignComponents[uniqueId];
            if (components != null)
            {
                foreach (ComponentIdentity id in components)
                {
                    if (mRemovedComponents.ContainsKey(id))
                    {
                        mRemovedComponents.Remove(id);
                        if (commit)
                            RemoveComponent(id);
                        if (mRemovedComponents.Count == 0)
                            return;
                    }
                }
            }
        }

        /// <summary>
        /// Accumulates into one collection: with deepCheck every component registered under
        /// uniqueId is checked, then uniqueId itself. Passing uniqueId as dcId makes selfCheck skip
        /// the design component being examined. Ids already collected are skipped, so each
        /// referencing design component appears once.
        /// </summary>
        private ComponentIdentityCollection GetReferencedDesignComponentIds(ComponentIdentity uniqueId, bool deepCheck, bool selfCheck, bool includeDeletedComponents)
        {
            ComponentIdentityCollection referencedIds = new ComponentIdentityCollection();
            if (deepCheck)
            {
                ArrayList components = mDesignComponents[uniqueId];
                if (components != null)
                {
                    foreach (ComponentIdentity id in components)
                    {
                        IsReferencedComponent(id, uniqueId, selfCheck, ref referencedIds, includeDeletedComponents);
                    }
                }
            }
            IsReferencedComponent(uniqueId, uniqueId, selfCheck, ref referencedIds, includeDeletedComponents);
            return referencedIds;
        }

        /// <summary>
        /// Stops at the first referenced component. selfCheck is forced to true, so references from
        /// within dcId itself do not count.
        /// </summary>
        private bool IsReferencedDesignComponent(ComponentIdentity dcId)
        {
            ArrayList components = mDesignComponents[dcId];
            if (components != null)
            {
                foreach (ComponentIdentity id in components)
                {
                    if (IsReferencedComponent(id, dcId, true))
                        return true;
                }
            }
            if (IsReferencedComponent(dcId, dcId, true))
                return true;
            return false;
        }

        private bool IsReferencedComponent(ComponentIdentity referencedComponentId, bool selfCheck)
        {
            return IsReferencedComponent(referencedComponentId, null, selfCheck);
        }

        private bool IsReferencedComponent(ComponentIdentity referencedComponentId, ComponentIdentity parentId, bool selfCheck)
        {
            ComponentIdentityCollection referencedIds = null;
            return IsReferencedComponent(referencedComponentId, parentId, selfCheck, ref referencedIds, false);
        }

        /// <summary>
        /// For every connectable attached to the component, scans every design component's
        /// connectable list. A null dcId is resolved from the component once, and only when there
        /// is something to scan; with selfCheck that design component is skipped. In collect mode
        /// (referencedIds not null), each new matching design component is added and the result
        /// says whether this call found any; otherwise the method returns true at the first match.
        /// </summary>
        private bool IsReferencedComponent(ComponentIdentity referencedComponentId, ComponentIdentity dcId, bool selfCheck,
            ref ComponentIdentityCollection referencedIds, bool includeDeletedComponents)
        {
            // Components pending removal are ignored unless the caller asks for deleted
            // components.
            if (!includeDeletedComponents && mRemovedComponents.ContainsKey(referencedComponentId))
                return false;

            ArrayList connectables = mComponents[referencedComponentId];
            if (connectables == null)
                return false;

            bool referenced = false;
            foreach (ComponentIdentity connectableId in connectables)
            {
                foreach (ComponentIdentity designConnectablesId in mDesignConnectables.Keys)
                {
                    if (dcId == null)
                        dcId = GetParentDesignComponentId(referencedComponentId);
                    if (selfCheck)
                        if (designConnectablesId == dcId)
                            continue;
                    if (referencedIds != null)
                    {
                        if (referencedIds.Contains(designConnectablesId))
                            continue;
                        ArrayList designConnectables = mDesignConnectables[designConnectablesId];
                        if (designConnectables != null && designConnectables.Contains(connectableId))
                        {
                            referenced = true;
                            referencedIds.Add(designConnectablesId);
                            continue;
                        }
                    }
                    else
                    {
                        ArrayList designConnectables = mDesignConnectables[designConnectablesId];
                        if (designConnectables != null && designConnectables.Contains(connectableId))
                            return true;
                    }
                }
            }
            return referenced;
        }

        #endregion // Private

        #region Constants

        #region Capacities

        /// <summary>
        /// Initial capacities passed to the collections' constructors.
        /// </summary>
        private const int CAPACITY_LOW = 10;
        private const int CAPACITY_HIGH = 20;

        #endregion // Capacities

        #region Diagnostics

        /// <summary>
        /// Format strings for the trace messages; {0} takes the id or component being reported.
        /// </summary>
        private const string NO_INSTANCE = "Instance is not found for {0}";
        private const string NO_PARENT_DC_ID = "Parent design component Id is not resolved for {0}";
        private const string NO_INSTANCE_ID = "Instance unique Id is not set on {0}";
        private const string NO_CONNECTABLE_ID = "Connectable unique Id is not set on {0}";

        #endregion // Diagnostics

        #endregion // Constants
    }
}
