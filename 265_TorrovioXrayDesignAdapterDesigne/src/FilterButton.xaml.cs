/*
 * A button that opens a menu of named filters, each with one item to apply it and one to remove
 * it, and reports every change through FilterChanged. mActiveFilters holds the on/off state per
 * name; the click handlers update it, raise the event, and refresh the active look, which shows
 * while any filter is on. Items are added in unfilter/filter pairs, and menuFilter_Opened depends
 * on that order to enable only the item that would change the state.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TabControl = System.Windows.Controls.TabControl;

namespace Torrovio.Xray.Design.AdapterDesignerTab
{
    public partial class FilterButton
    {
        /// <summary>
        /// Maps each filter name to whether it is applied; keys come only from AddFilterOption.
        /// </summary>
        private readonly Dictionary<string, bool> mActiveFilters = new Dictionary<string, bool>();

        /// <summary>
        /// The border brush from the markup, saved so it can be restored after
        /// ToggleFilterActiveLook clears it to null.
        /// </summary>
        private Brush mFilterActiveBorderBrush;

        /// <summary>
        /// Default constructor
        /// </summary>
        public FilterButton()
        {
            InitializeComponent();

            mFilterActiveBorderBrush = borderFilterActive.BorderBrush;
            // Every filter starts off, so the button starts in its inactive look.
            ToggleFilterActiveLook(false);
        }

        /// <summary>
        /// Adds a filter option to the collection of filter options for this filter button.
        /// </summary>
        /// <param name="filterName">This is the filter name. This is the name that matches what you will need to change in the grid's filter.</param>
        /// <param name="filterText">This is how the user sees you are filtering.</param>
        /// <param name="unFilterText">This is how the user will see how to reset their filter.</param>
        public void AddFilterOption(string filterName, string filterText, string unFilterText)
        {
            // Add throws on a duplicate name before any menu items are created, so the item pairs
            // stay aligned.
            mActiveFilters.Add(filterName, false);

            // The unfilter item goes first and the filter item second; the Tag carries the filter
            // name that both handlers look up.
            var unfilterOption = new MenuItem { Header = unFilterText, Tag = filterName };
            unfilterOption.Click += mItmUnfilter_Click;
            menuFilter.Items.Add(unfilterOption);
            var filterOption = new MenuItem { Header = filterText, Tag = filterName };
            filterOption.Click += mItmFilter_Click;
            menuFilter.Items.Add(filterOption);
        }

        /// <summary>
        /// Resets all filters, and optionally fires events to let consumer know.
        /// </summary>
        /// <param name="fireEvents">Whether to fire <see cref="FilterChanged"/> for each reset filter.</param>
        public void ResetFilters(bool fireEvents)
        {
            // Iterates a copy of the keys so the dictionary can be written during the loop.
            var prefilter = new List<string>(mActiveFilters.Keys);
            foreach (var filter in prefilter)
            {
                mActiveFilters[filter] = false;
                if (fireEvents)
                {
                    // Events fire for every filter, including ones that were already off.
                    OnFilterChanged(filter, false);
                }
            }
            ToggleFilterActiveLook(false);
        }

        /// <summary>
        /// Occurs when a filter is applied or removed.
        /// </summary>
        public event EventHandler<FilterChangedArgs> FilterChanged;

        #region Event Subscribers

        private void mItmUnfilter_Click(object sender, RoutedEventArgs e)
        {
            var filterOption = sender as MenuItem;

            if (filterOption == null)
            {
                return;
            }

            // Names not registered through AddFilterOption are ignored.
            var name = filterOption.Tag.ToString();
            if (!mActiveFilters.ContainsKey(name))
            {
                return;
            }
            mActiveFilters[name] = false;
            OnFilterChanged(name, false);

            // The active look stays on while any other filter is still applied.
            ToggleFilterActiveLook(mActiveFilters.ContainsValue(true));
        }

        private void mItmFilter_Click(object sender, RoutedEventArgs e)
        {
            var filterOption = sender as MenuItem;

            if (filterOption == null)
            {
                return;
            }
            var name = filterOption.Tag.ToString();
            if (!mActiveFilters.ContainsKey(name))
            {
                return;
            }
            mActiveFilters[name] = true;
            OnFilterChanged(name, true);

            ToggleFilterActiveLook(true);
        }

        private void menuFilter_Opened(object sender, RoutedEventArgs e)
        {
            // Steps by two over the pairs: index i is the unfilter item and i + 1 the filter item,
            // so only the action that changes the current state is enabled.
            for (var i = 0; i < menuFilter.Items.Count; i += 2)
            {
                var mItmUnfilterOption = menuFilter.Items[i] as MenuItem;
                var tag = mItmUnfilterOption.Tag.ToString();
                mItmUnfilterOption.IsEnabled = mActiveFilters[tag];
                var mItmFilterOption = menuFilter.Items[i + 1] as MenuItem;
                mItmFilterOption.IsEnabled = !mActiveFilters[tag];
            }
        }

        private void btnFilter_Click(object sender, RoutedEventArgs e)
        {
            this.menuFilter.IsOpen = true;
            
        }
        #endregion Event Subscribers

        #region Private Methods

        private void ToggleFilterActiveLook(bool isActive)
        {
            // A null brush hides the border; Hidden keeps the panel's layout space.
            borderFilterActive.BorderBrush = isActive ? mFilterActiveBorderBrush : null;
            pnlFilterActive.Visibility = isActive ? Visibility.Visible : Visibility.Hidden;
        }

        private void OnFilterChanged(string name, bool isActive)
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // handler list.
            var handler = FilterChanged;
            if (handler != null)
            {
                handler(this, new FilterChangedArgs(name, isActive));
            }
        }

        #endregion Private Methods
    }
}
