namespace RaltaRix.Adapters.SAP.Targets
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;

    using RaltaRix.Adapters.Targets;
    using RaltaRix.Adapters.Virtual;
    using RaltaRix.Adapters.Virtual.VirtualTargets;
    using RaltaRix.TypeManagement;
    using RaltaRix.Virtual.Interfaces;
    using Torrovio.Remoting;

    /// <summary>
    /// The SAP tree ("SAPTreeList" window whose virtual type is "SapNativeAxTreeView"): a tree view whose nodes
    /// the SAP broker serves through IVirtualTreeView.
    /// SapTargetFactory creates it and calls Initialize and InitializeVirtual.
    /// </summary>
    [Designer("RaltaRix.Adapters.SAP.Design.SapNativeAxTreeViewDesigner,RaltaRix.Adapters.SAP.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class SapNativeAxTreeViewTarget : VirtualControlContainer, ITreeViewTarget
    {
        private static readonly object NodeClickedEvent = new object();
        private static readonly object NodeDoubleClickedEvent = new object();
        private static readonly object NodeSelectedEvent = new object();

        private ObjectUri mObjectId;
        private IVirtualTreeView mVirtualTreeView;
        private IList mNodes = new List<VirtualTreeNode>();

        /// <summary>
        /// Connects to the tree of the window through the broker and loads its top-level nodes.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public void InitializeVirtual()
        {
            mObjectId = new ObjectUri(mUri.ObjectId);
            mVirtualTreeView = RaltaRixIPCProxy.CreateProxy<IVirtualTreeView>(mUri, mContainerHelper.InvokeManager, true, false) as IVirtualTreeView;
            if (mVirtualTreeView == null)
                throw new Exception("Virtual TreeView interface not implemented by broker");

            RefreshNodes();
            mVirtualTreeView.NodesChanged += OnNodesChanged;
        }

        [Description("Gets the collection of tree nodes that are contained in the tree view control. ")]
        public IList Nodes
        {
            get
            {
                if (mNodes.Count == 0)
                    RefreshNodes();
                return mNodes;
            }
        }

        [Description("Gets or sets the tree node that is currently selected in the tree view control.")]
        public ITreeViewTargetNode SelectedNode
        {
            get
            {
                TreeNodeId nodeId = mVirtualTreeView.GetSelectedNode(ref mObjectId);
                return GetNode(nodeId);
            }
        }

        public void CollapseAll()
        {
            foreach (VirtualTreeNode node in Nodes)
                node.CollapseAll();
        }

        public void ExpandAll()
        {
            foreach (VirtualTreeNode node in Nodes)
                node.ExpandAll();
        }

        public void ExpandAllSync(int timeout)
        {
            foreach (VirtualTreeNode node in Nodes)
                node.ExpandAllSync(timeout);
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

        public event TreeViewTargetEventHandler NodeClicked
        {
            add { AddTreeEventHandler(NodeClickedEvent, value, () => mVirtualTreeView.NodeClicked += OnNodeClicked); }
            remove { RemoveTreeEventHandler(NodeClickedEvent, value, () => mVirtualTreeView.NodeClicked -= OnNodeClicked); }
        }

        public event TreeViewTargetEventHandler NodeDoubleClicked
        {
            add { AddTreeEventHandler(NodeDoubleClickedEvent, value, () => mVirtualTreeView.NodeDoubleClicked += OnNodeDoubleClicked); }
            remove { RemoveTreeEventHandler(NodeDoubleClickedEvent, value, () => mVirtualTreeView.NodeDoubleClicked -= OnNodeDoubleClicked); }
        }

        public event TreeViewTargetEventHandler NodeSelected
        {
            add { AddTreeEventHandler(NodeSelectedEvent, value, () => mVirtualTreeView.NodeSelected += OnNodeSelected); }
            remove { RemoveTreeEventHandler(NodeSelectedEvent, value, () => mVirtualTreeView.NodeSelected -= OnNodeSelected); }
        }

        // The broker event is attached with the first handler and detached with the last.
        private void AddTreeEventHandler(object key, Delegate value, Action subscribe)
        {
            bool first = Events[key] == null;
            AddEventHandler(key, value);
            if (first)
                subscribe();
        }

        private void RemoveTreeEventHandler(object key, Delegate value, Action unsubscribe)
        {
            RemoveEventHandler(key, value);
            if (Events[key] == null && !IsDestroying)
                unsubscribe();
        }

        private void RefreshNodes()
        {
            TreeNodeId rootId = new TreeNodeId(0);
            TreeNodeId[] childIds = mVirtualTreeView.GetChildren(ref mObjectId, ref rootId);
            mNodes = new List<VirtualTreeNode>(childIds.Length);
            foreach (TreeNodeId childId in childIds)
                mNodes.Add(new VirtualTreeNode(null, mVirtualTreeView, mObjectId, childId));
        }

        private VirtualTreeNode GetNode(TreeNodeId nodeId)
        {
            if (nodeId.Id == 0)
                return null;
            foreach (VirtualTreeNode node in Nodes)
            {
                VirtualTreeNode found = node.GetNode(nodeId);
                if (found != null)
                    return found;
            }
            return null;
        }

        private bool OnNodesChanged(ref TreeNodeId nodeId, ref TreeNodeId parentId)
        {
            RefreshNodes();
            return false;
        }

        private bool OnNodeClicked(ref TreeNodeId nodeId)
        {
            FireEvent(NodeClickedEvent, new TreeViewTargetEventArgs(GetNode(nodeId)));
            return false;
        }

        private bool OnNodeDoubleClicked(ref TreeNodeId nodeId)
        {
            FireEvent(NodeDoubleClickedEvent, new TreeViewTargetEventArgs(GetNode(nodeId)));
            return false;
        }

        private bool OnNodeSelected(ref TreeNodeId nodeId)
        {
            FireEvent(NodeSelectedEvent, new TreeViewTargetEventArgs(GetNode(nodeId)));
            return false;
        }
    }
}
