/*
 * Breaks a group name at capital letters for display in a TextBlock; values[0] is the TextBlock
 * and values[1] the name. A name that splits into one part is returned unchanged. Otherwise the
 * TextBlock's margin is cleared and at most the first two parts are kept on two lines. When parts
 * are cut, an ellipsis is added and the full name becomes the tooltip.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Torrovio.Studio.UI.Converters
{
    public class TextBlockMultilineConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values != null && values.Length == 2 && values[1] != null && values[0] is TextBlock)
            {
                // Splits before every uppercase A to Z except at the start, so "FontSize" gives
                // "Font" and "Size", while "Layout" stays one part.
                var result = Regex.Split(values[1].ToString(), @"(?<!^)(?=[A-Z])");
                if (result.Length > 1)
                {
                    TextBlock textBlock = values[0] as TextBlock;
                    textBlock.Margin = new Thickness(0);
                    string groupName = string.Empty;
                    for (int i = 0; i < result.Length; i++)
                    {
                        // Part 0 is always followed by a line break, and the loop stops at part 1.
                        // Example: "FontSizeUnit" gives "Font", a newline, then "Size..." with
                        // tooltip "FontSizeUnit"; "FontSize" gives "Font", a newline, then "Size",
                        // with no tooltip.
                        if (i == 1 && i <= result.Length - 1)
                        {
                            if (i == (result.Length - 1))
                            {
                                groupName += result[i];
                                break;
                            }
                            groupName += result[i] + "...";
                            textBlock.ToolTip = values[1];
                            break;
                        }
                        groupName += result[i] + Environment.NewLine;
                    }

                    return groupName;
                }
                else
                {
                    return values[1];
                }
            }
            // A missing TextBlock, a null name or the wrong number of values gives null.
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
