using RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Windows.Targets;
using RaltaRix.Adapters.Windows;
using RaltaRix.Diagnostics;
using RaltaRix.Extensions;
using RaltaRix.Virtual.Interfaces.Serialization;
using RaltaRix.Virtual.Interfaces;
using Torrovio.RaltaRix.Models.Application;

using Torrovio.Remoting;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


namespace RaltaRix.Adapters.Virtual.VirtualTargets
{
    [ToolboxBitmap(typeof(System.Windows.Forms.TreeView))]
    [Designer(VirtualDesignerDefinitions.DESIGNERS_NAMESPACE + ".VirtualTreeViewDesigner,"
         + VirtualDesignerDefinitions.DESIGNER_REFERENCE, VirtualDesignerDefinitions.DESIGNER_REFERENCE)]
    public class VirtualTreeView : VirtualControl, ITreeViewTarget
    {
        #region Protected Members

        /// <summary>
        /// These are handler keys shared by all tree views and compared by reference.
        /// </summary>
        protected static readonly object NodeClickedEvent = new object();
        protected static readonly object NodeDoubleClickedEvent = new object();
        protected static readonly object NodeSelectedEvent = new object();

        // Dictionary used to easily map nodeid tp node.  Saves iterating the tree all the time.  Requileres that
        // the local nodes and nodes id's never get out of sync on the virtual object side.
        protected Dictionary<TreeNodeId, VirtualTreeNode> mNodesDict = new Dictionary<TreeNodeId, VirtualTreeNode>();
        protected IVirtualTreeView mVirtualTreeView;
        protected System.Collections.IList mNodes;

        /// <summary>
        /// Guards the three structure subscriptions so that repeated SubscribeToEvents calls attach
        /// them only once.
        /// </summary>
        protected bool mTreeViewEventsSubscribed;

        #endregion Protected Members

        #region Initialization

        /// <summary>
        /// Initializes the target.
        /// </summary>
        /// <param name="uri">URI for remote object activation</param>
        /// <param name="virtualControls">The remote object activated</param>
        /// <param name="container">The virtual container for this target.</param>
        public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
        {
            // Assigned before base.Initialize, like the other targets.
            mVirtualTreeView = (IVirtualTreeView)VirtualControl.GetIVirtualControl(virtualControls);

            base.Initialize(uri, virtualControls, container);
        }

        public override void SubscribeToEvents()
        {
            if (!mTreeViewEventsSubscribed)
            {
                // Nodes are loaded before the structure handlers attach. GetNode and the add
                // handler walk mNodes, which stays null until this runs.
                RefreshNodes();

                mVirtualTreeView.NodeChildAdded += new VirtualTreeStructureEventDelegate(NodeChildAddedEventHandler);
                mVirtualTreeView.NodeChildRemoved += new VirtualTreeStructureEventDelegate(NodeChildRemovedEventHandler);
                mVirtualTreeView.NodesChanged += new VirtualTreeStructureEventDelegate(NodesChangedEventHandler);

                this.mTreeViewEventsSubscribed = true;
            }
            // Runs on every call, whatever the flag says, so base subscriptions follow their own
            // rules.
            base.SubscribeToEvents();
        }
        #endregion Initialization

        #region Public Members

        #region Nodes

        /// <summary>
        /// Gets the collection of tree nodes that are contained in the tree view control. 
        /// </summary>
        [Description("Gets the collection of tree nodes that are contained in the tree view control. ")]
        public virtual System.Collections.IList Nodes
        {
            get
            {
                // Reloads lazily when the list is empty. A tree with no top-level nodes makes a
                // remote GetChildren call on every read. A null mNodes throws here.
                if (this.mNodes.Count == 0)
                    this.RefreshNodes();

                return this.mNodes;
            }
        }

        #endregion Nodes

        #region SelectedNode

        /// <summary>
        /// Gets or sets the tree node that is currently selected in the tree view control.
        /// </summary>
        [Description("Gets or sets the tree node that is currently selected in the tree view control.")]
        public virtual ITreeViewTargetNode SelectedNode
        {
            get
            {
                TreeNodeId nodeId = mVirtualTreeView.GetSelectedNode(ref mObjectId);
                // Id 0 means nothing is selected and maps to null. Any other id that cannot be
                // resolved also yields null.
                return (nodeId.Id == 0) ? null : this.GetNode(nodeId);
            }
        }

        #endregion SelectedNode

        #region CollapseAll

        /// <summary>
        /// Collapses all the tree nodes in the tree view control.
        /// </summary>
        [Description("Collapses all the tree nodes in the tree view control.")]
        public void CollapseAll()
        {
            // Only the top-level nodes are visited, and each node handles its own subtree. This
            // uses mNodes directly, so an empty list is not reloaded first.
            foreach (VirtualTreeNode node in mNodes)
                node.CollapseAll();
        }

        #endregion CollapseAll

        #region ExpandAll

        /// <summary>
        /// Expands all the tree nodes in the tree view control.
        /// </summary>
        [Description("Expands all the tree nodes in the tree view control.")]
        public void ExpandAll()
        {
            foreach (VirtualTreeNode node in mNodes)
                node.ExpandAll();
        }

