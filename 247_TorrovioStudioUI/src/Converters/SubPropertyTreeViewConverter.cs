using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls;

namespace Torrovio.Studio.UI.Converters
{
    public class SubPropertyTreeViewConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            //Currently the Telerik PropertyGrid that we are using has implemented a tree view within it 
            //for subproperties. In the SubProperty tree the expanding node forms an alignment gap in the treeview
            //This method is a workaround to fix that alignment issue.

            RadTreeViewItem item = value as RadTreeViewItem;
            if (item == null)
            {
                return null;
            }

            ItemsControl itemParent = ItemsControl.ItemsControlFromItemContainer(item);
            if (itemParent is RadTreeViewItem)
            {
                //Iterating through the tree until the DataGridContainer and calculating the alignment difference
                double diff = 0;
                RadTreeViewItem itemParentTraverser = itemParent as RadTreeViewItem;

                while (itemParentTraverser != null)
                {
                    if (itemParentTraverser.Template != null)
                    {
                        diff += (itemParentTraverser.Template.FindName("HeaderRow", itemParentTraverser) as FrameworkElement).Margin.Left;
                    }
                    itemParentTraverser = itemParentTraverser.Parent as RadTreeViewItem;
                }
                diff = diff == 0 ? 14 : diff + 14;
                (item.Template.FindName("HeaderRow", item) as FrameworkElement).Margin = new Thickness(diff, 0, 0, 0);
            }

            if (itemParent is RadTreeView)
            {
                //Expanding all of the subproperty tree
                item.IsExpanded = true;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType,
                                  object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
