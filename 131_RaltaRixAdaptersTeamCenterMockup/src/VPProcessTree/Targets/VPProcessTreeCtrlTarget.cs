/*
 * Mirrors a remote tree control as a local tree of node objects. VPProcessTreeCtrlTarget gets two
 * broker proxies for the control and builds the root nodes; each VirtualTreeCheckedNode fetches
 * its own children while it is being constructed. The target keeps that cache current through
 * structure events and relays click, double-click and select notifications to its own subscribers.
 * Each node addresses the broker with the control's object id plus its own node id, and forwards
 * every operation to the proxy. InitializeVirtual must run first, because every other member uses
 * the proxies it sets.
 */
using Microsoft.Win32.SafeHandles;

using RaltaRix.Adapters.TeamCenterMockup.Interfaces;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Virtual;


using RaltaRix.Virtual.Interfaces;

using System;
using System.Collections;
using System.Collections.Generic;

using System.ComponentModel;

using System.Diagnostics;
using System.Threading;
using Torrovio.Remoting;

namespace RaltaRix.Adapters.TeamCenterMockup.VPProcessTree.Targets
{
    /// <summary>
    ///  A NewHPTreeView target.
    /// </summary>
    [Designer("RaltaRix.Adapters.TeamCenterMockup.Design.CTeamCenterMockupVPProcessTreeDesigner,RaltaRix.Adapters.TeamCenterMockup.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class VPProcessTreeCtrlTarget : VirtualControlContainer, IVirtualVPProcessTreeViewTarget
    {
        
        /// <summary>
        /// Initializes the virtual tree view.
        /// </summary>
        [RaltaRix.TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Private)]
        public void InitializeVirtual()
        {
            // The object id is built once and passed by ref to every later broker call, both here
            // and in every node this target creates.
            mObjectId = new ObjectUri(mUri.ObjectId);

            // The same URI backs two proxies. This one supplies the generic tree operations and
            // events, and it is handed to every node.
            object obj = RaltaRixIPCProxy.CreateProxy<IVirtualTreeViewChecked>(mUri, mContainerHelper.InvokeManager, true, false);
            this.mVirtualTreeView = obj as IVirtualTreeViewChecked;
            // A failed cast throws, so a target that returns from here always has a non-null
            // mVirtualTreeView.
            if (this.mVirtualTreeView == null)
                throw new Exception("Virtual VPProcessTree interface not implemented by broker");

            Diagnostics.Diagnostic.TraceVerbose($"VPProcessTreeCtrlTarget.InitializeVirtual: called for mUri.ObjectId={mUri.ObjectId}");

            // The second proxy carries only the control-specific commands, ExportProcessDocSummary
            // and ShowProperties.
            obj = RaltaRixIPCProxy.CreateProxy<Interfaces.IVirtualVPProcessTreeView>(mUri, mContainerHelper.InvokeManager, true, false);
            this.mVirtualVPProcessTreeView = obj as Interfaces.IVirtualVPProcessTreeView;
            if (this.mVirtualVPProcessTreeView == null)
                throw new Exception("Virtual VPProcessTreeView interface not implemented by broker");

            // Subscribing also performs the first full build of the node cache, so the tree is
            // loaded when initialization finishes.
            SubscribeToEvents();
        }

        /// <summary>
        /// Refreshes the nodes.
        /// </summary>
        protected virtual void RefreshNodes()
        {
            // Id 0 is used here as the parent id when asking for top-level nodes; GetNode and
            // SelectedNode also treat 0 as "no node".
            TreeNodeId id = new TreeNodeId();
            id.Id = 0;
            // Each constructor call in the loop below recurses through its own children. One
            // refresh therefore costs one GetChildren round trip for every node in the remote
            // tree.
            TreeNodeId[] children = mVirtualTreeView.GetChildren(ref mObjectId, ref id);
            // The old list is replaced rather than cleared. Code still holding the previous list
            // keeps stale nodes, and mNodesDict is not filled here; only added nodes enter it.
            mNodes = new List<VirtualTreeCheckedNode>(children.Length);
            Diagnostics.Diagnostic.TraceVerbose($"VPProcessTreeCtrlTarget.RefreshNodes: called for children.Length={children.Length}");

            foreach (TreeNodeId child in children)
                mNodes.Add(new VirtualTreeCheckedNode(null, mVirtualTreeView, mObjectId, child));
        }

        /// <summary>
        /// Subscribes to events.
        /// </summary>
        public void SubscribeToEvents()
        {
            // The flag stops a second call from hooking the three structure events again, which
            // would make each change be handled twice.
            if (!mTreeViewEventsSubscribed)
            {
                // The cache is built before the handlers are attached, so an early add or remove
                // event can find parent nodes.
                RefreshNodes();
                mVirtualTreeView.NodeChildAdded += new VirtualTreeStructureEventDelegate(this.NodeChildAddedEventHandler);
                mVirtualTreeView.NodeChildRemoved += new VirtualTreeStructureEventDelegate(this.NodeChildRemovedEventHandler);
                mVirtualTreeView.NodesChanged += new VirtualTreeStructureEventDelegate(this.NodesChangedEventHandler);
                mTreeViewEventsSubscribed = true;
            }
        }

        /// <summary>
        /// Called when the node child added event is observed.
        /// </summary>
        /// <param name="nodeId">The node id.</param>
        /// <param name="parentId">The parent node id.</param>
        /// <returns>True to cancel.</returns>
        private bool NodeChildAddedEventHandler(ref TreeNodeId nodeId, ref TreeNodeId parentId)
        {
            // A parent id of 0, or one not in the cache, gives null, and the new node is then
            // treated as a root.
            VirtualTreeCheckedNode parentNode = GetNode(parentId);
            Diagnostics.Diagnostic.TraceVerbose($"VirtualVPProcessTree.NodeChildAddedEventHandler: parentId={parentId.Id}, nodeId={nodeId.Id}, mObjectId={mObjectId.Id}");

            if (parentNode != null)
            {
                // The node constructor fetches the new node's own children right away, so a
                // subtree added in one go arrives complete.
                var newNode = new VirtualTreeCheckedNode(parentNode, mVirtualTreeView, mObjectId, nodeId);
                // The indexer overwrites an existing entry for the same id instead of throwing on
                // a duplicate.
                mNodesDict[nodeId] = newNode;
                parentNode.Nodes.Add(newNode);
            }
            else
            {
                var newNode = new VirtualTreeCheckedNode(null, mVirtualTreeView, mObjectId, nodeId);
                mNodesDict[nodeId] = newNode;
                mNodes.Add(newNode);
            }
            // The handler always returns false.
            return false;
        }

        /// <summary>
        /// Called when the node child removed event is observed.
        /// </summary>
        /// <param name="nodeId">The node id.</param>
        /// <param name="parentId">The parent node id.</param>
        /// <returns>True to cancel.</returns>
        private bool NodeChildRemovedEventHandler(ref TreeNodeId nodeId, ref TreeNodeId parentId)
        {
            // The node is looked up by its own id; the parentId argument is used only in the
            // trace.
            VirtualTreeCheckedNode node = GetNode(nodeId);
            Diagnostics.Diagnostic.TraceVerbose($"VirtualTreeView.NodeChildRemovedEventHandler: parentId={parentId.Id} nodeId={nodeId.Id}");

            if (node != null)
            {
                // The node's own stored parent decides which collection it is removed from. Roots
                // have no parent and fall to the else branch.
                var parentNode = node.Parent as VirtualTreeCheckedNode;
                if (parentNode != null)
                {
                    
                    parentNode.Nodes.Remove(node);
                    mNodesDict.Remove(nodeId);
                }
                else
                {
                    // Reading Nodes first rebuilds mNodes from the broker and then removes from
                    // that fresh list.
                    Nodes.Remove(node);
                    mNodesDict.Remove(nodeId);
                }
            }
            else
                Diagnostics.Diagnostic.TraceError("VirtualTreeView.NodeChildRemovedEventHandler: node == null");
            return false;
        }

        /// <summary>
        /// Called when the nodes changed event is observed.
        /// </summary>
        /// <param name="nodeId">The node id.</param>
        /// <param name="parentId">The parent node id.</param>
        /// <returns>True to cancel.</returns>
        private bool NodesChangedEventHandler(ref TreeNodeId nodeId, ref TreeNodeId parentId)
        {
            Diagnostics.Diagnostic.TraceVerbose($"VirtualTreeView.NodesChangedEventHandler: parentId={parentId.Id} nodeId={nodeId.Id}");
            // Every NodesChanged event discards the whole cache, whatever ids it carries, and
            // rebuilds it with one round trip per node.
            Nodes.Clear();
            mNodesDict.Clear();
            RefreshNodes();
            return false;
        }

        #region Members

        protected ObjectUri mObjectId;
        protected IVirtualTreeViewChecked mVirtualTreeView = null;
        protected Interfaces.IVirtualVPProcessTreeView mVirtualVPProcessTreeView = null;
        protected IList mNodes = null;
        protected Dictionary<TreeNodeId, VirtualTreeCheckedNode> mNodesDict = new Dictionary<TreeNodeId, VirtualTreeCheckedNode>();
        private bool mTreeViewEventsSubscribed = false;
        private readonly List<object> mSubscribedEvents = new List<object>();

        #endregion Members

        #region Properties and Indexers

        /// <summary>
        /// Gets the subscribed events.
        /// </summary>
        protected List<object> SubscribedEvents
        {
            get { return mSubscribedEvents; }
        }

        #endregion Properties and Indexers

        #region Events

        /// <summary>
        /// Occurs when the user has clicked a node in the tree view control.
        /// </summary>
        public event TreeViewTargetEventHandler NodeClicked
        {
            // Subscribers are stored by the static key. The broker event is hooked only on the
            // first add, and SubscribedEvents records that so later adds do not hook it again.
            add
            {
                this.AddEventHandler(NodeClickedEvent, value);
                if (!SubscribedEvents.Contains(NodeClickedEvent))
                {
                    mVirtualTreeView.NodeClicked += new VirtualTreeEventDelegate(this.NodeClickedEventHandler);
                    SubscribedEvents.Add(NodeClickedEvent);
                }
            }
            remove
            {
                this.RemoveEventHandler(NodeClickedEvent, value);
                // The broker event is unhooked only when the last subscriber is gone and the hook
                // is still recorded.
                if (!IsEventHandlerRegister(NodeClickedEvent) && SubscribedEvents.Contains(NodeClickedEvent))
                {
                    // While the container reports IsDestroying, the broker unhook is skipped but
                    // the record is still cleared. A later add would hook the event anew.
                    if (!this.IsDestroying)
                        mVirtualTreeView.NodeClicked -= new VirtualTreeEventDelegate(this.NodeClickedEventHandler);
                    SubscribedEvents.Remove(NodeClickedEvent);
                }
            }
        }
        /// <summary>
        /// A plain object serves as the lookup key; its identity, not its content, tells the three
        /// events apart.
        /// </summary>
        private static readonly object NodeClickedEvent = new object();

        /// <summary>
        /// Occurs when the user has double-clicked a node in the tree view control.
        /// </summary>
        public event TreeViewTargetEventHandler NodeDoubleClicked
        {
            add
            {
                this.AddEventHandler(NodeDoubleClickedEvent, value);
                if (!SubscribedEvents.Contains(NodeDoubleClickedEvent))
                {
                    mVirtualTreeView.NodeDoubleClicked += new VirtualTreeEventDelegate(this.NodeDoubleClickedEventHandler);
                    SubscribedEvents.Add(NodeDoubleClickedEvent);
                }
            }
            remove
            {
                this.RemoveEventHandler(NodeDoubleClickedEvent, value);
                if (!IsEventHandlerRegister(NodeDoubleClickedEvent) && SubscribedEvents.Contains(NodeDoubleClickedEvent))
                {
                    if (!this.IsDestroying)
                        mVirtualTreeView.NodeDoubleClicked -= new VirtualTreeEventDelegate(this.NodeDoubleClickedEventHandler);
                    SubscribedEvents.Remove(NodeDoubleClickedEvent);
                }
            }
        }
        private static readonly object NodeDoubleClickedEvent = new object();

        /// <summary>
        /// Occurs when a tree node is selected.
        /// </summary>
        public event TreeViewTargetEventHandler NodeSelected
        {
            add
            {
                this.AddEventHandler(NodeSelectedEvent, value);
                if (!SubscribedEvents.Contains(NodeSelectedEvent))
                {
                    mVirtualTreeView.NodeSelected += new VirtualTreeEventDelegate(this.NodeSelectedEventHandler);
                    SubscribedEvents.Add(NodeSelectedEvent);
                }
            }
            remove
            {
                this.RemoveEventHandler(NodeSelectedEvent, value);
                if (!IsEventHandlerRegister(NodeSelectedEvent) && SubscribedEvents.Contains(NodeSelectedEvent))
                {
                    if (!this.IsDestroying)
                        mVirtualTreeView.NodeSelected -= new VirtualTreeEventDelegate(this.NodeSelectedEventHandler);
                    SubscribedEvents.Remove(NodeSelectedEvent);
                }
            }
        }

        private static readonly object NodeSelectedEvent = new object();
        #endregion Events

        #region Methods

        /// <summary>
        /// Called when the node clicked event is observed.
        /// </summary>
        /// <param name="nodeId">The node id.</param>
        private bool NodeClickedEventHandler(ref TreeNodeId nodeId)
        {
            // GetNode returns null for id 0 or an unknown id, so subscribers can receive event
            // args with a null node.
            FireEvent(NodeClickedEvent, new TreeViewTargetEventArgs(GetNode(nodeId)));
            return false;
        }

        /// <summary>
        /// Called when the node double-clicked event fires.
        /// </summary>
        /// <param name="nodeId">The node id.</param>
        private bool NodeDoubleClickedEventHandler(ref TreeNodeId nodeId)
        {
            FireEvent(NodeDoubleClickedEvent, new TreeViewTargetEventArgs(GetNode(nodeId)));
            return false;
        }

        /// <summary>
        /// Called when a node selected event fires.
        /// </summary>
        /// <param name="nodeId">The node id.</param>
        private bool NodeSelectedEventHandler(ref TreeNodeId nodeId)
        {
            FireEvent(NodeSelectedEvent, new TreeViewTargetEventArgs(GetNode(nodeId)));
            return false;
        }

        /// <summary>
        /// Logs the event.
        /// </summary>
        /// <param name="eventName">Name of the event.</param>
        /// <param name="details">The details.</param>
        [Conditional("DEBUG")]
        protected void LogEvent(string eventName, params object[] details)
        {
            // Because of the Conditional attribute, calls to this method are removed from builds
            // that do not define DEBUG.
            string name = string.Empty;
            if (Control != null)
                name = Control.Site.Name;

            string extra = string.Empty;
            if ((details != null) && (details.Length > 0))
            {
                // For details ("a", 5) the loop gives " ( a, 5 )"; a null entry adds just a space.
                extra = " (";
                for (int i = 0; i < details.Length; i++)
                {
                    if (i > 0)
                        extra = extra + ",";
                    extra = extra + " " + details[i]?.ToString();
                }
                extra = extra + " )";
            }
        }
        #endregion Methods

        #region Tree operations

        /// <summary>
        /// Gets the Virtual TreeViewCheckedNode.
        /// </summary>
        private VirtualTreeCheckedNode GetNode(TreeNodeId nodeId)
        {
            Diagnostics.Diagnostic.TraceVerbose($"VPProcessTreeCtrlTarget.GetNode: called for nodeId.Id={nodeId.Id}");
            // Id 0 never maps to a node.
            if (nodeId.Id == 0)
                return null;

            // The dictionary is checked first because it holds only nodes added by events, which a
            // search of the cache would also find.
            if (mNodesDict.ContainsKey(nodeId))
                return mNodesDict[nodeId];
            else
            {
                // Otherwise a depth-first search runs through the cached roots and stops at the
                // first match.
                foreach (VirtualTreeCheckedNode node in mNodes)
                {
                    VirtualTreeCheckedNode found = node.GetNode(nodeId);
                    if (found != null)
                        return found;
                }
                return null;
            }
        }

        #endregion Tree operations

        #region Public methods

        /// <summary>
        /// Collapses all the tree nodes in the tree view control.
        /// </summary>
        [Description("Collapses all the VPProcessTree nodes in the tree view control.")]
        public void CollapseAll()
        {
            // Works on the cached roots as they are, without a refresh. Each root collapses its
            // children before itself.
            foreach (VirtualTreeCheckedNode node in mNodes)
                node.CollapseAll();
        }

        /// <summary>
        /// Expands all the tree nodes in the tree view control.
        /// </summary>
        [Description("Expands all the VPProcessTree nodes in the tree view control.")]
        public void ExpandAll()
        {
            // Each root expands its descendants before itself, and the calls do not wait for the
            // remote control.
            foreach (VirtualTreeCheckedNode node in mNodes)
                node.ExpandAll();
        }

        /// <summary>
        /// Expands all the tree nodes in the tree view control.
        /// </summary>
        [Description("Expands all the VPProcessTree nodes in the tree view control.")]
        public void ExpandAllSync(int timeout)
        {
            // The timeout applies to each node separately, so the total wait can grow with the
            // number of nodes.
            foreach (VirtualTreeCheckedNode node in mNodes)
                node.ExpandAllSync(timeout);
        }

        #endregion Public methods

        #region Properties

        /// <summary>
        /// Gets the collection of tree nodes that are contained in the VPProcessTree view control.
        /// </summary>
        [Description("Gets the collection of tree nodes that are contained in the VPProcessTree view control. ")]
        public virtual IList Nodes
        {
            get
            {
                // The trace runs before the refresh, so it reports the count from the previous
                // build.
                Diagnostics.Diagnostic.TraceInfo(Diagnostics.TraceCategory.ADAPTERS, $"{nameof(Virtual.VirtualTargets.VirtualTreeView)}.{nameof(Nodes)}: Root count refreshed to {mNodes.Count}");
                // Every read of Nodes rebuilds the whole cache from the broker. Callers that loop
                // over it should read it once.
                RefreshNodes();
                return mNodes;

            }
        }

        /// <summary>
        /// Gets or sets the tree node that is currently selected in the tree view control.
        /// </summary>
        [Description("Gets or sets the VPProcessTree node that is currently selected in the tree view control.")]
        public ITreeViewTargetNode SelectedNode
        {
            get
            {
                 Diagnostics.Diagnostic.TraceVerbose($"VPProcessTreeCtrlTarget.GetSelectedNode: before");
                // The selection is asked from the broker each time. Id 0 means nothing is
                // selected.
                TreeNodeId nodeId = mVirtualTreeView.GetSelectedNode(ref mObjectId);
                Diagnostics.Diagnostic.TraceVerbose($"VPProcessTreeCtrlTarget.GetSelectedNode: Selected node.Id={nodeId.Id}");

                if (nodeId.Id == 0)
                    return null;

                // The id is then mapped to a cached node, which may be null when the cache is
                // behind the remote tree.
                return this.GetNode(nodeId);
            }
        }

        #endregion Properties

        #region VPProcessTreeView data

        /// <summary>
        /// Exports the Process Doc Summary.
        /// </summary>
        public void ExportProcessDocSummary()
        {
            Diagnostics.Diagnostic.TraceInfo($"VPProcessTreeCtrlTarget::ExportProcessDocSummary()");
            // Forwarded to the control-specific proxy together with this control's object id; no
            // result comes back.
            mVirtualVPProcessTreeView.ExportProcessDocSummary(ref mObjectId);
        }

        /// <summary>
        /// Shows the selected tree or doc properties.
        /// </summary>
        public void ShowProperties()
        {
            Diagnostics.Diagnostic.TraceInfo($"VPProcessTreeCtrlTarget::ShowProperties()");
            // Forwarded to the control-specific proxy, just as the export call is.
            mVirtualVPProcessTreeView.ShowProperties(ref mObjectId);
        }

        #endregion
    }

    /// <summary>
    ///  A Virtual TreeViewCheckedNode target.
    /// </summary>
    public class VirtualTreeCheckedNode : ITreeViewCheckedTargetNode
    {
        #region Members

        protected IList mNodes = null;
        /// <summary>
        /// Readonly, so a node never moves to another parent. Removal and re-adding create a new
        /// node instead.
        /// </summary>
        readonly VirtualTreeCheckedNode mParent = null;
        /// <summary>
        /// Despite its name, this holds the object id of the owning control, not the id of the
        /// parent node.
        /// </summary>
        protected ObjectUri mParentId;
        protected IVirtualTreeView mTreeView = null;
        /// <summary>
        /// Together with mParentId, this node id addresses the node in every broker call.
        /// </summary>
        public TreeNodeId mId;

        #endregion Members

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="VirtualTreeCheckedNode" /> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="treeView">The tree view.</param>
        /// <param name="treeViewId">The tree view id.</param>
        /// <param name="id">The id.</param>
        public VirtualTreeCheckedNode(VirtualTreeCheckedNode parent, IVirtualTreeView treeView, ObjectUri treeViewId, TreeNodeId id)
        {
            // The fields are set before RefreshNodes runs, because the child lookup needs both the
            // tree proxy and the ids.
            mParent = parent;
            mTreeView = treeView;
            mParentId = treeViewId;
            mId = id;
            RefreshNodes();
        }

        public VirtualTreeCheckedNode GetNode(TreeNodeId id)
        {
            Diagnostics.Diagnostic.TraceVerbose($"VirtualTreeCheckedNode.GetNode: id.Id={id.Id}");
            // Nodes are matched by the numeric Id alone.
            if (id.Id == mId.Id)
            {
                Diagnostics.Diagnostic.TraceVerbose($"VirtualTreeCheckedNode.GetNode: returning for id.Id={id.Id}");
                return this;
            }
            else
            {
                // This is a depth-first search of the subtree cached at construction or at the
                // last RefreshNodes.
                foreach (VirtualTreeCheckedNode node in mNodes)
                {
                    if (node.GetNode(id) != null)
                    {
                        Diagnostics.Diagnostic.TraceVerbose($"VirtualTreeCheckedNode.GetNode: returning node.GetNode(id) for id.Id={id.Id}");
                        return node.GetNode(id);
                    }
                }
            }
            Diagnostics.Diagnostic.TraceVerbose($"VirtualTreeCheckedNode.GetNode: returning null for id.Id={id.Id}");
            return null;
        }

        public virtual void RefreshNodes()
        {
            // This is one broker round trip. Each child created below makes its own call, so the
            // recursion walks the whole remote subtree.
            TreeNodeId[] children = mTreeView.GetChildren(ref mParentId, ref mId);
            mNodes = new List<VirtualTreeCheckedNode>(children.Length);
            Diagnostics.Diagnostic.TraceVerbose($"VirtualTreeCheckedNode.RefreshNodes: children.Length={children.Length}");
            foreach (TreeNodeId child in children)
            {
                // Ids of 0, and the node's own id, are skipped. Adding the node as its own child
                // would keep asking for the same children, endlessly, if the broker kept returning
                // it.
                if ((child.Id != mId.Id) &&
                    (child.Id != 0))
                {
                    Diagnostics.Diagnostic.TraceVerbose($"VirtualTreeCheckedNode.RefreshNodes: mNodes.Add for child.Id={child.Id}");
                    mNodes.Add(new VirtualTreeCheckedNode(this, mTreeView, mParentId, child));
                }
            }
        }
        #endregion Constructors

        #region Virtual Tree view Interfaces

        private IVirtualSynchronousTreeView GetSyncTreeView(IVirtualTreeView treeView)
        {
            // The proxy may or may not implement each optional interface. These helpers return
            // null instead of throwing, and callers fall back on that.
            if (treeView is IVirtualSynchronousTreeView)
                return (IVirtualSynchronousTreeView)treeView;
            return null;
        }

        private IVirtualColumnTreeView GetColumnTreeView(IVirtualTreeView treeView)
        {
            if (treeView is IVirtualColumnTreeView)
                return (IVirtualColumnTreeView)treeView;
            return null;
        }

        private IVirtualTreeViewEx GetTreeViewEx(IVirtualTreeView treeView)
        {
            if (treeView is IVirtualTreeViewEx)
                return (IVirtualTreeViewEx)treeView;
            return null;
        }

        private IVirtualTreeViewChecked GetTreeViewChecked(IVirtualTreeView treeView)
        {
            if (treeView is IVirtualTreeViewChecked)
                return (IVirtualTreeViewChecked)treeView;
            return null;
        }

        #endregion Virtual Tree view Interfaces

        #region Properties and Indexers

        /// <summary>
        /// Gets the tree path for this node.
        /// </summary>
        public string[] FullPath
        {
            get
            {
                // A root yields just its own text. For a root "A" with child "B", the child
                // returns ["A","B"], at the cost of one text call per level.
                if (this.Parent == null)
                    return new string[] { Text };

                List<string> fullPath = new List<string>(Parent.FullPath);
                fullPath.Add(Text);
                return fullPath.ToArray();
            }
        }

        /// <summary>
        /// Gets a value indicating whether this node is expanded.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                // Expansion and selection state are read from the broker on each access and are
                // not cached.
                return mTreeView.IsNodeExpanded(ref mParentId, ref mId);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this node is selected.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return mTreeView.IsNodeSelected(ref mParentId, ref mId);
            }
        }

