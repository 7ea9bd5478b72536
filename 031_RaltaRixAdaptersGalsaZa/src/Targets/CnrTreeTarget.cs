/*
 * Presents a container window as both a tree view and a grid, passing every query and action
 * across the process boundary to three broker proxies that share one object URI. InitializeVirtual
 * must run once before any other member: it creates the tree, grid and icon proxies, then builds a
 * local tree of VirtualTreeNode objects and subscribes to node add and remove notifications so
 * that the local tree follows the live control. Node lookups walk that local tree by id, while
 * grid calls go straight to the broker with mObjectId and cache nothing. Public events are
 * connected to the broker lazily: the first subscriber attaches a private handler, the last one to
 * leave detaches it, and SubscribedEvents records which broker events are currently attached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using RaltaRix.Adapters.GalsaZa;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Windows;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;
using RaltaRix.Utility;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;

namespace RaltaRix.Adapters.GalsaZa.Targets
{
    [Designer("RaltaRix.Adapters.GalsaZa.Design.CnrTreeDesigner,RaltaRix.Adapters.GalsaZa.Design",
        "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class CnrTreeTarget : VirtualControlContainer, ITreeViewTarget, IGridTarget
    {
        /// <summary>
        /// Keys into the inherited Events handler list, one per public event, so that
        /// AddEventHandler, RemoveEventHandler and FireEvent address the right delegates and
        /// SubscribedEvents can record which broker events are hooked.
        /// </summary>
        protected static readonly object NodeClickedEvent = new object();
        protected static readonly object NodeDoubleClickedEvent = new object();
        protected static readonly object NodeSelectedEvent = new object();
        protected static readonly object GridCellClickedEvent = new object();
        protected static readonly object GridCellDoubleClickedEvent = new object();
        protected static readonly object GridCellSelectedEvent = new object();

        /// <summary>
        /// Identifies this control to the broker; every tree and grid call passes it by ref, and
        /// every VirtualTreeNode gets it as the tree view id.
        /// </summary>
        protected ObjectUri mObjectId;

        private IVirtualTreeView mVirtualTreeView;
        private IVirtualGrid mVirtualGrid;
        private IVirtualIconTreeView mVirtualIconTreeView;
        /// <summary>
        /// Makes SubscribeToEvents idempotent, so the node tree is built and the add and remove
        /// handlers are attached only once.
        /// </summary>
        private bool mTreeViewEventsSubscribed;

        /// <summary>
        /// Holds root-level nodes only, since each VirtualTreeNode keeps its own children. It is
        /// null until RefreshNodes first runs, so node members used before InitializeVirtual fail.
        /// </summary>
        private IList mNodes;

        protected List<ITarget> mTargets = new List<ITarget>();

        #region Properties

        //basic
        [MemberVisibility(MemberVisibilityLevel.Private)]
        public void InitializeVirtual()
        {
            // Built from the object id alone, so the three proxies and all nodes address the
            // control with the same id.
            mObjectId = new ObjectUri(mUri.ObjectId);

            // Each proxy is checked separately, and a missing interface throws. A broker that
            // lacks any of the three leaves the target uninitialized, and the exception propagates
            // out of the factory's CreateTarget.
            mVirtualTreeView = RaltaRixIPCProxy.CreateProxy<IVirtualTreeView>(mUri,
              (IInvokeManagementService)mContainerHelper.InvokeManager, true, false);
            if(mVirtualTreeView == null)                
            {
                throw new Exception("IVirtualTreeView interface not implemented by broker");
            }

            //grid processing
            mVirtualGrid = RaltaRixIPCProxy.CreateProxy<IVirtualGrid>(mUri,
              (IInvokeManagementService)mContainerHelper.InvokeManager, true, false);
            if(mVirtualGrid == null)                
            {
                throw new Exception("IVirtualGrid interface not implemented by broker");
            }

            //tree view icon interface
            mVirtualIconTreeView = RaltaRixIPCProxy.CreateProxy<IVirtualIconTreeView>(mUri,
              (IInvokeManagementService)mContainerHelper.InvokeManager, true, false);
            if(mVirtualIconTreeView == null)                
            {
                throw new Exception("IVirtualIconTreeView interface not implemented by broker");
            }

           // Subscription comes last, after all three proxies exist, because SubscribeToEvents
           // reads the tree through mVirtualTreeView straight away.
           RaltaRix.Diagnostics.Diagnostic.TraceInfo($"CnrTreeTarget.InitializeVirtual: mObjectId={mObjectId.Id}");
            //Subscribe to events
            SubscribeToEvents();
        }

        public string TypeString
        {
            get 
            {
                // Without a broker this returns an empty string instead of throwing.
                if (mBroker != null)
                {
                    return mBroker.GetTypeString(ref mObjectId);
                }
                return string.Empty;

            }
        }

        [Description("Gets the name of the control that is assigned in its application.")]
        [DisplayName("(Name)")]
        [ReadOnly(true)]
        public override string Name
        {
            // Name and NativeControlName read the same broker value; neither is cached.
            get { return (mVirtualTreeView.GetName(ref mObjectId)); }
        }

        [Description("Gets the name of the control that is assigned in its application.")]
        [DisplayName("(NativeControlName)")]
        [ReadOnly(true)]
        public string NativeControlName
        {
            get { return (mVirtualTreeView.GetName(ref mObjectId)); }
        }

        public void SubscribeToEvents()
        {
            if (!mTreeViewEventsSubscribed)
            {
                // The snapshot is taken before the add and remove handlers are attached, so the
                // first notification already finds mNodes populated for its parent lookup.
                RefreshNodes();

                //setup the tree view level events
                mVirtualTreeView.NodeChildAdded += NodeChildAddedEventHandler;
                mVirtualTreeView.NodeChildRemoved += NodeChildRemovedEventHandler;

                mTreeViewEventsSubscribed = true;
            }
        }

        [Description("Gets the collection of tree nodes that are contained in the tree view control. ")]
        public IList Nodes
        {
            // Returns the live list that RefreshNodes built and the add and remove handlers
            // update, so a caller holding it sees later changes.
            get { return mNodes; }
        }

        [Description("Gets or sets the tree node that is currently selected in the tree view control.")]
        public ITreeViewTargetNode SelectedNode
        {
            get
            {
                TreeNodeId nodeId = mVirtualTreeView.GetSelectedNode(ref mObjectId);
                // An id of 0 means no node is selected. Any other id is resolved against the local
                // tree, which gives null if that id has not reached the tree yet.
                if(nodeId.Id == 0)
                {
                    return null;
                }
                else
                {
                    Diagnostic.TraceInfo($"CnrTreeTarget.SelectedNode: node.Id={nodeId.Id}");
                    return GetNode(nodeId);
                }
            }
        }

        #endregion

        #region Methods

        [Description("Collapses all the tree nodes in the tree view control.")]
        public void CollapseAll()
        {
            // Each root collapses its children before itself (see VirtualTreeNode.CollapseAll), so
            // the whole tree closes bottom-up with one broker call per node.
            foreach (VirtualTreeNode node in mNodes)
            {
                node.CollapseAll();
            }
        }

        [Description("Expands all the tree nodes in the tree view control.")]
        public void ExpandAll()
        {
            // Leaves are expanded before their parents, because VirtualTreeNode.ExpandAll recurses
            // first and expands itself last.
            foreach (VirtualTreeNode node in mNodes)
            {
                node.ExpandAll();
            }
        }

        public void ExpandAllSync(int nTimeOut)
        {
            throw new NotImplementedException();
        }

        public void CheckNode(IntPtr nodeHandle)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Events

        #region Mapped Native Events

        public event TreeViewTargetEventHandler NodeClicked
        {
            add
            {
                // add delegates to our delegate collections
                AddEventHandler(NodeClickedEvent, value);

                // hook up the event
                if (!SubscribedEvents.Contains(NodeClickedEvent))
                {
                    // Only the first subscriber attaches the broker handler, so the broker raises
                    // one callback however many local handlers are added.
                    mVirtualTreeView.NodeClicked += NodeClickedEventHandler;
                    SubscribedEvents.Add(NodeClickedEvent);
                }

            }
            remove
            {
                //remove the delegates from our delegate collections
                this.RemoveEventHandler(NodeClickedEvent, value);

                // if subscribed, unsubscribe from the event
                if (SubscribedEvents.Contains(NodeClickedEvent) && Events[NodeClickedEvent] == null)
                {
                    // The handler is detached only once Events holds no delegate for this key.
                    // While the target is being destroyed, the broker proxy is left alone and only
                    // the local bookkeeping is cleared.
                    if (!IsDestroying)
                      mVirtualTreeView.NodeClicked -= NodeClickedEventHandler;
                    SubscribedEvents.Remove(NodeClickedEvent);
                }

            }
        }

        public event TreeViewTargetEventHandler NodeDoubleClicked
        {
            add
            {
                // add delegates to our delegate collections
                AddEventHandler(NodeDoubleClickedEvent, value);

                // hook up the event
                if (!SubscribedEvents.Contains(NodeDoubleClickedEvent))
                {
                    // Follows the same lazy attach and detach pattern as NodeClicked, keyed by
                    // NodeDoubleClickedEvent.
                    mVirtualTreeView.NodeDoubleClicked += NodeDoubleClickedEventHandler;
                    SubscribedEvents.Add(NodeDoubleClickedEvent);
                }

            }
            remove
            {
                //remove the delegates from our delegate collections
                this.RemoveEventHandler(NodeDoubleClickedEvent, value);

                // if subscribed, unsubscribe from the event
                if (SubscribedEvents.Contains(NodeDoubleClickedEvent) && Events[NodeDoubleClickedEvent] == null)
                {
                    if (!IsDestroying)
                      mVirtualTreeView.NodeDoubleClicked -= NodeDoubleClickedEventHandler;
                    SubscribedEvents.Remove(NodeDoubleClickedEvent);
                }

            }
        }

        public event TreeViewTargetEventHandler NodeSelected
        {
            add
            {
                // add delegates to our delegate collections
                AddEventHandler(NodeSelectedEvent, value);

                // hook up the event
                if (!SubscribedEvents.Contains(NodeSelectedEvent))
                {
                    // Follows the same lazy attach and detach pattern as NodeClicked, keyed by
                    // NodeSelectedEvent.
                    mVirtualTreeView.NodeSelected += NodeSelectedEventHandler;
                    SubscribedEvents.Add(NodeSelectedEvent);
                }

            }
            remove
            {
                //remove the delegates from our delegate collections
                this.RemoveEventHandler(NodeSelectedEvent, value);

                // if subscribed, unsubscribe from the event
                if (SubscribedEvents.Contains(NodeSelectedEvent) && Events[NodeSelectedEvent] == null)
                {
                    if (!IsDestroying)
                      mVirtualTreeView.NodeSelected -= NodeSelectedEventHandler;
                    SubscribedEvents.Remove(NodeSelectedEvent);
                }

            }
        }

        #endregion

        private void RefreshNodes()
        {
            //get all the serialized nodes
            TreeNodeId dummyId = new TreeNodeId(0);
            // Node id 0 is passed as the parent, which by the root comment below returns the
            // top-level node ids.
            TreeNodeId[] children = mVirtualTreeView.GetChildren(ref mObjectId, ref dummyId);
            // Replaces the whole list. Every VirtualTreeNode constructor loads its own children,
            // so one refresh mirrors the full tree with one GetChildren call per node: for 3 roots
            // with 2 children each, that is 1 + 3 + 6 = 10 calls.
            mNodes = new List<VirtualTreeNode>(children.Length);

            //add any nodes at the root (no parent)
            foreach (TreeNodeId childId in children)
            {
                mNodes.Add(new VirtualTreeNode(null, mVirtualTreeView, mObjectId, childId));
                RaltaRix.Diagnostics.Diagnostic.TraceInfo($"CnrTreeTarget.RefreshNodes: mObjectId={mObjectId.Id}, childId={childId.Id}");
            }
        }

        /// <summary>
        /// Searches each root's subtree depth-first in list order and returns the first match. It
        /// returns null when the id is not in the local tree, and callers pass that null on.
        /// </summary>
        private VirtualTreeNode GetNode(TreeNodeId id)
        {
            RaltaRix.Diagnostics.Diagnostic.TraceInfo($"CnrTreeTarget.GetNode: called for TreeNodeId={id.Id}");
            foreach (VirtualTreeNode node in mNodes)
            {
                VirtualTreeNode child = node.GetNode(id);
                if (child != null)
                {
                    RaltaRix.Diagnostics.Diagnostic.TraceInfo($"CnrTreeTarget.GetNode: called for TreeNodeId={id.Id}, TreeNodeText={child.Text}");
                    return child;
                }
            }
            RaltaRix.Diagnostics.Diagnostic.TraceInfo($"CnrTreeTarget.GetNode: returning null for TreeNodeId={id.Id}");
            return null;
        }

        /// <summary>
        /// Event handler method that is called when the NodeClicked event fires
        /// </summary>
        /// <param name="nodeId">The node that was clicked</param>
        private bool NodeClickedEventHandler(ref TreeNodeId nodeId)
        {
            // The args carry whatever GetNode returns, including null for an id the local tree has
            // not recorded.
            FireEvent(NodeClickedEvent, new TreeViewTargetEventArgs(GetNode(nodeId)));
            return false;
        }

        /// <summary>
        /// Event handler method that is called when a node is double clicked
        /// </summary>
        /// <param name="nodeId">The node that was clicked</param>
        private bool NodeDoubleClickedEventHandler(ref TreeNodeId nodeId)
        {
            FireEvent(NodeDoubleClickedEvent, new TreeViewTargetEventArgs(GetNode(nodeId)));
            return false;
        }

        /// <summary>
        /// Event handler method that is called when a node is selected
        /// </summary>
        /// <param name="nodeId">The node that was clicked</param>
        private bool NodeSelectedEventHandler(ref TreeNodeId nodeId)
        {
            FireEvent(NodeSelectedEvent, new TreeViewTargetEventArgs(GetNode(nodeId)));
            return false;
        }

        /// <summary>
        /// Event handler that is called when the the node is added in the virtual treeview
        /// </summary>
        /// <param name="nodeId">The node id.</param>
        /// <param name="parentId">The parent id.</param>
        private bool NodeChildAddedEventHandler(ref TreeNodeId nodeId, ref TreeNodeId parentId)
        {
            // The new node is placed under its parent when that parent is known locally.
            // Otherwise, which includes a parent id of 0, it goes into the root list. Its
            // constructor then loads any children it already has.
            VirtualTreeNode node = GetNode(parentId);
            RaltaRix.Diagnostics.Diagnostic.TraceInfo($"VirtualTreeView.NodeChildAddedEventHandler: parentId={parentId.Id}, nodeId={nodeId.Id}, mObjectId={mObjectId.Id}");
            if (node != null)
            {
                node.Nodes.Add(new VirtualTreeNode(node, mVirtualTreeView, mObjectId, nodeId));
            }
            else
            {
                mNodes.Add(new VirtualTreeNode(null, mVirtualTreeView, mObjectId, nodeId));
            }
            return false;
            
        }

        /// <summary>
        /// Event handler that is called when the the node is removed in the virtual treeview
        /// </summary>
        /// <param name="nodeId">The node id.</param>
        /// <param name="parentId">The parent id.</param>
        private bool NodeChildRemovedEventHandler(ref TreeNodeId nodeId, ref TreeNodeId parentId)
        {
            // Looks up the removed node itself rather than parentId, then removes it from
            // whichever list holds it: the parent's Nodes for a child, or the root list reached
            // through Nodes for a top-level node. An id the local tree does not hold is only
            // traced.
            VirtualTreeNode node = GetNode(nodeId);
            RaltaRix.Diagnostics.Diagnostic.TraceInfo($"VirtualTreeView.NodeChildRemovedEventHandler: parentId={parentId.Id} nodeId={nodeId.Id}");
            if (node != null)
            {
                VirtualTreeNode parent = node.Parent as VirtualTreeNode;
                if (parent!= null)
                {
                    parent.Nodes.Remove(node);
                }
                else
                {
                    Nodes.Remove(node);
                }
            }
            else RaltaRix.Diagnostics.Diagnostic.TraceInfo($"VirtualTreeView.NodeChildRemovedEventHandler: node == null");
            return false;
        }

        #region Helper Methods

        /// <summary>
        /// Lists the broker events that currently have a private handler attached; every add and
        /// remove accessor checks it, so attach and detach happen once each.
        /// </summary>
        private readonly List<object> mSubscribedEvents = new List<object>();

        protected List<object> SubscribedEvents
        {
            get { return mSubscribedEvents; }
        }

        //Helper method to log events
        [Conditional("DEBUG")]
        protected void LogEvent(string eventName, Object[] details)
        {
            string controlSite = String.Empty;
            if (Control != null)
            {
                controlSite = Control.Site.Name;
            }

            string eventDetails = String.Empty;
            if (details != null)
            {
                if (details.Length > 0)
                {
                    eventDetails = " (";

                    // Builds " ( a, b )" style text. For details {1, "x"} the steps give " (", " (
                    // 1", " ( 1,", " ( 1, x" and finally " ( 1, x )".
                    for (int detailCounter = 0; detailCounter < details.Length; detailCounter++)
                    {
                        if (detailCounter > 0)
                        {
                            eventDetails += ",";
                        }

                        // A null entry adds just a space, because ?. yields null and string
                        // concatenation treats null as empty.
                        eventDetails += " " + details[detailCounter]?.ToString();
                    }

                    eventDetails += " )";
                }
            }
        }
    #endregion

    #endregion

        #region Grid

        [Description("Gets the count of columns in the grid.")]
        public int ColumnCount
        {
            // Every grid member calls the broker directly with mObjectId and keeps no local state,
            // so each read costs a round trip and always reflects the current control.
            get { return mVirtualGrid.GetColumnCount(ref mObjectId); }
        }

        [Description("Gets the count of rows in the grid.")]
        public int RowCount
        {
            get { return mVirtualGrid.GetRowCount(ref mObjectId); }
        }

        public void ClickCell(int row, int column)
        {
            mVirtualGrid.ClickCell(ref mObjectId, row, column);
        }

        public void DoubleClickCell(int row, int column)
        {
            RaltaRix.Diagnostics.Diagnostic.TraceInfo($"CnrTreeTarget.DoubleClickCell: mObjectId={mObjectId.Id}, row={row}, column={column}");
            mVirtualGrid.DoubleClickCell(ref mObjectId, row, column);
        }

        public void EnsureVisible(int row, int column)
        {
            mVirtualGrid.EnsureVisible(ref mObjectId, row, column);
        }

        public string GetCellValue(int row, int column)
        {
            return mVirtualGrid.GetCellValue(ref mObjectId, row, column);
        }

        public int GetColumnIndexByHeader(string header)
        {
            return mVirtualGrid.GetColumnIndexByHeader(ref mObjectId, header);
        }

        public string GetColumnHeader(int column)
        {
            return mVirtualGrid.GetColumnHeader(ref mObjectId, column);
        }

        public void SelectCell(int row, int column)
        {
            mVirtualGrid.SelectCell(ref mObjectId, row, column);
        }

        public void SelectRow(int row, bool value)
        {
            mVirtualGrid.SelectRow(ref mObjectId, row, value);
        }

        public void SelectColumn(int column, bool value)
        {
            mVirtualGrid.SelectColumn(ref mObjectId, column, value);
        }

        [Description("Gets the column index that the currently selected cell is in.")]
        public int SelectedColumn
        {
            get { return mVirtualGrid.GetSelectedColumn(ref mObjectId); }
        }

        [Description("Gets the row index that the currently selected cell is in.")]
        public int SelectedRow
        {
            get { return mVirtualGrid.GetSelectedRow(ref mObjectId); }
        }

        public void SetCellValue(int row, int column, string value)
        {
            mVirtualGrid.SetCellValue(ref mObjectId, row, column, value);
        }

        /// <summary>
        /// Event handler method that is called when a grid cell is clicked
        /// </summary>
        protected virtual bool GridCellClickedEventHandler(int row, int column)
        {
            FireEvent(GridCellClickedEvent, new GridEventArgs(row, column));
            return false;
        }

        /// <summary>
        /// Event handler method that is called when a grid cell is double clicked
        /// </summary>
        protected virtual bool GridCellDoubleClickedEventHandler(int row, int column)
        {
            FireEvent(GridCellDoubleClickedEvent, new GridEventArgs(row, column));
            return false;
        }

        /// <summary>
        /// Event handler method that is called when a grid cell is selected
        /// </summary>
        protected virtual bool GridCellSelectedEventHandler(int row, int column)
        {
            FireEvent(GridCellSelectedEvent, new GridEventArgs(row, column));
            return false;
        }

        [Description("Occurs when a cell in the grid is clicked.")]
        public event GridTargetEventHandler GridCellClicked
        {
            add
            {
                AddEventHandler(GridCellClickedEvent, value);

                if (!SubscribedEvents.Contains(GridCellClickedEvent))
                {
                    // As with the node events, the broker handler is attached only for the first
                    // subscriber.
                    mVirtualGrid.GridCellClicked += GridCellClickedEventHandler;
                    SubscribedEvents.Add(GridCellClickedEvent);
                }
            }
            remove
            {
                this.RemoveEventHandler(GridCellClickedEvent, value);

                // Unlike the node events, removal here detaches from the broker even while the
                // target is being destroyed.
                if (SubscribedEvents.Contains(GridCellClickedEvent) && Events[GridCellClickedEvent] == null)
                {
                    mVirtualGrid.GridCellClicked -= GridCellClickedEventHandler;
                    SubscribedEvents.Remove(GridCellClickedEvent);
                }
            }
        }

        [Description("Occurs when a cell in the grid is double-clicked.")]
        public event GridTargetEventHandler GridCellDoubleClicked
        {
            add
            {
                AddEventHandler(GridCellDoubleClickedEvent, value);

                if (!SubscribedEvents.Contains(GridCellDoubleClickedEvent))
                {
                    // Follows the same lazy attach pattern as GridCellClicked, keyed by
                    // GridCellDoubleClickedEvent.
                    mVirtualGrid.GridCellDoubleClicked += GridCellDoubleClickedEventHandler;
                    SubscribedEvents.Add(GridCellDoubleClickedEvent);
                }
            }
            remove
            {
                this.RemoveEventHandler(GridCellDoubleClickedEvent, value);

                if (SubscribedEvents.Contains(GridCellDoubleClickedEvent) && Events[GridCellDoubleClickedEvent] == null)
                {
                    mVirtualGrid.GridCellDoubleClicked -= GridCellDoubleClickedEventHandler;
                    SubscribedEvents.Remove(GridCellDoubleClickedEvent);
                }
            }
        }

        [Description("Occurs when a cell in the grid is selected.")]
        public event GridTargetEventHandler GridCellSelected
        {
            add
            {
                AddEventHandler(GridCellSelectedEvent, value);

                if (!SubscribedEvents.Contains(GridCellSelectedEvent))
                {
                    // Follows the same lazy attach pattern as GridCellClicked, keyed by
                    // GridCellSelectedEvent.
                    mVirtualGrid.GridCellSelected += GridCellSelectedEventHandler;
                    SubscribedEvents.Add(GridCellSelectedEvent);
                }
            }
            remove
            {
                this.RemoveEventHandler(GridCellSelectedEvent, value);

                if (SubscribedEvents.Contains(GridCellSelectedEvent) && Events[GridCellSelectedEvent] == null)
                {
                    mVirtualGrid.GridCellSelected -= GridCellSelectedEventHandler;
                    SubscribedEvents.Remove(GridCellSelectedEvent);
                }
            }
        }

        #endregion
  }
}
