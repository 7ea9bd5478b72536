/*
 * Designer for TreeView controls that offers an "Edit Nodes..." verb. Initialize caches the tree
 * view and the dialog service, which EditNodes relies on, so the verb works only after
 * initialization. On OK, EditNodes replaces all nodes between component-changing and
 * component-changed notifications.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using JetBrains.Annotations;
using Torrovio.RaltaRix.Design;
using Torrovio.Core.Shared.Services;
#nullable enable

namespace Torrovio.Design.Designers
{    class CustomTreeViewDesigner : ControlDesigner
    {
        private TreeView? mTreeView;
        private IDialogService? mDialogService;

        public override void Initialize(IComponent component)
        {
            if (!(component is TreeView)) throw new ArgumentException(nameof(component));

            base.Initialize(component);
            mTreeView   = Control as TreeView;
            mDialogService = (IDialogService)GetService(typeof(IDialogService));
            AddVerbs();
        }

        protected internal virtual void AddVerbs()
        {
            Verbs.Add(new ExtendedDesignerVerb("Edit Nodes...", EditNodes!));
        }

        protected internal void EditNodes(object sender, EventArgs e)
        {
            var result = mDialogService!.ShowDialog<Torrovio.Design.UI.TreeViewEditorWindow, Torrovio.Design.Models.TreeViewEditorResult>(mTreeView!);
            // A null result, or any answer other than OK, leaves the nodes untouched.
            if (result == null || result.Result != DialogResult.OK) return;

            // The changing and changed notifications bracket the edit, so change-service listeners
            // see the Nodes update as one change.
            RaiseComponentChanging(TypeDescriptor.GetProperties(Component!)[nameof(TreeView.Nodes)]);
            mTreeView!.Nodes.Clear();
            
            foreach (TreeNode n in result.Nodes)
            {
                // Each node is cloned, so the tree view holds copies independent of the editor's
                // result nodes.
                mTreeView.Nodes.Add((TreeNode)n.Clone());
            }

            RaiseComponentChanged(TypeDescriptor.GetProperties(Component!)[nameof(TreeView.Nodes)], null, null);
        }
    }
}