        /// <summary>
        /// Expands all the tree nodes in the tree view control.
        /// </summary>
        [Description("Expands all the tree nodes in the tree view control.")]
        public void ExpandAllSync(int timeout)
        {
            // The same timeout goes to each top-level node's call, not to the loop as a whole.
            foreach (VirtualTreeNode node in mNodes)
                node.ExpandAllSync(timeout);
        }

        #endregion ExpandAll

        #endregion Public Members

        #region Virtual Members

        #region RefreshNodes

        protected virtual void RefreshNodes()
        {
            // Id 0 stands for the root, so asking for its children returns the top-level nodes.
            TreeNodeId nodeId = new TreeNodeId(0);
            TreeNodeId[] childIds = mVirtualTreeView.GetChildren(ref mObjectId, ref nodeId);

            // A new list replaces the old one. Nodes built here get a null parent, which marks
            // them as top-level when they are removed later.
            mNodes = new List<VirtualTreeNode>(childIds.Length);
            foreach (TreeNodeId childId in childIds)
            {
                mNodes.Add(new VirtualTreeNode(null, mVirtualTreeView, mObjectId, childId));
            }
        }

        /// <summary>
        /// Checks the node known by the given handle: a virtual tree node's handle is its TreeNodeId.
        /// </summary>
        public void CheckNode(IntPtr nodeHandle)
        {
            VirtualTreeNode node = GetNode(new TreeNodeId((ulong)nodeHandle.ToInt64()));
            if (node == null)
                throw new ArgumentException("The tree view has no node " + nodeHandle + ".", nameof(nodeHandle));
            node.CheckNode();
        }

        protected VirtualTreeNode GetNode(TreeNodeId nodeId)
        {
            // Id 0 is the root or "no node", and is never resolved to a VirtualTreeNode.
            if (nodeId.Id == 0)
                return null;

            // This is the fast path. Only nodes added through NodeChildAdded are put into
            // mNodesDict, so nodes loaded by RefreshNodes are found by the tree walk below.
            if (this.mNodesDict.ContainsKey(nodeId))
                return this.mNodesDict[nodeId];

            foreach (VirtualTreeNode node in mNodes)
            {
                VirtualTreeNode newNode = node.GetNode(nodeId);
                if (newNode != null)
                    return newNode;
            }

            // An unknown id gives null, and callers must allow for it.
            return null;
        }

        #endregion RefreshNodes

        #endregion Virtual Members

        #region Events

        #region NodeClicked

        /// <summary>
        /// Occurs when the node is clicked.
        /// </summary>
        public event TreeViewTargetEventHandler NodeClicked
        {
            add
            {
              
                // The local handler is stored, and the remote one is attached only on the first
                // add.
                AddEventHandler(NodeClickedEvent, value);
                if (!SubscribedEvents.Contains(NodeClickedEvent))
                {
                    mVirtualTreeView.NodeClicked += new VirtualTreeEventDelegate(NodeClickedEventHandler);
                    SubscribedEvents.Add(NodeClickedEvent);
                }
            }
            remove
            {
                RemoveEventHandler(NodeClickedEvent, value);
                if (!IsEventHandlerRegister(NodeClickedEvent) && SubscribedEvents.Contains(NodeClickedEvent))
                {
                    // During teardown the remote detach is skipped, and the key is still removed.
                    if (!mVirtualControlContainer.IsDestroying)
                    {
                        this.mVirtualTreeView.NodeClicked -= new VirtualTreeEventDelegate(this.NodeClickedEventHandler);
                    }
                    SubscribedEvents.Remove(NodeClickedEvent);
                }
            }
        }

        #endregion NodeClicked

        #region NodeDoubleClicked

        /// <summary>
        /// Occurs when the node is double clicked.
        /// </summary>
        public event TreeViewTargetEventHandler NodeDoubleClicked
        {
            add
            {
                AddEventHandler(NodeDoubleClickedEvent, value);
                if (!SubscribedEvents.Contains(NodeDoubleClickedEvent))
                {
                    mVirtualTreeView.NodeDoubleClicked += new VirtualTreeEventDelegate(NodeDoubleClickedEventHandler);
                    SubscribedEvents.Add(NodeDoubleClickedEvent);
                }
            }
            remove
            {
                RemoveEventHandler(NodeDoubleClickedEvent, value);
                if (!IsEventHandlerRegister(NodeDoubleClickedEvent) && SubscribedEvents.Contains(NodeDoubleClickedEvent))
                {
                    if (!mVirtualControlContainer.IsDestroying)
                    {
                        this.mVirtualTreeView.NodeDoubleClicked -= new VirtualTreeEventDelegate(this.NodeDoubleClickedEventHandler);
                    }
                    SubscribedEvents.Remove(NodeDoubleClickedEvent);
                }
            }
        }

        #endregion NodeDoubleClicked

        #region NodeSelected

