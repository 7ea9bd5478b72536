/*
 * Presents an Infragistics XamDataTree as the generic WPF tree view by reading and writing its
 * properties by name through reflection helpers. The tree and its nodes are passed around as
 * broker-assigned ids: ObjectUri holds the tree's id and TreeNodeId holds a node's id. Id 0 asks
 * GetChildren for the root nodes, and GetSelectedNode returns 0 when it finds no node. Expand,
 * Collapse and Select each call EnsureVisible before setting a boolean on the node, and
 * PerformDoubleClick chains PerformClick with a toggle based on IsNodeExpanded. Most failures are
 * traced as warnings and give empty or default results, but the verifier helpers throw
 * ArgumentNullException when an id resolves to no object.
 */
using System;
using System.Reflection;
using System.Windows.Controls;

using Translators.DotNet.Common;

using RaltaRix.Virtual.Interfaces;
using RaltaRix.Adapters.DotNet.Interfaces;
using RaltaRix.Adapters.DotNet;
using RaltaRix.Translators.DotNet.Virtual;

using Torrovio.Remoting;
using Torrovio.Interop;

namespace RaltaRix.Translators.DotNet.WPF.Infragistics
{
    using TraceLevel = Torrovio.Interop.TraceLevel;
    using Utilities = global::Translators.DotNet.Common.Utilities;
    public class XamDataTreeTranslator : WPFTreeViewTranslator, IWPFTreeView
    {
        /// <summary>
        /// Supports compares the runtime type's full name with this string, so the Infragistics
        /// assembly is never referenced directly. A derived type has a different full name and is
        /// not matched.
        /// </summary>
        readonly string mXamDataTreeTypeName = "Infragistics.Controls.Menus.XamDataTree";

        public XamDataTreeTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService) : base(virtualBroker, invokeManagementService)
        { }


        #region CVirtualTranslator Overrides

        public override bool Supports(object o)
        {
            if (o == null) return false;
            if (o.GetType().ToString() == mXamDataTreeTypeName) return true;
            return false;
        }

        public override string VirtualInterfaceTypeName(object o)
        {
            // Returns the assembly-qualified interface name only for supported objects; an empty
            // string tells the caller the object is not handled here. TargetTypeName below follows
            // the same rule.
            if (Supports(o)) return "RaltaRix.Adapters.DotNet.Interfaces.IWPFTreeView, RaltaRix.Adapters.DotNet.Interfaces";
            return String.Empty;
        }

        public override string TargetTypeName(object o)
        {
            if (Supports(o)) return "RaltaRix.Adapters.DotNet.WPF.TreeView, RaltaRix.Adapters.DotNet";
            return String.Empty;
        }

        #endregion // CVirtualTranslator Overrides


        #region IWPFTreeView Members

