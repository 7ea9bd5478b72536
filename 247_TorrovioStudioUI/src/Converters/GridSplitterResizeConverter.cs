/*
 * Multi-binding converter that resizes the third row of a Grid to match a visibility value, then
 * passes that visibility through as its result. values[0] is the visibility, values[1] the Grid,
 * and an optional values[3] a maximized flag. When the visibility is Collapsed, the row is shut to
 * zero height. Otherwise it gets a minimum, a maximum and a starting height taken from the grid or
 * the main window size. The resize is a side effect of each binding evaluation.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Torrovio.Studio.UI.Converters
{
    public class GridSplitterResizeConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Three or four values are accepted; values[2] is not read here.
            if (values == null || values.Length < 3 || values.Length > 4)
            {
                throw new ArgumentException("Invalid parameters.", nameof(values));
            }

            var batchEditorVisibility = (Visibility)values[0];
            try
            {
                if (values[1] is Grid mainGrid)
                {
                    if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(mainGrid))
                    {
                        // In the designer the row is left untouched and Visible is returned,
                        // whatever values[0] holds.
                        return Visibility.Visible;
                    }

                    if (mainGrid.RowDefinitions.Count > 2)
                    {
                        if (batchEditorVisibility == Visibility.Collapsed)
                        {
                            mainGrid.RowDefinitions[2].Height = GridLength.Auto;
                            mainGrid.RowDefinitions[2].MinHeight = 0;
                            // A MaxHeight of 0 with Auto height keeps the row at zero height, even
                            // if a pixel height had been set before.
                            mainGrid.RowDefinitions[2].MaxHeight = 0;
                        }
                        else if (Application.Current?.MainWindow != null)
                        {
                            // The flag is true only when the text of values[3] parses as a boolean
                            // true. A missing fourth value, null or unparsable text all mean not
                            // maximized.
                            bool isSessionMaximized = values.Length > 3 && bool.TryParse(values[3]?.ToString(), out var parsedMaximized) && parsedMaximized;
                            mainGrid.RowDefinitions[2].MinHeight = 220;
                            // Example: a 1000-pixel-high main window gives MaxHeight 500 and
                            // Height about 333. When maximized, a grid with ActualHeight 900 gives
                            // MaxHeight 810 and Height 450.
                            mainGrid.RowDefinitions[2].MaxHeight = isSessionMaximized ? mainGrid.ActualHeight * 0.9 : Application.Current.MainWindow.Height / 2;
                            mainGrid.RowDefinitions[2].Height = new GridLength(isSessionMaximized ? mainGrid.ActualHeight / 2 : Application.Current.MainWindow.Height / 3);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Failures inside the try are rethrown with the original as inner exception. A bad
                // cast of values[0] happens before the try and is not wrapped.
                throw new ApplicationException("Error occurred while resizing splitter: " + e.Message, e);
            }

            return batchEditorVisibility;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
