/*
 * Lets a remote client query and drive an UltraTree control through reflection alone, behind the
 * IVirtualTreeView contract. Trees and nodes arrive as broker ids (ObjectUri, TreeNodeId).
 * VerifyUltraTree and VerifyUltraTreeNode resolve those ids back to live objects through the
 * broker, and each operation then reads or writes properties such as Expanded, Selected or
 * ActiveNode by name. Clicks are simulated by updating the selection, focusing the top-level form
 * and calling the tree's non-public OnClick with mouse args centered on the node. The tree's
 * selection and activation events are forwarded to the broker as NodeSelected and NodeClicked, and
 * when the tree's handle is destroyed every tracked node is released from the broker.
 */
using System;
using System.Windows.Forms;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Interop;
using Torrovio.Remoting;
using Translators.DotNet.Common;

namespace RaltaRix.Translators.DotNet.Infragistics
{
    using TraceLevel = Torrovio.Interop.TraceLevel;
    /// <summary>
    /// Holds no state beyond its constants and what the base class keeps, so every call resolves
    /// the tree and node again from the broker. An id is therefore only usable while the broker
    /// still maps it to an object.
    /// </summary>
    public class UltraTreeTranslator : InfragisticsTranslatorBase, IVirtualTreeView, IVirtualControl
    {
        #region Constructor

        /// <summary>
        /// Adds nothing to the base construction; the broker passed here is the one reached later
        /// through this.Broker for every id lookup.
        /// </summary>
        public UltraTreeTranslator(RaltaRix.Translators.DotNet.Virtual.CVirtualBroker virtualBroker,
                                   IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        {
        }

        #endregion

        #region Internal Constants

        /// <summary>
        /// Format for the resolve failures: {0} is the calling method name and {1} is ULTRA_TREE or
        /// ULTRA_TREE_NODE, e.g. "UltraTreeTranslator.Expand: Failed to get UltraTreeNode".
        /// </summary>
        private const string LOG_MESSAGE     = "UltraTreeTranslator.{0}: Failed to get {1}";
        private const string ULTRA_TREE      = "UltraTree";
        private const string ULTRA_TREE_NODE = "UltraTreeNode";
        /// <summary>
        /// Types are matched by full name string, so no compile-time reference to the control
        /// library is needed. ULTRA_TREE_TYPE is tested through Utilities.IsSubclassOf, and
        /// ULTRA_TREENODE_TYPE is resolved from the tree's own assembly in PerformClick.
        /// </summary>
        private const string ULTRA_TREE_TYPE = "Infragistics.Win.UltraWinTree.UltraTree";
        private const string ULTRA_TREENODE_TYPE = "Infragistics.Win.UltraWinTree.UltraTreeNode";

        #endregion

        #region InfragisticsTranslatorBase Overrides

        /// <summary>
        /// Accepts the tree type and anything Utilities.IsSubclassOf reports as deriving from it.
        /// Null is refused with an Info trace rather than an exception. VirtualInterfaceTypeName
        /// and TargetTypeName both gate on this check.
        /// </summary>
        public override bool Supports(object o)
        {
            if (o == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "UltraTreeTranslator.Supports: o is null");
                return false;
            }

            if (Utilities.IsSubclassOf(o.GetType(), ULTRA_TREE_TYPE))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "UltraTreeTranslator.Supports: {0} in {1}", o.GetType(), o.GetType().Module.Name);
                return true;
            }

