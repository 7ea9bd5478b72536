/*
 * Adjusts header indentation in a TreeView as a side effect of converting each TreeViewItem, and
 * always returns null. A nested item gets a left margin of CHILD_MARGIN on its header StackPanel.
 * When the last top-level item is converted and any top-level item has children, every top-level
 * item without children gets NON_EXPANDABLE_NODE_MARGIN, so leaves line up with their expandable
 * siblings. Waiting for the last item means the earlier containers have usually been generated by
 * then.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls;
using Torrovio.Core.UI.Utils;

namespace Torrovio.Studio.UI.Converters
{
    public class PMETreeViewConverter : IValueConverter
    {
        /// <summary>
        /// Left indentation in pixels for the headers of items nested under another item.
        /// </summary>
        private const int CHILD_MARGIN = 30;
        /// <summary>
        /// Left indentation in pixels for top-level leaves when at least one sibling can expand.
        /// </summary>
        private const int NON_EXPANDABLE_NODE_MARGIN = 20;
        public object Convert(object value, Type targetType,
                           object parameter, CultureInfo culture)
        {
            TreeViewItem item = value as TreeViewItem;
            if (item == null)
            {
                return null;
            }

            // The header StackPanel is looked up in the item's visual tree. If none is found, for
            // example before the template is applied, nothing changes.
            StackPanel headerPanel = UIHelper.FindVisualChild<StackPanel>(item);
            if (headerPanel == null)
            {
                return null;
            }

            ItemsControl itemParent = ItemsControl.ItemsControlFromItemContainer(item);
            if (itemParent is TreeViewItem)
            {
                // Nested items only get the child margin; the top-level pass below does not run
                // for them, because their parent is not a TreeView.
                headerPanel.Margin = new Thickness(CHILD_MARGIN, 0, 0, 0);
            }

            TreeView rootNode = itemParent as TreeView;
            if (rootNode != null)
            {
                // Get the index of the current item
                var currentItemIndex = rootNode.ItemContainerGenerator.IndexFromContainer(item);

                // Example: with five top-level items, only the item at index 4 starts the pass;
                // the other four return straight away.
                var lastItemIndex = rootNode.Items.Count - 1;

                if (currentItemIndex != lastItemIndex)
                {
                    return null;
                }
                if (IsMarginAdjustmentRequired(rootNode)) //This block of code is needed for parent children hierarchy difference
                {
                    AdjustNonExpandableNodes(rootNode);  //            +-Localization                |--Localization          
                }                                        //            | |--Resources             NodeA-|--Resources                   
                                                         //            | |--TextConstants             |--TextConstants              
                                                         //            | +--Translations            |--Translations          
                                                         //            |                            |--ICUDateTime  
                                                         //            ICUDateTime                 |--Icons         
                                                         //            Icons                       |--Constants   
                                                         //            Constants                   NodeB > NodeSourceChild
                                                         //            +-NodeSourceChild         +-NodeSourceParent           
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType,
                                  object parameter, CultureInfo culture)
        {
            return null;
        }

        // Method to check if any parent node is present
        private bool IsMarginAdjustmentRequired(TreeView parent)
        {
            foreach (Object node in parent.Items)
            {
                // Items without a generated container are skipped, so they cannot require the
                // adjustment.
                TreeViewItem item = parent.ItemContainerGenerator.ContainerFromItem(node) as TreeViewItem;
                if (item != null && item.HasItems)
                {
                    // If any parent node is present, margin adjustment is required
                    return true;
                }
            }
            return false;
        }

        // Method to adjust margins for non-expandable nodes
        private void AdjustNonExpandableNodes(TreeView parent)
        {
            foreach (Object node in parent.Items)
            {
                // Items without a generated container are skipped, and expandable items keep
                // whatever margin they already had.
                TreeViewItem item = parent.ItemContainerGenerator.ContainerFromItem(node) as TreeViewItem;

                if (item != null && !item.HasItems) // Non-expandable nodes
                {
                    var itemHeader = UIHelper.FindVisualChild<StackPanel>(item);
                    if (itemHeader != null)
                    {
                        // The margin is only ever set here, never reset, so it stays even after
                        // the tree loses its last expandable item.
                        itemHeader.Margin = new Thickness(NON_EXPANDABLE_NODE_MARGIN, 0, 0, 0);
                    }
                }
            }
        }
    }
}
