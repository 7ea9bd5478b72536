/*
 * Carries keyboard focus from a tab header into the tree shown under it. When a TorrovioTabItem
 * gains focus while the Tab key is held, the item with tab index 1 focuses an entry of its
 * TreeViewList, but only if that item is selected. The item with tab index 2 focuses an entry of
 * the TorrovioTreeView inside a ToolboxView. In both cases the container bound to the tree's
 * selected item is focused, or the first item when nothing is selected.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;
using Torrovio.Studio.UI.Controls;
using Torrovio.Toolbox.UI.Views;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Torrovio.Studio.UI.Extensions;

namespace Torrovio.QuickAdd.UI.Behaviors
{
    public class QuickAddTabNavigationBehavior : Behavior<TorrovioTabItem>
    {
        protected override void OnAttached()
        {
            AssociatedObject.GotFocus += OnTabFocus;
            base.OnAttached();
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.GotFocus -= OnTabFocus;
        }

        private void OnTabFocus(object sender, RoutedEventArgs e)
        {
            // Focus gained any other way, such as by a mouse click, is left where it is.
            if (!Keyboard.IsKeyDown(Key.Tab))
                return;

            if (AssociatedObject.TabIndex == 1 && AssociatedObject.IsSelected)
            {
                // The tree is searched from the tab item's logical parent, so it must sit under
                // that same parent.
                var treeViewList = AssociatedObject.Parent.FindChildByType<TreeViewList>();
                if (treeViewList is not null && treeViewList.Items.Count > 0)
                {
                    // A selected item is matched by reference equality between a container's
                    // DataContext and the tree's SelectedItem.
                    TreeViewItem targetItem = treeViewList.SelectedItem is null
                        ? treeViewList.FindChildByType<TreeViewItem>()
                        : FindSpecificTreeViewItem<TreeViewItem>(treeViewList, item => item.DataContext == treeViewList.SelectedItem);

                    targetItem?.Focus();
                }
            }
            else if (AssociatedObject.TabIndex == 2)
            {
                var toolboxView = AssociatedObject.Parent.FindChildByType<ToolboxView>();
                var treeView = toolboxView?.FindChildByType<TorrovioTreeView>();
                if (treeView is not null && treeView.Items.Count > 0)
                {
                    // ContainerFromItem returns null when the first container has not been
                    // generated yet; the null-conditional Focus below then does nothing.
                    TreeViewItem targetItem = treeView.SelectedItem == null
                        ? (TreeViewItem)treeView.ItemContainerGenerator.ContainerFromItem(treeView.Items[0])
                        : FindSpecificTreeViewItem<TreeViewItem>(treeView, item => item.DataContext == treeView.SelectedItem);
                    
                    targetItem?.Focus();
                }
            }
        }

        /// <summary>
        /// Depth-first, pre-order walk of the visual tree below parent that checks each child
        /// before its descendants and returns the first T satisfying predicate. It returns null
        /// when nothing matches or when parent is null.
        /// </summary>
        private T FindSpecificTreeViewItem<T>(DependencyObject parent, Func<T, bool> predicate)
            where T : DependencyObject
        {
            if(parent == null)
                return null;

            var childCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                if (child is T item && predicate(item))
                {
                    return item;
                }

                var result = FindSpecificTreeViewItem(child, predicate);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }
    }
}
