/*
 * Exposes a Windows Forms TreeView through the virtual tree interface. Remote callers pass an
 * ObjectUri for the tree and a TreeNodeId for a node, and each method resolves both through the
 * Broker's id table before it reads or acts on the live control. Node ids returned by GetChildren
 * and GetSelectedNode are Broker ids for TreeNode objects, so later calls can resolve them back,
 * and id 0 means the top level or no selection. SubscribeToEvents attaches handlers that report
 * clicks, double clicks and selection changes by event name through ThrowEvent.
 * UnSubscribeToEvents and handle destruction detach the nodes from the Broker, deepest first.
 */
using System;
using Torrovio.Interop;
using Torrovio.Remoting;
using RaltaRix.Translators.DotNet.Virtual;
using System.Windows.Forms;
using System.Drawing;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Translators.DotNet.WindowsForms
{
    /// <summary>
    /// Implementation class for <see cref="RaltaRix.Virtual.Interfaces.IVirtualTreeView"/>.
    /// </summary>
    public class TreeViewTranslator : BaseControlTranslator, IVirtualTreeView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TreeViewTranslator"/> class.
        /// </summary>
        /// <param name="virtualBroker">The virtual broker.</param>
        /// <param name="invokeManagementService">The invoke management service.</param>
        public TreeViewTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        {
        }

        /// <summary>
        /// Determines whether the specified object is supported.
        /// </summary>
        /// <param name="o">The object.</param>
        public override bool Supports(object o)
        {
            // A null object is rejected before the type test, so callers always get false rather
            // than an exception.
            if( o == null )
                return false;

            // The is test also accepts classes derived from TreeView, so they are translated the
            // same way.
            if( o is TreeView )
                return true;

            return false;
        }

        /// <summary>
        /// Virtuals the interface type name.
        /// </summary>
        /// <param name="o">The object.</param>
        public override string VirtualInterfaceTypeName(object o)
        {
            // Unsupported objects get an empty string instead of a name, so the caller can tell
            // them apart from a real pairing.
            if( ! Supports(o) )
                return string.Empty;

            // The value is an assembly-qualified type name in the form type, then a comma, then
            // the assembly, so it can be resolved by name on the other side.
            return "RaltaRix.Virtual.Interfaces.IVirtualTreeView,RaltaRix.Virtual.Interfaces";
        }

        /// <summary>
        /// Implements the target type name.
        /// </summary>
        /// <param name="o">The object.</param>
        public override string TargetTypeName(object o)
        {
            if( ! Supports(o) )
                return string.Empty;

            // Same shape as the interface name, naming the target type in its own assembly that
            // pairs with a TreeView.
            return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualTreeView, RaltaRix.Adapters.Virtual";
        }

        /// <summary>
        /// Determines whether [is node expanded] [the specified o].
        /// </summary>
        /// <param name="o">The object.</param>
        /// <param name="nodeId">The node id.</param>
        public virtual bool IsNodeExpanded(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            // Each node method resolves the tree first. An id that is missing or points to a
            // non-TreeView makes the cast yield null, which is reported as ArgumentNullException
            // naming o.
            TreeView tv = Broker.GetObjectFromId(o.Id) as TreeView;
            if( tv == null )
                throw new ArgumentNullException("o");
            // The node id goes through the same Broker table as the tree, so it must be an id the
            // Broker has already issued for a TreeNode.
            TreeNode tn = Broker.GetObjectFromId(nodeId.Id) as TreeNode;
            if( tn == null )
                throw new ArgumentNullException("nodeId");

            // The tree is resolved only to validate o. The answer comes from the node alone.
            return tn.IsExpanded;
        }

        /// <summary>
        /// Determines whether [is node selected] [the specified o].
        /// </summary>
        /// <param name="o">The object.</param>
        /// <param name="nodeId">The node id.</param>
        public virtual bool IsNodeSelected(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            TreeView tv = Broker.GetObjectFromId(o.Id) as TreeView;
            if( tv == null )
                throw new ArgumentNullException("o");
            TreeNode tn = Broker.GetObjectFromId(nodeId.Id) as TreeNode;
            if( tn == null )
                throw new ArgumentNullException("nodeId");

            // The comparison is by reference against the tree's current selection, so it is false
            // whenever nothing is selected.
            return tv.SelectedNode == tn;
        }

        /// <summary>
        /// Gets the selected node.
        /// </summary>
        /// <param name="o">The object.</param>
        public virtual TreeNodeId GetSelectedNode(ref ObjectUri o)
        {
            TreeView tv = Broker.GetObjectFromId(o.Id) as TreeView;
            if( tv == null )
                throw new ArgumentNullException("o");

            // No selection is reported as id 0. GetChildren reads 0 as the top level, so passing
            // this value back lists the root nodes instead of failing.
            if( tv.SelectedNode == null )
                return new TreeNodeId(0);

            // The selected node is registered here, so the returned id can be resolved by the
            // other node methods.
            ulong nodeId = Broker.GetObjectId(tv.SelectedNode);

            return new TreeNodeId(nodeId);
        }

        /// <summary>
        /// Gets the node text.
        /// </summary>
        /// <param name="o">The object.</param>
        /// <param name="nodeId">The node id.</param>
        public virtual string GetNodeText(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            TreeView tv = Broker.GetObjectFromId(o.Id) as TreeView;
            if( tv == null )
                throw new ArgumentNullException("o");
            TreeNode tn = Broker.GetObjectFromId(nodeId.Id) as TreeNode;
            if( tn == null )
                throw new ArgumentNullException("nodeId");

            return tn.Text;
        }

        /// <summary>
        /// Collapses the specified o.
        /// </summary>
        /// <param name="o">The object.</param>
        /// <param name="nodeId">The node id.</param>
        public virtual void Collapse(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            // Collapse, EnsureVisible and Expand share the same two-step validation and then call
            // the matching TreeNode method directly on the resolved node.
            TreeView tv = Broker.GetObjectFromId(o.Id) as TreeView;
            if( tv == null )
                throw new ArgumentNullException("o");
            TreeNode tn = Broker.GetObjectFromId(nodeId.Id) as TreeNode;
            if( tn == null )
                throw new ArgumentNullException("nodeId");

            tn.Collapse();
        }

        /// <summary>
        /// Ensure the node is visible, expanding nodes as necessary.
        /// </summary>
        /// <param name="o">The object.</param>
        /// <param name="nodeId">The node id.</param>
        public virtual void EnsureVisible(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            TreeView tv = Broker.GetObjectFromId(o.Id) as TreeView;
            if( tv == null )
                throw new ArgumentNullException("o");
            TreeNode tn = Broker.GetObjectFromId(nodeId.Id) as TreeNode;
            if( tn == null )
                throw new ArgumentNullException("nodeId");

            // TreeNode.EnsureVisible expands ancestors and scrolls as needed, so this call can
            // change which nodes are expanded.
            tn.EnsureVisible();
        }

        /// <summary>
        /// Expands the specified o.
        /// </summary>
        /// <param name="o">The object.</param>
        /// <param name="nodeId">The node id.</param>
        public virtual void Expand(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            TreeView tv = Broker.GetObjectFromId(o.Id) as TreeView;
            if( tv == null )
                throw new ArgumentNullException("o");
            TreeNode tn = Broker.GetObjectFromId(nodeId.Id) as TreeNode;
            if( tn == null )
                throw new ArgumentNullException("nodeId");

            tn.Expand();
        }

        /// <summary>
        /// Performs the click.
        /// </summary>
        /// <param name="o">The object.</param>
        /// <param name="nodeId">The node id.</param>
        public virtual void PerformClick(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            // Select validates both ids and sets the selection first. A bad id therefore throws
            // before any click is sent.
            Select(ref o, ref nodeId);

            // The tree is resolved again as a plain Control, because OnPerformClick takes a
            // Control rather than a TreeView.
            Control c = Broker.GetObjectFromId(o.Id) as Control;
            if( c == null )
                throw new ArgumentNullException("o");

            OnPerformClick(c);
        }

        /// <summary>
        /// Performs the double click.
        /// </summary>
        /// <param name="o">The object.</param>
        /// <param name="nodeId">The node id.</param>
        public virtual void PerformDoubleClick(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            TreeView tv = Broker.GetObjectFromId(o.Id) as TreeView;
            if( tv == null )
                throw new ArgumentNullException("o");
            TreeNode tn = Broker.GetObjectFromId(nodeId.Id) as TreeNode;
            if( tn == null )
                throw new ArgumentNullException("nodeId");
                    
            // The node is selected before its expansion is toggled, so the state afterwards
            // matches a user's double click on that node.
            Select(ref o, ref nodeId);

            // An expanded node collapses and a collapsed one expands. Two calls in a row therefore
            // return the node to its starting state.
            if( tn.IsExpanded )
                tn.Collapse();
            else
                tn.Expand();

            // The base-class double-click notification is raised only after the selection and the
            // expansion have already changed.
            OnPerformDoubleClick(ref o);
        }

        /// <summary>
        /// Performs the right click.
        /// </summary>
        /// <param name="o">The object.</param>
        /// <param name="nodeId">The node id.</param>
        public virtual void PerformRightClick(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            TreeView tv = Broker.GetObjectFromId(o.Id) as TreeView;
            if( tv == null )
                throw new ArgumentNullException("o");
            TreeNode tn = Broker.GetObjectFromId(nodeId.Id) as TreeNode;
            if( tn == null )
                throw new ArgumentNullException("nodeId");

            // Scrolling the node into view comes before the selection and the click. Without it,
            // Bounds could describe a spot outside the visible client area.
            EnsureVisible(ref o, ref nodeId);
            Select(ref o, ref nodeId);
                       
            // Bounds is in the tree view's client coordinates, and the click point is offset from
            // its top-left by GetCenterPoint. For example, with Left 40 and a center X of 30,
            // screenX is 70.
            Point center = GetCenterPoint(tn.Bounds);
            int screenX = tn.Bounds.Left+center.X;
            int screenY = tn.Bounds.Top+center.Y;            
            // A single right-button click is sent to the tree at that point, so any menu opens in
            // response to the simulated mouse input.
            OnPerformMouseClick(tv, MouseButtons.Right, 1, screenX, screenY);
        }

        /// <summary>
        /// Shows the context menu.
        /// </summary>
        /// <param name="o">The object.</param>
        /// <param name="nodeId">The node id.</param>
        public virtual void ShowContextMenu(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            TreeView tv = Broker.GetObjectFromId(o.Id) as TreeView;
            if( tv == null )
                throw new ArgumentNullException("o");
            TreeNode tn = Broker.GetObjectFromId(nodeId.Id) as TreeNode;
            if( tn == null )
                throw new ArgumentNullException("nodeId");

            // BeginInvoke queues OnShowContextMenu on the thread that owns the tree's handle and
            // returns at once. The menu therefore opens after this method has returned, and the
            // caller does not wait for it.
            tv.BeginInvoke(new ShowNodeContextMenuDelg(this.OnShowContextMenu), tn);            
        }

        /// <summary>
        /// Selects the specified id.
        /// </summary>
        /// <param name="o">The object.</param>
        /// <param name="nodeId">The node id.</param>
        public virtual void Select(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            TreeView tv = Broker.GetObjectFromId(o.Id) as TreeView;
            if( tv == null )
                throw new ArgumentNullException("o");
            TreeNode tn = Broker.GetObjectFromId(nodeId.Id) as TreeNode;
            if( tn == null )
                throw new ArgumentNullException("nodeId");

            // Setting SelectedNode raises AfterSelect, so OnAfterSelect sends a NodeSelected event
            // for selections made through this method.
            tv.SelectedNode = tn;
        }

        /// <summary>
        /// Gets the children of the specified node.
        /// </summary>
        /// <param name="o">The object.</param>
        /// <param name="nodeId">The node id.</param>
        public virtual TreeNodeId[] GetChildren(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            TreeView tv = Broker.GetObjectFromId(o.Id) as TreeView;
            if( tv == null )
                throw new ArgumentNullException("o");

            TreeNodeId[] result;

            // Id 0 asks for the tree's top-level nodes. Any other id must resolve to a TreeNode,
            // whose direct children are listed.
            if( nodeId.Id == 0 )
            {
                // The array has exactly one slot per node and keeps collection order. An empty
                // collection yields an empty array, never null.
                result = new TreeNodeId[tv.Nodes.Count];

                for( int i = 0; i < tv.Nodes.Count; i += 1 )
                {
                    // Each child is registered with the Broker as it is listed, so its id can be
                    // passed back into later calls.
                    ulong nodeIdLoop = Broker.GetObjectId(tv.Nodes[i]);
                    // The node and its id are traced at verbose level, pairing what the client
                    // receives with the live node.
                    ScoutInterop.Trace(TraceSource.AgentWide, TraceLevel.Verbose, "TreeViewTranslator.GetChildren: Save root {0} with id {1}", tv.Nodes[i], nodeIdLoop);

                    TreeNodeId objId = new TreeNodeId(nodeIdLoop);
                    result[i] = objId;
                }
            }
            else
            {
                // Only one level is returned per call. Deeper levels need further calls with the
                // ids from this result.
                TreeNode tn = Broker.GetObjectFromId(nodeId.Id) as TreeNode;
                if( tn == null )
                    throw new ArgumentNullException("nodeId");

                result = new TreeNodeId[tn.Nodes.Count];
                for( int i = 0; i < tn.Nodes.Count; i += 1 )
                {
                    ulong nodeIdLoop = Broker.GetObjectId(tn.Nodes[i]);
                    ScoutInterop.Trace(TraceSource.AgentWide, TraceLevel.Verbose, "TreeViewTranslator.GetChildren: Save item {0} with id {1}", tn.Nodes[i], nodeIdLoop);

                    TreeNodeId objId = new TreeNodeId(nodeIdLoop);
                    result[i] = objId;
                }
            }

            return result;
        }

        /// <summary>
        /// Occurs when [node clicked].
        /// </summary>
        public virtual event VirtualTreeEventDelegate NodeClicked
        {
            // These accessors store no handler. The matching notifications go out by event name
            // through ThrowEvent in the node handlers below.
            add { }
            remove { }
        }

        /// <summary>
        /// Occurs when [node double clicked].
        /// </summary>
        public virtual event VirtualTreeEventDelegate NodeDoubleClicked
        {
            add {}
            remove { }
        }

        /// <summary>
        /// Occurs when [node selected].
        /// </summary>
        public virtual event VirtualTreeEventDelegate NodeSelected
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Occurs when [node child added].
        /// </summary>
        public virtual event VirtualTreeStructureEventDelegate NodeChildAdded
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Occurs when [node child removed].
        /// </summary>
        public virtual event VirtualTreeStructureEventDelegate NodeChildRemoved
        {
            add { }
            remove { }
        }


        /// <summary>
        /// Occurs when [nodes changed].
        /// </summary>
        public virtual event VirtualTreeStructureEventDelegate NodesChanged
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Implements the on handle destroy.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        public override void OnHandleDestroyed(object sender, EventArgs e)
        {
            // Everything runs inside the try, so any exception from the base handler or the node
            // walk is traced and never reaches the Windows Forms event dispatch.
            try
            {
                base.OnHandleDestroyed(sender, e);

                TreeView tv = sender as TreeView;
                // Every node in the tree is dropped from the Broker once the control's handle is
                // gone.
                CleanTreeViewChildNodes(tv.Nodes);
                
            }
            catch( Exception exception )
            {
                ScoutInterop.TraceException(TraceSource.AgentWide, exception);
            }
        }

        /// <summary>
        /// Shows the node context menu.
        /// </summary>
        /// <param name="node">The node.</param>
        protected void OnShowContextMenu(TreeNode node)
        {
            // This runs on the UI thread through the delegate queued by ShowContextMenu, with the
            // node passed as the delegate's argument.
            if( node == null )
                throw new ArgumentNullException("node");
            
            Point center = GetCenterPoint(node.Bounds);
            // These coordinates are relative to the tree view's client area, which is what Show
            // with a control and a point expects.
            int screenX = node.Bounds.Left+center.X;
            int screenY = node.Bounds.Top+center.Y;

            // A ContextMenuStrip takes precedence over a ContextMenu. A node with neither shows
            // nothing and raises no error.
            if( node.ContextMenuStrip != null )
                node.ContextMenuStrip.Show(node.TreeView, new Point(screenX, screenY));
            else if( node.ContextMenu != null )
                node.ContextMenu.Show(node.TreeView, new Point(screenX, screenY));
        }

        /// <summary>
        /// Implements the subscribe to events.
        /// </summary>
        /// <param name="o">The object.</param>
        public override void SubscribeToEvents(object o)
        {
            // The base subscriptions are made first. Objects that are not TreeViews get only
            // those.
            base.SubscribeToEvents(o);

            TreeView tv = o as TreeView;
            if( tv != null )
            {
                // Every handler added here must be removed in UnSubscribeToEvents, or the tree
                // keeps this translator reachable through its events.
                tv.NodeMouseClick += new TreeNodeMouseClickEventHandler(OnNodeMouseClick);
                tv.NodeMouseDoubleClick += new TreeNodeMouseClickEventHandler(OnNodeMouseDoubleClick);
                tv.AfterSelect += new TreeViewEventHandler(OnAfterSelect);
                tv.ControlAdded += new ControlEventHandler(OnControlAdded);
                tv.ControlRemoved += new ControlEventHandler(OnControlRemoved);
            }        
        }

        /// <summary>
        /// Implements the un subscribe to events.
        /// </summary>
        /// <param name="o">The object.</param>
        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);

            TreeView tv = o as TreeView;
            if( tv != null )
            {
                // Removing with a fresh delegate works because delegates compare equal when they
                // share the same target and method.
                tv.NodeMouseClick -= new TreeNodeMouseClickEventHandler(OnNodeMouseClick);
                tv.NodeMouseDoubleClick -= new TreeNodeMouseClickEventHandler(OnNodeMouseDoubleClick);
                tv.AfterSelect -= new TreeViewEventHandler(OnAfterSelect);
                tv.ControlAdded -= new ControlEventHandler(OnControlAdded);
                tv.ControlRemoved -= new ControlEventHandler(OnControlRemoved);

                // Node cleanup is guarded so a failure while walking nodes is traced and does not
                // escape after the handlers are already detached.
                try
                {
                    CleanTreeViewChildNodes(tv.Nodes);
                }
                catch( Exception exception )
                {                   
                    // The tree is traced first, so the exception log that follows can be tied to
                    // the control whose cleanup failed.
                    ScoutInterop.Trace(TraceSource.AgentWide, TraceLevel.Low, "TreeViewTranslator.UnSubscribeToEvents: Exception cleaning children of {0}", tv);
                    ScoutInterop.TraceException(TraceSource.AgentWide, exception);
                }
            }        
        }

        /// <summary>
        /// Cleans the tree view child nodes.
        /// </summary>
        /// <param name="treeNodes">The tree nodes.</param>
        private void CleanTreeViewChildNodes(TreeNodeCollection treeNodes)
        {
            // The walk is post-order. With a root A whose child is B, B is dereferenced and
            // removed before A, so no parent leaves the Broker while its children are still
            // registered.
            foreach( TreeNode tn in treeNodes )
			{
                CleanTreeViewChildNodes(tn.Nodes);
                // The node's control objects are dereferenced before the node is removed, in the
                // order the Broker is called for each node.
                Broker.DereferenceControlObjects(tn);
                Broker.RemoveObject(tn);
			}
        }

        /// <summary>
        /// Called when [node mouse click].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.TreeNodeMouseClickEventArgs"/> instance containing the event data.</param>
        protected virtual void OnNodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {            
            // Senders that are not TreeViews are ignored quietly. These handlers never throw on
            // unexpected input.
            TreeView tv = sender as TreeView;
            if( tv == null )
                return;

            // Clicks with no node are not reported, so only clicks that hit a node reach the
            // client.
            if( e.Node != null )
            {
                TreeNodeId treeNodeId = new TreeNodeId(Broker.GetIdFromObject(e.Node));
                // Both the tree and the node are sent as Broker ids, with the event name string
                // matching the NodeClicked member so the receiver can dispatch by name.
                ThrowEvent(Broker.GetIdFromObject(tv), "NodeClicked", treeNodeId);
            }
        }

        /// <summary>
        /// Called when [node mouse double click].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.TreeNodeMouseClickEventArgs"/> instance containing the event data.</param>
        protected virtual void OnNodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {            
            TreeView tv = sender as TreeView;
            if( tv == null )
                return;

            if( e.Node != null )
            {
                TreeNodeId treeNodeId = new TreeNodeId(Broker.GetIdFromObject(e.Node));
                // Same pattern as the click handler, reported as NodeDoubleClicked with the node's
                // Broker id.
                ThrowEvent(Broker.GetIdFromObject(tv), "NodeDoubleClicked", treeNodeId);
            }

        }

        /// <summary>
        /// Called when [after select].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.TreeViewEventArgs"/> instance containing the event data.</param>
        protected virtual void OnAfterSelect(object sender, TreeViewEventArgs e)
        {            
            TreeView tv = sender as TreeView;
            if( tv == null )
                return;

            if( e.Node != null )
            {
                // This handler also fires for selections made through Select, not only for user
                // clicks.
                TreeNodeId treeNodeId = new TreeNodeId(Broker.GetIdFromObject(e.Node));
                // The selected node is reported under the NodeSelected name, with the tree's id as
                // the source.
                ThrowEvent(Broker.GetIdFromObject(tv), "NodeSelected", treeNodeId);
            }
        }

        /// <summary>
        /// Called when [control added].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.ControlEventArgs"/> instance containing the event data.</param>
        protected virtual void OnControlAdded(object sender, ControlEventArgs e)
        {
        }

        /// <summary>
        /// Called when [control removed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.ControlEventArgs"/> instance containing the event data.</param>
        protected virtual void OnControlRemoved(object sender, ControlEventArgs e)
        {
        }

        /// <summary>
        /// The signature matches OnShowContextMenu, so BeginInvoke can pass the node through as the
        /// single argument.
        /// </summary>
        private delegate void ShowNodeContextMenuDelg(TreeNode node);
    }
}
