/*
 * Represents one node of a tree view reached through an IVirtualTreeView proxy. Each node is
 * identified by the tree view's id together with its own TreeNodeId, and every query and action
 * forwards those two ids to the proxy. Constructing a node loads its whole subtree at once,
 * because the constructor calls RefreshNodes and each child it creates does the same. Optional
 * features, namely waiting for an expansion to finish, reading column values and checking a node,
 * are found by casting the proxy to extended interfaces. When a feature is missing, the node logs
 * a verbose trace and returns a default. A synchronous expansion waits on a named event that the
 * host signals.
 */
#region Using Directives

using RaltaRix.Adapters.Targets;
using RaltaRix.Diagnostics;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Exceptions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

#endregion

namespace RaltaRix.Adapters.Virtual.VirtualTargets
{
    public class VirtualTreeNode : ITreeViewTargetNode
    {
        #region Private Members

        /// <summary>
        /// The list is non-generic so that derived classes can fill it with their own node types.
        /// RefreshNodes replaces it as a whole.
        /// </summary>
        protected IList mNodes;

        /// <summary>
        /// This is null for a top-level node. FullPath stops its recursion there.
        /// </summary>
        protected readonly VirtualTreeNode mParent;

        /// <summary>
        /// The parent id.  If the parent is null, the parent id is equals to the treeview id.
        /// </summary>
        protected ObjectUri mParentId;

        /// <summary>
        /// The tree view proxy
        /// </summary>
        protected IVirtualTreeView mTreeView;

        /// <summary>
        /// The tree node id
        /// </summary>
        protected TreeNodeId mId;
        #endregion

        #region Constructor
        /// <summary>
        /// treeViewId is stored as mParentId and passed unchanged to every child, so all nodes in
        /// one tree share the tree view's id. Because this constructor calls the virtual
        /// RefreshNodes, an override in a derived class runs before the derived constructor's own
        /// body.
        /// </summary>
        public VirtualTreeNode(VirtualTreeNode parent, IVirtualTreeView treeView, ObjectUri treeViewId, TreeNodeId id)
        {
            this.mParent = parent;
            this.mTreeView = treeView;
            this.mParentId = treeViewId;
            this.mId = id;            
            this.RefreshNodes();
        }
        #endregion                

        #region Public Methods

        /// <summary>
        /// The search is depth-first and visits this node before its children. It compares only the
        /// numeric Id and returns null when no node in the subtree has that id.
        /// </summary>
        public VirtualTreeNode GetNode(TreeNodeId id)
        {
            if (id.Id == this.mId.Id)
            {
                return this;
            }

            foreach (VirtualTreeNode node in this.mNodes)
            {
                // On success the matching child's GetNode is called a second time, so the branch
                // that holds the hit is searched twice.
                if (node.GetNode(id) != null)
                {
                    return node.GetNode(id);
                }
            }

            return null;
        }
        #endregion

        #region Public Methods

        public virtual void RefreshNodes()
        {
            // The ids are passed by ref, so any value the proxy writes back to them stays on this
            // node.
            var children = this.mTreeView.GetChildren(ref this.mParentId, ref this.mId);
            // Any previous child objects are dropped, and the children are rebuilt and reloaded
            // from the proxy.
            mNodes = new List<VirtualTreeNode>(children.Length);
            foreach (var child in children)
            {
                // A child with this node's own id is skipped, because building it would repeat
                // this refresh without end. Id 0 is also skipped, because VirtualTreeViewChecked
                // uses that id to ask for the top level.
                if (child.Id != this.mId.Id && child.Id != 0)
                {
                    this.mNodes.Add(new VirtualTreeNode(this, this.mTreeView, this.mParentId, child));
                }
            }
        }

        /// <summary>
        /// The three casts return null when the proxy lacks the extended interface, and every
        /// caller checks for that before using the result.
        /// </summary>
        private IVirtualSynchronousTreeView GetSyncTreeView(IVirtualTreeView treeView)
        {
            return treeView as IVirtualSynchronousTreeView;
        }

        private IVirtualColumnTreeView GetColumnTreeView(IVirtualTreeView treeView)
        {
            return treeView as IVirtualColumnTreeView;
        }

        protected IVirtualTreeViewEx GetTreeViewEx(IVirtualTreeView treeView)
        {
            return treeView as IVirtualTreeViewEx;
        }

        #endregion

        #region ITreeViewTargetNode

