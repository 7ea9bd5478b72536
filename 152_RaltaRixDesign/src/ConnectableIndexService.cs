/*
 * Tracks which components depend on which connectables in the designer, and uses that to answer
 * dependency queries and to stop or confirm deletions. The constructor subscribes to the component
 * index, designer shell, solution and component change services. The shared cache does the
 * bookkeeping: designer creation calls BeginChanges on it, and discard, save and dispose call
 * EndChanges. Removals from the solution or the design surface go through CanRemove, which asks
 * the cache and raises ComponentRemoving so listeners can cancel. Cache events reach this class's
 * own events only between an index Reloaded and the next Cleared, and several handlers do nothing
 * between BeginUpdate and EndUpdate.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using RaltaRix.Reflection;
using RaltaRix.IDE.Services;
using RaltaRix.Solution;
using RaltaRix.Utils;
using Torrovio.RaltaRix;

namespace RaltaRix.Design
{
    /// <summary>
    /// Besides the connectable index contract, the class implements IConnectableChangeService,
    /// through which OnConnectableChanged passes host instance changes into the cache.
    /// </summary>
    [Service(typeof(RaltaRix.Automation.IConnectableIndexService), ServiceType.Short, SupportedContainers.VisualStudio | SupportedContainers.Studio)]
    public class ConnectableIndexService:RaltaRix.Automation.IConnectableIndexService,IConnectableChangeService
    {
        /// <summary>
        /// Required at construction; supplies component names and instances for the name lookup and
        /// member filtering.
        /// </summary>
        private IComponentIndexService mComponentIndexService = null;
        /// <summary>
        /// Created once in the constructor and shared by every query method and event handler, so
        /// all answers come from the same dependency data.
        /// </summary>
        private ConnectableIndexServiceCache mCache = null;
        /// <summary>
        /// Keeps Reloaded from subscribing the forwarding handlers twice, and tells Cleared whether
        /// there is anything to detach.
        /// </summary>
        private bool mEventHandlersSet = false;
        /// <summary>
        /// A plain flag, not a counter: one EndUpdate clears it however many BeginUpdate calls came
        /// before.
        /// </summary>
        private bool mUpdating = false;
        /// <summary>
        /// Format string whose {0} is filled with the identity of the component whose removal was
        /// refused.
        /// </summary>
        private const string DELETION_ABORTED = "{0} deletion aborted.";

        public ConnectableIndexService(IServiceProvider serviceProvider)
        {
            // Only the index service and the designer shell are required; the solution and
            // component change services are optional and are skipped when absent.
            if (serviceProvider == null)
                throw new ArgumentNullException("serviceProvider");

            this.mComponentIndexService = serviceProvider.GetService(typeof(IComponentIndexService)) as IComponentIndexService;
            if (this.mComponentIndexService == null)
                throw new RaltaRix.ServiceNotAvailableException(typeof(IComponentIndexService));

            // The shell only has to exist; its designer events are used only if it also implements
            // IExtendedDesignerEventService.
            IDesignerShell shell = serviceProvider.GetService(typeof(IDesignerShell)) as IDesignerShell;
            if (shell == null)
                throw new RaltaRix.ServiceNotAvailableException(typeof(IDesignerShell));

            this.mCache = new ConnectableIndexServiceCache(mComponentIndexService);

            // If the index service lacks the extended interface, Reloaded never fires here, so
            // cache events are never forwarded to this class's subscribers.
            IExtendedComponentIndexService extendedIndexService = this.mComponentIndexService as IExtendedComponentIndexService;
            if (extendedIndexService != null)
            {
                extendedIndexService.Reloaded += new EventHandler(mComponentIndexService_Reloaded);
                extendedIndexService.Cleared += new EventHandler(mComponentIndexService_Cleared);
            }

            IExtendedDesignerEventService designerShell = shell as IExtendedDesignerEventService;
            if (designerShell != null)
            {
                designerShell.DesignerCreated += new System.ComponentModel.Design.DesignerEventHandler(designerShell_DesignerCreated);
                designerShell.DesignerChangesDiscarded += new System.ComponentModel.Design.DesignerEventHandler(designerShell_DesignerChangesDiscarded);
                designerShell.DesignerSaved += new DesignerEventExHandler(designerShell_DesignerSaved);
                designerShell.DesignerDisposed += new System.ComponentModel.Design.DesignerEventHandler(designerShell_DesignerDisposed);
            }

            // Without this service, removing items from the solution is never checked for
            // dependants.
            ISolutionService solutionService = serviceProvider.GetService(typeof(ISolutionService)) as ISolutionService;
            if (solutionService != null)
                solutionService.SolutionItemRemoving += new SolutionItemCancelEventHandler(solutionService_SolutionItemRemoving);

            // Without this service, deletions and renames on the design surface are not checked or
            // reported.
            System.ComponentModel.Design.IComponentChangeService componentChangeService = serviceProvider.GetService(typeof(System.ComponentModel.Design.IComponentChangeService)) as System.ComponentModel.Design.IComponentChangeService;
            if (componentChangeService != null)
            {
                componentChangeService.ComponentRemoving += new System.ComponentModel.Design.ComponentEventHandler(componentChangeService_ComponentRemoving);
                componentChangeService.ComponentRename += new System.ComponentModel.Design.ComponentRenameEventHandler(componentChangeService_ComponentRename);
            }
        }

        /// <summary>
        /// Returns true at once when no one listens to ComponentRemoving or the cache reports no
        /// reference; otherwise raises the event and refuses only if a listener set Cancel.
        /// selfReferenceCheck is passed through to the cache lookup unchanged.
        /// </summary>
        private bool CanRemove(ComponentIdentity uniqueId, string name, bool selfReferenceCheck)
        {
            // With no subscriber nothing can cancel, so the cache lookup is skipped entirely.
            if (this.ComponentRemoving == null)
                return true;

            if (!this.mCache.IsReferenced(uniqueId, selfReferenceCheck))
                return true;

            Automation.ComponentRemovingEventArgs eventArgs = new RaltaRix.Automation.ComponentRemovingEventArgs(uniqueId, name);
            this.ComponentRemoving(this, eventArgs);

            if (eventArgs.Cancel)
                return false;

            return true;
        }

        private void FireComponentAdded()
        {
            if (this.ComponentAdded != null)
                this.ComponentAdded(this, EventArgs.Empty);
        }

        private void FireComponentRemoved()
        {
            if (this.ComponentRemoved != null)
                this.ComponentRemoved(this, EventArgs.Empty);
        }

        private void FireChanged()
        {
            if (this.Changed != null)
                this.Changed(this, EventArgs.Empty);
        }

        /// <summary>
        /// The outer loop runs over members and the inner loop over connectables, so the result is
        /// grouped by member and an id is added once per member it matches. For example, two
        /// members both matched by connectable X give X twice. Components that are neither
        /// ComponentTypeInfo nor ConnectableHost, or that have no prototypes, are never added.
        /// </summary>
        private ComponentIdentityCollection FilterConnectablesByMembers(ComponentIdentityCollection connectableIds, MemberInfo[] memberInfos)
        {
            ComponentIdentityCollection filteredConnectables = new ComponentIdentityCollection();

            foreach (MemberInfo memberInfo in memberInfos)
            {
                foreach (ComponentIdentity componentId in connectableIds)
                {
                    System.ComponentModel.IComponent component = mComponentIndexService.GetInstance(componentId);
                    
                    Automation.MemberPrototypeCollection memberPrototypes = null;
                    // Prototypes come from extended metadata for type info components, or directly
                    // from the host for connectable hosts.
                    if (component is ComponentTypeInfo)
                    {
                        ComponentTypeInfo typeInfo = (ComponentTypeInfo)component;
                        memberPrototypes = typeInfo.GetExtendedMetaData("MemberPrototypes") as Automation.MemberPrototypeCollection;
                    }
                    else if (component is RaltaRix.Automation.ConnectableHost)
                    {
                        RaltaRix.Automation.ConnectableHost connectableHost = (RaltaRix.Automation.ConnectableHost)component;
                        memberPrototypes = connectableHost.MemberPrototypes;
                    }

                    if (memberPrototypes != null)
                    {
                        bool match = false;
                        // Stops at the first matching prototype, so one member adds a component at
                        // most once.
                        foreach (RaltaRix.Automation.MemberPrototype memberPrototype in memberPrototypes)
                        {
                            if (memberPrototype.Matches(memberInfo, true))
                            {
                                match = true;
                                break;
                            }
                        }

                        if (match)
                            filteredConnectables.Add(componentId);
                    }

                }
            }

            return filteredConnectables;
        }

        #region IConnectableIndexService Members

        /// <summary>
        /// Raised only from CanRemove, and only for components the cache reports as referenced; a
        /// handler vetoes by setting Cancel.
        /// </summary>
        public event RaltaRix.Automation.ComponentRemovingEventHandler ComponentRemoving;
        public event EventHandler ComponentAdded;
        public event EventHandler ComponentRemoved;
        public event EventHandler Changed;

        public event ConnectableEventHandler ConnectableAdded;
        public event ConnectableEventHandler ConnectableRemoved;

        public void BeginUpdate()
        {
            this.mUpdating = true;
        }

        public void EndUpdate()
        {
            this.mUpdating = false;
        }

        public void SuppressDependencyCheck(System.Collections.Generic.IEnumerable<ComponentIdentity> uniqueIds)
        {
            this.mCache.SuppressDependencyCheck(uniqueIds);
        }

        /// <summary>
        /// Uses the cache flags false, false, while the other overload and the name lookup use
        /// true, true, so results can differ between overloads for the same id.
        /// </summary>
        public ComponentIdentityCollection GetDependantComponentIds(ComponentIdentity uniqueId)
        {
            if (uniqueId == null)
                throw new ArgumentNullException("uniqueId");

            return this.mCache.GetReferencedIds(uniqueId, false, false);
        }

        public ComponentIdentityCollection GetDependantComponentIds(ComponentIdentity uniqueId, bool includeDeletedComponents)
        {
            if (uniqueId == null)
                throw new ArgumentNullException("uniqueId");

            return this.mCache.GetReferencedIds(uniqueId, true, true,includeDeletedComponents);
        }

        /// <summary>
        /// The names come back in the same order and count as the cache's ids; an id whose name is
        /// null or empty is shown by its ToString text instead.
        /// </summary>
        public string[] GetDependantComponentNames(ComponentIdentity uniqueId)
        {
            if (uniqueId == null)
                throw new ArgumentNullException("uniqueId");

            ComponentIdentityCollection componentIds = this.mCache.GetReferencedIds(uniqueId, true, true);
            string[] componentNames = new string[componentIds.Count];
            for (int i = 0; i < componentIds.Count; i++)
            {
                string componentName = this.mComponentIndexService.GetName(componentIds[i]);
                if (componentName == null || componentName == string.Empty)
                    componentName = componentIds[i].ToString();
                componentNames[i] = componentName;
            }

            return componentNames;
        }

        public ComponentIdentityCollection GetComponentConnectableIds(ComponentIdentity uniqueId,ComponentIdentity parentId)
        {
            if (uniqueId == null)
                throw new ArgumentNullException("uniqueId");

            if (parentId == null)
                throw new ArgumentNullException("parentId");

            return this.mCache.GetConnectableIds(uniqueId, parentId);
        }

        /// <summary>
        /// Collects the connectables for each dependant in turn without removing duplicates; a null
        /// uniqueId throws from GetDependantComponentIds.
        /// </summary>
        public ComponentIdentityCollection GetComponentConnectableIds(ComponentIdentity uniqueId)
        {
            ComponentIdentityCollection connectableIds = new ComponentIdentityCollection();
            foreach (ComponentIdentity parentId in this.GetDependantComponentIds(uniqueId))
                connectableIds.AddRange(this.GetComponentConnectableIds(uniqueId, parentId));

            return connectableIds;
        }

        #endregion

        public ComponentIdentityCollection GetComponentConnectableIds(ComponentIdentity uniqueId, MemberInfo[] memberInfos)
        {

            //Get all connectables
            ComponentIdentityCollection connectableIds = GetComponentConnectableIds(uniqueId);

            // A null array means no filtering, while an empty array gives an empty result because
            // the filter loop never runs.
            if (memberInfos == null)
                return connectableIds;

            //Filter connectables based on the memberInfos
            return FilterConnectablesByMembers(connectableIds, memberInfos);
        }

        public ComponentIdentityCollection GetComponentConnectableIds(ComponentIdentity uniqueId, ComponentIdentity parentId, MemberInfo[] memberInfos)
        {
            //Get all connectables
            ComponentIdentityCollection connectableIds = GetComponentConnectableIds(uniqueId, parentId);

            if (memberInfos == null)
                return connectableIds;

            //Filter connectables based on the memberInfos
            return FilterConnectablesByMembers(connectableIds, memberInfos);
        }

        public void OnConnectableChanged(ComponentIdentity connectableHostId, ComponentIdentity oldInstanceId, ComponentIdentity newInstanceId)
        {
            this.mCache.UpdateConnectable(connectableHostId, oldInstanceId, newInstanceId);
        }

        #region Event Handlers and Associated Methods

        /// <summary>
        /// Attaches the forwarding handlers only on the first Reloaded since the last Cleared; in
        /// update mode it does nothing, so a later Reloaded is needed to attach them.
        /// </summary>
        private void mComponentIndexService_Reloaded(object sender, EventArgs e)
        {
            //DEV-10387 dont attach handlers if in update mode
            if (this.mUpdating)
                return;

            if (!this.mEventHandlersSet)
            {
                this.mCache.Added += new EventHandler(mCache_Added);
                this.mCache.Removed += new EventHandler(mCache_Removed);
                this.mCache.Cleared += new EventHandler(mCache_Cleared);
                this.mCache.ConnectableAdded += new ConnectableEventHandler(mCache_ConnectableAdded);
                this.mCache.ConnectableRemoved += new ConnectableEventHandler(mCache_ConnectableRemoved);

                this.mEventHandlersSet = true;
            }
        }

        /// <summary>
        /// The cache is cleared before the handlers are detached, so if Clear raises the cache's
        /// Cleared event, subscribers still receive Changed.
        /// </summary>
        private void mComponentIndexService_Cleared(object sender, EventArgs e)
        {
            if (this.mUpdating)
                return;

            this.mCache.Clear();

            if (this.mEventHandlersSet)
            {
                // Removal with a fresh delegate works because delegates compare equal when they
                // share the same target and method.
                this.mCache.Added -= new EventHandler(mCache_Added);
                this.mCache.Removed -= new EventHandler(mCache_Removed);
                this.mCache.Cleared -= new EventHandler(mCache_Cleared);
                this.mCache.ConnectableAdded -= new ConnectableEventHandler(mCache_ConnectableAdded);
                this.mCache.ConnectableRemoved -= new ConnectableEventHandler(mCache_ConnectableRemoved);

                this.mEventHandlersSet = false;
            }
        }

        private void ComponentIndexService_ComponentAdded(object sender, System.ComponentModel.Design.ComponentEventArgs e)
        {
            if (this.mUpdating)
                return;

            this.mCache.Add(e.Component);
        }

        private void ComponentIndexService_ComponentRemoved(object sender, System.ComponentModel.Design.ComponentEventArgs e)
        {
            if (this.mUpdating)
                return;

            this.mCache.Remove(e.Component);
        }

        /// <summary>
        /// The root component is cast with as, so a root that is not an IDesignComponent reaches
        /// the cache as null.
        /// </summary>
        private void designerShell_DesignerCreated(object sender, System.ComponentModel.Design.DesignerEventArgs e)
        {
            this.mCache.BeginChanges(e.Designer.RootComponent as IDesignComponent);
        }

        private void designerShell_DesignerChangesDiscarded(object sender, System.ComponentModel.Design.DesignerEventArgs e)
        {
            // Discard, save and dispose all end change tracking and differ only in the two flags
            // passed: false/true, true/false and true/true respectively.
            this.mCache.EndChanges(e.Designer.RootComponent as IDesignComponent, false, true);
        }

        private void designerShell_DesignerSaved(object sender, DesignerEventExArgs e)
        {
            this.mCache.EndChanges(e.Designer.RootComponent as IDesignComponent, true, false);
        }

        private void designerShell_DesignerDisposed(object sender, System.ComponentModel.Design.DesignerEventArgs e)
        {
            this.mCache.EndChanges(e.Designer.RootComponent as IDesignComponent, true, true);
        }

        private void solutionService_SolutionItemRemoving(object sender, SolutionItemCancelEventArgs e)
        {
            // Only design-component and code-file items are checked; any other item is removed
            // without a dependency check.
            if (!(e.Item is IDesignComponentSolutionItem) && !(e.Item is ICodeFileSolutionItem))
                return;

            ComponentIdentity removeId = ComponentIdentity.Empty;
            if (e.Item is IDesignComponentSolutionItem)
            {
                IDesignComponentSolutionItem designComponentSolutionItem = (IDesignComponentSolutionItem)e.Item;
                // An invalid item leaves removeId empty, so the check below returns without
                // cancelling.
                if (designComponentSolutionItem.IsValid)
                    removeId = designComponentSolutionItem.UniqueId;
            }
            else if (e.Item is ICodeFileSolutionItem)
            {
                ICodeFileSolutionItem codeFileSolutionItem = (ICodeFileSolutionItem)e.Item;

                // A code file's identity is its parent's id, a backslash, then the file's id:
                // parent "A" with file "B" gives "A\B".
                if (codeFileSolutionItem.IsValid
                    && !ComponentIdentity.IsNullOrEmpty(codeFileSolutionItem.Id))
                    removeId = new ComponentIdentity(((IDesignComponentSolutionItem)codeFileSolutionItem.Parent).Id + "\\" + codeFileSolutionItem.Id);
            }

            if (ComponentIdentity.IsNullOrEmpty(removeId))
                return;

            // The self-reference check is on for design-component items and off for code files.
            if (!this.CanRemove(removeId, e.Item.DisplayName, e.Item is IDesignComponentSolutionItem))
                e.Cancel = true;
        }

        /// <summary>
        /// Checks the removed component first, then each child from the control list; the first
        /// refusal throws DeleteAbortedException, which aborts the whole removal.
        /// </summary>
        private void componentChangeService_ComponentRemoving(object sender, System.ComponentModel.Design.ComponentEventArgs e)
        {
            if (this.mUpdating)
                return;

            ComponentIdentity uniqueId = ExtendedProperty.GetUniqueId(e.Component);
            // A component without an identity returns here, so its children are not checked
            // either.
            if (uniqueId == ComponentIdentity.Empty)
                return;

            if (!this.CanRemove(uniqueId, this.mComponentIndexService.GetName(uniqueId), true))
                throw new DeleteAbortedException(string.Format(DELETION_ABORTED, uniqueId));

            foreach (System.ComponentModel.IComponent childComponent in RaltaRix.Utils.HierarchyHelper.GetControlList(e.Component))
            {
                uniqueId = ExtendedProperty.GetUniqueId(childComponent);
                // Children without an identity are skipped and checking goes on with the next
                // child.
                if (uniqueId == ComponentIdentity.Empty)
                    continue;

                if (!this.CanRemove(uniqueId, this.mComponentIndexService.GetName(uniqueId), true))
                    throw new DeleteAbortedException(string.Format(DELETION_ABORTED, uniqueId));
            }
        }

        private void componentChangeService_ComponentRename(object sender, System.ComponentModel.Design.ComponentRenameEventArgs e)
        {
            if (this.mUpdating)
                return;

            // A rename only raises Changed; the cache itself is not told about it.
            this.FireChanged();
        }

        /// <summary>
        /// Re-raises the cache's connectable events with this service as the sender, passing the
        /// event arguments on unchanged.
        /// </summary>
        private void mCache_ConnectableRemoved(object sender, ConnectableEventArgs e)
        {
            if (this.ConnectableRemoved != null)
                this.ConnectableRemoved(this, e);
        }

        private void mCache_ConnectableAdded(object sender, ConnectableEventArgs e)
        {
            if (this.ConnectableAdded != null)
                this.ConnectableAdded(this, e);
        }

        /// <summary>
        /// The cache's Added, Removed and Cleared map onto ComponentAdded, ComponentRemoved and
        /// Changed, and fire only while the handlers are attached.
        /// </summary>
        private void mCache_Added(object sender, EventArgs e)
        {
            this.FireComponentAdded();
        }

        private void mCache_Removed(object sender, EventArgs e)
        {
            this.FireComponentRemoved();
        }

        private void mCache_Cleared(object sender, EventArgs e)
        {
            this.FireChanged();
        }

        #endregion
    }
}
