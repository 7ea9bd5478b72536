/*
 * Turns OutputTypes values into their description strings for WPF bindings, for a single value or
 * a List<OutputTypes>, through the GetEnumDescription extension.
 */
using Torrovio.Recording.Models;
using Torrovio.Studio.Shared.Extensions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace Torrovio.Recording.UI.Converters
{
    /// <summary>
    /// Converts a collection of <see cref="OutputTypes"/> objects to a list of their description strings.
    /// </summary>
    /// <remarks>This converter is typically used in data binding scenarios to transform a list of <see
    /// cref="OutputTypes"/> into a list of human-readable strings based on the enum's description attribute. The
    /// ConvertBack method is not supported and will always return a no-operation result.</remarks>
    public class OutputTypesToDescriptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A list yields a new List<string> in the same order, while arrays or other
            // enumerables are not matched and fall to Binding.DoNothing.
            if(value is List<OutputTypes> inputTypesList)
            {
                var descriptions = new List<string>();
                foreach (var type in inputTypesList)
                {
                    var strConverted = type.GetEnumDescription();
                    descriptions.Add(strConverted);
                }
                return descriptions;
            }
            else if (value is OutputTypes type)
            {
                return type.GetEnumDescription();
            }    
            // Null or any other type leaves the target property unchanged rather than clearing it.
            return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
    }
}
