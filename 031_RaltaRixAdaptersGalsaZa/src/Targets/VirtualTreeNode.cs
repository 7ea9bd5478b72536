/*
 * Mirrors one node of a broker-side tree view as a local object that holds its parent, its own
 * child list and the tree view proxy. Construction is eager: the constructor calls RefreshNodes,
 * which creates a VirtualTreeNode for every child id, so building one node loads its whole
 * subtree. Properties and actions such as Text, IsExpanded, Expand and PerformClick keep nothing
 * locally; each sends the tree view's ObjectUri and this node's TreeNodeId to the broker. GetNode
 * searches the local subtree depth-first by id, and the owning target uses it to turn broker ids
 * into node objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Adapters.GalsaZa.Targets
{
    public class VirtualTreeNode : ITreeViewTargetNode
    {
        private IList mNodes;
        private readonly VirtualTreeNode mParent;
        /// <summary>
        /// Holds the owning tree view's id (the treeViewId argument), not the parent node's id.
        /// Every broker call pairs it with mId to address this node.
        /// </summary>
        private ObjectUri mParentId;
        private IVirtualTreeView mTreeView;
        private TreeNodeId mId;

        public VirtualTreeNode(VirtualTreeNode parent, IVirtualTreeView treeView, ObjectUri treeViewId, TreeNodeId id)
        {
            mParent = parent;
            mTreeView = treeView;
            mParentId = treeViewId;
            mId = id;

            if (parent != null)
            {
                RaltaRix.Diagnostics.Diagnostic.TraceInfo($"VirtualTreeNode.VirtualTreeNode: parent={parent.mId}, treeViewId={treeViewId.Id}, TreeNodeId={id.Id}");
            }
            else
            {
                RaltaRix.Diagnostics.Diagnostic.TraceInfo($"VirtualTreeNode.VirtualTreeNode: parent=Null, treeViewId={treeViewId.Id}, TreeNodeId={id.Id}");
            }

            // Runs last, after mTreeView, mParentId and mId are set, because RefreshNodes needs
            // all three to query the children.
            RefreshNodes();
        }

        public VirtualTreeNode GetNode(TreeNodeId id)
        {
            RaltaRix.Diagnostics.Diagnostic.TraceInfo($"VirtualTreeNode.GetNode: called for TreeNodeId={id.Id}");
            // Ids are compared by their Id value, and the node itself is checked before any
            // descendant.
            if (id.Id == mId.Id)
            {
                return this;
            }
            else
            {
                // Children are tried in list order, so the first subtree that contains the id
                // supplies the result.
                foreach (VirtualTreeNode node in mNodes)
                {
                    if (node.GetNode(id) != null)
                    {
                        return node.GetNode(id);
                    }
                }
                RaltaRix.Diagnostics.Diagnostic.TraceVerbose($"VirtualTreeNode.GetNode: returning null for TreeNodeId={id.Id}");
            }
            return null;
        }

        public void RefreshNodes()
        {
            //get all the serialized nodes
            TreeNodeId[] children = mTreeView.GetChildren(ref mParentId, ref mId);
            // Discards the previous child list and rebuilds it, and each child's constructor
            // recurses, so this reloads the entire subtree below this node.
            mNodes = new List<VirtualTreeNode>(children.Length);

            //add the child nodes of this node
            foreach (TreeNodeId childId in children)
            {
                // A child id equal to this node's own id is skipped, which keeps a self-reference
                // from recursing without end.
                if (childId.Id == mId.Id)
                {
                    continue;
                }
                RaltaRix.Diagnostics.Diagnostic.TraceInfo($"VirtualTreeNode.RefreshNodes: mParentId={mParentId.Id}, child={childId.Id}");
                mNodes.Add(new VirtualTreeNode(this, mTreeView, mParentId, childId));
            }
        }

        public string[] FullPath
        {
            get
            {
                if (Parent == null)
                {
                    return new[] { Text };
                }
                // Recurses up to the root: for node "B" under root "A" the result is {"A", "B"},
                // and each Text read is a broker call.
                var nodes = new List<string>(Parent.FullPath) { Text };
                return nodes.ToArray();
            }
        }

        public bool IsExpanded
        {
            get { return (mTreeView.IsNodeExpanded(ref mParentId, ref mId)); }
        }

        public bool IsSelected
        {
            get { return (mTreeView.IsNodeSelected(ref mParentId, ref mId)); }
        }

        public IList Nodes
        {
            get { return mNodes; }
        }

        public ITreeViewTargetNode Parent
        {
            get { return mParent; }
        }

        public string Text
        {
            get { return (mTreeView.GetNodeText(ref mParentId, ref mId)); }
        }

        public void Collapse()
        {
            mTreeView.Collapse(ref mParentId, ref mId);
        }

        public void CollapseAll()
        {
            // Collapses the children before this node, so the deepest nodes close first.
            foreach (VirtualTreeNode node in Nodes)
            {
                node.CollapseAll();
            }
            Collapse();
        }

        public void EnsureVisible()
        {
            mTreeView.EnsureVisible(ref mParentId, ref mId);
        }

        public void Expand()
        {
            mTreeView.Expand(ref mParentId, ref mId);
        }

        public void Expand(int nTimeOut)
        {
            throw new NotImplementedException();
        }

        public void ExpandAll()
        {
            // Expands the children before this node itself, so the deepest nodes open first.
            foreach (VirtualTreeNode node in Nodes)
            {
                node.ExpandAll();
            }
            Expand();
        }

        public void ExpandAllSync( int nTimeOut )
        {
            throw new NotImplementedException();
        }

        public void PerformClick()
        {
            mTreeView.PerformClick(ref mParentId, ref mId);
        }

        public void PerformClick(int x, int y)
        {
            throw new NotImplementedException();
        }

        public void PerformDoubleClick()
        {
            mTreeView.PerformDoubleClick(ref mParentId, ref mId);
        }

        public void PerformDoubleClick(int x, int y)
        {
            mTreeView.PerformDoubleClickXY(ref mParentId, ref mId, x, y);
        }

        public void Select()
        {
            mTreeView.Select(ref mParentId, ref mId);
        }

        public void PerformRightClick()
        {
            mTreeView.PerformRightClick(ref mParentId, ref mId);
        }

        public bool CheckNode()
        {
            throw new NotImplementedException();
        }

        public void ShowContextMenu()
        {
            mTreeView.ShowContextMenu(ref mParentId, ref mId);
        }

        public string GetValue(int column)
        {
            throw new NotImplementedException();
        }

        public string GetValue(string columnName)
        {
            throw new NotImplementedException();
        }

        public int IconId()
        {
            // The icon members work only when the proxy passed to the constructor also implements
            // IVirtualIconTreeView; with any other proxy they throw NotImplementedException.
            var treeViw = mTreeView as IVirtualIconTreeView;
            if (treeViw != null)
            {
                return treeViw.GetIconId(ref mParentId, ref mId);
            }
            throw new NotImplementedException();
        }

        public string IconModuleName()
        {
            var treeViw = mTreeView as IVirtualIconTreeView;
            if (treeViw != null)
            {
                return treeViw.GetIconModuleName(ref mParentId, ref mId);
            }
            throw new NotImplementedException();
        }

        public string IconFilePath()
        {
            var treeViw = mTreeView as IVirtualIconTreeView;
            if (treeViw != null)
            {
                return treeViw.GetIconFilePath(ref mParentId, ref mId);
            }
            throw new NotImplementedException();
        }
    }
}
