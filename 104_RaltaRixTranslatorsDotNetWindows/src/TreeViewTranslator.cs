/*
 * Lets remote clients drive and read a Windows Forms TreeView that is only known to them by
 * numeric ids. Every remote call resolves the tree and node ids through the broker, checks their
 * types, then reads or acts on the real control. The tree's mouse and selection events go the
 * other way: the handlers turn each node back into an id and forward it with ThrowEvent.
 * SubscribeToEvents must run before any node events are forwarded. Unsubscribing or handle
 * destruction then unregisters every node id the broker holds for that tree.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using Torrovio.Remoting;
using Torrovio.Interop;

namespace RaltaRix.Translators.DotNet.WindowsForms
{
    using TraceLevel = Torrovio.Interop.TraceLevel;
    /// <summary>
    /// Maps TreeView instances to the IVirtualTreeView contract; node ids handed out here are the
    /// ids the broker assigns to the TreeNode objects themselves.
    /// </summary>
    public class TreeViewTranslator : BaseControlTranslator,IVirtualTreeView
    {
        public TreeViewTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService) : base(virtualBroker, invokeManagementService) { }
        /// <summary>
        /// Accepts any TreeView, derived classes included, because the check uses "is"; null and
        /// all other types are rejected.
        /// </summary>
        public override bool Supports(object o)
        {
            if (o == null)
                return false;
            if (o is TreeView)
                return true;
            return false;
        }

        /// <summary>
        /// Returns the assembly-qualified interface name for supported objects and an empty string
        /// otherwise, so callers can test the result instead of catching an exception.
        /// </summary>
        public override string VirtualInterfaceTypeName(object o)
        {
            if (Supports(o))
                return "RaltaRix.Virtual.Interfaces.IVirtualTreeView,RaltaRix.Virtual.Interfaces";
            return String.Empty;
        }

        /// <summary>
        /// Like VirtualInterfaceTypeName, yields an empty string for unsupported objects.
        /// </summary>
        public override string TargetTypeName(object o)
        {
            if (Supports(o))
                return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualTreeView, RaltaRix.Adapters.Virtual";
            return String.Empty;
        }

        #region IVirtualTreeView Members
        /// <summary>
        /// Both ids must resolve to objects of the expected type, otherwise ArgumentNullException
        /// is raised naming the bad parameter; the node's tree membership is not checked.
        /// </summary>
        public virtual bool IsNodeExpanded(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            TreeView tree = Broker.GetObjectFromId(o.Id) as TreeView;
            if (tree == null)
                throw new ArgumentNullException("o");

            TreeNode node = Broker.GetObjectFromId(nodeId.Id) as TreeNode;
            if (node == null)
                throw new ArgumentNullException("nodeId");

            return node.IsExpanded;
        }

        public virtual bool IsNodeSelected(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            TreeView tree = Broker.GetObjectFromId(o.Id) as TreeView;
            if (tree == null)
                throw new ArgumentNullException("o");

            TreeNode node = Broker.GetObjectFromId(nodeId.Id) as TreeNode;
            if (node == null)
                throw new ArgumentNullException("nodeId");

            // Reference comparison: true only when this exact node instance is the tree's current
            // selection.
            return tree.SelectedNode == node;
        }

        public virtual TreeNodeId GetSelectedNode(ref ObjectUri o)
        {
            TreeView tree = Broker.GetObjectFromId(o.Id) as TreeView;
            if (tree == null)
                throw new ArgumentNullException("o");

            // An id of 0 stands for no selection, the same value GetChildren reads as "the root
            // level".
            if (tree.SelectedNode == null)
                return new TreeNodeId(0);

            // Asking the broker for the node's id means a node that was never handed out before
            // gets registered at this point.
            ulong id = Broker.GetObjectId(tree.SelectedNode);
            return new TreeNodeId(id);
        }

        public virtual string GetNodeText(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            TreeView tree = Broker.GetObjectFromId(o.Id) as TreeView;
            if (tree == null)
                throw new ArgumentNullException("o");

            TreeNode node = Broker.GetObjectFromId(nodeId.Id) as TreeNode;
            if (node == null)
                throw new ArgumentNullException("nodeId");

            return node.Text;
        }

        public virtual void Collapse(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            TreeView tree = Broker.GetObjectFromId(o.Id) as TreeView;
            if (tree == null)
                throw new ArgumentNullException("o");

            TreeNode node = Broker.GetObjectFromId(nodeId.Id) as TreeNode;
            if (node == null)
                throw new ArgumentNullException("nodeId");

            node.Collapse();
        }

        public virtual void EnsureVisible(ref ObjectUri o, ref RaltaRix.Virtual.Interfaces.TreeNodeId nodeId)
        {
            TreeView tree = Broker.GetObjectFromId(o.Id) as TreeView;
            if (tree == null)
                throw new ArgumentNullException("o");

            TreeNode node = Broker.GetObjectFromId(nodeId.Id) as TreeNode;
            if (node == null)
                throw new ArgumentNullException("nodeId");

            node.EnsureVisible();
        }

        public virtual void Expand(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            TreeView tree = Broker.GetObjectFromId(o.Id) as TreeView;
            if (tree == null)
                throw new ArgumentNullException("o");

            TreeNode node = Broker.GetObjectFromId(nodeId.Id) as TreeNode;
            if (node == null)
                throw new ArgumentNullException("nodeId");

            node.Expand();
        }

        /// <summary>
        /// Selecting the node first makes it the tree's current node before the generic control
        /// click is raised, so handlers that read SelectedNode see the target node.
        /// </summary>
        public virtual void PerformClick(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            Select(ref o, ref nodeId);

            // Select has already validated o as a TreeView, so this lookup normally succeeds; it
            // is cast to Control because OnPerformClick takes a Control.
            Control c = Broker.GetObjectFromId(o.Id) as Control;
            if (c == null)
                throw new ArgumentNullException("o");

            this.OnPerformClick(c);
        }

        public virtual void PerformClickXY(ref ObjectUri o, ref TreeNodeId nodeId, int x, int y)
        {
            throw new NotSupportedException();
        }

        public virtual void PerformMenuClick(ref ObjectUri o, string menuItem)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// A raw double-click is not sent here; the method reproduces its effect in steps: select,
        /// toggle expansion, then raise the double-click notification.
        /// </summary>
        public virtual void PerformDoubleClick(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            TreeView tree = Broker.GetObjectFromId(o.Id) as TreeView;
            if (tree == null)
                throw new ArgumentNullException("o");

            TreeNode node = Broker.GetObjectFromId(nodeId.Id) as TreeNode;
            if (node == null)
                throw new ArgumentNullException("nodeId");

            Select(ref o, ref nodeId);

            // Toggles on the current state, so an expanded node collapses and a collapsed one,
            // even with no children, gets Expand called.
            if (node.IsExpanded)
                node.Collapse();
            else
                node.Expand();

            OnPerformDoubleClick(ref o);
        }

        public virtual void PerformDoubleClickXY(ref ObjectUri o, ref TreeNodeId nodeId, int x, int y)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Scrolls the node into view before reading its Bounds, since the bounds of a scrolled-out
        /// node would place the click outside the visible area.
        /// </summary>
        public virtual void PerformRightClick(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            TreeView tree = Broker.GetObjectFromId(o.Id) as TreeView;
            if (tree == null)
                throw new ArgumentNullException("o");

            TreeNode node = Broker.GetObjectFromId(nodeId.Id) as TreeNode;
            if (node == null)
                throw new ArgumentNullException("nodeId");

            EnsureVisible(ref o, ref nodeId);
            Select(ref o, ref nodeId);
            // The offset from GetCenterPoint is added to the node's top-left corner in tree client
            // coordinates; with Bounds Left 20, Top 40 and an offset of (30, 8) the right click
            // lands at (50, 48).
            Point center = GetCenterPoint(node.Bounds);
            int x = node.Bounds.Left + center.X;
            int y = node.Bounds.Top + center.Y;

            this.OnPerformMouseClick(tree, MouseButtons.Right, 1, x, y);
        }

        public virtual void PerformRightClickXY(ref ObjectUri o, ref TreeNodeId nodeId, int x, int y)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Signature used to marshal OnShowContextMenu onto the tree's UI thread.
        /// </summary>
        private delegate void ShowNodeContextMenuDelg(TreeNode node);
        public virtual void ShowContextMenu(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            TreeView tree = Broker.GetObjectFromId(o.Id) as TreeView;
            if (tree == null)
                throw new ArgumentNullException("o");

            TreeNode node = Broker.GetObjectFromId(nodeId.Id) as TreeNode;
            if (node == null)
                throw new ArgumentNullException("nodeId");

            // BeginInvoke queues the call on the control's thread and returns at once, so this
            // method does not wait for the menu to appear and never sees errors raised while
            // showing it.
            tree.BeginInvoke(new ShowNodeContextMenuDelg(OnShowContextMenu), node);
        }

        public virtual void Select(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            TreeView tree = Broker.GetObjectFromId(o.Id) as TreeView;
            if (tree == null)
                throw new ArgumentNullException("o");

            TreeNode node = Broker.GetObjectFromId(nodeId.Id) as TreeNode;
            if (node == null)
                throw new ArgumentNullException("nodeId");

            // Assigning SelectedNode raises AfterSelect, which OnAfterSelect forwards as
            // NodeSelected when subscribed.
            tree.SelectedNode = node;
        }

        /// <summary>
        /// An id of 0 lists the tree's root nodes; any other id must resolve to a TreeNode whose
        /// direct children are listed, one level only and in collection order.
        /// </summary>
        public virtual TreeNodeId[] GetChildren(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            TreeView tree = Broker.GetObjectFromId(o.Id) as TreeView;
            if (tree == null)
                throw new ArgumentNullException("o");

            TreeNodeId[] nodeIds;
            // Example: a tree with three roots and nodeId 0 returns three ids; a leaf node id
            // returns an empty array rather than null.
            if (nodeId.Id == 0)
            {
                nodeIds = new TreeNodeId[tree.Nodes.Count];
                for (int i = 0; i < tree.Nodes.Count; ++i)
                {
                    ulong id = Broker.GetObjectId(tree.Nodes[i]);
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "TreeViewTranslator.GetChildren: Save root {0} with id {1}", tree.Nodes[i], id);
                    TreeNodeId curNodeId = new TreeNodeId(id);
                    nodeIds[i] = curNodeId;
                }
            }
            else
            {
                TreeNode node = Broker.GetObjectFromId(nodeId.Id) as TreeNode;
                if (node == null)
                    throw new ArgumentNullException("nodeId");

                nodeIds = new TreeNodeId[node.Nodes.Count];
                for (int i = 0; i < node.Nodes.Count; ++i)
                {
                    ulong id = Broker.GetObjectId(node.Nodes[i]);
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "TreeViewTranslator.GetChildren: Save item {0} with id {1}", node.Nodes[i], id);
                    TreeNodeId curNodeId = new TreeNodeId(id);
                    nodeIds[i] = curNodeId;
                }
            }

            return nodeIds;
        }

        /// <summary>
        /// These accessors store no handlers; node notifications reach clients through ThrowEvent
        /// in the callback handlers below.
        /// </summary>
        public virtual event VirtualTreeEventDelegate NodeClicked
        {
            add { }
            remove { }
        }

        public virtual event VirtualTreeEventDelegate NodeDoubleClicked
        {
            add { }
            remove { }
        }

        public virtual event VirtualTreeEventDelegate NodeSelected
        {
            add { }
            remove { }
        }

        public virtual event VirtualTreeStructureEventDelegate NodeChildAdded
        {
            add { }
            remove { }
        }

        public virtual event VirtualTreeStructureEventDelegate NodeChildRemoved
        {
            add { }
            remove { }
        }

        public virtual event VirtualTreeStructureEventDelegate NodesChanged
        {
            add { }
            remove { }
        }

        #endregion

        /// <summary>
        /// Any exception, from the base handler or from cleaning the nodes, is traced and swallowed
        /// so it does not escape the handle-destroyed event.
        /// </summary>
        public override void OnHandleDestroyed(object sender, EventArgs e)
        {
            try
            {
                base.OnHandleDestroyed(sender, e);

                TreeView tree = sender as TreeView;
                // Unregisters every node of the destroyed tree from the broker so their ids no
                // longer resolve.
                CleanTreeViewChildNodes(tree.Nodes);
            }
            catch (Exception ex)
            {
                ScoutInterop.TraceException(TraceSource.Framework, ex);
            }
        }

        /// <summary>
        /// Runs on the UI thread via ShowContextMenu; a node without its own ContextMenuStrip shows
        /// nothing.
        /// </summary>
        protected void OnShowContextMenu(TreeNode node)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            Point center = GetCenterPoint(node.Bounds);
            int x = node.Bounds.Left + center.X;
            int y = node.Bounds.Top + center.Y;
            // The menu is shown relative to node.TreeView, matching the client coordinates
            // computed from Bounds.
            if (node.ContextMenuStrip != null)
                node.ContextMenuStrip.Show(node.TreeView, new Point(x, y));
        }

        public virtual void ExpandSync(ref ObjectUri o, ref TreeNodeId nodeId, string buttonText)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The base class subscribes its own control events first; the tree-specific handlers are
        /// added only when the object is a TreeView.
        /// </summary>
        public override void SubscribeToEvents(object o)
        {
            base.SubscribeToEvents(o);

            TreeView tree = o as TreeView;
            if (tree != null)
            {
                tree.NodeMouseClick += new TreeNodeMouseClickEventHandler(OnNodeMouseClick);
                tree.NodeMouseDoubleClick += new TreeNodeMouseClickEventHandler(OnNodeMouseDoubleClick);
                tree.AfterSelect += new TreeViewEventHandler(OnAfterSelect);
                tree.ControlAdded += new ControlEventHandler(OnControlAdded);
                tree.ControlRemoved += new ControlEventHandler(OnControlRemoved);
            }
        }

        /// <summary>
        /// Removing freshly created delegates works because delegate equality compares target and
        /// method, so the handlers attached in SubscribeToEvents are detached.
        /// </summary>
        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);

            TreeView tree = o as TreeView;
            if (tree != null)
            {
                tree.NodeMouseClick -= new TreeNodeMouseClickEventHandler(OnNodeMouseClick);
                tree.NodeMouseDoubleClick -= new TreeNodeMouseClickEventHandler(OnNodeMouseDoubleClick);
                tree.AfterSelect -= new TreeViewEventHandler(OnAfterSelect);
                tree.ControlAdded -= new ControlEventHandler(OnControlAdded);
                tree.ControlRemoved -= new ControlEventHandler(OnControlRemoved);

                // Node cleanup runs after the handlers are detached so no forwarded event can
                // re-register a node during removal; failures are traced, not rethrown.
                try
                {
                    CleanTreeViewChildNodes(tree.Nodes);
                }
                catch (Exception ex)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "TreeViewTranslator.UnSubscribeToEvents: Exception cleaning children of {0}", tree);
                    ScoutInterop.TraceException(TraceSource.Framework, ex);
                }
            }
        }

        /// <summary>
        /// Depth-first walk: each node's descendants are dereferenced and removed from the broker
        /// before the node itself, with recursion as deep as the tree.
        /// </summary>
        private void CleanTreeViewChildNodes(TreeNodeCollection treeNodes)
        {
            foreach (TreeNode node in treeNodes)
            {
                CleanTreeViewChildNodes(node.Nodes);
                Broker.DereferenceControlObjects(node);
                Broker.RemoveObject(node);
            }
        }

        #region Event callback handlers

        /// <summary>
        /// Forwards a mouse click on a node as "NodeClicked", matching the IVirtualTreeView event
        /// name, with the tree's broker id and the node id; clicks with no node are ignored.
        /// </summary>
        protected virtual void OnNodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            TreeView tree = sender as TreeView;
            if (tree == null)
                return;

            if (e.Node != null)
            {
                TreeNodeId nodeId = new TreeNodeId(Broker.GetObjectId(e.Node));
                ThrowEvent(Broker.GetIdFromObject(tree), "NodeClicked", nodeId);
            }
        }

        /// <summary>
        /// Same conversion as OnNodeMouseClick, raised as "NodeDoubleClicked".
        /// </summary>
        protected virtual void OnNodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            TreeView tree = sender as TreeView;
            if (tree == null)
                return;

            if (e.Node != null)
            {
                TreeNodeId nodeId = new TreeNodeId(Broker.GetObjectId(e.Node));
                ThrowEvent(Broker.GetIdFromObject(tree), "NodeDoubleClicked", nodeId);
            }
        }

        /// <summary>
        /// Fires for every selection change, including ones made through Select or PerformClick,
        /// and forwards it as "NodeSelected".
        /// </summary>
        protected virtual void OnAfterSelect(object sender, TreeViewEventArgs e)
        {
            TreeView tree = sender as TreeView;
            if (tree == null)
                return;

            if (e.Node != null)
            {
                TreeNodeId nodeId = new TreeNodeId(Broker.GetObjectId(e.Node));
                ThrowEvent(Broker.GetIdFromObject(tree), "NodeSelected", nodeId);
            }
        }

        /// <summary>
        /// Subscribed so derived translators can react to child controls being added; does nothing
        /// here.
        /// </summary>
        protected virtual void OnControlAdded(object sender, ControlEventArgs e) { }

        protected virtual void OnControlRemoved(object sender, ControlEventArgs e) { }

        #endregion
    }
}
