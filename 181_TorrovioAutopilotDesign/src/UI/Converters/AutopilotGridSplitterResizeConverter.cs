namespace Torrovio.Autopilot.Design.UI.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    /// <summary>
    /// Converter class for the Grid splitter resize.
    /// </summary>
    public class AutopilotGridSplitterResizeConverter : IMultiValueConverter
    {
        /// <summary>
        /// Height of the suggestion box.
        /// </summary>
        private double mSuggestionHeight;

        /// <summary>
        /// The minimum height for the chat window.
        /// </summary>
        private const double MINIMUM_HEIGHT = 180;

        /// <summary>
        /// The maximum window height in ratio.
        /// </summary>
        private const double MAXIMUM_HEIGHT_RATIO = 0.95;

        /// <summary>
        /// Adjusts the chat row limits of the grid based on the suggestion box visibility and size.
        /// </summary>
        /// <param name="values">The collection of values.</param>
        /// <param name="targetType">The target type of this converter.</param>
        /// <param name="parameter">The parameter to pass to the converter.</param>
        /// <param name="culture">The culture information to pass to the converter.</param>
        /// <returns>The visibility of the the splitter.</returns>
        public object Convert(
            object[] values,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // Only null or more than five values is rejected. Indexes 0 to 2 are read below, so
            // fewer than three values fails later.
            if (values == null || values.Length > 5)
            {
                throw new ArgumentException("Invalid parameters.", nameof(values));
            }

            // This cast sits outside the try, so a first value that is not a Visibility throws
            // directly and is not wrapped.
            Visibility visibility = (Visibility)values[0];
            try
            {
                Grid grid = values[1] as Grid;
                // The grid is not touched until it has a measured height. Sizing from a zero
                // height would set a zero cap.
                if (grid != null && grid.ActualHeight != 0.0)
                {
                    // A third value that is not a double counts as a suggestion height of 0.
                    double suggestionHeight = (values[2] as double?) ?? 0.0;
                    // Row 2 is the chat row, and the grid must have at least three rows. It is
                    // capped at 95% of the grid, so a 600-high grid allows at most 570.
                    grid.RowDefinitions[2].MaxHeight = grid.ActualHeight * MAXIMUM_HEIGHT_RATIO;
                    if (visibility == Visibility.Visible)
                    {
                        // The suggestion height is remembered while the box is visible so it can
                        // be used once the box hides.
                        this.mSuggestionHeight = suggestionHeight;
                        grid.RowDefinitions[2].MinHeight = MINIMUM_HEIGHT;
                    }
                    else
                    {
                        // When the box hides, the row shrinks by the current suggestion height,
                        // e.g. a 400 row with a 100 suggestion becomes 300.
                        double rowHeight = grid.RowDefinitions[2].ActualHeight - suggestionHeight;
                        // With a remembered height of 0, or 180 and above, the minimum is 180.
                        // Otherwise the minimum is reduced by it, e.g. a remembered 60 gives 120.
                        grid.RowDefinitions[2].MinHeight = this.mSuggestionHeight == 0.0 || this.mSuggestionHeight >= MINIMUM_HEIGHT
                            ? MINIMUM_HEIGHT
                            : MINIMUM_HEIGHT - this.mSuggestionHeight;
                        grid.RowDefinitions[2].Height = new GridLength(rowHeight);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing row, is rethrown with the original exception kept
                // as the inner exception.
                throw new ApplicationException("Error occurred while resizing splitter: " + ex.Message, ex);
            }

            // Always Visible. The real work is the row sizing done above as a side effect.
            return Visibility.Visible;
        }

        /// <summary>
        /// Converts the grid size back based on the target.
        /// </summary>
        /// <param name="value">The actual value of the target.</param>
        /// <param name="targetType">The target type of this converter.</param>
        /// <param name="parameter">The parameter to pass to the converter.</param>
        /// <param name="culture">The culture information to pass to the converter.</param>
        /// <returns>Always null.</returns>
        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
