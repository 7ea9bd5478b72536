/*
 * Formats a property grid group header. Given the TelerikPropertyGrid and a group name, it appends
 * the number of property definitions in that group when the grid's DisplayGroupCount is set, and
 * otherwise returns the name as is.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Torrovio.Studio.UI.Controls;

namespace Torrovio.Studio.UI.Converters
{
    public class PropertyGridGroupNameConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values != null && values.Length == 2)
            {
                if (values[0] is TelerikPropertyGrid propertyGrid && propertyGrid.DisplayGroupCount)
                {
                    if (values[1] != null)
                    {
                        // Group names are compared by exact, case-sensitive string equality.
                        // Example: a group "Layout" with three definitions gives "Layout (3)".
                        int numElements = propertyGrid.PropertyDefinitions.Count(prop => prop.GroupName == values[1].ToString());
                        if (numElements > 0)
                        {
                            return $"{values[1]} ({numElements})";
                        }
                    }
                    // A null name, or one that matches no definition, is returned unchanged.
                    return values[1];
                }
                if (values[0] is TelerikPropertyGrid)
                {
                    return values[1];
                }
            }
            // The wrong number of values, or a first value that is not the grid, gives null.
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
