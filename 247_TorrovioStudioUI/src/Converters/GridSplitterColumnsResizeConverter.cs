/*
 * Passes a Visibility value through a multi-binding unchanged and, as a side effect, resizes the
 * third column of a Grid that hosts a GridSplitter. It expects exactly three inputs in the order
 * visibility, grid, splitter. A wrong count throws, and a non-Visibility first value yields
 * UnsetValue. A missing grid or splitter, or a grid with fewer than three columns, skips the
 * resizing.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Torrovio.Studio.UI.Converters
{
    /// <summary>
    /// Converts stackpanel's visibility property.
    /// </summary>
    public class GridSplitterColumnsResizeConverter : IMultiValueConverter
    {
        /// <summary>
        /// concerts templates.
        /// </summary>
        /// <param name="values">values</param>
        /// <param name="targetType">Type of target</param>
        /// <param name="parameter">parameter of conversion</param>
        /// <param name="culture">culture (not used)</param>
        /// <returns>converted object</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length != 3)
            {
                throw new ArgumentException("Invalid parameters.", "values");
            }
            if (!(values[0] is Visibility))
            {
                return DependencyProperty.UnsetValue;
            }
            Visibility visibility = (Visibility) values[0];
            Grid grid = values[1] as Grid;
            if (grid != null)
            {
                GridSplitter splitter = values[2] as GridSplitter;

                if (splitter != null)
                {
                    if ((grid.ColumnDefinitions.Count < 3))
                    {
                        return visibility;
                    }
                    // Hide the splitter and right property grid column 
                    if (visibility == Visibility.Collapsed)
                    {
                        // Collapsing pins column 2 to zero width, so the right-hand pane and its
                        // space vanish together.
                        grid.ColumnDefinitions[2].Width = GridLength.Auto;
                        grid.ColumnDefinitions[2].MinWidth = 0;
                        grid.ColumnDefinitions[2].MaxWidth = 0;
                    }
                    else
                    {
                        // Split the left and right property grids
                        double margin = splitter.Width + splitter.Margin.Left  + splitter.Margin.Right;
                        // The splitter's width plus its horizontal margins is reserved and the
                        // rest is halved. For a 1000-wide grid and a 10-wide splitter with margins
                        // 2 and 2, column 2 gets width 493, maximum 750 and column 0's minimum
                        // width. A grid not yet laid out has ActualWidth 0 and is left unchanged.
                        if (grid.ActualWidth > margin)
                        {
                            grid.ColumnDefinitions[2].MinWidth = grid.ColumnDefinitions[0].MinWidth;
                            grid.ColumnDefinitions[2].MaxWidth = (grid.ActualWidth * 3) / 4;
                            grid.ColumnDefinitions[2].Width = new GridLength((grid.ActualWidth - margin) / 2 );     
                        }
                    }
                }
            }
            // Return visibility value to the visibility resolver
            return visibility;
        }

        /// <summary>
        /// Converts templates back - not supported.
        /// </summary>
        /// <param name="value">value</param>
        /// <param name="targetType">Type of target</param>
        /// <param name="parameter">parameter of conversion</param>
        /// <param name="culture">culture (not used)</param>
        /// <returns>null</returns>
        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
