using System;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using System.Windows.Input;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Design.Models;

namespace Torrovio.Design.ViewModels
{
    /// <summary>
    /// The view model of TreeViewEditorWindow: opened with the designed Windows Forms tree view (CustomTreeViewDesigner's
    /// "Edit Nodes..."), it edits a copy of its nodes (add a root or a child, rename, delete); OK closes with a
    /// <see cref="TreeViewEditorResult"/> of DialogResult.OK and the edited nodes, Cancel with none.
    /// </summary>
    public class TreeViewEditorViewModel : BindableBase, IDialogResultProvider<TreeViewEditorResult>, IDialogInitializer
    {
        private readonly TreeView mTreeView = new TreeView();
        private TreeNodeModel mSelectedNode;
        private bool mCloseWindow;

        public TreeViewEditorViewModel(ICommandFactory commandFactory)
        {
            SelectedItemChangedCommand = commandFactory.CreateCommand(p => SelectedNode = p as TreeNodeModel);
            AddRootCommand = commandFactory.CreateCommand(p => AddNode(null));
            AddChildCommand = commandFactory.CreateCommand(p => AddNode(SelectedNode), p => SelectedNode != null);
            DeleteCommand = commandFactory.CreateCommand(DeleteExecute, p => SelectedNode != null);
            OkCommand = commandFactory.CreateCommand(p => { Result = new TreeViewEditorResult(DialogResult.OK, mTreeView.Nodes); CloseWindow = true; });
            CancelCommand = commandFactory.CreateCommand(p => CloseWindow = true);
        }

        public ObservableCollection<TreeNodeModel> Nodes { get; } = new ObservableCollection<TreeNodeModel>();

        /// <summary>
        /// The node selected; the view edits its TreeNode's Text.
        /// </summary>
        public TreeNodeModel SelectedNode
        {
            get => mSelectedNode;
            set => SetProperty(ref mSelectedNode, value);
        }

        public ICommand SelectedItemChangedCommand { get; }

        public ICommand AddRootCommand { get; }

        public ICommand AddChildCommand { get; }

        public ICommand DeleteCommand { get; }

        public ICommand OkCommand { get; }

        public ICommand CancelCommand { get; }

        public TreeViewEditorResult Result { get; private set; }

        public bool CloseWindow
        {
            get => mCloseWindow;
            set
            {
                mCloseWindow = value;
                RaisePropertyChanged(nameof(CloseWindow));
            }
        }

        public void InitializeDialog(object arguments = null)
        {
            if (!(arguments is TreeView treeView))
            {
                throw new ArgumentException($"Expected argument of {typeof(TreeView)} type.", nameof(arguments));
            }

            foreach (TreeNode node in treeView.Nodes)
            {
                var copy = (TreeNode)node.Clone();
                mTreeView.Nodes.Add(copy);
                Nodes.Add(CreateModel(copy, null));
            }
        }

        private static TreeNodeModel CreateModel(TreeNode node, TreeNodeModel parent)
        {
            var model = new TreeNodeModel(node, parent);
            foreach (TreeNode child in node.Nodes)
            {
                model.Items.Add(CreateModel(child, model));
            }

            return model;
        }

        protected internal void AddNode(TreeNodeModel parent)
        {
            var node = new TreeNode("Node" + mTreeView.GetNodeCount(true));
            (parent?.TreeNode.Nodes ?? mTreeView.Nodes).Add(node);
            var model = new TreeNodeModel(node, parent);
            (parent?.Items ?? Nodes).Add(model);
            SelectedNode = model;
        }

        protected internal void DeleteExecute(object parameter)
        {
            SelectedNode.TreeNode.Remove();
            (SelectedNode.Parent?.Items ?? Nodes).Remove(SelectedNode);
            SelectedNode = null;
        }
    }
}
