/*
 * Value converter giving the expand-button width for a tree node: 20 when the value is not a
 * TreeViewItem or the item has children, and 0 for a childless item.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;

namespace RaltaRix.Adapters.Design
{
  /// <summary>
  /// We use this converter to control the indentation of the treeviews
  /// expand (+/-) buttons.  We want the visibilities to be that of the
  /// parent but don't want to use Visibility as there should be no expand
  /// buttons in the leaf nodes, but if the parent is not visible there
  /// will be holes for some reason.  (likely it adds up all the widths
  /// of the expand buttons of the hierarchy)  Usually parents don't
  /// need to be treeviewitems.  We do it this way because the Site
  /// is set to after control creation and thus we lack the parent
  /// during the adding of the node.
  /// </summary>
  internal class TreeViewExpandButtonConverter : IValueConverter
  {
    private const int STANDARD_WIDTH = 20;

    public object Convert(
      object value,
      Type targetType,
      object parameter,
      CultureInfo culture)
    {
      // For example, a node with three children gets 20, a leaf gets 0, and a null value also gets
      // 20.
      return !(value is TreeViewItem treeViewItem) || treeViewItem.Items.Count != 0 ? STANDARD_WIDTH : 0;
    }

    public object ConvertBack(
      object value,
      Type targetType,
      object parameter,
      CultureInfo culture)
    {
      // The reverse conversion ignores its input and always reports the standard width.
      return STANDARD_WIDTH;
    }
  }
}