        /// <summary>
        /// Gets the collection of child nodes.
        /// </summary>
        public IList Nodes
        {
            // This returns the cached children without asking the broker again.
            get { return mNodes; }
        }

        /// <summary>
        /// Gets the parent node.
        /// </summary>
        public ITreeViewTargetNode Parent
        {
            get { return mParent; }
        }

        /// <summary>
        /// Gets the text.
        /// </summary>
        public string Text
        {
            // Text is fetched from the broker on every read, which matters in recursive callers
            // such as FullPath.
            get { return mTreeView.GetNodeText(ref mParentId, ref mId); }
        }

        #endregion Properties and Indexers

        #region Methods

        /// <summary>
        /// Collapses this node.
        /// </summary>
        public void Collapse()
        {
            mTreeView.Collapse(ref mParentId, ref mId);
        }

        /// <summary>
        /// Collapses all child and sub-child nodes in the node collection.
        /// </summary>
        public void CollapseAll()
        {
            // Children are collapsed before the node itself, bottom-up.
            foreach (VirtualTreeCheckedNode node in Nodes)
                node.CollapseAll();
            Collapse();
        }

        /// <summary>
        /// Scrolls the tree node into view.
        /// </summary>
        public void EnsureVisible()
        {
            mTreeView.EnsureVisible(ref mParentId, ref mId);
        }