        /// <summary>
        /// An id the broker cannot resolve makes this a silent no-op with no trace. A resolved id
        /// also passes EnsureVisible's verifier, because it looks up the same id.
        /// </summary>
        public override void Collapse(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            object node = this.Broker.GetObjectFromId(nodeId.Id);
            if (node != null)
            {
                EnsureVisible(ref o, ref nodeId);
                // SetProperty reports success as a bool, so the warning is traced only when the
                // write fails.
                if (Utilities.SetProperty(node, false, null, "IsExpanded")) return;
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "XamDataTreeTranslator.Collapse: Failed to set 'IsExpanded' for 'XamDataTree' node {0}", node.ToString());
            }
        }

        /// <summary>
        /// Visibility is forced on the node's NodeLayout object, not on the node itself. An unknown
        /// id throws from the verifier, and an unreadable NodeLayout returns without any trace.
        /// </summary>
        public override void EnsureVisible(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            object node = VerifyXamDataTree(nodeId, "EnsureVisible");
            if (Utilities.GetProperty(node, null, "NodeLayout", out object nl))
            {
                if (Utilities.SetProperty(nl, System.Windows.Visibility.Visible, null, "Visibility")) return;
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "XamDataTreeTranslator.EnsureVisible: Failed to set 'Visibility' for 'XamDataTree' node {0}", nl.ToString());
            }
        }

        public void Expand(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            object node = this.Broker.GetObjectFromId(nodeId.Id);
            if (node != null)
            {
                EnsureVisible(ref o, ref nodeId);
                if (Utilities.SetProperty(node, true, null, "IsExpanded")) return;
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "XamDataTreeTranslator.Expand: Failed to set 'IsExpanded' for 'XamDataTree' node {0}", node.ToString());
            }
        }

        public TreeNodeId[] GetChildren(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            TreeNodeId[] tnidArray;
            object obj;
            int howmany;
            // Id 0 cannot name a node, so it selects the tree's own Nodes collection through the
            // ObjectUri instead.
            if (nodeId.Id == 0)
            {
                // Get children from XamTree
                obj = VerifyXamDataTree(o, "GetChildren");
                // CountNodes returns 0 when Nodes or Count cannot be read, which gives an empty
                // array and skips the loop.
                howmany = CountNodes(obj, out object nodes);
                tnidArray = new TreeNodeId[howmany];
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "Infragistics.XamDataTreeTranslator.GetChildren: There are {0} root nodes on {1}", howmany, obj.ToString());
                for (int ix = 0; ix < howmany; ix++)
                {
                    // The collection indexer is reached as the "Item" property with the index as
                    // its argument. If that read fails, the slot keeps its default value, so the
                    // array length always equals the count.
                    if (Utilities.GetProperty(nodes, new object[] { ix }, "Item", out object node))
                    {
                        // Convert node object to a TreeNodeId
                        ulong tmpid = this.Broker.GetObjectId(node);
                        TreeNodeId tmpnode = new TreeNodeId(tmpid);
                        tnidArray[ix] = tmpnode;
                        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "XamDataTreeTranslator.GetChildren: Found id={0}, for root node={1}", tmpnode.Id, node.ToString());
                    }
                    else ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "Infragistics.XamDataTreeTranslator.GetChildren: Failed to call 'Node' on root Nodes={0}, for index={1}", nodes.ToString(),ix);
                }
                return tnidArray;
            }

            // Get children from node
            obj = VerifyXamDataTree(nodeId, "GetChildren");
            int count = CountNodes(obj, out object cnodes);
            tnidArray = new TreeNodeId[count];
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "Infragistics.XamDataTreeTranslator.GetChildren: There are {0} child nodes on {1}", count, obj.ToString());
            for (int ix = 0; ix < count; ix++)
            {
                if (Utilities.GetProperty(cnodes, new object[] { ix }, "Item", out object node))
                {
                    // Convert node object to a TreeNodeId
                    ulong tmpid = this.Broker.GetObjectId(node);
                    TreeNodeId tmpnode = new TreeNodeId(tmpid);
                    tnidArray[ix] = tmpnode;
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "Infragistics.XamDataTreeTranslator.GetChildren: Found id={0}, for child node={1}", tmpnode.Id, node.ToString());
                }
                else ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "Infragistics.XamDataTreeTranslator.GetChildren: Failed to call 'Node' on child Nodes={0}, for index={1}", cnodes.ToString(), ix);
            }
            return tnidArray;
        }

        /// <summary>
        /// The text is taken from the node's Control.Content, not from the node. A null Control or
        /// Content gives an empty string with an Info trace, while failing to read Control gives an
        /// empty string with a warning.
        /// </summary>
        public string GetNodeText(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            // Get node text from node
            object node = VerifyXamDataTree(nodeId, "GetNodeText");
            // Have to access node Content from Control
            if (Utilities.GetProperty(node, null, "Control", out object ncontrol))
            {
                if (ncontrol != null && Utilities.GetProperty(ncontrol, null, "Content", out object text) && text != null) return Convert.ToString(text);
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "Infragistics.XamDataTreeTranslator.GetNodeText: 'Text' is null");
                return String.Empty;
            }
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "Infragistics.XamDataTreeTranslator.GetNodeText: Failed to read 'Text'");
            return  string.Empty;
        }

        /// <summary>
        /// The tree's ActiveNode is treated as the selected node. A null ActiveNode and a failed
        /// read both return TreeNodeId(0), so callers cannot tell those two cases apart.
        /// </summary>
        public TreeNodeId GetSelectedNode(ref ObjectUri o)
        {
            object node = VerifyXamDataTree(o, "GetSelectedNode");
            if (Utilities.GetProperty(node, null, "ActiveNode", out object snode))
            {
                if (snode != null)
                {
                    // Convert tree object to a TreeNodeId
                    ulong tmpid = this.Broker.GetObjectId(snode);
                    return new TreeNodeId(tmpid);
                }
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "Infragistics.XamDataTreeTranslator.GetSelectedNode: 'SelectedNode' is null");
                return new TreeNodeId(0);
            }

            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "Infragistics.XamDataTreeTranslator.GetSelectedNode: Failed to read 'SelectedNode'");
            return new TreeNodeId(0);
        }

        public bool IsNodeExpanded(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            // Get expanded status from tree node
            object node = this.Broker.GetObjectFromId(nodeId.Id);
            // The && short-circuits, so GetProperty is never called on a null node. An unknown id
            // and an unreadable property both end in the warning and false.
            if ((node != null) && (Utilities.GetProperty(node, null, "IsExpanded", out object isexpanded)))
                return (bool)isexpanded;

            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "Infragistics.XamDataTreeTranslator.IsNodeExpanded: Failed to read 'IsExpanded'");
            return false;
        }

        public bool IsNodeSelected(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            // Get selected status from tree node
            object node = this.Broker.GetObjectFromId(nodeId.Id);
            if ((node != null) && (Utilities.GetProperty(node, null, "IsSelected", out object isselected)))
                return (bool)isselected;

            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "Infragistics.XamDataTreeTranslator.IsNodeSelected: Failed to read 'IsSelected'");
            return false;
        }

        /// <summary>
        /// Selection is applied by setting the node's IsSelected to true after making its layout
        /// visible; this member never writes ActiveNode.
        /// </summary>
        public void Select(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            object node = this.Broker.GetObjectFromId(nodeId.Id);
            if (node != null)
            {
                EnsureVisible(ref o, ref nodeId);
                if (Utilities.SetProperty(node, true, null, "IsSelected")) return;
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "XamDataTreeTranslator.Select: Failed to set 'IsSelected' for 'XamDataTree' node {0}", node.ToString());
            }
        }
        #endregion


        #region Object verifiers

        /// <summary>
        /// Get the object from the uri. If it is not found, log and throw ArgumentNullException
        /// </summary>
        private object VerifyXamDataTree(ObjectUri o, string methodName)
        {
            // The ObjectUri overload throws with parameter name "o", and the TreeNodeId overload
            // throws with "nodeId"; otherwise the two are the same. Both write an Error trace
            // before throwing.
            object objWC = this.Broker.GetObjectFromId(o.Id);
            if (objWC == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "Infragistics.XamDataTreeTranslator.{0}: Failed to get {1}", methodName, "AdvTree");
                throw new ArgumentNullException("o");
            }
            return objWC;
        }

        private object VerifyXamDataTree(TreeNodeId nodeId, string methodName)
        {
            object objWC = this.Broker.GetObjectFromId(nodeId.Id);
            if (objWC == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "Infragistics.XamDataTreeTranslator.{0}: Failed to get {1}", methodName, "AdvTree");
                throw new ArgumentNullException("nodeId");
            }
            return objWC;
        }
        #endregion // Object verifiers

        #region Helpers

        /// <param name="nodesOwner">The tree or node that has the 'Nodes' property</param>
        /// <param name="nodesObj">The 'Nodes' property on nodesOwner</param>
        private int CountNodes(object nodesOwner, out object nodesObj)
        {
            // nodesObj is always assigned through the out argument, so callers get the collection
            // object even when Count fails. Count is converted with Convert.ToInt32.
            if (Utilities.GetProperty(nodesOwner, null, "Nodes", out nodesObj))
            {
                if (Utilities.GetProperty(nodesObj, null, "Count", out object count)) return Convert.ToInt32(count);
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "Infragistics.XamDataTreeTranslator.CountNodes: Failed to get 'Count' for 'Nodes' {0}, on owner {1}", nodesObj.ToString(), nodesOwner.ToString());
            }
            else ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "Infragistics.XamDataTreeTranslator.CountNodes: Failed to get 'Nodes' for owner {0}", nodesOwner.ToString());
            return 0;
        }
        /// <summary>
        /// Both ids pass through the verifiers, which throw on unknown ids, before the tree is
        /// required to be a WPF Control. Failing the Control test traces a warning and sends no
        /// click.
        /// </summary>
        public void PerformClick(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            object obj = VerifyXamDataTree(o, "PerformClick");
            object node = VerifyXamDataTree(nodeId, "PerformClick");

            if (obj == null || node == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "xamDataTreeTranslator.PerformClick: Failed to get DataTree or its child node");
                return;
            }

            if (!(obj is Control objAsControl))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "xamDataTreeTranslator.PerformClick: Failed to cast xamDataTree as Control {0}", obj.ToString());
                return;
            }

            // Prepare event argument
            var args = new System.Windows.Input.MouseEventArgs(System.Windows.Input.Mouse.PrimaryDevice, (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds);

            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "xamDataTree: Invoking OnNodeMouseDown for xamDataTree {0}", obj.ToString());

            // Invoke OnNodeMouseDown method directly with args
            Utilities.InvokeMethod(node, new object[] { args }, "OnNodeMouseDown", out _, BindingFlags.Instance | BindingFlags.NonPublic);
        }
        /// <summary>
        /// A double click is simulated as a click followed by an expansion toggle. For example, a
        /// collapsed node gets PerformClick, IsNodeExpanded returns false, and then Expand sets
        /// IsExpanded to true.
        /// </summary>
        public void PerformDoubleClick(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            object obj = VerifyXamDataTree(o, "PerformDoubleClick");
            object node = VerifyXamDataTree(nodeId, "PerformDoubleClick");
            if (obj == null || node == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "xamDataTreeTranslator.PerformDoubleClick: Failed to get DataTree or its child node");
                return;
            }

            // Perform a single click first
            this.PerformClick(ref o, ref nodeId);

            // Check expand state and perform node action accordingly
            if (IsNodeExpanded(ref o, ref nodeId))
                this.Collapse(ref o, ref nodeId);
            else this.Expand(ref o, ref nodeId);
        }

        #endregion //Helpers
    }
}
