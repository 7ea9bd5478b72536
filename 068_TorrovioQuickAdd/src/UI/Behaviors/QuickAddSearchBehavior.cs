/*
 * Switches a TorrovioTabControl between its first and second tab according to two bindable counts,
 * PaletteFilteredItemsCount and ToolboxFilteredItemsCount. Both properties share one change
 * callback, so whichever count changes, the same rule is re-evaluated against the current values
 * of both.
 */
using Microsoft.Xaml.Behaviors;
using Torrovio.Core.UI.Controls;
using Torrovio.Studio.UI.Controls;
using System.Windows;

namespace Torrovio.QuickAdd.UI.Behaviors
{
    public class QuickAddSearchBehavior : Behavior<TorrovioTabControl>
    {
        #region Dependency properties declaration
        /// <summary>
        /// Defaults to 0, and the callback fires only when a newly set value differs from the
        /// current one.
        /// </summary>
        public static readonly DependencyProperty PaletteFilteredItemsCountProperty =
            DependencyProperty.Register(nameof(PaletteFilteredItemsCount), 
                typeof(int), typeof(QuickAddSearchBehavior),
                new PropertyMetadata(0, OnFilterItemsCountChanged));

        public static readonly DependencyProperty ToolboxFilteredItemsCountProperty =
            DependencyProperty.Register(nameof(ToolboxFilteredItemsCount), 
                typeof(int), typeof(QuickAddSearchBehavior),
                new PropertyMetadata(0, OnFilterItemsCountChanged));
        #endregion

        #region Properties
        public int PaletteFilteredItemsCount
        {
            get => (int)GetValue(PaletteFilteredItemsCountProperty);
            set => SetValue(PaletteFilteredItemsCountProperty, value);
        }

        public int ToolboxFilteredItemsCount
        {
            get => (int)GetValue(ToolboxFilteredItemsCountProperty);
            set => SetValue(ToolboxFilteredItemsCountProperty, value);
        }
        #endregion

        #region Methods
        private static void OnFilterItemsCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is QuickAddSearchBehavior quickAddSearchBehavior)
            {
                // A toolbox count of zero selects tab 0 whatever the palette count is. A palette
                // count of zero with a positive toolbox count selects tab 1. When both are
                // positive, the selection is left as is. Example: palette 0 and toolbox 4 give tab
                // 1; palette 3 and toolbox 0 give tab 0; palette 0 and toolbox 0 give tab 0.
                if (quickAddSearchBehavior.PaletteFilteredItemsCount >= 0 && quickAddSearchBehavior.ToolboxFilteredItemsCount == 0)
                {
                    quickAddSearchBehavior.AssociatedObject.SelectedIndex = 0;
                    return;
                }

                if (quickAddSearchBehavior.PaletteFilteredItemsCount == 0 && quickAddSearchBehavior.ToolboxFilteredItemsCount > 0)
                {
                    quickAddSearchBehavior.AssociatedObject.SelectedIndex = 1;
                }
            }
        }
        #endregion
    }
}
