/*
 * Maps MemberData objects to their DisplayName for WPF bindings, accepting either one object or a
 * List<MemberData> and returning a matching string or list of strings.
 */
using Torrovio.Recording.Models;
using Torrovio.Recording.Shared.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace Torrovio.Recording.UI.Converters
{
    /// <summary>
    /// Converts a <see cref="MemberData"/> instance to its corresponding display name for use in data binding scenarios.
    /// </summary>
    /// <remarks>Use this converter in WPF bindings to display the action associated with a MemberData object,
    /// typically in UI elements that require a string representation such as ComboBox items or TextBlock text. This
    /// converter supports only one-way binding; converting back to MemberData is not supported.</remarks>
    public class MemberInfoToActionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a List<MemberData> is handled as a collection, and other enumerables of
            // MemberData fall through to Binding.DoNothing. Names are returned in list order.
            if (value is List<MemberData> memberDataList)
            {
                var members = new List<string>();
                foreach (var member in memberDataList)
                {
                    members.Add(member.DisplayName);
                }
                return members;
            }
            else if (value is MemberData memberData )
            {
                return memberData.DisplayName;
            }
            // Any other value, including null, leaves the binding target unchanged.
            return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
    }
}
