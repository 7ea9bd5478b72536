/*
 * Drives a tree control and its nodes through reflection, so that a remote automation client can
 * read node state, expand, collapse, select and click nodes, list children, and receive selection
 * and activation notifications. Every request arrives as a broker id for the tree plus a
 * TreeNodeId for the node. VerifyUltraTree and VerifyUltraTreeNode turn those ids back into live
 * objects, or throw if the broker no longer knows them. Properties and methods of the control are
 * then reached only by name through Utilities. Event handlers hooked in SubscribeToEvents
 * translate control events into broker ids and pass them to ThrowEvent. OnHandleDestroyed walks
 * the node hierarchy and releases every node from the broker.
 */
namespace RaltaRix.Translators.DotNet.Infragistics
{
    using global::Translators.DotNet.Common;
    using RaltaRix.Translators.DotNet.Virtual;
    using RaltaRix.Virtual.Interfaces;
    using Torrovio.Interop;
    using Torrovio.Remoting;
    using System;
    using System.Reflection;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Linq;

    /// <summary>
    /// Provides the infragistics ultra tree control support
    /// </summary>
    public partial class UltraTreeTranslator : InfragisticsTranslatorBase, IVirtualTreeView, IVirtualControl
    {
        #region Constants

        /// <summary>
        /// Trace format shared by the two Verify helpers: {0} is the calling method name and {1} is
        /// ULTRA_TREE or ULTRA_TREE_NODE, so a failed lookup in Expand logs as
        /// "UltraTreeTranslator.Expand: Failed to get UltraTreeNode".
        /// </summary>
        private const string LOG_MESSAGE = "UltraTreeTranslator.{0}: Failed to get {1}";
        private const string ULTRA_TREE = "UltraTree";
        private const string ULTRA_TREE_NODE = "UltraTreeNode";
        /// <summary>
        /// Full type name checked by name in Supports, SubscribeToEvents, UnSubscribeToEvents and
        /// every event handler; objects of this type or a subclass of it are the only ones this
        /// translator acts on.
        /// </summary>
        private const string ULTRA_TREE_TYPE = "Infragistics.Win.UltraWinTree.UltraTree";
        /// <summary>
        /// Used only by PerformClick, which loads this type from the tree's own assembly to build a
        /// typed node array for the AddRange overload lookup.
        /// </summary>
        private const string ULTRA_TREENODE_TYPE = "Infragistics.Win.UltraWinTree.UltraTreeNode";

        #endregion Constants
        
        #region Constructor

        /// <summary>
        /// Holds no state of its own; the broker and the invoke service go to the base class, and
        /// every member below reaches the broker through Broker.
        /// </summary>
        public UltraTreeTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        {
        }

        #endregion Constructor

        #region InfragisticsTranslatorBase Overrides

        /// <summary>
        /// Returns true only for a non-null object whose type is the tree type or derives from it;
        /// a null argument is traced as a warning and any other type returns false without tracing.
        /// </summary>
        public override bool Supports(object o)
        {
            if (o == null)
            {
                ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Warning, "UltraTreeTranslator.Supports: o is null");
                return false;
            }

            // Matching by type name string lets the check work without a compile-time type
            // reference; the verbose trace records the matched type and the module it was loaded
            // from.
            if (Utilities.IsSubclassOf(o.GetType(), ULTRA_TREE_TYPE))
            {
                ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Verbose, "UltraTreeTranslator.Supports: {0} in {1}", o.GetType(), o.GetType().Module.Name);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Assembly-qualified name of the virtual interface exposed for a supported object, or an
        /// empty string when Supports rejects it, so callers can treat empty as "not handled".
        /// </summary>
        public override string VirtualInterfaceTypeName(object o)
        {
            return Supports(o) ? "RaltaRix.Virtual.Interfaces.IVirtualTreeView,RaltaRix.Virtual.Interfaces" : string.Empty;
        }

        /// <summary>
        /// Same pattern as VirtualInterfaceTypeName but names the target type on the adapter side;
        /// unsupported objects get an empty string.
        /// </summary>
        public override string TargetTypeName(object o)
        {
            return Supports(o) ? "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualTreeView, RaltaRix.Adapters.Virtual" : string.Empty;
        }

        #endregion InfragisticsTranslatorBase Overrides
        
        #region IVirtualTreeView Implementation

        /// <summary>
        /// Reads the node's Expanded property by name. A failed read is traced and reported as
        /// false, so callers such as PerformDoubleClick cannot tell a collapsed node from an
        /// unreadable one. Both ids must resolve or a Verify helper throws first.
        /// </summary>
        public bool IsNodeExpanded(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            VerifyUltraTree(o, "IsNodeExpanded");

            object ultraTreeNode = VerifyUltraTreeNode(nodeId, "IsNodeExpanded");

            object isExpanded;

            // Convert.ToBoolean accepts the boxed bool returned by the reflective read; a null
            // value would convert to false.
            if (Utilities.GetProperty(ultraTreeNode, null, "Expanded", out isExpanded))
            {
                return Convert.ToBoolean(isExpanded);
            }

            ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Error, "UltraTreeTranslator.IsNodeExpanded: Failed to read 'Expanded'");
            return false;
        }

