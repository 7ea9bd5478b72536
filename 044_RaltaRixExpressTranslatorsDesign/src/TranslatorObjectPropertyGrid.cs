using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Torrovio.Remoting.ExpressTranslators;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.ComponentModel;
using RaltaRix.CrossPlatform.Prototypes;
using RaltaRix.TypeManagement;

namespace RaltaRix.ExpressTranslators.Design
{
    /// <summary>
    /// Shows an object of a virtual control as a tree of TranslatorObjectNode: a node expands into its
    /// properties, read from the control by the node's remote handle; a node that can be modified is
    /// edited in place (F2 or a second click) and its new text written back through the node.
    /// </summary>
    public class TranslatorObjectPropertyGrid : UserControl
    {
        private readonly TreeView tvNodes = new TreeView { Dock = DockStyle.Fill, HideSelection = false, LabelEdit = true };
        private readonly TextBox txtDetails = new TextBox { Dock = DockStyle.Bottom, Height = 40, Multiline = true, ReadOnly = true };
        private readonly Dictionary<string, TypePrototypeSlim> mTypePrototypes = new Dictionary<string, TypePrototypeSlim>();
        private Func<string, bool, bool, bool, TypePrototypeSlim> mGetMembers;
        private bool mShowDetails = true;

        public event EventHandler<TranslatorObjectNodeEventArgs> SelectedNodeChanged;

        public TranslatorObjectPropertyGrid()
        {
            Controls.Add(tvNodes);
            Controls.Add(txtDetails);

            tvNodes.BeforeExpand += tvNodes_BeforeExpand;
            tvNodes.AfterSelect += tvNodes_AfterSelect;
            tvNodes.BeforeLabelEdit += tvNodes_BeforeLabelEdit;
            tvNodes.AfterLabelEdit += tvNodes_AfterLabelEdit;
        }

        /// <summary>
        /// Shows the type and value of the selected node below the tree.
        /// </summary>
        public bool ShowDetails
        {
            get { return mShowDetails; }
            set
            {
                mShowDetails = value;
                txtDetails.Visible = value;
            }
        }

        public TranslatorObjectNode SelectedNode
        {
            get { return tvNodes.SelectedNode?.Tag as TranslatorObjectNode; }
        }

        public void SetObject(string name, VirtualControl virtualControl)
        {
            SetObject(name, virtualControl, null);
        }

        public void SetObject(string name, VirtualControlContainer virtualControl)
        {
            SetObject(name, virtualControl, null);
        }

        /// <summary>
        /// Shows objectInfo (an event's arguments, say) of the control; without it, the control itself.
        /// </summary>
        public void SetObject(string name, VirtualControl virtualControl, ObjectInfo objectInfo)
        {
            SetRoot(virtualControl.GetMembers, new TranslatorObjectNode(this, null, name, virtualControl,
                objectInfo == null ? virtualControl.NativeControlTypeName : objectInfo.TypeName, objectInfo));
        }

        public void SetObject(string name, VirtualControlContainer virtualControl, ObjectInfo objectInfo)
        {
            SetRoot(virtualControl.GetMembers, new TranslatorObjectNode(this, null, name, virtualControl,
                objectInfo == null ? virtualControl.NativeControlTypeName : objectInfo.TypeName, objectInfo));
        }

        public void ClearObject()
        {
            mGetMembers = null;
            mTypePrototypes.Clear();
            tvNodes.Nodes.Clear();
            txtDetails.Text = string.Empty;
            OnSelectedNodeChanged(null);
        }

        /// <summary>
        /// The members of a type of the control's process, asked of the control once a type name.
        /// </summary>
        public TypePrototypeSlim GetTypePrototype(string typeName)
        {
            TypePrototypeSlim typePrototype;

            if (!mTypePrototypes.TryGetValue(typeName, out typePrototype))
            {
                typePrototype = mGetMembers(typeName, true, true, true);
                mTypePrototypes[typeName] = typePrototype;
            }

            return typePrototype;
        }

        private void SetRoot(Func<string, bool, bool, bool, TypePrototypeSlim> getMembers, TranslatorObjectNode root)
        {
            ClearObject();
            mGetMembers = getMembers;
            tvNodes.Nodes.Add(CreateTreeNode(root));
        }

        private TreeNode CreateTreeNode(TranslatorObjectNode node)
        {
            TreeNode treeNode = new TreeNode(GetNodeText(node)) { Tag = node };

            // A placeholder child gives the plus sign; the properties are read on first expand.
            if (node.IsExpandable)
            {
                treeNode.Nodes.Add(new TreeNode());
            }

            return treeNode;
        }

        private static string GetNodeText(TranslatorObjectNode node)
        {
            return node.Name + " = " + node.Value;
        }

        private void tvNodes_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            TranslatorObjectNode node = e.Node.Tag as TranslatorObjectNode;

            if (node == null || e.Node.Nodes.Count != 1 || e.Node.Nodes[0].Tag != null)
            {
                return;
            }

            e.Node.Nodes.Clear();

            IExpressVirtualControl control = node.Control ?? (IExpressVirtualControl)node.ControlContainer;

            foreach (PropertyPrototypeSlim property in node.Properties)
            {
                if (!property.CanRead || property.IsIndexer)
                {
                    continue;
                }

                ReturnInfo returnInfo = control.GetProperty(node.RemoteHandle, property.Name);
                ReturnInfo.Validate(returnInfo);

                string typeName = string.IsNullOrEmpty(returnInfo.ObjectInfo.TypeName) ? property.TypeName : returnInfo.ObjectInfo.TypeName;
                TranslatorObjectNode child = node.Control != null
                    ? new TranslatorObjectNode(this, node, property.Name, node.Control, typeName, returnInfo.ObjectInfo, property.CanWrite)
                    : new TranslatorObjectNode(this, node, property.Name, node.ControlContainer, typeName, returnInfo.ObjectInfo, property.CanWrite);

                e.Node.Nodes.Add(CreateTreeNode(child));
            }
        }

        private void tvNodes_AfterSelect(object sender, TreeViewEventArgs e)
        {
            TranslatorObjectNode node = e.Node.Tag as TranslatorObjectNode;

            txtDetails.Text = node == null ? string.Empty : node.Name + Environment.NewLine + "Type: " + node.TypeName;
            OnSelectedNodeChanged(node);
        }

        private void tvNodes_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            TranslatorObjectNode node = e.Node.Tag as TranslatorObjectNode;

            if (node == null || !node.CanModify)
            {
                e.CancelEdit = true;
            }
        }

        /// <summary>
        /// The text typed is the new value, converted to the node's type where that type resolves.
        /// </summary>
        private void tvNodes_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            TranslatorObjectNode node = e.Node.Tag as TranslatorObjectNode;

            // The label keeps "Name = Value"; the value is set by the node, which reports its own errors.
            e.CancelEdit = true;

            if (node == null || e.Label == null)
            {
                return;
            }

            string text = e.Label.StartsWith(node.Name + " = ") ? e.Label.Substring(node.Name.Length + 3) : e.Label;
            Type type = Type.GetType(node.TypeName) ?? BuiltinTypeHelper.GetBuiltinType(node.TypeName);

            node.Value = type == null ? text : ConvertHelper.ConvertTo(text, type, true);
            e.Node.Text = GetNodeText(node);
        }

        private void OnSelectedNodeChanged(TranslatorObjectNode node)
        {
            SelectedNodeChanged?.Invoke(this, new TranslatorObjectNodeEventArgs(node));
        }
    }
}
