/*
 * Wraps a node of a virtual tree view and adds checkbox support to it. RefreshNodes rebuilds the
 * child list, and every child is also a checked node. CheckNode sends a check request to whichever
 * extended tree-view interface the view implements, and GetNodeCheckedState reads the state back.
 */
using System.Collections.Generic;
using RaltaRix.Adapters.Targets;
using RaltaRix.Diagnostics;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Adapters.Virtual.VirtualTargets
{
    public class VirtualTreeCheckedNode : VirtualTreeNode, ITreeViewCheckedTargetNode
    {
        public VirtualTreeCheckedNode(VirtualTreeCheckedNode parent, IVirtualTreeView treeView, ObjectUri treeViewId, TreeNodeId id) :
            base(parent, treeView, treeViewId, id)
        {
        }

        public override void RefreshNodes()
        {
            var childrenIds = mTreeView.GetChildren(ref mParentId, ref mId);

            // The capacity is the raw child count, so skipped ids leave spare room in the list.
            mNodes = new List<VirtualTreeCheckedNode>(childrenIds.Length);

            foreach (var vTreeNodeId in childrenIds)
            {
                // Skips this node's own id and zero, so the node never lists itself as a child;
                // for example, ids {0, 5, 7} seen from node 5 give one child, node 7.
                if (vTreeNodeId.Id != mId.Id && vTreeNodeId.Id != 0)
                {
                    mNodes.Add(new VirtualTreeCheckedNode(this, mTreeView, mParentId, vTreeNodeId));
                }
            }
        }

        private IVirtualTreeViewChecked GetTreeViewChecked(IVirtualTreeView treeView)
        {
            // Returns null when the view lacks the interface, and the callers test for that.
            return treeView as IVirtualTreeViewChecked;
        }

        public override bool CheckNode()
        {
            var treeViewEx = GetTreeViewEx(mTreeView);
            var treeViewChecked = GetTreeViewChecked(mTreeView);

            if (treeViewEx == null && treeViewChecked == null)
            {
                Diagnostic.TraceVerbose("IVirtualTreeViewEx or IVirtualTreeViewChecked is not implemented");
                return false;
            }

            // When the view implements both interfaces, only the Ex interface receives the call.
            if (treeViewEx != null)
            {
                treeViewEx.CheckNode(ref mParentId, ref mId);
            }
            else if (treeViewChecked != null)
            {
                treeViewChecked.CheckNode(ref mParentId, ref mId);
            }

            return true;
        }

        public int GetNodeCheckedState()
        {
            var treeViewChecked = GetTreeViewChecked(mTreeView);

            if (treeViewChecked == null)
            {
                Diagnostic.TraceVerbose("IVirtualTreeViewChecked is not implemented");
                // A result of -1 means the view has no check-state support.
                return -1;
            }

            return treeViewChecked.GetNodeCheckedState(ref mParentId, ref mId);
        }
    }
}
