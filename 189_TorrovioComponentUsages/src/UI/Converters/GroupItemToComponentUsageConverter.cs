/*
 * Supplies a grouped list header with the first ComponentUsage found in the items of its
 * CollectionViewGroup, and does not convert back.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using Torrovio.Design.Models;
using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.Component.Usages.UI.Converters
{
  public class GroupItemToComponentUsageConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value is not GroupItem groupItem)
      {
        // For input that is not a GroupItem, Binding.DoNothing leaves the bound target unchanged.
        // A GroupItem without a view group, or a group without items, yields null instead.
        return Binding.DoNothing;
      }

      if (groupItem.Content is not CollectionViewGroup group)
      {
        return null;
      }

      var items = group.Items;
      if (items == null)
      {
        return null;
      }

      // Find the ComponentUsage in the group
      var usage = items.FindFirst<ComponentUsage>();
      return usage;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return Binding.DoNothing;
    }
  }
}