        /// <summary>
        /// Mirrors IsNodeExpanded with the Selected property: true only when the read succeeds and
        /// the value converts to true; read failures are traced and return false.
        /// </summary>
        public bool IsNodeSelected(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            VerifyUltraTree(o, "IsNodeSelected");

            object ultraTreeNode = VerifyUltraTreeNode(nodeId, "IsNodeSelected");

            object isSelected;

            if (Utilities.GetProperty(ultraTreeNode, null, "Selected", out isSelected))
            {
                return Convert.ToBoolean(isSelected);
            }

            ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Error, "UltraTreeTranslator.IsNodeSelected: Failed to read 'Selected'");
            return false;
        }

        /// <summary>
        /// Reports the tree's ActiveNode, not its SelectedNodes collection, as the selected node.
        /// The node is mapped to a broker id through Broker.GetObjectId. An Id of 0 comes back both
        /// when no node is active and when the property cannot be read, the same value GetChildren
        /// treats as the root.
        /// </summary>
        public TreeNodeId GetSelectedNode(ref ObjectUri o)
        {
            object ultraTree = VerifyUltraTree(o, "GetSelectedNode");

            object activeNode;

            if (Utilities.GetProperty(ultraTree, null, "ActiveNode", out activeNode))
            {
                // A null ActiveNode is a normal state, such as an empty tree or nothing activated
                // yet, so it is only a warning, unlike the failed read below.
                if (activeNode != null)
                {
                    ulong activeNodeId = Broker.GetObjectId(activeNode);
                    return new TreeNodeId(activeNodeId);
                }

                ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Warning, "UltraTreeTranslator.GetSelectedNode: 'ActiveNode' is null");
                return new TreeNodeId { Id = 0 };
            }

            ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Error, "UltraTreeTranslator.GetSelectedNode: Failed to read 'ActiveNode'");
            return new TreeNodeId { Id = 0 };
        }

        /// <summary>
        /// Returns the node's Text converted to a string; both a null Text and a failed read yield
        /// an empty string, so an empty result does not prove the node has empty text.
        /// </summary>
        public string GetNodeText(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            VerifyUltraTree(o, "GetNodeText");

            object ultraTreeNode = VerifyUltraTreeNode(nodeId, "GetNodeText");

            object text;

            if (Utilities.GetProperty(ultraTreeNode, null, "Text", out text))
            {
                if (text != null)
                {
                    return Convert.ToString(text);
                }

                ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Warning, "UltraTreeTranslator.GetNodeText: 'Text' is null");
                return string.Empty;
            }

            ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Error, "UltraTreeTranslator.GetNodeText: Failed to read 'Text'");
            return string.Empty;
        }

        /// <summary>
        /// Collapses by writing false to Expanded rather than calling a method; a failed write is
        /// traced and nothing is thrown, so the caller gets no signal beyond the log.
        /// </summary>
        public void Collapse(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            VerifyUltraTree(o, "Collapse");

            object ultraTreeNode = VerifyUltraTreeNode(nodeId, "Collapse");

            if (!Utilities.SetProperty(ultraTreeNode, false, null, "Expanded"))
            {
                ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Error, "UltraTreeTranslator.Collapse: Failed to set 'Expanded'");
            }
        }

        /// <summary>
        /// Two independent steps: force Visible to true, then call the parameterless BringIntoView.
        /// A failure in the first is traced and does not stop the second.
        /// </summary>
        public void EnsureVisible(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            VerifyUltraTree(o, "EnsureVisible");

            object ultraTreeNode = VerifyUltraTreeNode(nodeId, "EnsureVisible");

            if (!Utilities.SetProperty(ultraTreeNode, true, null, "Visible"))
            {
                ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Error, "UltraTreeTranslator.EnsureVisible: Failed to set 'Visible'");
            }

            object result;

            // Type.EmptyTypes selects the overload of BringIntoView that takes no arguments.
            if (!Utilities.InvokeOverloadedMethod(ultraTreeNode, null, "BringIntoView", Type.EmptyTypes, out result))
            {
                ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Error, "UltraTreeTranslator.EnsureVisible: Failed to call 'BringIntoView'");
            }
        }

        /// <summary>
        /// Counterpart of Collapse: writes true to Expanded, and a failed write is only traced.
        /// </summary>
        public void Expand(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            VerifyUltraTree(o, "Expand");

            object ultraTreeNode = VerifyUltraTreeNode(nodeId, "Expand");

            if (!Utilities.SetProperty(ultraTreeNode, true, null, "Expanded"))
            {
                ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Error, "UltraTreeTranslator.Expand: Failed to set 'Expanded'");
            }
        }

        /// <summary>
        /// Simulates a user left-click on a node. If the node is already the only selected node and
        /// is the active node, the tree is only focused and a click event raised. Otherwise the
        /// node is pushed into SelectedNodes (when that collection is non-empty), made active and
        /// selected, the tree focused, and OnClick raised at the node centre.
        /// </summary>
        public void PerformClick(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            object ultraTree = VerifyUltraTree(o, "PerformClick");

            object ultraTreeNode = VerifyUltraTreeNode(nodeId, "PerformClick");

            object selectedNodes;

            // selectedNodes receives the tree's SelectedNodes collection for the AddRange call
            // below; the count is 0 when the collection or its Count cannot be read, which skips
            // that call.
            int selectedCount = CountSelectedNodes(ultraTree, out selectedNodes);

            object activeNode;

            if (Utilities.GetProperty(ultraTree, null, "ActiveNode", out activeNode))
            {
                // The == here compares object references, so the shortcut applies only when
                // ActiveNode is the very instance resolved from nodeId; for example one selected
                // node that is also active returns after focusing and clicking, without touching
                // selection.
                if (selectedCount == 1 && activeNode == ultraTreeNode)
                {
                    ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Warning, "UltraTreeTranslator.PerformClick: Node is already selected");

                    ActivateUltraTree(ultraTree);

                    RaiseUltraTreeClickEvent(ultraTree, ultraTreeNode, MouseButtons.Left, 1);

                    return;
                }
            }
            else
            {
                ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Error, "UltraTreeTranslator.PerformClick: Failed to read 'ActiveNode'");
            }

            // Runs only when something is already selected; with a count of 0 the node is selected
            // solely through ActiveNode and Selected below.
            if (selectedCount > 0)
            {
                // The node type is taken from the tree's assembly so the array element type
                // matches the control's own node class; the array holds exactly one element, the
                // target node.
                Assembly assembly = ultraTree.GetType().Assembly;

                Type nodeType = assembly.GetType(ULTRA_TREENODE_TYPE);

                Array selectedArray = Array.CreateInstance(nodeType, 1);

                selectedArray.SetValue(ultraTreeNode, 0);

                Type childNodes = selectedArray.GetType();

                Type boolType = Type.GetType("System.Boolean");

                // The parameter types must match exactly for the overloaded AddRange to resolve,
                // so the array type built above and Boolean are passed explicitly alongside the
                // argument values.
                Type[] paramTypes = new Type[] { childNodes, boolType };

                object result;

                object[] parameters = new object[] { selectedArray, true };

                if (!Utilities.InvokeOverloadedMethod(selectedNodes, parameters, "AddRange", paramTypes, out result))
                {
                    ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Error, "UltraTreeTranslator.PerformClick: Failed to call 'AddRange'");
                }
            }

            // Setting ActiveNode happens after any AddRange so the final state has the clicked
            // node both active and selected; a failed write is traced and the remaining steps
            // still run.
            if (!Utilities.SetProperty(ultraTree, ultraTreeNode, null, "ActiveNode"))
            {
                ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Error, "UltraTreeTranslator.PerformClick: Failed to set 'ActiveNode'");
            }

            if (!Utilities.SetProperty(ultraTreeNode, true, null, "Selected"))
            {
                ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Error, "UltraTreeTranslator.PerformClick: Failed to set 'Selected'");
            }

            // Focus and the synthetic click are raised last, after selection state is in place, so
            // that handlers reacting to OnClick see the node already active and selected.
            ActivateUltraTree(ultraTree);

            RaiseUltraTreeClickEvent(ultraTree, ultraTreeNode, MouseButtons.Left, 1);
        }

        /// <summary>
        /// The tree lookup only guarantees the id still resolves, throwing ArgumentNullException if
        /// not; the menu item itself is handled by ClickContextMenu from the base class, which is
        /// not given the tree.
        /// </summary>
        public void PerformMenuClick(ref ObjectUri o, string menuItem)
        {
            VerifyUltraTree(o, "PerformMenuClick");

            ClickContextMenu(menuItem);
        }

        /// <summary>
        /// Emulates a double-click as a full PerformClick followed by toggling expansion. Because
        /// IsNodeExpanded returns false when Expanded cannot be read, an unreadable node is sent to
        /// Expand.
        /// </summary>
        public void PerformDoubleClick(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            VerifyUltraTree(o, "PerformDoubleClick");

            VerifyUltraTreeNode(nodeId, "PerformDoubleClick");

            PerformClick(ref o, ref nodeId);

            // The expansion state is read after the click, so it reflects any change the click
            // handlers made.
            if (IsNodeExpanded(ref o, ref nodeId))
            {
                Collapse(ref o, ref nodeId);
            }
            else
            {
                Expand(ref o, ref nodeId);
            }
        }

        /// <summary>
        /// Raises only a right-button OnClick at the node centre; unlike PerformClick it changes
        /// neither selection nor active node and does not focus the tree.
        /// </summary>
        public void PerformRightClick(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            object ultraTree = VerifyUltraTree(o, "PerformRightClick");

            object ultraTreeNode = VerifyUltraTreeNode(nodeId, "PerformRightClick");

            RaiseUltraTreeClickEvent(ultraTree, ultraTreeNode, MouseButtons.Right, 1);
        }

        /// <summary>
        /// Same body as PerformMenuClick: verify the tree id, then hand the menu item text to
        /// ClickContextMenu.
        /// </summary>
        public virtual void PerformClick(ref ObjectUri o, string menuItem)
        {
            VerifyUltraTree(o, "PerformClick");

            ClickContextMenu(menuItem);
        }

        /// <summary>
        /// Showing the context menu relies entirely on the right-click event raised by
        /// PerformRightClick.
        /// </summary>
        public void ShowContextMenu(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            PerformRightClick(ref o, ref nodeId);
        }

        /// <summary>
        /// Sets Selected on the node and focuses the tree, but unlike PerformClick it leaves
        /// ActiveNode unchanged and raises no click event.
        /// </summary>
        public void Select(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            object ultraTree = VerifyUltraTree(o, "Select");
            
            object ultraTreeNode = VerifyUltraTreeNode(nodeId, "Select");

            if (!Utilities.SetProperty(ultraTreeNode, true, null, "Selected"))
            {
                ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Error, "UltraTreeTranslator.Select: Failed to set 'Selected'");
            }

            ActivateUltraTree(ultraTree);
        }

        /// <summary>
        /// Gets all the immediate children of a node.
        /// </summary>
        /// <param name="o">object identifying</param>
        /// <param name="nodeId">The node id whose children to get, root children if node id is 0</param>
        /// <returns>id of children</returns>
        public TreeNodeId[] GetChildren(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            // Two near-identical branches: an Id of 0 lists the tree's root Nodes, and any other
            // id lists that node's Nodes. The array length comes from Count, so when the
            // collection or its Count cannot be read the result is an empty array rather than an
            // exception.
            TreeNodeId[] nodeIds;

            // Get the root nodes
            if (nodeId.Id == 0)
            {
                object ultraTree = VerifyUltraTree(o, "GetChildren");

                object nodes;

                // CountNodes also returns the Nodes collection through nodes, and the loop below
                // indexes that same object.
                int nodesCount = CountNodes(ultraTree, out nodes);
                
                nodeIds = new TreeNodeId[nodesCount];

                ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Verbose, "UltraTreeTranslator.GetChildren: There are {0} root nodes on {1}", nodesCount, ultraTree);
                
                // Populate node ID array with node items in root Nodes collection
                for (int index = 0; index < nodesCount; index++)
                {
                    // The index is boxed as an Int32 so that GetItem, looked up by name, receives
                    // an argument of the expected type.
                    object[] indexArray = new object[] { Convert.ToInt32(index) };

                    object node;

                    // Each node is mapped through Broker.GetObjectId, so the returned ids can
                    // later be resolved by VerifyUltraTreeNode in the other members.
                    if (Utilities.InvokeMethod(nodes, indexArray, "GetItem", out node))
                    {
                        ulong virtualObjectId = Broker.GetObjectId(node);

                        TreeNodeId childNodeId = new TreeNodeId(virtualObjectId);

                        nodeIds[index] = childNodeId;

                        ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Verbose, "UltraTreeTranslator.GetChildren: Found id={0}, for root node={1}", childNodeId.Id, node);
                    }
                    else
                    {
                        // A failed GetItem is only traced, and that slot of nodeIds keeps its
                        // default value; the array length still matches Count.
                        ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Error, "UltraTreeTranslator.GetChildren: Failed to call 'GetItem' on root Nodes={0}, for index={1}", nodes, index);
                    }
                }

                return nodeIds;
            }

            // Get the child nodes
            object ultraTreeNode = VerifyUltraTreeNode(nodeId, "GetChildren");

            object childNodes;

            // Only the node id is resolved in this branch; o is used solely for the root case
            // above.
            int childNodesCount = CountNodes(ultraTreeNode, out childNodes);

            nodeIds = new TreeNodeId[childNodesCount];

            ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Verbose, "UltraTreeTranslator.GetChildren: There are {0} child nodes on {1}", childNodesCount, ultraTreeNode);
            
            // Populate node ID array with node items in child Nodes collection
            for (int index = 0; index < childNodesCount; index++)
            {
                object[] indexArray = new object[] { Convert.ToInt32(index) };

                object node;

                // Same per-index lookup and id mapping as the root branch, applied to the node's
                // own Nodes collection.
                if (Utilities.InvokeMethod(childNodes, indexArray, "GetItem", out node))
                {
                    ulong virtualObjectId = Broker.GetObjectId(node);

                    TreeNodeId childNodeId = new TreeNodeId(virtualObjectId);

                    nodeIds[index] = childNodeId;

                    ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Verbose, "UltraTreeTranslator.GetChildren: Found id={0}, for child node={1}", childNodeId.Id, node);
                }
                else
                {
                    ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Error, "UltraTreeTranslator.GetChildren: Failed to call 'GetItem' on child Nodes={0}, for index={1}", childNodes, index);
                }
            }

            return nodeIds;
        }

        /// <summary>
        /// These event accessors discard handlers passed to them, so subscribing here has no
        /// effect; notifications instead leave the translator through ThrowEvent calls in the
        /// control event handlers, keyed by the tree id and an event name.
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

        #endregion IVirtualTreeView Implementation

        #region OnHandleDestroyed Overrides

        /// <summary>
        /// When the control's handle is destroyed, every node reachable from the root Nodes
        /// collection is released from the broker before the base class handles the tree itself.
        /// Any exception is caught and traced, so teardown never propagates an error to the
        /// control.
        /// </summary>
        public override void OnHandleDestroyed(object sender, EventArgs e)
        {
            try
            {
                object ultraTree = sender;

                object tnCollection;

                // A tree whose Nodes cannot be read counts as 0 nodes, so the walk is skipped and
                // only the base handling runs.
                int nodesCount = CountNodes(ultraTree, out tnCollection);

                for (int nodeIndex = 0; nodeIndex < nodesCount; nodeIndex++)
                {
                    object[] indexer = new object[] { Convert.ToInt32(nodeIndex) };

                    object ultraTreeNode;

                    if (Utilities.InvokeMethod(tnCollection, indexer, "GetItem", out ultraTreeNode))
                    {
                        HandleDestroyedChildNodes(ultraTreeNode);
                    }
                }

                // The base call sits inside the try, so it runs only when the node walk finishes
                // without throwing.
                base.OnHandleDestroyed(sender, e);
            }
            catch (Exception ex)
            {
                ScoutInterop.TraceException(TraceSource.Generic, ex);
            }
        }

        /// <summary>
        /// Depth-first, post-order release: every child subtree is released before its parent. For
        /// a root A with child B and grandchild C, the order is C, then B, then A. Each node is
        /// first dereferenced from its control holder and then removed from the broker.
        /// </summary>
        private void HandleDestroyedChildNodes(object parentNode)
        {
            object tnCollection;

            int nodesCount = CountNodes(parentNode, out tnCollection);

            // Nodes whose GetItem call fails are skipped silently here, so their subtrees stay
            // registered with the broker.
            for (int nodeIndex = 0; nodeIndex < nodesCount; nodeIndex++)
            {
                object[] indexer = new object[] { Convert.ToInt32(nodeIndex) };

                object ultraTreeNode;

                if (Utilities.InvokeMethod(tnCollection, indexer, "GetItem", out ultraTreeNode))
                {
                    HandleDestroyedChildNodes(ultraTreeNode);
                }
            }

            // free the objects from its holder
            Broker.DereferenceControlObjects(parentNode);

            // remove this object from the broker so it will be released
            Broker.RemoveObject(parentNode);
        }

        #endregion OnHandleDestroyed Overrides

        #region Event Subscription Overrides

        /// <summary>
        /// The base subscription always runs first; the tree-specific handlers are added only for a
        /// non-null object of the tree type, and anything else is logged at Info and left with just
        /// the base subscriptions.
        /// </summary>
        public override void SubscribeToEvents(object o)
        {
            base.SubscribeToEvents(o);

            if (o == null || !Utilities.IsSubclassOf(o.GetType(), ULTRA_TREE_TYPE))
            {
                ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Info, "UltraTreeTranslator.SubscribeToEvents: Cannot add events for {0}", o == null ? "<null>" : o.ToString());
                return;
            }

            // Four control events are hooked: selection and activation raise NodeSelected and
            // NodeClicked, while data population and node initialisation are only traced.
            AddAfterSelect(o);
            AddAfterActivate(o);
            AddAfterDataNodesCollectionPopulated(o);
            AddInitializeDataNode(o);
        }

        /// <summary>
        /// Mirror of SubscribeToEvents: the base removal runs first, then the same four handlers
        /// are removed for tree objects only.
        /// </summary>
        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);

            if (o == null || !Utilities.IsSubclassOf(o.GetType(), ULTRA_TREE_TYPE))
            {
                ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Info, "UltraTreeTranslator.UnSubscribeToEvents: Cannot remove events for {0}", o == null ? "<null>" : o.ToString());
                return;
            }

            RemoveAfterSelect(o);
            RemoveAfterActivate(o);
            RemoveAfterDataNodesCollectionPopulated(o);
            RemoveInitializeDataNode(o);
        }

        /// <summary>
        /// The event is found by name and its handler type is read at run time. A delegate of that
        /// exact type is built over OnAfterSelect's target and method, which binding permits
        /// because the handler's object parameters accept any reference-typed sender and arguments.
        /// </summary>
        private void AddAfterSelect(object obj)
        {
            EventInfo learnedEventInfo = obj.GetType().GetEvent("AfterSelect");
            
            Action<object, object> learnedAction = OnAfterSelect;
            
            // Target is this translator instance, so the handler is bound to the same instance
            // that later removes it.
            Delegate listenerDelegate = Delegate.CreateDelegate(learnedEventInfo.EventHandlerType, learnedAction.Target, learnedAction.Method);
            
            learnedEventInfo.AddEventHandler(obj, listenerDelegate);
        }

        /// <summary>
        /// Builds a fresh delegate over the same target and method; delegates with equal target,
        /// method and type compare equal, which is what lets RemoveEventHandler find and detach the
        /// one added in AddAfterSelect.
        /// </summary>
        private void RemoveAfterSelect(object obj)
        {
            EventInfo learnedEventInfo = obj.GetType().GetEvent("AfterSelect");
            
            Action<object, object> learnedAction = OnAfterSelect;
            
            Delegate listenerDelegate = Delegate.CreateDelegate(learnedEventInfo.EventHandlerType, learnedAction.Target, learnedAction.Method);
            
            learnedEventInfo.RemoveEventHandler(obj, listenerDelegate);
        }
        
        /// <summary>
        /// Same reflective binding as AddAfterSelect, wiring AfterActivate to OnAfterActivate.
        /// </summary>
        private void AddAfterActivate(object obj)
        {
            EventInfo learnedEventInfo = obj.GetType().GetEvent("AfterActivate");

            Action<object, object> learnedAction = OnAfterActivate;

            Delegate listenerDelegate = Delegate.CreateDelegate(learnedEventInfo.EventHandlerType, learnedAction.Target, learnedAction.Method);

            learnedEventInfo.AddEventHandler(obj, listenerDelegate);
        }

        private void RemoveAfterActivate(object obj)
        {
            EventInfo learnedEventInfo = obj.GetType().GetEvent("AfterActivate");

            Action<object, object> learnedAction = OnAfterActivate;

            Delegate listenerDelegate = Delegate.CreateDelegate(learnedEventInfo.EventHandlerType, learnedAction.Target, learnedAction.Method);

            learnedEventInfo.RemoveEventHandler(obj, listenerDelegate);
        }

        /// <summary>
        /// Same reflective binding, wiring AfterDataNodesCollectionPopulated to a handler that only
        /// traces the populated node count.
        /// </summary>
        private void AddAfterDataNodesCollectionPopulated(object obj)
        {
            EventInfo learnedEventInfo = obj.GetType().GetEvent("AfterDataNodesCollectionPopulated");

            Action<object, object> learnedAction = OnAfterDataNodesCollectionPopulated;

            Delegate listenerDelegate = Delegate.CreateDelegate(learnedEventInfo.EventHandlerType, learnedAction.Target, learnedAction.Method);

            learnedEventInfo.AddEventHandler(obj, listenerDelegate);
        }

        private void RemoveAfterDataNodesCollectionPopulated(object obj)
        {
            EventInfo learnedEventInfo = obj.GetType().GetEvent("AfterDataNodesCollectionPopulated");

            Action<object, object> learnedAction = OnAfterDataNodesCollectionPopulated;

            Delegate listenerDelegate = Delegate.CreateDelegate(learnedEventInfo.EventHandlerType, learnedAction.Target, learnedAction.Method);

            learnedEventInfo.RemoveEventHandler(obj, listenerDelegate);
        }

        /// <summary>
        /// Same reflective binding, wiring InitializeDataNode to a handler that only traces the
        /// node id and the Reinitialize flag.
        /// </summary>
        private void AddInitializeDataNode(object obj)
        {
            EventInfo learnedEventInfo = obj.GetType().GetEvent("InitializeDataNode");

            Action<object, object> learnedAction = OnInitializeDataNode;

            Delegate listenerDelegate = Delegate.CreateDelegate(learnedEventInfo.EventHandlerType, learnedAction.Target, learnedAction.Method);

            learnedEventInfo.AddEventHandler(obj, listenerDelegate);
        }

        private void RemoveInitializeDataNode(object obj)
        {
            EventInfo learnedEventInfo = obj.GetType().GetEvent("InitializeDataNode");

            Action<object, object> learnedAction = OnInitializeDataNode;

            Delegate listenerDelegate = Delegate.CreateDelegate(learnedEventInfo.EventHandlerType, learnedAction.Target, learnedAction.Method);

            learnedEventInfo.RemoveEventHandler(obj, listenerDelegate);
        }

        #endregion Event Subscription Overrides

        #region UltraTree Event Handlers

        /// <summary>
        /// Translates a selection change into a NodeSelected event for the most recent entry in
        /// NewSelections. The event arguments are read by property name, and every failure path is
        /// traced and returns without raising anything. Exceptions are caught so they never escape
        /// into the control's event dispatch.
        /// </summary>
        private void OnAfterSelect(object sender, object args)
        {
            try
            {
                if (sender == null || !Utilities.IsSubclassOf(sender.GetType(), ULTRA_TREE_TYPE))
                {
                    ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Info, "UltraTreeTranslator.OnAfterSelect: {0} is not an UltraTree", sender == null ? "<null>" : sender.ToString());
                    return;
                }

                // args is dereferenced before the null checks below; a null args surfaces as an
                // exception handled by the catch block.
                Type argsType = args.GetType();

                PropertyInfo newSelectionsProp = argsType.GetProperty("NewSelections");

                if (newSelectionsProp == null)
                {
                    ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Error, "UltraTreeTranslator.OnAfterSelect: 'NewSelections' property was not found");
                    return;
                }

                object newSelections = newSelectionsProp.GetValue(args, null);

                if (newSelections == null)
                {
                    ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Error, "UltraTreeTranslator.OnAfterSelect: 'NewSelections' value was null");
                    return;
                }

                // objectIndex holds the one-based position of the item to report, taken from
                // Count.
                int objectIndex = 0;

                // The last selected object is top of the stack
                object countObj;
                
                // Example: with three new selections Count is 3, so GetItem is called with index
                // 2, the last item. A Count of 0 or less means nothing was newly selected and the
                // handler returns.
                if (Utilities.GetProperty(newSelections, null, "Count", out countObj))
                {
                    objectIndex = Convert.ToInt32(countObj);

                    if (objectIndex <= 0)
                    {
                        return;
                    }
                }
                else
                {
                    ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Error, "UltraTreeTranslator.OnAfterSelect: Failed to get 'Count' of 'SelectedNodes' {0}", newSelections.ToString());
                }

                // Reached with 0 only when Count could not be read; clamping to 1 makes the lookup
                // fall back to the first item, index 0.
                if (objectIndex < 1)
                {
                    objectIndex = 1;
                }

                object selectedItem;

                // Converts the one-based position back to a zero-based GetItem index.
                object[] indexer = new object[] { objectIndex - 1 };

                if (Utilities.InvokeMethod(newSelections, indexer, "GetItem", out selectedItem))
                {
                    if (selectedItem != null)
                    {
                        // The tree id comes from Broker.GetIdFromObject and the node id from
                        // Broker.GetObjectId; the node id is wrapped in a TreeNodeId so that the
                        // client can pass it back into the members above.
                        ulong treeId = Broker.GetIdFromObject(sender);

                        ulong nodeId = Broker.GetObjectId(selectedItem);
                        
                        ThrowEvent(treeId, "NodeSelected", new TreeNodeId(nodeId));
                    }
                }
                else
                {
                    ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Error, "UltraTreeTranslator.OnAfterSelect: Failed to call 'GetItem' on 'NodesCollection' {0} at index {1}", newSelections.ToString(), objectIndex - 1);
                }
            }
            catch (Exception ex)
            {
                ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Info, "UltraTreeTranslator.OnAfterSelect: sender={0}, args={1}", sender != null ? sender.ToString() : "<null>", args != null ? args.ToString() : "<null>");
                
                ScoutInterop.TraceException(TraceSource.Generic, ex);
            }
        }

        /// <summary>
        /// Reports activation of a node as a NodeClicked event, reading the node from the TreeNode
        /// property of the event arguments. A missing property or a null node is traced and nothing
        /// is raised; exceptions are caught and traced with the sender and args.
        /// </summary>
        private void OnAfterActivate(object sender, object args)
        {
            try
            {
                if (sender == null || !Utilities.IsSubclassOf(sender.GetType(), ULTRA_TREE_TYPE))
                {
                    ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Info, "UltraTreeTranslator.OnAfterActivate: {0} is not an UltraTree", sender == null ? "<null>" : sender.ToString());
                    return;
                }

                Type argsType = args.GetType();

                PropertyInfo treeNodeProp = argsType.GetProperty("TreeNode");

                if (treeNodeProp == null)
                {
                    ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Error, "UltraTreeTranslator.OnAfterActivate: 'TreeNode' property was not found");
                    return;
                }

                object treeNode = treeNodeProp.GetValue(args, null);

                if (treeNode == null)
                {
                    ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Error, "UltraTreeTranslator.OnAfterActivate: 'TreeNode' value was null");
                    return;
                }

                ulong treeId = Broker.GetIdFromObject(sender);
                
                ulong nodeId = Broker.GetIdFromObject(treeNode);
                
                // Activation, not a mouse click, drives NodeClicked, so keyboard navigation and
                // the ActiveNode write in PerformClick also produce it.
                ThrowEvent(treeId, "NodeClicked", new TreeNodeId(nodeId));
            }
            catch (Exception ex)
            {
                ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Info, "UltraTreeTranslator.OnAfterActivate: sender={0}, args={1}", sender != null ? sender.ToString() : "<null>", args != null ? args.ToString() : "<null>");
                
                ScoutInterop.TraceException(TraceSource.Generic, ex);
            }
        }

        /// <summary>
        /// Diagnostic only: after data binding fills the tree, it logs the root Nodes collection
        /// and its Count. No event is raised and no broker state changes; failures are traced and
        /// exceptions caught.
        /// </summary>
        private void OnAfterDataNodesCollectionPopulated(object sender, object args)
        {
            try
            {
                if (sender == null || !Utilities.IsSubclassOf(sender.GetType(), ULTRA_TREE_TYPE))
                {
                    ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Info, "UltraTreeTranslator.OnAfterDataNodesCollectionPopulated: {0} is not an UltraTree", sender == null ? "<null>" : sender.ToString());
                    return;
                }

                Type senderType = sender.GetType();

                PropertyInfo nodesProp = senderType.GetProperty("Nodes");

                if (nodesProp == null)
                {
                    ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Error, "UltraTreeTranslator.OnAfterDataNodesCollectionPopulated: 'Nodes' property was not found");
                    return;
                }

                object nodes = nodesProp.GetValue(sender, null);

                if (nodes == null)
                {
                    ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Error, "UltraTreeTranslator.OnAfterDataNodesCollectionPopulated: 'Nodes' value was null");
                    return;
                }

                object countObj;

                // A failed Count read is an error trace only; the handler has nothing further to
                // do in either case.
                if (Utilities.GetProperty(nodes, null, "Count", out countObj))
                {
                    int treeItemsCount = Convert.ToInt32(countObj);

                    ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Verbose, "UltraTreeTranslator.OnAfterDataNodesCollectionPopulated: Tree was populated with a collection {0} of {1} Nodes", nodes.ToString(), treeItemsCount);
                }
                else
                {
                    ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Error, "UltraTreeTranslator.OnAfterDataNodesCollectionPopulated: Failed to get 'Count' of Nodes {0}", nodes.ToString());
                }
            }
            catch (Exception ex)
            {
                ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Info, "UltraTreeTranslator.OnAfterDataNodesCollectionPopulated: sender={0}, args={1}", sender != null ? sender.ToString() : "<null>", args != null ? args.ToString() : "<null>");
                
                ScoutInterop.TraceException(TraceSource.Generic, ex);
            }
        }
        /// <summary>
        /// Diagnostic only: logs the initialised node's broker id and the Reinitialize flag from
        /// the event arguments. The two property lookups are independent, so a missing Node
        /// property still lets Reinitialize be read and traced.
        /// </summary>
        private void OnInitializeDataNode(object sender, object args)
        {
            try
            {
              if (sender == null || !Utilities.IsSubclassOf(sender.GetType(), ULTRA_TREE_TYPE))
                {
                    ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Info, "UltraTreeTranslator.OnInitializeDataNode: {0} is not an UltraTree", sender == null ? "<null>" : sender.ToString());
                    return;
                }

                Type argsType = args.GetType();

                PropertyInfo nodeProp = argsType.GetProperty("Node");

                if (nodeProp == null)
                {
                    ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Error, "UltraTreeTranslator.OnInitializeDataNode: 'Node' property was not found");
                }
                else
                {
                    object treeNode = nodeProp.GetValue(args, null);

                    if (treeNode == null)
                    {
                        ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Error, "UltraTreeTranslator.OnInitializeDataNode: 'Node' value was null");
                    }
                    else
                    {
                        ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Verbose, "UltraTreeTranslator.OnInitializeDataNode: A Node with Id {0} was added or refreshed", Broker.GetIdFromObject(treeNode));
                    }
                }

                // Reinitialize is read by name and traced only as a verbose log line.
                PropertyInfo refreshProp = argsType.GetProperty("Reinitialize");

                if (refreshProp == null)
                {
                    ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Error, "UltraTreeTranslator.OnInitializeDataNode: 'Reinitialize' property was not found");
                }
                else
                {
                    object refresh = refreshProp.GetValue(args, null);

                    if (refresh == null)
                    {
                        ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Error, "UltraTreeTranslator.OnInitializeDataNode: 'Reinitialize' value was null");
                    }
                    else
                    {
                        ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Verbose, "UltraTreeTranslator.OnInitializeDataNode: The Reinitialize value was {0}", Convert.ToBoolean(refresh));
                    }
                }
            }
            catch (Exception ex)
            {
                ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Info, "UltraTreeTranslator.OnInitializeDataNode: sender={0}, args={1}", sender != null ? sender.ToString() : "<null>", args != null ? args.ToString() : "<null>");
                
                ScoutInterop.TraceException(TraceSource.Generic, ex);
            }
        }

        #endregion UltraTree Event Handlers

        #region Private Methods

        /// <summary>
        /// Resolves the tree id through the broker; a null result is traced at Info with
        /// LOG_MESSAGE and turned into ArgumentNullException named "o", so the public members stop
        /// before touching a missing control.
        /// </summary>
        private object VerifyUltraTree(ObjectUri o, string methodName)
        {
            object ultraTree = Broker.GetObjectFromId(o.Id);

            if (ultraTree == null)
            {
                ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Info, LOG_MESSAGE, methodName, ULTRA_TREE);
                throw new ArgumentNullException("o");
            }

            return ultraTree;
        }

        /// <summary>
        /// Node counterpart of VerifyUltraTree: an id the broker cannot resolve, including one
        /// whose node was released by HandleDestroyedChildNodes, throws ArgumentNullException named
        /// "nodeId".
        /// </summary>
        private object VerifyUltraTreeNode(TreeNodeId nodeId, string methodName)
        {
            object ultraTreeNode = Broker.GetObjectFromId(nodeId.Id);

            if (ultraTreeNode == null)
            {
                ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Info, LOG_MESSAGE, methodName, ULTRA_TREE_NODE);
                throw new ArgumentNullException("nodeId");
            }

            return ultraTreeNode;
        }

        /// <summary>
        /// Reads the owner's Nodes collection and returns its Count; the owner may be the tree or a
        /// node, since both are accessed by property name. Any failed read is traced and yields 0,
        /// which callers treat as no children, so loops over the result never run.
        /// </summary>
        private int CountNodes(object nodesOwner, out object nodesObj)
        {
            if (Utilities.GetProperty(nodesOwner, null, "Nodes", out nodesObj))
            {
                object countObj;

                if (Utilities.GetProperty(nodesObj, null, "Count", out countObj))
                {
                    return Convert.ToInt32(countObj);
                }
                else
                {
                    ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Error, "UltraTreeTranslator.CountNodes: Failed to get 'Count' for 'Nodes' {0}, on owner {1}", nodesObj.ToString(), nodesOwner.ToString());
                }
            }
            else
            {
                ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Error, "UltraTreeTranslator.CountNodes: Failed to get 'Nodes' for owner {0}", nodesOwner.ToString());
            }

            return 0;
        }

        /// <summary>
        /// Same shape as CountNodes but for the SelectedNodes collection; the count is 0 when
        /// either read fails, and PerformClick then skips its AddRange step.
        /// </summary>
        private int CountSelectedNodes(object nodesOwner, out object nodesObj)
        {
            if (Utilities.GetProperty(nodesOwner, null, "SelectedNodes", out nodesObj))
            {
                object countObj;

                if (Utilities.GetProperty(nodesObj, null, "Count", out countObj))
                {
                    return Convert.ToInt32(countObj);
                }
                else
                {
                    ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Error, "UltraTreeTranslator.CountSelectedNodes: Failed to get 'Count' for 'Nodes' {0}, on owner {1}", nodesObj.ToString(), nodesOwner.ToString());
                }
            }
            else
            {
                ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Error, "UltraTreeTranslator.CountSelectedNodes: Failed to get 'Nodes' for owner {0}", nodesOwner.ToString());
            }

            return 0;
        }

        /// <summary>
        /// Focuses the form that hosts the tree, through TopLevelControl.Focus, and then calls
        /// Select on the tree itself. Each call is attempted independently, and failures are only
        /// traced.
        /// </summary>
        private void ActivateUltraTree(object ultraTree)
        {
            // Sometimes the tree will not receive keyboard focus after a node has been selected, locking the application in an unresponsive state
            object topLevelControl;
            if (Utilities.GetProperty(ultraTree, null, "TopLevelControl", out topLevelControl))
            {
                object focusResult;
                if (!Utilities.InvokeMethod(topLevelControl, null, "Focus", out focusResult))
                {
                    ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Error, "UltraTreeTranslator.ActivateUltraTree: Failed to call 'Focus' on topLevelControl {0} for ultraTree {1}", topLevelControl.ToString(), ultraTree.ToString());
                }
            }
            else
            {
                ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Error, "UltraTreeTranslator.ActivateUltraTree: Failed to get 'TopLevelControl' for ultraTree {0}", ultraTree.ToString());
            }

            object selectResult;

            // Select runs even if the top-level focus step failed, so the tree still gets a chance
            // to take focus.
            if (!Utilities.InvokeMethod(ultraTree, null, "Select", out selectResult))
            {
                ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Error, "UltraTreeTranslator.ActivateUltraTree: Failed to call 'Select' on ultraTree {0}", ultraTree.ToString());
            }
        }

        /// <summary>
        /// Raises a synthetic mouse click by calling the control's non-public OnClick with
        /// MouseEventArgs placed at the node's centre. Null inputs return silently, and a tree that
        /// is not a WinForms Control is traced and ignored.
        /// </summary>
        private void RaiseUltraTreeClickEvent(object ultraTree, object ultraTreeNode, MouseButtons mouseButtons, int clickCount)
        {
            // Either null argument makes the method a no-op with no trace.
            if (ultraTree == null || ultraTreeNode == null)
            {
                return;
            }

            Control control = ultraTree as Control;

            if (control == null)
            {
                ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Error, "UltraTreeTranslator.RaiseUltraTreeClickEvent: Failed to cast ultraTree as Control {0}", ultraTree.ToString());
                return;
            }

            // Falls back to (0,0) when the node's on-screen rectangle is unavailable, so the click
            // is still raised, at the control's top-left corner.
            Point nodeCenterPoint = GetUltraTreeNodeCenterPoint(ultraTreeNode);

            MouseEventArgs mouseArgs = new MouseEventArgs(mouseButtons, clickCount, nodeCenterPoint.X, nodeCenterPoint.Y, 0);

            ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Verbose, "UltraTreeTranslator.RaiseUltraTreeClickEvent: Invoking OnClick for ultraTree {0} with mouseEventArgs {1}", ultraTree.ToString(), LogMouseArgs(mouseArgs));

            object result;

            // The mouse wheel delta is 0 and the result of OnClick is ignored; instance and
            // non-public binding flags are needed because OnClick is a protected member of
            // Control.
            Utilities.InvokeMethod(ultraTree, new object[] { mouseArgs }, "OnClick", out result, BindingFlags.NonPublic | BindingFlags.Instance);
        }

        /// <summary>
        /// Formats mouse arguments for the verbose trace only, returning an empty string instead of
        /// throwing if formatting fails.
        /// </summary>
        private string LogMouseArgs(MouseEventArgs mouseEventArgs)
        {
            try
            {
                return string.Format("x:{0}, y:{1}, button:{2}, count:{3}", mouseEventArgs.X, mouseEventArgs.Y, mouseEventArgs.Button, mouseEventArgs.Clicks);
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Finds the node's display rectangle through its UIElement and Rect properties and returns
        /// the rectangle's centre, in the coordinates that Rect uses. Any missing element, missing
        /// property or null rectangle is traced, and (0,0) is returned.
        /// </summary>
        private Point GetUltraTreeNodeCenterPoint(object ultraTreeNode)
        {
            object uiElement;

            if (Utilities.GetProperty(ultraTreeNode, null, "UIElement", out uiElement))
            {
                object rectObj;

                if (uiElement != null && Utilities.GetProperty(uiElement, null, "Rect", out rectObj))
                {
                    if (rectObj != null)
                    {
                        Rectangle rect = (Rectangle)rectObj;

                        // Integer division truncates: a rect at (10,20) sized 101x17 gives (10+50,
                        // 20+8) = (60,28).
                        return new Point(rect.Location.X + rect.Size.Width / 2, rect.Location.Y + rect.Size.Height / 2);
                    }

                    ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Error, "UltraTreeTranslator.GetUltraTreeNodeCenterPoint: 'Rect' object is null for UIElement {0}", uiElement.ToString());
                }
                else
                {
                    ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Error, "UltraTreeTranslator.GetUltraTreeNodeCenterPoint: Failed to get 'Rect' for UIElement {0}", uiElement != null ? uiElement.ToString() : "null");
                }
            }
            else
            {
                ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Error, "UltraTreeTranslator.GetUltraTreeNodeCenterPoint: Failed to get 'UIElement' for ultraTreeNode {0}", ultraTreeNode.ToString());
            }

            ScoutInterop.Trace(TraceSource.Generic, TraceLevel.Warning, "UltraTreeTranslator.GetUltraTreeNodeCenterPoint: Unable to get node center point, using x=0,y=0");

            // (0,0) is the shared fallback for every failure path above, preceded by a warning
            // trace so a misplaced click can be traced back here.
            return new Point(0, 0);
        }

        #endregion Private Methods
    }
}
