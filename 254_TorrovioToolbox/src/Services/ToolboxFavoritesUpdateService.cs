/*
 * Applies favourite additions and removals for one filter to the loader's stored lists, and
 * broadcasts each change to every subscribed ToolboxFavoritesService. Each method changes the list
 * returned by GetSettings in place, raises its event, then saves. Listeners therefore update even
 * when Save reports false, and that result is ignored.
 */
using System;
using System.ComponentModel.Design;
using System.Linq;
using Torrovio.RaltaRix;
using Torrovio.Toolbox.Models;

namespace Torrovio.Toolbox.Services
{
    /// <summary>
    /// Updates the favorites.
    /// </summary>
    [Service(typeof(IToolboxFavoritesUpdateService), ServiceType.Singleton, SupportedContainers.Browser)]
    public class ToolboxFavoritesUpdateService : IToolboxFavoritesUpdateService
    {
        private readonly IToolboxFavoritesLoaderService mFavoritesLoaderService;
        private readonly IToolboxItemHelperService mToolboxItemHelperService;

        /// <summary>
        /// Occurs when a favorite toolbox item added.
        /// </summary>
        public event EventHandler<ToolboxFavoritesEventArgs> FavoriteToolboxItemAdded;

        /// <summary>
        /// Occurs when a favorite toolbox item removed.
        /// </summary>
        public event EventHandler<ToolboxFavoritesEventArgs> FavoriteToolboxItemRemoved;

        /// <summary>
        /// Initializes a new instance of the <see cref="ToolboxFavoritesUpdateService"/> class.
        /// </summary>
        /// <param name="favoritesLoaderService">The favorites loader service.</param>
        /// <param name="itemHelperService">The itemHelperService.</param>
        public ToolboxFavoritesUpdateService(IToolboxFavoritesLoaderService favoritesLoaderService, IToolboxItemHelperService itemHelperService)
        {
            mFavoritesLoaderService = favoritesLoaderService;
            mToolboxItemHelperService = itemHelperService;
        }

        /// <summary>
        /// Adds the favorite.
        /// </summary>
        /// <param name="item">The toolbox item.</param>
        /// <param name="filter">The filter.</param>
        public void AddFavorite(ToolboxItemModel item, ToolboxCategoryFilter filter)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            // This is the loader's live list, so the Add below changes the stored favorites
            // directly.
            var favoriteItems = mFavoritesLoaderService.GetSettings(filter);
            var existingItem = favoriteItems.FirstOrDefault(
                (settingsItem) => mToolboxItemHelperService.IsMatch(settingsItem, item));
            // An item that already matches a stored entry is ignored: no event and no save.
            if (existingItem != null)
                return;

            // The stored entry is a copy built from the model, while the event carries the
            // caller's original item.
            favoriteItems.Add(mToolboxItemHelperService.CreateToolboxSettingsItem(item));
            FavoriteToolboxItemAdded?.Invoke(this, new ToolboxFavoritesEventArgs(item, filter));
            mFavoritesLoaderService.Save();
        }

        /// <summary>
        /// Removes the favorite.
        /// </summary>
        /// <param name="item">The toolbox item.</param>
        /// <param name="filter">The filter.</param>
        public void RemoveFavorite(ToolboxItemModel item, ToolboxCategoryFilter filter)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            var favoriteItems = mFavoritesLoaderService.GetSettings(filter);
            var existingItem = favoriteItems.FirstOrDefault(
                (settingsItem) => mToolboxItemHelperService.IsMatch(settingsItem, item));

            // Removing an item that is not a favourite does nothing and raises no error.
            if (existingItem == null)
                return;

            favoriteItems.Remove(existingItem);
            // Listeners remove by matching against the item passed in here, so it must carry the
            // same compared fields as the stored entry.
            FavoriteToolboxItemRemoved?.Invoke(this, new ToolboxFavoritesEventArgs(item, filter));
            mFavoritesLoaderService.Save();
        }
    }
}