        /// <summary>
        /// The full path to this node including it's name.
        /// </summary>
        public string[] FullPath
        {
            // The path is built by recursing up through the parents, with one proxy call for Text
            // at each level. For example, a root "A" with a child "B" gives ["A", "B"].
            get
            {
                if (this.Parent == null)
                {
                    return [this.Text];
                }
                else
                {
                    List<string> parentPath = [.. this.Parent.FullPath, this.Text];
                    return parentPath.ToArray();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is expanded.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is expanded; otherwise, <c>false</c>.
        /// </value>
        public bool IsExpanded
        {
            get
            {
                // This asks the proxy on every read; the state is never cached.
                return this.mTreeView.IsNodeExpanded(ref this.mParentId, ref this.mId);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is selected.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is selected; otherwise, <c>false</c>.
        /// </value>
        public bool IsSelected
        {
            get
            {
                return this.mTreeView.IsNodeSelected(ref this.mParentId, ref this.mId);
            }
        }

        /// <summary>
        /// Gets the nodes.
        /// </summary>
        public IList Nodes
        {
            get
            {
                // This returns the live list from the last RefreshNodes. It does not pick up nodes
                // that appeared later unless a refresh runs again.
                return this.mNodes;
            }
        }

        /// <summary>
        /// Gets the parent.
        /// </summary>
        public ITreeViewTargetNode Parent
        {
            get
            {
                return this.mParent;
            }
        }

        /// <summary>
        /// Gets the text.
        /// </summary>
        /// <value>The text.</value>
        public string Text
        {
            get
            {
                return this.mTreeView.GetNodeText(ref this.mParentId, ref this.mId);
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Collapses this instance.  This method calls the OriginalInterface.
        /// </summary>
        public void Collapse()
        {
            this.mTreeView.Collapse(ref this.mParentId, ref this.mId);
        }

        /// <summary>
        /// Collapses the node and all child nodes.  This method calls the OriginalInterface.
        /// </summary>
        public void CollapseAll()
        {
            // Descendants are collapsed before this node, deepest first.
            foreach (VirtualTreeNode node in this.Nodes)
            {
                node.CollapseAll();
            }

            this.Collapse();
        }

        /// <summary>
        /// Ensures the node is visible in the treeview.  This method calls the OriginalInterface.
        /// </summary>
        public void EnsureVisible()
        {
            this.mTreeView.EnsureVisible(ref this.mParentId, ref this.mId);
        }

        /// <summary>
        /// Expands this instance.  This method calls the OriginalInterface.
        /// </summary>
        public void Expand()
        {
            this.mTreeView.Expand(ref this.mParentId, ref this.mId);
        }

        /// <summary>
        /// Gets the event wait handle used for synchronization between the client and host server
        /// </summary>
        /// <param name="eventName"></param>
        /// <param name="handle"></param>
        /// <returns></returns>
        protected static bool GetEventWaitHandle(string eventName, out EventWaitHandle handle)
        {            
            bool createdNew;            
            // The access rule grants Modify rights to the world SID, so a process under another
            // account can set this event.
            EventWaitHandleSecurity eventSecurity = new();            
            eventSecurity.AddAccessRule(new EventWaitHandleAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), EventWaitHandleRights.Modify, AccessControlType.Allow));                        
            // The event is manual-reset and starts unsignalled. createdNew is false when an event
            // with that name already exists, and in that case the existing one is opened.
            handle = EventWaitHandleAcl.Create(false, EventResetMode.ManualReset, eventName, out createdNew, eventSecurity);            
            return createdNew;
        }

        /// <summary>
        /// Expands the node and waits for the expansion to occur.  This method calls the OriginalInterface.
        /// </summary>
        /// <param name="timeout">The timeout.</param>
        public void Expand(int timeout)
        {
            // If the proxy cannot expand synchronously, the method returns without expanding and
            // without waiting.
            IVirtualSynchronousTreeView syncTreeView = this.GetSyncTreeView(this.mTreeView);

            if (syncTreeView == null)
            {
                Diagnostic.TraceVerbose("IVirtualSynchronousTreeView is not implemented");
                return;
            }

            EventWaitHandle handle;
            // Because the event is created in a remoting object, what appears to the server to be
            // a terminating thread, gets fed back the memory-mapped handle
            // as a terminating thread will dispose of the memory-mapped view of the event handle...
            // Luckily, in this case, we can create a fully named event (no route)
            // and use that for synchronization between the client and the host
            // server.
            String eventName = Guid.NewGuid().ToString();
            // Expand treats an existing event with this name as an error and throws instead of
            // waiting on it.
            if (!GetEventWaitHandle(eventName, out handle))
            {
                throw new BaseApplicationException("Unable to create event for synchronous Expand.");
            }
            try
            {
                // The event name goes to the host, which is expected to set the event once the
                // expansion has finished.
                syncTreeView.ExpandSync(ref this.mParentId, ref this.mId, eventName);
                // The timeout is in milliseconds. The WaitOne result is ignored, so the method
                // returns the same way whether the host signalled or the timeout ran out.
                handle.WaitOne(timeout, false);
            }
            finally
            {
                // Closing in finally releases the handle even when ExpandSync throws.
                handle.Close();
            }
        }

        /// <summary>
        /// Expands the node and all child nodes.  This method calls the OriginalInterface.
        /// </summary>
        public void ExpandAll()
        {
            // Children are expanded before this node, using the child list as it stood before any
            // expansion.
            foreach (VirtualTreeNode node in this.Nodes)
            {
                node.ExpandAll();
            }

            this.Expand();
        }

        /// <summary>
        /// Expands the node and all child nodes.  This method calls the OriginalInterface.
        /// </summary>
        /// <param name="timeout">Timeout value in milliseconds</param>
        public void ExpandAllSync(int timeout)
        {
            // This node expands and waits before its children are visited. The wait can add up to
            // the timeout for each node, so 10 nodes at 500 ms can take up to 5 seconds. The child
            // list is not refreshed after expanding.
            this.Expand(timeout);
            foreach (VirtualTreeNode node in this.Nodes)
            {
                node.ExpandAllSync(timeout);
            }
        }

        /// <summary>
        /// Performs a left mouse button single-click on this node.  This method calls the OriginalInterface.
        /// </summary>
        public virtual void PerformClick()
        {
            this.mTreeView.PerformClick(ref this.mParentId, ref this.mId);
        }

        /// <summary>
        /// Performs a left mouse button double-click on this node.  This method calls the OriginalInterface.
        /// </summary>
        public virtual void PerformDoubleClick()
        {
            this.mTreeView.PerformDoubleClick(ref this.mParentId, ref this.mId);
        }

        /// <summary>
        /// Selects this instance.  This method calls the OriginalInterface.
        /// </summary>
        public void Select()
        {
            this.mTreeView.Select(ref this.mParentId, ref this.mId);
        }

        /// <summary>
        /// Performs a right mouse button single-click on this node.  This method calls the OriginalInterface.
        /// </summary>
        public virtual void PerformRightClick()
        {
            this.mTreeView.PerformRightClick(ref this.mParentId, ref this.mId);
        }

        /// <summary>
        /// Simulates the Left Mouse button single-click on the tree node.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        public void PerformClick(int x, int y)
        {
            this.mTreeView.PerformClickXY(ref this.mParentId, ref this.mId, x, y);
        }

        /// <summary>
        /// Simulates the Left Mouse button double-click on the tree node.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        public void PerformDoubleClick(int x, int y)
        {
            this.mTreeView.PerformDoubleClickXY(ref this.mParentId, ref this.mId, x, y);
        }

        /// <summary>
        /// Simulates the Right Mouse button single-click on the tree node.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        public void PerformRightClick(int x, int y)
        {
            this.mTreeView.PerformRightClickXY(ref this.mParentId, ref this.mId, x, y);
        }

        /// <summary>
        /// Send the context menu command to a node.
        /// </summary>
        public void ShowContextMenu()
        {
            this.mTreeView.ShowContextMenu(ref this.mParentId, ref this.mId);
        }

        /// <summary>
        /// Checks a node in a virtual tree view.
        /// </summary>
        /// <returns>True is the node was able to be checked.</returns>
        public virtual bool CheckNode()
        {
            // Without IVirtualTreeViewEx the method returns false. Otherwise it returns true after
            // the call, whatever the proxy did.
            IVirtualTreeViewEx ex = this.GetTreeViewEx(this.mTreeView);
            if (ex == null)
            {
                Diagnostic.TraceVerbose("IVirtualTreeViewEx is not implemented");
                return false;
            }
            ex.CheckNode(ref this.mParentId, ref this.mId);
            return true;
        }

        /// <summary>
        /// Gets the value for a specific column in the tree.
        /// </summary>
        /// <param name="column">The column index.</param>
        /// <returns>The value for the column in the tree.</returns>
        public string GetValue(int column)
        {
            // An empty string is returned when columns are not supported, which looks the same as
            // an empty cell.
            IVirtualColumnTreeView treeView = this.GetColumnTreeView(this.mTreeView);
            if (treeView == null)
            {
                Diagnostic.TraceVerbose("IVirtualColumnTreeView is not implemented");
                return string.Empty;
            }
            return treeView.GetValue(ref this.mParentId, ref this.mId, column);
        }

        /// <summary>
        /// Gets the value for a specific column in the tree by column name.
        /// </summary>
        /// <param name="columnName">The name of the column.</param>
        /// <returns>The value for the column in the tree.</returns>
        public string GetValue(string columnName)
        {
            // The column is looked up by name on the proxy side, and the same empty-string
            // fallback applies.
            IVirtualColumnTreeView treeView = this.GetColumnTreeView(this.mTreeView);
            if (treeView == null)
            {
                Diagnostic.TraceVerbose("IVirtualColumnTreeView is not implemented");
                return string.Empty;
            }
            return treeView.GetValueByColumnName(ref this.mParentId, ref this.mId, columnName);
        }
        #endregion
    }
}
