/*
 * Bindable wrapper around a WinForms TreeNode with a parent link and child models. The node is
 * required, while the parent may be null for a root.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.Design.Models
{
    public class TreeNodeModel : ModelBindableBase
    {
        public ObservableCollection<TreeNodeModel> Items { get; } = new ObservableCollection<TreeNodeModel>();

        public TreeNodeModel(TreeNode treeNode, TreeNodeModel parent)
        {
            TreeNode = treeNode ?? throw new ArgumentNullException(nameof(treeNode));
            Parent = parent;
        }

        public TreeNodeModel Parent { get; set; }

        public TreeNode TreeNode { get; set; }
    }
}