        /// <summary>
        /// Expands this node.
        /// </summary>
        public void Expand()
        {
            mTreeView.Expand(ref mParentId, ref mId);
        }

        /// <summary>
        /// Gets event wait handle.
        /// </summary>
        protected static bool GetEventWaitHandle(string eventName, out EventWaitHandle handle)
        {
            bool createdNew;
            System.Security.AccessControl.EventWaitHandleSecurity security = new System.Security.AccessControl.EventWaitHandleSecurity();
            // The access rule grants the world SID Modify rights, so a process under another
            // account can set the event.
            security.AddAccessRule(new System.Security.AccessControl.EventWaitHandleAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null), System.Security.AccessControl.EventWaitHandleRights.Modify, System.Security.AccessControl.AccessControlType.Allow));
            // The event is named, manual-reset and starts unsignaled. createdNew is false when an
            // event with that name already exists.
            handle = System.Threading.EventWaitHandleAcl.Create(false, EventResetMode.ManualReset, eventName, out createdNew, security);
            return createdNew;
        }

        /// <summary>
        /// Expands this node.
        /// </summary>
        public void Expand(int timeout)
        {
            IVirtualSynchronousTreeView syncTreeView = GetSyncTreeView(mTreeView);
            if (syncTreeView == null)
            {
                Diagnostics.Diagnostic.TraceError("IVirtualSynchronousTreeView is not implemented");
                return;
            }
            EventWaitHandle waitForExpand;
            // A fresh GUID gives each call its own event name, so calls running at the same time
            // do not share an event.
            string eventName = Guid.NewGuid().ToString();
            if (!GetEventWaitHandle(eventName, out waitForExpand))
                throw new Torrovio.Exceptions.BaseApplicationException("Unable to create event for synchronous Expand.");
            try
            {
                // The broker gets the event name so that the remote side can signal the event when
                // the expansion is done.
                syncTreeView.ExpandSync(ref mParentId, ref mId, eventName);
                // The wait result is ignored, so a timeout returns quietly, exactly as a completed
                // expansion does. The timeout is in milliseconds.
                waitForExpand.WaitOne(timeout, false);
            }
            finally
            {
                // The handle is closed in finally, so it is released even if the broker call
                // throws.
                waitForExpand.Close();
            }
        }

        /// <summary>
        /// Expands all the tree nodes in the tree view control.
        /// </summary>
        public void ExpandAll()
        {
            // Children are expanded before their parent, using the cache; none of the calls wait.
            foreach (VirtualTreeCheckedNode node in Nodes)
                node.ExpandAll();
            Expand();
        }

        /// <summary>
        /// Expands all the tree nodes in the tree view control.
        /// </summary>
        public void ExpandAllSync(int timeout)
        {
            // The node expands and waits before it walks its children. Those children come from
            // the cache and are not fetched again after the expansion.
            Expand(timeout);
            foreach (VirtualTreeCheckedNode node in Nodes)
                node.ExpandAllSync(timeout);
        }

        /// <summary>
        /// Raises a Click event of the TreeView.
        /// </summary>
        public virtual void PerformClick()
        {
            // This and the other Perform methods only forward to the proxy with this node's ids;
            // the returned value comes from the broker.
            mTreeView.PerformClick(ref mParentId, ref mId);
        }

        /// <summary>
        /// Raises a DoubleClick event of the TreeView.
        /// </summary>
        public virtual void PerformDoubleClick()
        {
            mTreeView.PerformDoubleClick(ref mParentId, ref mId);
        }

        /// <summary>
        /// Selects this node.
        /// </summary>
        public void Select()
        {
            mTreeView.Select(ref mParentId, ref mId);
        }
        #endregion Methods

        #region Targets.TreeViewTargetNode Methods

        /// <summary>
        /// Raises a Right-Click event of the TreeView.
        /// </summary>
        public virtual void PerformRightClick()
        {
            mTreeView.PerformRightClick(ref mParentId, ref mId);
        }

        /// <summary>
        /// Performs a mouse-click at a specified offset from the origin of the target item.
        /// </summary>
        /// <param name="x">A 32-bit signed integer indicating the offset from the origin of the target item.</param>
        /// <param name="y">A 32-bit signed integer indicating the offset from the origin of the target item.</param>
        public void PerformClick(int x, int y)
        {
            // The offsets are passed unchanged to the broker, measured from the origin of the
            // node's item.
            mTreeView.PerformClickXY(ref mParentId, ref mId, x, y);
        }

        /// <summary>
        /// Performs a mouse-double-click at a specified offset from the origin of the target item.
        /// </summary>
        /// <param name="x">A 32-bit signed integer indicating the offset from the origin of the target item.</param>
        /// <param name="y">A 32-bit signed integer indicating the offset from the origin of the target item.</param>
        public void PerformDoubleClick(int x, int y)
        {
            mTreeView.PerformDoubleClickXY(ref mParentId, ref mId, x, y);
        }

        /// <summary>
        /// Performs a mouse-right-click at a specified offset from the origin of the target item.
        /// </summary>
        /// <param name="x">A 32-bit signed integer indicating the offset from the origin of the target item.</param>
        /// <param name="y">A 32-bit signed integer indicating the offset from the origin of the target item.</param>
        public void PerformRightClick(int x, int y)
        {
            mTreeView.PerformRightClickXY(ref mParentId, ref mId, x, y);
        }

        /// <summary>
        /// Shows the context menu.
        /// </summary>
        public void ShowContextMenu()
        {
            mTreeView.ShowContextMenu(ref mParentId, ref mId);
        }

        #endregion Targets.TreeViewTargetNode Methods

        #region Targets.TreeViewCheckedNode Methods

        /// <summary>
        /// Checks the node.
        /// </summary>
        public bool CheckNode()
        {
            IVirtualTreeViewEx treeViewEx = GetTreeViewEx(mTreeView);
            IVirtualTreeViewChecked treeViewChecked = GetTreeViewChecked(mTreeView);
            // False is returned only when neither interface is available; otherwise the result is
            // true whatever the broker does.
            if (treeViewEx == null && treeViewChecked == null)
            {
                Diagnostics.Diagnostic.TraceError("IVirtualTreeViewEx or IVirtualTreeViewChecked is not implemented");
                return false;
            }

            // IVirtualTreeViewEx is preferred when the proxy implements both interfaces.
            if (treeViewEx != null)
                treeViewEx.CheckNode(ref mParentId, ref mId);
            else if (treeViewChecked != null)
                treeViewChecked.CheckNode(ref mParentId, ref mId);
            return true;
        }

        /// <summary>
        /// Gets the state of the node checked.
        /// </summary>
        public int GetNodeCheckedState()
        {
            IVirtualTreeViewChecked treeViewChecked = GetTreeViewChecked(mTreeView);
            if (treeViewChecked == null)
            {
                Diagnostics.Diagnostic.TraceError("IVirtualTreeViewChecked is not implemented");
                // -1 is the sentinel for "checked state unsupported"; other values come from the
                // broker as they are.
                return -1;
            }
            return treeViewChecked.GetNodeCheckedState(ref mParentId, ref mId);
        }
        #endregion Targets.TreeViewCheckedNode Methods

        #region Targets.IVirtualTreeViewColTarget Methods

        /// <summary>
        /// Returns the text value at the ctl.TreeViewCheckedNode in the columned tree.
        /// </summary>
        /// <param name="column">0 based column position.</param>
        public string GetValue(int column)
        {
            IVirtualColumnTreeView columnTreeView = GetColumnTreeView(mTreeView);
            if (columnTreeView == null)
            {
                // An empty string is returned when column access is unsupported, so it cannot be
                // told apart from an empty cell.
                Diagnostics.Diagnostic.TraceError("IVirtualColumnTreeView is not implemented");
                return string.Empty;
            }
            // The column is 0-based and is passed straight to the broker with no range check here.
            return columnTreeView.GetValue(ref mParentId, ref mId, column);
        }

        /// <summary>
        /// Gets the column value by its name.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        public string GetValue(string columnName)
        {
            IVirtualColumnTreeView columnTreeView = GetColumnTreeView(mTreeView);
            if (columnTreeView == null)
            {
                Diagnostics.Diagnostic.TraceError("IVirtualColumnTreeView is not implemented");
                return string.Empty;
            }
            // Looks the value up by column name through the broker. Failure gives the same
            // empty-string fallback as the index overload.
            return columnTreeView.GetValueByColumnName(ref mParentId, ref mId, columnName);
        }
        #endregion Targets.IVirtualTreeViewColTarget Methods
    }
}
