/*
 * Carries one toolbox item and the category filter it was added to or removed from favourites
 * under. Each ToolboxFavoritesService ignores events whose Filter differs from its own.
 */
using System;
using Torrovio.RaltaRix;
using Torrovio.Toolbox.Models;

namespace Torrovio.Toolbox.Services
{
    /// <summary>
    /// Toolbox favorites event args class.
    /// </summary>
    public class ToolboxFavoritesEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the toolbox item.
        /// </summary>
        public ToolboxItemModel Item { get; }

        /// <summary>
        /// Gets the filter.
        /// </summary>
        public ToolboxCategoryFilter Filter { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ToolboxFavoritesEventArgs"/> class.
        /// </summary>
        /// <param name="item">The toolbox item.</param>
        /// <param name="filter">The filter.</param>
        public ToolboxFavoritesEventArgs(ToolboxItemModel item, ToolboxCategoryFilter filter)
        {
            // Values are stored as given; a null item is not rejected.
            Item = item;
            Filter = filter;
        }
    }
}
