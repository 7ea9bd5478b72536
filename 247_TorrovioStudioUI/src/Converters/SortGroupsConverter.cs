/*
 * Builds the grouped items of a property grid through the base GroupingItemsSourceConverter, then
 * reorders them. values[0] names the order as SortGroupsType text, values[1] is the component
 * being edited and values[2] the source to group. None keeps the base order. Other modes sort by
 * key, ignoring case, and Custom then moves the categories listed in the component's Category
 * attribute to the front, in the listed order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using Torrovio.Studio.UI.Controls;
using Telerik.Windows.Controls.Data.PropertyGrid;
using Telerik.Windows.Data;

namespace Torrovio.Studio.UI.Converters
{
    public class SortGroupsConverter : GroupingItemsSourceConverter, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Too few values or an unparsable sort mode gives null rather than groups.
            if (values == null || values.Length < 3)
                return null;

            if (!Enum.TryParse(values[0]?.ToString(), out SortGroupsType sortBy))
                return null;

            object source = values[2];
            IEnumerable groups = base.Convert(source, targetType, parameter, culture) as IEnumerable;
            if (groups == null || sortBy == SortGroupsType.None)
                return groups;

            // Entries that are not QueryableCollectionViewGroup are left out of every sorted
            // result.
            IEnumerable<QueryableCollectionViewGroup> collectionGroups = groups.OfType<QueryableCollectionViewGroup>();
            // Sorting default based on name
            List<QueryableCollectionViewGroup> sortedGroups = collectionGroups.OrderBy(g => g?.Key?.ToString(), StringComparer.OrdinalIgnoreCase).ToList();

            if (sortBy == SortGroupsType.Custom)
            {
                // In Custom mode a missing component makes the whole result null, not the
                // name-sorted list.
                if (!(values[1] is IComponent componentParent))
                    return null;

                // Only the first CategoryAttribute found on the component's type is used; without
                // one, the name order stays.
                CategoryAttribute categoryAttribute = componentParent.GetType().GetCustomAttributes<CategoryAttribute>().FirstOrDefault();

                if (categoryAttribute != null)
                {
                    // Walking the list backwards and inserting each match at the front keeps the
                    // listed order. Example: "Layout;Data" over Appearance, Data, Layout gives
                    // Layout, Data, Appearance.
                    foreach (string category in Enumerable.Reverse(categoryAttribute.Category.Split(';')))
                    {
                        //Sorting based on the category order of the component
                        QueryableCollectionViewGroup categoryGroup = sortedGroups.FirstOrDefault(g => g?.Name?.ToString() == category);

                        if (categoryGroup != null)
                        {
                            sortedGroups.Remove(categoryGroup);
                            sortedGroups.Insert(0, categoryGroup);
                        }
                    }
                }
            }

            return sortedGroups;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
