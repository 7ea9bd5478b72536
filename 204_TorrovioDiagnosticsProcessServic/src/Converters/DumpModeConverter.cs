/*
 * Converts DumpMode values, or lists of them, into display text for WPF bindings and maps that
 * text back to an enum value. Both directions rely on GetDisplayName, which reads the
 * DisplayAttribute on the enum member and falls back to the member name when there is none.
 */
using Torrovio.Diagnostics.Common;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Data;

namespace Torrovio.Diagnostics.ProcessService.Converters
{
    public class DumpModeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DumpMode dumpMode)
            {
                return GetDisplayName(dumpMode);
            }
            else if (value is List<DumpMode> dumpModes)
            {
                List<string> displayNames = new();

                foreach (var dm in dumpModes)
                {
                    displayNames.Add(GetDisplayName(dm));
                }

                return displayNames;
            }

            // Any other input, including null, yields null rather than throwing.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string displayName)
            {

                foreach (var dumpMode in Enum.GetValues(typeof(DumpMode)))
                {
                    // Accepts either the raw member name or the text from its DisplayAttribute, so
                    // both spellings convert back to the same member.
                    if (dumpMode.ToString() == displayName || GetDisplayName((Enum)dumpMode) == displayName)
                    {
                        return Enum.Parse(typeof(DumpMode), dumpMode.ToString());
                    }
                }
            }

            // Text that matches no member, and any non-string input, returns null.
            return null;
        }

        string GetDisplayName(Enum dumpMode)
        {
            // GetField uses the member's name to find the enum field so its attributes can be
            // read, and only the first DisplayAttribute is used.
            var displayAttribute = dumpMode.GetType().GetField(dumpMode.ToString()).GetCustomAttributes(typeof(DisplayAttribute), false).FirstOrDefault() as DisplayAttribute;

            if (displayAttribute == null)
            {
                return dumpMode.ToString();
            }

            return displayAttribute.Name;
        }
    }
}