            return false;
        }

        public override string VirtualInterfaceTypeName(object o)
        {
            // Assembly-qualified name of the virtual interface exposed to the client; an
            // unsupported object yields an empty string rather than a name.
            return this.Supports(o) ? "RaltaRix.Virtual.Interfaces.IVirtualTreeView,RaltaRix.Virtual.Interfaces" : String.Empty;
        }

        public override string TargetTypeName(object o)
        {
            // Names the client-side target type for supported objects and returns an empty string
            // otherwise, the same gating as the interface name above.
            return this.Supports(o) ? "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualTreeView, RaltaRix.Adapters.Virtual" : String.Empty;
        }

		/// <summary>
		/// Both ids are resolved first, so an unknown tree or node id throws ArgumentNullException
		/// before any property is read. A failed read of Expanded yields false, which
		/// PerformDoubleClick then treats as collapsed and answers by expanding.
		/// </summary>
		public bool IsNodeExpanded(ref ObjectUri o, ref TreeNodeId nodeId)
		{
			object ultraTree = this.VerifyUltraTree(o, "IsNodeExpanded");
			object ultraTreeNode = this.VerifyUltraTreeNode(nodeId, "IsNodeExpanded");

            object expandedObj;
            if (Utilities.GetProperty(ultraTreeNode, null, "Expanded", out expandedObj))
            {
               // Convert.ToBoolean accepts the boxed bool that the property returns.
               return Convert.ToBoolean(expandedObj);
            }

            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraTreeTranslator.IsNodeExpanded: Failed to read 'Expanded'");
            return false;

		}

        /// <summary>
        /// Reads the node's Selected flag the same way; a failed read is traced as a warning and
        /// reported as not selected.
        /// </summary>
        public bool IsNodeSelected(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            object ultraTree = this.VerifyUltraTree(o, "IsNodeSelected");
            object ultraTreeNode = this.VerifyUltraTreeNode(nodeId, "IsNodeSelected");

            object selectedObj;
            if (Utilities.GetProperty(ultraTreeNode, null, "Selected", out selectedObj))
            {
                return Convert.ToBoolean(selectedObj);
            }

            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraTreeTranslator.IsNodeSelected: Failed to read 'Selected'");
            return false;
        }

        /// <summary>
        /// Reports ActiveNode, not the SelectedNodes collection, as the selected node. A null
        /// ActiveNode and a failed read both return id 0, so callers can tell the two apart only by
        /// trace level (Info versus Warning).
        /// </summary>
        public TreeNodeId GetSelectedNode(ref ObjectUri o)
        {
            object ultraTree = this.VerifyUltraTree(o, "GetSelectedNode");

            object activeNodeObj;
            if (Utilities.GetProperty(ultraTree, null, "ActiveNode", out activeNodeObj))
            {
                if (activeNodeObj != null)
                {
                    // The id returned here is what VerifyUltraTreeNode later hands to
                    // GetObjectFromId when the client sends it back.
                    ulong id = this.Broker.GetObjectId(activeNodeObj);
                    return new TreeNodeId(id);
                }

                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "UltraTreeTranslator.GetSelectedNode: 'ActiveNode' is null");
                return new TreeNodeId(0x0);
            }

            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraTreeTranslator.GetSelectedNode: Failed to read 'ActiveNode'");
            return new TreeNodeId(0x0);
        }

        /// <summary>
        /// A null Text and a failed read both give an empty string; any non-null value is passed
        /// through Convert.ToString.
        /// </summary>
        public String GetNodeText(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            object ultraTree = this.VerifyUltraTree(o, "GetNodeText");
            object ultraTreeNode = this.VerifyUltraTreeNode(nodeId, "GetNodeText");

            object nodeTextObj;
            if (Utilities.GetProperty(ultraTreeNode, null, "Text", out nodeTextObj))
            {
                if (nodeTextObj != null)
                {
                    return Convert.ToString(nodeTextObj);
                }

                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "UltraTreeTranslator.GetNodeText: 'Text' is null");
                return string.Empty;
            }

            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraTreeTranslator.GetNodeText: Failed to read 'Text'");
            return string.Empty;
        }

        /// <summary>
        /// Collapses by writing false to Expanded. A failure is only traced, so the caller receives
        /// no error.
        /// </summary>
        public void Collapse(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            object ultraTree = this.VerifyUltraTree(o, "Collapse");
            object ultraTreeNode = this.VerifyUltraTreeNode(nodeId, "Collapse");

            if (!Utilities.SetProperty(ultraTreeNode, false, null, "Expanded"))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraTreeTranslator.Collapse: Failed to set 'Expanded'");
            }
        }

        /// <summary>
        /// Runs two independent steps: set Visible to true, then call BringIntoView. A failure in
        /// either step is traced and the other step still runs.
        /// </summary>
        public void EnsureVisible(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            object ultraTree = this.VerifyUltraTree(o, "EnsureVisible");
            object ultraTreeNode = this.VerifyUltraTreeNode(nodeId, "EnsureVisible");

            if (!Utilities.SetProperty(ultraTreeNode, true, null, "Visible"))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraTreeTranslator.EnsureVisible: Failed to set 'Visible'");
            }

            object returnObj;
            // The empty Type array selects the BringIntoView overload that takes no parameters.
            if (!Utilities.InvokeOverloadedMethod(ultraTreeNode, null, "BringIntoView", new Type[0],out returnObj))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraTreeTranslator.EnsureVisible: Failed to call 'BringIntoView'");
            }
        }

        /// <summary>
        /// Mirror of Collapse: writes true to Expanded, and a failure is traced but not reported to
        /// the caller.
        /// </summary>
        public void Expand(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            object ultraTree = this.VerifyUltraTree(o, "Expand");
            object ultraTreeNode = this.VerifyUltraTreeNode(nodeId, "Expand");

            if (!Utilities.SetProperty(ultraTreeNode, true, null, "Expanded"))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraTreeTranslator.Expand: Failed to set 'Expanded'");
            }
        }

        /// <summary>
        /// Simulates a left click on a node. If the node is already the only selected node and is
        /// also ActiveNode, the selection is left alone and only focus and the click are replayed.
        /// Otherwise the node is appended to an existing selection with AddRange, made ActiveNode
        /// and marked Selected, and then the tree is focused and its OnClick raised at the node's
        /// center.
        /// </summary>
        public void PerformClick(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            object ultraTree = this.VerifyUltraTree(o, "PerformClick");
            object ultraTreeNode = this.VerifyUltraTreeNode(nodeId, "PerformClick");

            object selectedNodesObj;
            // selectedNodesObj receives the tree's SelectedNodes collection, which AddRange needs
            // below. A failed read returns a count of 0, which skips the AddRange step.
            int numberSelected = this.CountSelectedNodes(ultraTree, out selectedNodesObj);

            object activeNodeObj;
            if (Utilities.GetProperty(ultraTree, null, "ActiveNode", out activeNodeObj))
            {
                // Reference comparison, so only the same node object counts. For example, one
                // selected node that is also ActiveNode returns early, while two selected nodes
                // fall through to the full path.
                if (numberSelected == 1 && activeNodeObj == ultraTreeNode)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "UltraTreeTranslator.PerformClick: Node is already selected");
                    this.ActivateUltraTree(ultraTree);
                    this.RaiseUltraTreeClickEvent(ultraTree, ultraTreeNode, MouseButtons.Left, 1);
                    return;
                }
            }
            else
            {
                // A failed ActiveNode read does not stop the click; it continues with the full
                // selection path below.
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraTreeTranslator.PerformClick: Failed to read 'ActiveNode'");
            }

            // AddRange runs only when at least one node is already selected. With an empty
            // selection the node is selected solely by the Selected write further down.
            if (numberSelected > 0)
            {
                // AddRange expects an array as the first argument, so we need to wrap the node using reflection as we don't want a direct reference to Infragistics

                // we need to get the type from the assembly so we can make an array of it
                System.Reflection.Assembly frwk = ultraTree.GetType().Assembly;
                // Taking the node type from the tree's own assembly gives the exact element type
                // AddRange expects: a one-element UltraTreeNode[] rather than an object[], which
                // would not match an overload looked up by exact parameter types.
                Type ultraTreeNodeType          = frwk.GetType(ULTRA_TREENODE_TYPE);

                // wrap the node in an array
                Array nodeArray = Array.CreateInstance(ultraTreeNodeType, 1);
                // The array has length 1, so index 0 is its only slot.
                nodeArray.SetValue(ultraTreeNode, 0);

                // get the type of this array, we'll need it below
                Type arrayType = nodeArray.GetType();

                // make the method invocation
                Type boolType    = Type.GetType("System.Boolean");
                // These parameter types select AddRange(UltraTreeNode[], bool); the bool argument
                // is passed as true.
                Type[] types     = new Type[2] { arrayType, boolType };
                object succeeded = null;
                object[] args    = new object[] { nodeArray, true };

                if (!Utilities.InvokeOverloadedMethod(selectedNodesObj, args, "AddRange", types, out succeeded))
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraTreeTranslator.PerformClick: Failed to call 'AddRange'");
                }
            }            

            // ActiveNode is set after AddRange and before Selected, so the click raised at the end
            // reaches a tree whose active node is this node.
            if (!Utilities.SetProperty(ultraTree, ultraTreeNode, null, "ActiveNode"))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraTreeTranslator.PerformClick: Failed to set 'ActiveNode'");
            }

            // Each of these writes is traced on failure and execution continues, so focus and the
            // click always happen once both ids have resolved.
            if (!Utilities.SetProperty(ultraTreeNode, true, null, "Selected"))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraTreeTranslator.PerformClick: Failed to set 'Selected'");
            }

            // activate the UltraTree
            this.ActivateUltraTree(ultraTree);

            // click the tree view node
            this.RaiseUltraTreeClickEvent(ultraTree, ultraTreeNode, MouseButtons.Left, 1);
        }

        /// <summary>
        /// Coordinate-based clicks are not offered; this always throws NotSupportedException,
        /// whatever the arguments.
        /// </summary>
        public void PerformClickXY(ref ObjectUri o, ref TreeNodeId nodeId, int x, int y)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Only checks that the tree id still resolves; the menu item is clicked by name through
        /// ClickContextMenu, and no node is involved.
        /// </summary>
        public void PerformMenuClick(ref ObjectUri o, string menuItem)
        {
            this.VerifyUltraTree(o, "PerformMenuClick");

            // click the tree view node
            ClickContextMenu(menuItem);
        }
        #endregion

        #region IVirtualTreeView Members

        /// <summary>
        /// A double click is emulated as a single PerformClick followed by toggling Expanded, not
        /// as a two-click mouse event. For example, an expanded node ends up collapsed. The ids are
        /// checked first, so a bad id throws before any click happens.
        /// </summary>
        public void PerformDoubleClick(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            this.VerifyUltraTree(o, "PerformDoubleClick");
            this.VerifyUltraTreeNode(nodeId, "PerformDoubleClick");

            PerformClick(ref o, ref nodeId);

            // The expansion state is read after the click, so the toggle is based on the node's
            // state at that point.
            if (IsNodeExpanded(ref o, ref nodeId))
            {
                // collapse the node
                Collapse(ref o, ref nodeId);
            }
            else
            {
                // expand the node
                Expand(ref o, ref nodeId);
            }
        }

        /// <summary>
        /// Always throws NotSupportedException, like the other coordinate-based variants.
        /// </summary>
        public void PerformDoubleClickXY(ref ObjectUri o, ref TreeNodeId nodeId, int x, int y)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Raises OnClick with the right button and a click count of 1 at the node's center. Unlike
        /// PerformClick, it changes neither the selection nor the focus.
        /// </summary>
        public void PerformRightClick(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            object ultraTree = this.VerifyUltraTree(o, "PerformRightClick");
            object ultraTreeNode = this.VerifyUltraTreeNode(nodeId, "PerformRightClick");

            // click the tree view node
            RaiseUltraTreeClickEvent(ultraTree, ultraTreeNode, MouseButtons.Right, 1);
        }

        public void PerformRightClickXY(ref ObjectUri o, ref TreeNodeId nodeId, int x, int y)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Behaves like PerformMenuClick and is virtual, so a subclass can replace the menu
        /// behaviour.
        /// </summary>
        public virtual void PerformClick(ref ObjectUri o, string menuItem)
        {
            this.VerifyUltraTree(o, "PerformClick");

            // click the tree view node
            ClickContextMenu(menuItem);
        }

        /// <summary>
        /// Opens the context menu by simulating a right click on the node, so it inherits
        /// PerformRightClick's id checks.
        /// </summary>
        public void ShowContextMenu(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            PerformRightClick(ref o, ref nodeId);
        }

        /// <summary>
        /// Marks the node Selected and focuses the tree, but leaves ActiveNode alone and raises no
        /// click, so it does less than PerformClick.
        /// </summary>
        public void Select(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            object ultraTree = this.VerifyUltraTree(o, "Select");
            object ultraTreeNode = this.VerifyUltraTreeNode(nodeId, "Select");

            if (!Utilities.SetProperty(ultraTreeNode, true, null, "Selected"))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraTreeTranslator.Select: Failed to set 'Selected'");
            }

            this.ActivateUltraTree(ultraTree);
        }

        /// <summary>
        /// Id 0 means the tree itself: the tree's own Nodes collection supplies the root nodes. Any
        /// other id is resolved as a node, and that node's Nodes collection supplies the children.
        /// Each entry is fetched by index with GetItem and mapped to a broker id. The array is
        /// sized from Count first, so an index whose GetItem fails keeps the array's default value;
        /// e.g. Count 3 with index 1 failing gives [id, default, id].
        /// </summary>
        public TreeNodeId[] GetChildren(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            TreeNodeId[] childrenIds = null;

            // The tree id o is resolved only in this branch; for a real node id, only the node is
            // checked.
            if (nodeId.Id == 0x0)
            {
                // get the root nodes
                object[] args    = null;
                object ultraTree = this.VerifyUltraTree(o, "GetChildren");

                object rootNodesObj;
                int numberOfRootNodes = this.CountNodes(ultraTree, out rootNodesObj);

                // A count of 0, including one from a failed Count read, yields an empty array
                // rather than null.
                childrenIds = new TreeNodeId[numberOfRootNodes];

                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "UltraTreeTranslator.GetChildren: There are {0} root nodes on {1}", numberOfRootNodes, ultraTree.ToString());

                // Infragistics doesn't have access to rootNodes at this point, we must get each root node individually via its index in the root Nodes collection.
                for (int index = 0; index < numberOfRootNodes; index++)
                {
                    // get the object at index
                    args = new object[1] { Convert.ToInt32(index) };

                    object rootNodeObj = null;
                    // GetItem is invoked by name with a boxed int index; on success the node
                    // object comes back in rootNodeObj.
                    if (Utilities.InvokeMethod(rootNodesObj, args, "GetItem", out rootNodeObj))
                    {
                        // the root node is an Infragistics.Win.UltraWinTree.UltraTreeNode object, we pass back the uri for this node
                        ulong id = this.Broker.GetObjectId(rootNodeObj);
                        TreeNodeId childId = new TreeNodeId(id);
                        // The slot matches the collection index, so the order of the result
                        // follows the control's order of root nodes.
                        childrenIds[index] = childId;

                        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "UltraTreeTranslator.GetChildren: Found id={0}, for root node={1}", childId.Id, rootNodeObj.ToString());
                    }
                    else
                    {
                        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraTreeTranslator.GetChildren: Failed to call 'GetItem' on root Nodes={0}, for index={1}", rootNodesObj.ToString(), index);
                    }

                }
                return childrenIds;
            }

            // get the child nodes of the specific node
            object ultraTreeNode = this.VerifyUltraTreeNode(nodeId, "GetChildren");

            object childNodesObj;
            // Uses the same counting helper as the root branch: a node exposes Nodes and Count
            // under the same names as the tree.
            int numberOfChildNodes = this.CountNodes(ultraTreeNode, out childNodesObj);

            childrenIds = new TreeNodeId[numberOfChildNodes];

            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "UltraTreeTranslator.GetChildren: There are {0} child nodes on {1}", numberOfChildNodes, ultraTreeNode.ToString());

            // Infragistics doesn't have access to childNodes at this point, we must get each child node individually via its index in the child Nodes collection.
            for (int index = 0; index < numberOfChildNodes; index++)
            {
                // get the object at index
                object[] args = new object[1] {Convert.ToInt32(index)};

                object childNodeObj = null;
                // Works like the root loop: one GetItem call per index, and a failure is traced
                // with the collection and index and then skipped.
                if (Utilities.InvokeMethod(childNodesObj, args, "GetItem", out childNodeObj))
                {
                    // the child node is an Infragistics.Win.UltraWinTree.UltraTreeNode object, we pass back the uri for this node
                    ulong id = this.Broker.GetObjectId(childNodeObj);
                    TreeNodeId childId = new TreeNodeId(id);
                    childrenIds[index] = childId;

                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "UltraTreeTranslator.GetChildren: Found id={0}, for child node={1}", childId.Id, childNodeObj.ToString());
                }
                else
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraTreeTranslator.GetChildren: Failed to call 'GetItem' on child Nodes={0}, for index={1}", childNodesObj.ToString(), index);
                }
            }
            return childrenIds;
        }
        #endregion

        #region Virtual.VirtualTreeView members

        /// <summary>
        /// Subscriptions to these events are accepted but never stored, because add and remove do
        /// nothing. Notifications reach the client through ThrowEvent in the handlers below
        /// instead.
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

        #region InfragisticsTranslatorBase Overrides

        /// <summary>
        /// When the tree's handle is destroyed, every node reachable from the root Nodes collection
        /// is released from the broker, depth first, before the base handling runs. Any exception,
        /// including one from the base call, is traced and swallowed, so teardown of the control is
        /// never interrupted from here.
        /// </summary>
        public override void OnHandleDestroyed(object sender, EventArgs e)
        {
            try
            {
                object ultraTree = sender;

                // sender is treated as the tree itself, whose Nodes collection lists the root
                // nodes.
                int numberOfRootNodes = this.CountNodes(ultraTree, out object rootNodesObj);

                for (int index = 0; index < numberOfRootNodes; index++)
                {
                    object[] args = new object[1] { Convert.ToInt32(index) };

                    object rootNodeObj = null;
                    if (Utilities.InvokeMethod(rootNodesObj, args, "GetItem", out rootNodeObj))
                    {
                        this.HandleDestroyedChildNodes(rootNodeObj);
                    }
                }

                // Runs only after every node reachable from the roots has been released.
                base.OnHandleDestroyed(sender, e);
            }
            catch (Exception ex)
            {
                ScoutInterop.TraceException(TraceSource.Framework, ex);
            }
        }

        /// <summary>
        /// Post-order walk: children are released before their parent. For example, for node A with
        /// child B, B is dereferenced and removed before A. The recursion depth equals the depth of
        /// the tree, and a GetItem failure skips that child and its whole subtree without a trace.
        /// </summary>
        private void HandleDestroyedChildNodes(object parentNode)
        {
            int numberOfChildNodes = this.CountNodes(parentNode, out object childNodesObj);

            for (int index = 0; index < numberOfChildNodes; index++)
            {
                // get the object at index
                object[] args = new object[1] { Convert.ToInt32(index) };

                object childNodeObj = null;
                if (Utilities.InvokeMethod(childNodesObj, args, "GetItem", out childNodeObj))
                {
                    this.HandleDestroyedChildNodes(childNodeObj);
                }
            }

            // recursion above first, we want to make sure to light clean all child items as well
            this.Broker.DereferenceControlObjects(parentNode);
            // Both broker calls receive the node object itself, not its id.
            this.Broker.RemoveObject(parentNode);
        }

        #endregion

        #region Event Subscriptions

        /// <summary>
        /// The base subscription always runs first, even for objects that are not trees; only
        /// UltraTree instances then have the four events hooked. UnSubscribeToEvents mirrors this
        /// order, so each Add has a matching Remove.
        /// </summary>
        public override void SubscribeToEvents(object o)
        {
            base.SubscribeToEvents(o);

            if (o == null || !Utilities.IsSubclassOf(o.GetType(), ULTRA_TREE_TYPE))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "UltraTreeTranslator.SubscribeToEvents: Cannot add events for {0}", o == null ? "<null>" : o.ToString());
                return;
            }

            // The tree type must declare all four events by these names, because the helpers use
            // the EventInfo from GetEvent without a null check.
            this.AddAfterSelect(o);
            this.AddAfterActivate(o);
            this.AddAfterDataNodesCollectionPopulated(o);
            this.AddInitializeDataNode(o);
        }

        /// <summary>
        /// Must be called with the same object that was subscribed, because the removal delegates
        /// are rebuilt against that object's event types.
        /// </summary>
        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);

            if (o == null || !Utilities.IsSubclassOf(o.GetType(), ULTRA_TREE_TYPE))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "UltraTreeTranslator.UnSubscribeToEvents: Cannot remove events for {0}", o == null ? "<null>" : o.ToString());
                return;
            }

            this.RemoveAfterSelect(o);
            this.RemoveAfterActivate(o);
            this.RemoveAfterDataNodesCollectionPopulated(o);
            this.RemoveInitializeDataNode(o);
        }

        /// <summary>
        /// The handler has an (object, object) shape so that it can be bound to whatever delegate
        /// type the event declares. Delegate.CreateDelegate builds that type over the same target
        /// and method, which works because the event's sender and args types are reference types
        /// assignable to object.
        /// </summary>
        private void AddAfterSelect(object obj)
        {
            System.Reflection.EventInfo eventInfo = obj.GetType().GetEvent("AfterSelect");
            Action<object,object> action	        = new Action<object,object>(this.OnAfterSelect);
            Delegate handler                      = Delegate.CreateDelegate(eventInfo.EventHandlerType, action.Target, action.Method);
            
            eventInfo.AddEventHandler(obj, handler);
        }

        /// <summary>
        /// Builds a fresh delegate instead of keeping the one that was added. Removal still
        /// matches, because delegates of the same type over the same target and method compare
        /// equal.
        /// </summary>
        private void RemoveAfterSelect(object obj)
        {
            System.Reflection.EventInfo eventInfo = obj.GetType().GetEvent("AfterSelect");
            Action<object,object> action = new Action<object,object>(this.OnAfterSelect);
            Delegate handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, action.Target, action.Method);

            eventInfo.RemoveEventHandler(obj, handler);
        }

        /// <summary>
        /// Same binding pattern as AddAfterSelect, routing AfterActivate to OnAfterActivate.
        /// </summary>
        private void AddAfterActivate(object obj)
        {
            System.Reflection.EventInfo eventInfo = obj.GetType().GetEvent("AfterActivate");
            Action<object,object> action = new Action<object,object>(this.OnAfterActivate);
            Delegate handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, action.Target, action.Method);
            
            eventInfo.AddEventHandler(obj, handler);
        }

        private void RemoveAfterActivate(object obj)
        {
            System.Reflection.EventInfo eventInfo = obj.GetType().GetEvent("AfterActivate");
            Action<object,object> action = new Action<object,object>(this.OnAfterActivate);
            Delegate handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, action.Target, action.Method);
            
            eventInfo.RemoveEventHandler(obj, handler);
        }

        /// <summary>
        /// Same binding pattern, routing AfterDataNodesCollectionPopulated to a handler that only
        /// traces.
        /// </summary>
        private void AddAfterDataNodesCollectionPopulated(object obj)
        {
            System.Reflection.EventInfo eventInfo = obj.GetType().GetEvent("AfterDataNodesCollectionPopulated");
            Action<object,object> action = new Action<object,object>(this.OnAfterDataNodesCollectionPopulated);
            Delegate handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, action.Target, action.Method);
            
            eventInfo.AddEventHandler(obj, handler);
        }

        private void RemoveAfterDataNodesCollectionPopulated(object obj)
        {
            System.Reflection.EventInfo eventInfo = obj.GetType().GetEvent("AfterDataNodesCollectionPopulated");
            Action<object,object> action = new Action<object,object>(this.OnAfterDataNodesCollectionPopulated);
            Delegate handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, action.Target, action.Method);
            
            eventInfo.RemoveEventHandler(obj, handler);
        }

        /// <summary>
        /// Same binding pattern, routing InitializeDataNode to a handler that only traces.
        /// </summary>
        private void AddInitializeDataNode(object obj)
        {
            System.Reflection.EventInfo eventInfo = obj.GetType().GetEvent("InitializeDataNode");
            Action<object,object> action = new Action<object,object>(this.OnInitializeDataNode);
            Delegate handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, action.Target, action.Method);
            
            eventInfo.AddEventHandler(obj, handler);
        }

        private void RemoveInitializeDataNode(object obj)
        {
            System.Reflection.EventInfo eventInfo = obj.GetType().GetEvent("InitializeDataNode");
            Action<object,object> action = new Action<object,object>(this.OnInitializeDataNode);
            Delegate handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, action.Target, action.Method);
            
            eventInfo.RemoveEventHandler(obj, handler);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Forwards a selection change to the broker as a NodeSelected event carrying the last
        /// entry of the args' NewSelections collection. Every property and method is reached by
        /// name, and every failure is traced and the event dropped, so no exception leaves this
        /// handler into the control's event raise.
        /// </summary>
        private void OnAfterSelect(object sender, object args)
        {
            try
            {
                if (sender == null || !Utilities.IsSubclassOf(sender.GetType(), ULTRA_TREE_TYPE))
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "UltraTreeTranslator.OnAfterSelect: {0} is not an UltraTree", sender == null ? "<null>" : sender.ToString());
                    return;
                }

                // The args type is not known at compile time, so NewSelections is looked up on its
                // runtime type.
                Type argsType = args.GetType();
                
                // we want the last object selected, so we get the last of the "NewSelections"
                System.Reflection.PropertyInfo prop = argsType.GetProperty("NewSelections");
                if (prop == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraTreeTranslator.OnAfterSelect: 'NewSelections' property was not found");
                    return;
                }

                object newSelections = prop.GetValue(args, null);
                if (newSelections == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraTreeTranslator.OnAfterSelect: 'NewSelections' value was null");
                    return;
                }

                int newSelectionsCount = 0;
                object count = null;
                // A successful Count of 0 or less means nothing new was selected, so no event is
                // raised.
                if (Utilities.GetProperty(newSelections, null, "Count", out count))
                {
                    newSelectionsCount = Convert.ToInt32(count);
                    if (newSelectionsCount <= 0)
                    {
                        return;
                    }
                }
                else
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraTreeTranslator.OnAfterSelect: Failed to get 'Count' of 'SelectedNodes' {0}", newSelections.ToString());
                }

                // Reached only when the Count read failed and left the count at 0. The count is
                // then forced to 1, so GetItem is still tried at index 0.
                if (newSelectionsCount < 1)
                {
                    newSelectionsCount = 1;
                }

                // for multi-select, the last item selected is the last item added to the new selection node collection
                object[] args1 = new object[1] { newSelectionsCount - 1 };
                object uniqueNode = null;
                // Reads index Count - 1; for example, Count 3 reads item 2, the most recent
                // addition. A null item raises nothing and logs nothing.
                if (Utilities.InvokeMethod(newSelections, args1, "GetItem", out uniqueNode))
                {
                    if (uniqueNode != null)
                    {
                        // The tree's id becomes the event's source handle, and the node's id is
                        // the payload that the client can pass back to the other methods.
                        ulong treeHandle = this.Broker.GetIdFromObject(sender);
                        ulong selectedNodeId = this.Broker.GetObjectId(uniqueNode);
                        this.ThrowEvent(treeHandle, "NodeSelected", new TreeNodeId(selectedNodeId));
                    }
                }
                else
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraTreeTranslator.OnAfterSelect: Failed to call 'GetItem' on 'NodesCollection' {0} at index {1}", newSelections.ToString(), newSelectionsCount - 1);
                }
            }
            catch (Exception ex)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "UltraTreeTranslator.OnAfterSelect: sender={0}, args={1}", sender != null ? sender.ToString() : "<null>", args != null ? args.ToString() : "<null>");
                ScoutInterop.TraceException(TraceSource.Framework, ex);
            }

        }

        /// <summary>
        /// Forwards activation to the broker as NodeClicked, using the node from the args' TreeNode
        /// property. A missing property or null node is traced and no event is raised.
        /// </summary>
        private void OnAfterActivate(object sender, object args)
        {
            try
            {
                if (sender == null || !Utilities.IsSubclassOf(sender.GetType(), ULTRA_TREE_TYPE))
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "UltraTreeTranslator.OnAfterActivate: {0} is not an UltraTree", sender == null ? "<null>" : sender.ToString());
                    return;
                }

                Type argsType = args.GetType();

                System.Reflection.PropertyInfo prop = argsType.GetProperty("TreeNode");
                if (prop == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraTreeTranslator.OnAfterActivate: 'TreeNode' property was not found");
                    return;
                }

                object treeNode = prop.GetValue(args, null);
                if (treeNode == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraTreeTranslator.OnAfterActivate: 'TreeNode' value was null");
                    return;
                }

                // Uses the same id pairing as OnAfterSelect: the tree id addresses the event and
                // the node id is carried in a TreeNodeId.
                ulong treeHandle = this.Broker.GetIdFromObject(sender);
                ulong selectedNodeId = this.Broker.GetObjectId(treeNode);
                this.ThrowEvent(treeHandle, "NodeClicked", new TreeNodeId(selectedNodeId));
            }
            catch (Exception ex)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "UltraTreeTranslator.OnAfterActivate: sender={0}, args={1}", sender != null ? sender.ToString() : "<null>", args != null ? args.ToString() : "<null>");
                ScoutInterop.TraceException(TraceSource.Framework, ex);
            }
        }

        /// <summary>
        /// Diagnostic only: reads the sender tree's Nodes collection and logs its Count. Nothing is
        /// forwarded to the broker.
        /// </summary>
        private void OnAfterDataNodesCollectionPopulated(object sender, object args)
        {
            try
            {
                if (sender == null || !Utilities.IsSubclassOf(sender.GetType(), ULTRA_TREE_TYPE))
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "UltraTreeTranslator.OnAfterDataNodesCollectionPopulated: {0} is not an UltraTree", sender == null ? "<null>" : sender.ToString());
                    return;
                }

                Type argsType = sender.GetType();

                System.Reflection.PropertyInfo prop = argsType.GetProperty("Nodes");
                if (prop == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraTreeTranslator.OnAfterDataNodesCollectionPopulated: 'Nodes' property was not found");
                    return;
                }

                object nodes = prop.GetValue(sender, null);
                if (nodes == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraTreeTranslator.OnAfterDataNodesCollectionPopulated: 'Nodes' value was null");
                    return;
                }

                // get the count
                object count = null;
                if (Utilities.GetProperty(nodes, null, "Count", out count))
                {
                    int numberOfNodes = Convert.ToInt32(count);
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "UltraTreeTranslator.OnAfterDataNodesCollectionPopulated: Tree was populated with a collection {0} of {1} Nodes", nodes.ToString(), numberOfNodes);
                }
                else
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraTreeTranslator.OnAfterDataNodesCollectionPopulated: Failed to get 'Count' of Nodes {0}", nodes.ToString());
                }
            }
            catch (Exception ex)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "UltraTreeTranslator.OnAfterDataNodesCollectionPopulated: sender={0}, args={1}", sender != null ? sender.ToString() : "<null>", args != null ? args.ToString() : "<null>");
                ScoutInterop.TraceException(TraceSource.Framework, ex);
            }
        }

        /// <summary>
        /// Diagnostic only: logs the initialized Node's broker id and the Reinitialize flag from
        /// the args. The two reads are independent, so a missing Node property still lets
        /// Reinitialize be logged.
        /// </summary>
        private void OnInitializeDataNode(object sender, object args)
        {
            try
            {
                if (sender == null || !Utilities.IsSubclassOf(sender.GetType(), ULTRA_TREE_TYPE))
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "UltraTreeTranslator.OnInitializeDataNode: {0} is not an UltraTree", sender == null ? "<null>" : sender.ToString());
                    return;
                }

                Type argsType = args.GetType();

                // get the current Node
                System.Reflection.PropertyInfo prop = argsType.GetProperty("Node");
                if (prop == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraTreeTranslator.OnInitializeDataNode: 'Node' property was not found");
                }
                else
                {
                    object currentNode = prop.GetValue(args, null);
                    if (currentNode == null)
                    {
                        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraTreeTranslator.OnInitializeDataNode: 'Node' value was null");
                    }
                    else
                    {
                        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "UltraTreeTranslator.OnInitializeDataNode: A Node with Id {0} was added or refreshed", this.Broker.GetIdFromObject(currentNode));
                    }
                }

                // get if this is a reinitialized node
                System.Reflection.PropertyInfo prop2 = argsType.GetProperty("Reinitialize");
                if (prop2 == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraTreeTranslator.OnInitializeDataNode: 'Reinitialize' property was not found");
                }
                else
                {
                    // Convert.ToBoolean turns the boxed flag into a bool for the verbose trace.
                    object reinitialize = prop2.GetValue(args, null);
                    if (reinitialize == null)
                    {
                        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraTreeTranslator.OnInitializeDataNode: 'Reinitialize' value was null");
                    }
                    else
                    {
                        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "UltraTreeTranslator.OnInitializeDataNode: The Reinitialize value was {0}", Convert.ToBoolean(reinitialize));
                    }
                }
            }
            catch (Exception ex)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "UltraTreeTranslator.OnInitializeDataNode: sender={0}, args={1}", sender != null ? sender.ToString() : "<null>", args != null ? args.ToString() : "<null>");
                ScoutInterop.TraceException(TraceSource.Framework, ex);
            }
        }

        #endregion

        #region UltraTree methods

        /// <summary>
        /// Resolves a client id to the live object through the broker. An id the broker cannot map
        /// is traced and throws ArgumentNullException naming "o", so every public operation that
        /// starts here fails before acting on anything.
        /// </summary>
        private object VerifyUltraTree(ObjectUri o, string methodName)
        {
            object ultraTree = this.Broker.GetObjectFromId(o.Id);
            if (ultraTree == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE, methodName, ULTRA_TREE);
                throw new ArgumentNullException("o");
            }
            return ultraTree;
        }

        /// <summary>
        /// Same contract for node ids: an id that does not resolve is traced and throws
        /// ArgumentNullException naming "nodeId".
        /// </summary>
        private object VerifyUltraTreeNode(TreeNodeId nodeId, string methodName)
        {
            object ultraTreeNode = this.Broker.GetObjectFromId(nodeId.Id);
            if (ultraTreeNode == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE, methodName, ULTRA_TREE_NODE);
                throw new ArgumentNullException("nodeId");
            }
            return ultraTreeNode;
        }

        /// <summary>
        /// Shared by GetChildren and the teardown walk. It returns the Nodes collection through
        /// nodesObj together with its Count. Any failure returns 0, so callers loop zero times and
        /// never touch nodesObj.
        /// </summary>
        private int CountNodes(object nodesOwner, out object nodesObj)
        {
            // get the Nodes
            if (Utilities.GetProperty(nodesOwner, null, "Nodes", out nodesObj))
            {
                // get the number of the Nodes
                object countObj = null;
                if (Utilities.GetProperty(nodesObj, null, "Count", out countObj))
                {
                    return Convert.ToInt32(countObj);
                }

                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraTreeTranslator.CountNodes: Failed to get 'Count' for 'Nodes' {0}, on owner {1}", nodesObj.ToString(), nodesOwner.ToString());
            }
            else
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraTreeTranslator.CountNodes: Failed to get 'Nodes' for owner {0}", nodesOwner.ToString());
            }
            
            return 0;
        }

        /// <summary>
        /// Same shape as CountNodes, but over SelectedNodes; PerformClick passes the returned
        /// collection to AddRange.
        /// </summary>
        private int CountSelectedNodes(object nodesOwner, out object nodesObj)
        {
            // get the Nodes
            if (Utilities.GetProperty(nodesOwner, null, "SelectedNodes", out nodesObj))
            {
                // get the number of the Nodes
                object countObj = null;
                if (Utilities.GetProperty(nodesObj, null, "Count", out countObj))
                {
                    return Convert.ToInt32(countObj);
                }

                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraTreeTranslator.CountSelectedNodes: Failed to get 'Count' for 'Nodes' {0}, on owner {1}", nodesObj.ToString(), nodesOwner.ToString());
            }
            else
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraTreeTranslator.CountSelectedNodes: Failed to get 'Nodes' for owner {0}", nodesOwner.ToString());
            }

            return 0;
        }

        /// <summary>
        /// Focuses the top-level control first and then calls Select on the tree itself, so the
        /// tree ends up as the chosen control inside a focused form. A failure at either step is
        /// traced and the other step still runs.
        /// </summary>
        private void ActivateUltraTree(object ultraTree)
        {
            // get the top level form
            object topLevelControl;
            if (Utilities.GetProperty(ultraTree, null, "TopLevelControl", out topLevelControl))
            {
                // move focus the parent form.
                object returnObj = 0;
                if (!Utilities.InvokeMethod(topLevelControl, null, "Focus", out returnObj))
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraTreeTranslator.ActivateUltraTree: Failed to call 'Focus' on topLevelControl {0} for ultraTree {1}", topLevelControl.ToString(), ultraTree.ToString());
                }
            }
            else
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraTreeTranslator.ActivateUltraTree: Failed to get 'TopLevelControl' for ultraTree {0}", ultraTree.ToString());
            }

            // activate the UltraTree
            object returnObj1;
            if (!Utilities.InvokeMethod(ultraTree, null, "Select", out returnObj1))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraTreeTranslator.ActivateUltraTree: Failed to call 'Select' on ultraTree {0}", ultraTree.ToString());
            }
        }

        // Unfortunately, UltraTreeNode doesn't expose an event to manually raise the click event.  
        // We need to manually produce a mouse click args and raise the UltraTree.OnClick event. 
        private void RaiseUltraTreeClickEvent(object ultraTree, object ultraTreeNode, MouseButtons mouseButtons, int clickCount)
        {
            // A null tree or node returns without a trace. The tree must be a Windows Forms
            // Control so that the click can be built from Windows Forms mouse args; otherwise only
            // a warning is traced.
            if (ultraTree == null || ultraTreeNode == null)
            {
                return;
            }

            Control ultraTreeControl = ultraTree as Control;
            if (ultraTreeControl == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraTreeTranslator.RaiseUltraTreeClickEvent: Failed to cast ultraTree as Control {0}", ultraTree.ToString());
                return;
            }

            // Coordinates come from the center of the node's UI element, or (0, 0) when they
            // cannot be read.
            System.Drawing.Point nodeCenterPoint = GetUltraTreeNodeCenterPoint(ultraTreeNode);

            // Delta 0 means no wheel movement; both callers pass a click count of 1.
            MouseEventArgs mouseEventArgs = new MouseEventArgs(mouseButtons, clickCount, nodeCenterPoint.X, nodeCenterPoint.Y, 0);
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "UltraTreeTranslator.RaiseUltraTreeClickEvent: Invoking OnClick for ultraTree {0} with mouseEventArgs {1}", ultraTree.ToString(), LogMouseArgs(mouseEventArgs));

            object returnObj;
            // OnClick is not public, hence the NonPublic | Instance binding flags. The result of
            // the invoke is not checked, so the verbose line above is the only trace of the
            // attempt.
            Utilities.InvokeMethod(ultraTree, new object[1] { mouseEventArgs }, "OnClick", out returnObj, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        }

        /// <summary>
        /// Formats the mouse args for tracing, e.g. "x:40, y:12, button:Left, count:1". Any
        /// exception yields an empty string, so logging cannot break the click.
        /// </summary>
        private string LogMouseArgs(MouseEventArgs mouseEventArgs)
        {
            try
            {
                int x = mouseEventArgs.X;
                int y = mouseEventArgs.Y;
                string button = mouseEventArgs.Button.ToString();
                int clicks = mouseEventArgs.Clicks;

                return string.Format("x:{0}, y:{1}, button:{2}, count:{3}", x, y, button, clicks);
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Reads UIElement.Rect and returns its center in the rect's coordinate space, using
        /// integer division. For example, a rect at (10, 20) sized 101x15 gives (60, 27). A missing
        /// UIElement, a missing Rect or a null Rect falls back to (0, 0).
        /// </summary>
        private System.Drawing.Point GetUltraTreeNodeCenterPoint(object ultraTreeNode)
        {
            // get the UIElement
            object uiElement;
            if (Utilities.GetProperty(ultraTreeNode, null, "UIElement", out uiElement))
            {
                // get the rect
                object rect = null;
                if (uiElement != null && Utilities.GetProperty(uiElement, null, "Rect", out rect))
                {
                    if (rect != null)
                    {
                        // Unboxing cast: Rect must hold a boxed System.Drawing.Rectangle, or an
                        // InvalidCastException propagates to the caller.
                        System.Drawing.Rectangle rectangle = (System.Drawing.Rectangle)rect;
                        return new System.Drawing.Point(rectangle.Location.X + (rectangle.Size.Width / 2), rectangle.Location.Y + (rectangle.Size.Height / 2));
                    }

                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraTreeTranslator.GetUltraTreeNodeCenterPoint: 'Rect' object is null for UIElement {0}", uiElement.ToString());
                }
                else
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraTreeTranslator.GetUltraTreeNodeCenterPoint: Failed to get 'Rect' for UIElement {0}", uiElement != null ? uiElement.ToString() : "null");
                }
            }
            else
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraTreeTranslator.GetUltraTreeNodeCenterPoint: Failed to get 'UIElement' for ultraTreeNode {0}", ultraTreeNode.ToString());
            }

            // if we don't know what the node coordinates are, just use 0,0
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "UltraTreeTranslator.GetUltraTreeNodeCenterPoint: Unable to get node center point, using x=0,y=0");
            return new System.Drawing.Point(0, 0);
        }

        #endregion

		#region IVirtualTreeView Members


        /// <summary>
        /// Always throws NotSupportedException here; it is virtual, so a subclass may supply an
        /// implementation.
        /// </summary>
        public virtual void ExpandSync(ref ObjectUri o, ref TreeNodeId nodeId, string str)
        {
            throw new NotSupportedException();
        }

        #endregion

	}
}