        /// <summary>
        /// Occurs when the node is selected.
        /// </summary>
        public event TreeViewTargetEventHandler NodeSelected
        {
            add
            {
                AddEventHandler(NodeSelectedEvent, value);
                if (!SubscribedEvents.Contains(NodeSelectedEvent))
                {
                    mVirtualTreeView.NodeSelected += new VirtualTreeEventDelegate(NodeSelectedEventHandler);
                    SubscribedEvents.Add(NodeSelectedEvent);
                }
            }
            remove
            {
                RemoveEventHandler(NodeSelectedEvent, value);
                if (!IsEventHandlerRegister(NodeSelectedEvent) && SubscribedEvents.Contains(NodeSelectedEvent))
                {
                    if (!mVirtualControlContainer.IsDestroying)
                    {
                        this.mVirtualTreeView.NodeSelected -= new VirtualTreeEventDelegate(this.NodeSelectedEventHandler);
                    }
                    SubscribedEvents.Remove(NodeSelectedEvent);
                }
            }
        }

        #endregion NodeSelected

        #region ControlModel metadata

        public override void AddControlMetadata(Torrovio.RaltaRix.Models.Application.ControlModel controlModel)
        {
            if (controlModel == null)
                throw new ArgumentNullException(nameof(controlModel));
            base.AddControlMetadata(controlModel);

            int metadataNodeCount;
            // Reads Nodes rather than mNodes, so an empty list is reloaded before it is
            // serialized.
            string serializedNodes = TreeNodeSerializer.SerializeTree(Nodes, out metadataNodeCount);

            // Two entries are written under fixed keys: NodeCount, the count reported by the
            // serializer, and Nodes, the serialized text.
            controlModel.Metadata["NodeCount"] = metadataNodeCount;
            controlModel.Metadata["Nodes"] = serializedNodes;
        }

        #endregion ControlModel metadata

        #endregion Events

        private bool NodeClickedEventHandler(ref TreeNodeId nodeId)
        {
            // GetNode may return null, so handlers can receive args with no node for an id that is
            // not known locally.
            FireEvent(NodeClickedEvent, new TreeViewTargetEventArgs(GetNode(nodeId)));
            return false;
        }

        private bool NodeDoubleClickedEventHandler(ref TreeNodeId nodeId)
        {
            FireEvent(NodeDoubleClickedEvent, new TreeViewTargetEventArgs(GetNode(nodeId)));
            return false;
        }

        private bool NodeSelectedEventHandler(ref TreeNodeId nodeId)
        {
            FireEvent(NodeSelectedEvent, new TreeViewTargetEventArgs(GetNode(nodeId)));
            return false;
        }

        private bool NodeChildAddedEventHandler(ref TreeNodeId nodeId, ref TreeNodeId parentId)
        {
            // If the parent is unknown or has id 0, the new node is added at the top level.
            VirtualTreeNode parent = this.GetNode(parentId);
            Diagnostic.TraceVerbose(string.Format("VirtualTreeView.NodeChildAddedEventHandler: parentId={0}, nodeId={1}, mObjectId={2}",
                parentId.Id, nodeId.Id, this.mObjectId.Id));

            if (parent != null)
            {
                VirtualTreeNode n = new VirtualTreeNode(parent, mVirtualTreeView, this.mObjectId, nodeId);
                // Indexer assignment means a repeated id replaces the earlier dictionary entry
                // instead of throwing.
                this.mNodesDict[nodeId] = n;
                parent.Nodes.Add(n);
            }
            else
            {
                VirtualTreeNode n = new VirtualTreeNode(null, mVirtualTreeView, this.mObjectId, nodeId);
                this.mNodesDict[nodeId] = n;
                this.mNodes.Add(n);
            }
            return false;
        }

        private bool NodeChildRemovedEventHandler(ref TreeNodeId nodeId, ref TreeNodeId parentId)
        {
            // A node that is not known locally is only traced and otherwise ignored.
            VirtualTreeNode node = this.GetNode(nodeId);
            Diagnostic.TraceVerbose(string.Format("VirtualTreeView.NodeChildRemovedEventHandler: parentId={0} nodeId={1}",
                    parentId.Id, nodeId.Id));

            if (node != null)
            {
                // A null parent marks a top-level node, as set by RefreshNodes and by the else
                // branch of the add handler.
                VirtualTreeNode parent = node.Parent as VirtualTreeNode;
                if (parent != null)
                {
                    parent.Nodes.Remove(node);
                    this.mNodesDict.Remove(nodeId);
                }
                else
                {
                    Nodes.Remove(node);
                    this.mNodesDict.Remove(nodeId);
                }
            }
            else
              Diagnostic.TraceVerbose("VirtualTreeView.NodeChildRemovedEventHandler: node == null");
           
            return false;
        }

        private bool NodesChangedEventHandler(ref TreeNodeId nodeId, ref TreeNodeId parentId)
        {
            Diagnostic.TraceVerbose(string.Format("VirtualTreeView.NodesChangedEventHandler: parentId={0} nodeId={1}", parentId.Id, nodeId.Id));
            
            // The old list is emptied before it is replaced, so any caller still holding the
            // previous Nodes instance sees it cleared.
            Nodes.Clear();
            this.mNodesDict.Clear();
            RefreshNodes();

            return false;
        }
    }
}
