/*
 * Provides a tree view target whose nodes are VirtualTreeCheckedNode objects, so the checked state
 * of a node can be read. RefreshNodes rebuilds the top level from the proxy, and each new node
 * loads its own subtree. A child-added handler attaches each new node under its parent, or at the
 * top level when the parent is unknown, and records it in mNodesDict. GetNodeCheckedState turns a
 * handle into a TreeNodeId and looks the node up.
 */
namespace RaltaRix.Adapters.Virtual.VirtualTargets;

#region Using Directives
using RaltaRix.Adapters.Targets;
using RaltaRix.Diagnostics;
using RaltaRix.Virtual.Interfaces;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

#endregion

[ToolboxBitmap(typeof(TreeView))]
[Designer("RaltaRix.Adapters.Virtual.Design.VirtualTreeViewDesigner,RaltaRix.Adapters.Virtual.Design",
    "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
public class VirtualTreeViewChecked : VirtualTreeView, ITreeViewCheckedTarget
{
    /// <summary>
    /// The checked state of the node known by the given handle (its TreeNodeId).
    /// </summary>
    public int GetNodeCheckedState(System.IntPtr nodeHandle)
    {
        // The handle goes through Int64 to ulong, so a negative handle becomes a very large id.
        VirtualTreeCheckedNode node = this.GetNode(new TreeNodeId((ulong)nodeHandle.ToInt64())) as VirtualTreeCheckedNode;
        // The same exception covers both a missing node and a node that is not a
        // VirtualTreeCheckedNode.
        if (node == null)
            throw new System.ArgumentException("The tree view has no checkable node " + nodeHandle + ".", nameof(nodeHandle));
        return node.GetNodeCheckedState();
    }

    #region protected Methods

    /// <summary>
    /// Refreshes the nodes.  This method calls the OriginalInterface.
    /// </summary>
    protected override void RefreshNodes()
    {
        // Id 0 asks the proxy for the top-level children of the tree view.
        TreeNodeId id = new(0);

        TreeNodeId[] children = this.mVirtualTreeView.GetChildren(ref this.mObjectId, ref id);

        this.mNodes = new List<VirtualTreeCheckedNode>(children.Length);

        foreach (TreeNodeId nodeId in children)
        {
            // Top-level nodes get a null parent, and each constructor recursively loads that
            // node's children.
            this.mNodes.Add(new VirtualTreeCheckedNode(null, this.mVirtualTreeView, this.mObjectId, nodeId));
        }
    }

    private bool NodeChildAddedEventHandler(ref TreeNodeId nodeId, ref TreeNodeId parentId)
    {
        VirtualTreeCheckedNode parentNode = this.GetNode(parentId) as VirtualTreeCheckedNode;

        Diagnostic.TraceVerbose($"VirtualTreeView.NodeChildAddedEventHandler: parentId={parentId.Id}, nodeId={nodeId.Id}, mObjectId={this.mObjectId.Id}");

        if (parentNode != null)
        {
            VirtualTreeCheckedNode node = new(parentNode, this.mVirtualTreeView, this.mObjectId, nodeId);
            // The indexer overwrites any earlier entry for the same node id instead of throwing.
            this.mNodesDict[nodeId] = node;
            parentNode.Nodes.Add(node);
        }
        else
        {
            // When GetNode cannot find the parent, the new node is added at the top level.
            VirtualTreeCheckedNode node = new(null, this.mVirtualTreeView, this.mObjectId, nodeId);
            this.mNodesDict[nodeId] = node;
            this.mNodes.Add(node);
        }

        return false;
    }
    #endregion
}
