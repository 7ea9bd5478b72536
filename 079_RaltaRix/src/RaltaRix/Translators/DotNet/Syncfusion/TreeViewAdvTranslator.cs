/*
 * Lets the virtual-object layer query and drive a TreeViewAdv tree control. Supports recognises
 * the control by its runtime type name, and the two type-name methods then direct the framework to
 * the virtual tree-view interface and target. Each operation turns ObjectUri and TreeNodeId ids
 * into live objects through Broker, then reads or writes the control and its nodes by property
 * name through the Utilities reflection helpers. GetChildren hands out node ids made by
 * Broker.GetObjectId, and Select, GetNodeText and PerformDoubleClick later resolve those same ids.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Translators.DotNet.WindowsForms;
using Torrovio.Interop;
using Torrovio.Remoting;
using Translators.DotNet.Common;

namespace RaltaRix.Translators.DotNet.Syncfusion
{
    using TraceLevel = Torrovio.Interop.TraceLevel;
    /// <summary>
    /// Operations not overridden here keep the TreeViewTranslator behaviour.
    /// </summary>
    public class TreeViewAdvTranslator : TreeViewTranslator
    {
        public TreeViewAdvTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService) : base(virtualBroker, invokeManagementService)
        {
        }

        #region RegisteredClass overrides

        /// <summary>
        /// The full type name is compared case-insensitively, so only that exact class matches; a
        /// subclass has a different full name and returns false. Null is traced and returns false
        /// instead of throwing.
        /// </summary>
        public override bool Supports(object o)
        {
            if (o == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "TreeViewAdvTranslator.Supports: Object is NULL");
                return false;
            }

            if (o.GetType().ToString().Equals("Syncfusion.Windows.Forms.Tools.TreeViewAdv", StringComparison.OrdinalIgnoreCase))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "TreeViewAdvTranslator.Supports: {0} is a 'TreeViewAdv'", o.GetType().ToString());
                return true;
            }

            return false;
        }

        /// <summary>
        /// Both type-name methods repeat the Supports check and return an empty string for
        /// unsupported objects.
        /// </summary>
        public override string VirtualInterfaceTypeName(object o)
        {
            if (Supports(o))
            {
                return "RaltaRix.Virtual.Interfaces.IVirtualTreeView,RaltaRix.Virtual.Interfaces";
            }
            else
            {
                return string.Empty;
            }
        }

        public override string TargetTypeName(object o)
        {
            if (Supports(o))
            {
                return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualTreeView, RaltaRix.Adapters.Virtual";
            }
            else
            {
                return string.Empty;
            }
        }
        #endregion

        /// <summary>
        /// Select throws ArgumentNullException when either id is unknown, so nothing is scrolled in
        /// that case. If the EnsureVisibleSelectedNode assignment fails, it is only traced and the
        /// method returns normally.
        /// </summary>
        public override void EnsureVisible(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "TreeViewAdvTranslator.EnsureVisible: TreeNodeId {0}", nodeId.Id);
            object treeViewAdv = VerifyTreeViewAdv(o, "EnsureVisible");

            // The node for nodeId is selected first, so the selected node brought into view is
            // the requested one.
            Select(ref o, ref nodeId);
            if (!Utilities.SetProperty(treeViewAdv, true, null, "EnsureVisibleSelectedNode"))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "TreeViewAdvTranslator.EnsureVisible: Failed to set EnsureVisibleSelectedNode");
                return;
            }
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "TreeViewAdvTranslator.EnsureVisible: EnsureVisibleSelectedNode set");
        }

        public override void Focus(ref ObjectUri o)
        {
            Control control = VerifyTreeViewAdv(o, "Focus") as Control;
            control.Focus();
        }

        /// <summary>
        /// Answers true for every node without reading the control.
        /// </summary>
        public override bool IsNodeExpanded(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            return true;
        }

        /// <summary>
        /// An unknown control id throws. An unknown node id, a missing Text property or a throwing
        /// getter all give the empty string instead. A Text that reads as null comes back as null,
        /// because GetProperty reports success for null values.
        /// </summary>
        public override string GetNodeText(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "TreeViewAdvTranslator.GetNodeText: TreeNodeId {0}", nodeId.Id);
            object treeViewAdv = VerifyTreeViewAdv(o, "GetNodeText");

            string text = string.Empty;
            object node = Broker.GetObjectFromId(nodeId.Id);
            if (node == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "TreeViewAdvTranslator.GetNodeText: node null");
                return text;
            }

            if (Utilities.GetProperty(node, null, "Text", out object objText))
            {
                text = (string)objText;
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "TreeViewAdvTranslator.GetNodeText: {0}", text);
                return text;
            }
            else
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "TreeViewAdvTranslator.GetNodeText: Failed to get node text");
                return text;
            }
        }

        /// <summary>
        /// Performs a real mouse double-click over the node rather than calling a control method.
        /// An unknown node id throws ArgumentNullException, while a node whose Bounds cannot be
        /// read returns without clicking.
        /// </summary>
        public override void PerformDoubleClick(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "TreeViewAdvTranslator.PerformDoubleClick: TreeNodeId {0}", nodeId.Id);
            Control treeViewAdvControl = VerifyTreeViewAdv(o, "Expand") as Control;
            // Focus and Select come first, so the tree has focus and the node is already selected
            // when the clicks arrive.
            Focus(ref o);
            Select(ref o, ref nodeId);
            object node = Broker.GetObjectFromId(nodeId.Id);
            if (node == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "TreeViewAdvTranslator.PerformDoubleClick: Node null");
                throw new ArgumentNullException("nodeId");
            }
            if (!Utilities.GetProperty(node, null, "Bounds", out object bounds))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "TreeViewAdvTranslator.PerformDoubleClick: Node Bounds null");
                return;
            }

            Rectangle rc = (Rectangle)bounds;
            // Bounds is added to the screen position of the client origin, plus a fixed inward
            // offset. Example: with the client origin at screen (300, 200) and Bounds at (0, 40),
            // the cursor goes to (325, 250).
            Point p = treeViewAdvControl.PointToScreen(new Point(treeViewAdvControl.ClientRectangle.X, treeViewAdvControl.ClientRectangle.Y));
            Point destination = new Point(p.X + rc.X + 25, p.Y + rc.Y + 10);

            // The pointer has to move before clicking, because ClickLeftMouseButton sends its
            // clicks wherever the system cursor is.
            Cursor.Position = destination;
            Utilities.MouseSimulator.ClickLeftMouseButton(2);  // Toggle
        }

        /// <summary>
        /// Selects by assigning the node object to the control's SelectedNode. An unknown node id
        /// throws. A failed assignment is only traced, so a caller such as EnsureVisible carries on
        /// with the earlier selection.
        /// </summary>
        public override void Select(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "TreeViewAdvTranslator.Select: TreeNodeId {0}", nodeId.Id);
            object treeViewAdv = VerifyTreeViewAdv(o, "Select");
            object node = Broker.GetObjectFromId(nodeId.Id);
            if (node == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "TreeViewAdvTranslator.Select: node null");
                throw new ArgumentNullException("nodeId");
            }

            if (!Utilities.SetProperty(treeViewAdv, node, null, "SelectedNode"))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "TreeViewAdvTranslator.Select: Failed to set selected item");
                return;
            }
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "TreeViewAdvTranslator.Select: Node selected");
        }

        #region TreeView Object methods
        public override TreeNodeId[] GetChildren(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            object treeViewAdv = VerifyTreeViewAdv(o, "GetChildren");

            // Id 0 requests the top-level nodes from the control's own Nodes collection. Any other
            // id is resolved to a node, and that node's direct children are listed.
            if (nodeId.Id == 0)
            {// Root
                return GetRootNodes(treeViewAdv);
            }
            return GetChildNodes(treeViewAdv, nodeId);
        }
        #endregion

        #region Utilities
        /// <summary>
        /// Builds one TreeNodeId per entry of the control's Nodes collection, in collection order.
        /// An empty collection gives an empty array, and a missing Nodes property gives null rather
        /// than an exception.
        /// </summary>
        private TreeNodeId[] GetRootNodes(object treeViewAdv)
        {
            TreeNodeId[] rootNodeIds;

            if (!Utilities.GetProperty(treeViewAdv, null, "Nodes", out object objTreeNodeCollection))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "TreeViewAdvTranslator.GetRootNodes: Failed to get property Nodes");
                return null;
            }

            IList lstTreeNodeCollection = objTreeNodeCollection as IList;
            rootNodeIds = new TreeNodeId[lstTreeNodeCollection.Count];

            for (int i = 0; i < lstTreeNodeCollection.Count; i++)
            {
                ulong nodeId = Broker.GetObjectId(lstTreeNodeCollection[i]);
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "TreeViewAdvTranslator.GetRootNodes: TreeNodeId {0}", nodeId);

                TreeNodeId newNodeId = new TreeNodeId(nodeId);
                rootNodeIds[i] = newNodeId;
            }

            return rootNodeIds;
        }

        /// <summary>
        /// Same conversion as GetRootNodes, but it starts from a node resolved by id. An unknown id
        /// throws, while a node without a Nodes property gives null. Deeper levels come from
        /// calling GetChildren again with a returned id.
        /// </summary>
        private TreeNodeId[] GetChildNodes(object treeViewAdv, TreeNodeId nodeId)
        {
            object node = Broker.GetObjectFromId(nodeId.Id);
            if (node == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "TreeViewAdvTranslator.GetChildNodes: node null");
                throw new ArgumentNullException("nodeId");
            }

            TreeNodeId[] childNodeIds;

            if (!Utilities.GetProperty(node, null, "Nodes", out object objTreeNodeCollection))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "TreeViewAdvTranslator.GetChildNodes: Failed to get property Nodes");
                return null;
            }
            IList lstTreeNodeCollection = objTreeNodeCollection as IList;

            childNodeIds = new TreeNodeId[lstTreeNodeCollection.Count];

            for (int i = 0; i < lstTreeNodeCollection.Count; i++)
            {
                ulong objectId = Broker.GetObjectId(lstTreeNodeCollection[i]);
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "TreeViewAdvTranslator.GetChildNodes: TreeNodeId {0}", objectId);

                TreeNodeId newNodeId = new TreeNodeId(objectId);
                childNodeIds[i] = newNodeId;
            }

            return childNodeIds;
        }

        /// <summary>
        /// Shared first step of the operations: resolves the control id and throws
        /// ArgumentNullException for o when it is unknown. It checks only that an object exists,
        /// not that it passes Supports; methodName only labels the trace.
        /// </summary>
        private object VerifyTreeViewAdv(ObjectUri o, string methodName)
        {
            object treeViewAdv = Broker.GetObjectFromId(o.Id);
            if (treeViewAdv == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "TreeViewAdv.{0}: Failed to get 'TreeViewAdv' for Object ID: {1}", methodName, o.Id);
                throw new ArgumentNullException("o");
            }

            return treeViewAdv;
        }
        #endregion
    }
}
