/*
 * Gives one design component a view of its favourite toolbox items. Initialize takes the
 * component's category filter from its ToolboxCategoryAttribute, gets the favorites model for that
 * filter and subscribes to the shared update service. Add and remove requests are passed to that
 * service, and the visible Model changes only when its events come back, so every instance with
 * the same filter stays in step. Initialize must run before the other members; Dispose
 * unsubscribes and drops the model.
 */
using Torrovio.Toolbox.Models;
using System;
using Torrovio.RaltaRix;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection;
using global::RaltaRix.Design;

namespace Torrovio.Toolbox.Services
{
    /// <summary>
    /// Represents the toolbox favorites service that used by <see cref="ToolboxService"/> component.
    /// </summary>
    [Service(typeof(IToolboxFavoritesService), ServiceType.Transient, SupportedContainers.Browser)]
    public class ToolboxFavoritesService : IToolboxFavoritesService, IDisposable
    {
        private readonly IToolboxItemHelperService mToolboxItemHelperService;
        private readonly IToolboxFavoritesLoaderService mToolboxFavoritesLoaderService;
        /// <summary>
        /// Not readonly because Dispose clears it; a null value marks the instance as disposed.
        /// </summary>
        private IToolboxFavoritesUpdateService mToolboxFavoritesUpdateService;

        /// <summary>
        /// Initializes a new instance of the <see cref="ToolboxFavoritesService"/> class.
        /// </summary>
        /// <param name="favoritesLoaderService">The favorites loader service.</param>
        /// <param name="favoritesUpdateService">The favorites update service.</param>
        /// <param name="itemHelperService">The itemHelperService.</param>
        public ToolboxFavoritesService(
            IToolboxFavoritesLoaderService favoritesLoaderService,
            IToolboxFavoritesUpdateService favoritesUpdateService,
            IToolboxItemHelperService itemHelperService)
        {
            mToolboxItemHelperService = itemHelperService;
            mToolboxFavoritesLoaderService = favoritesLoaderService;
            mToolboxFavoritesUpdateService = favoritesUpdateService;
        }

        /// <summary>
        /// Gets the favorite toolbox item model.
        /// </summary>
        public ToolboxCategoryModel Model { get; private set; }

        /// <summary>
        /// Initializes the specified design component.
        /// </summary>
        /// <param name="designComponent">The design component.</param>
        public void Initialize(IDesignComponent designComponent)
        {
            // Repeated calls are ignored, so the filter and subscriptions are fixed by the first
            // component passed in.
            if (Initialized)
                return;

            Initialized = true;
            var categoryAttribute = designComponent.GetType().GetCustomAttribute<ToolboxCategoryAttribute>();
            // Components whose type has no ToolboxCategoryAttribute fall back to the Logic filter.
            Filter = categoryAttribute?.Filter ?? ToolboxCategoryFilter.Logic;

            // Model is a new category from the loader. From here on, only the two event handlers
            // keep it current.
            Model = mToolboxFavoritesLoaderService.GetModel(Filter);
            mToolboxFavoritesUpdateService.FavoriteToolboxItemAdded += OnFavoriteToolboxItemAdded;
            mToolboxFavoritesUpdateService.FavoriteToolboxItemRemoved += OnFavoriteToolboxItemRemoved;
        }

        /// <summary>
        /// Adds a favorite.
        /// </summary>
        /// <param name="item">The item to add</param>
        public void AddFavorite(ToolboxItemModel item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            if (!Initialized)
                throw new ApplicationException("Not initialized.");
            // Model is not changed here. The item appears in it when the update service raises
            // FavoriteToolboxItemAdded and OnFavoriteToolboxItemAdded runs.
            mToolboxFavoritesUpdateService.AddFavorite(item, Filter);
        }

        /// <summary>
        /// Removes the favorite.
        /// </summary>
        /// <param name="item">The item</param>
        public void RemoveFavorite(ToolboxItemModel item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            if (!Initialized)
                throw new ApplicationException("Not initialized.");
            mToolboxFavoritesUpdateService.RemoveFavorite(item, Filter);
        }

        /// <summary>
        /// Indicates the favorite.
        /// </summary>
        /// <param name="item">The item</param>
        public bool IsFavorite(ToolboxItemModel item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            if (!Initialized)
                throw new ApplicationException("Not initialized.");

            // Matching compares the item fields through the helper rather than references. The
            // cast assumes every entry in Model.Items is a ToolboxItemModel.
            return Model.Items.Any(
                (existingItem) => mToolboxItemHelperService.IsMatch((ToolboxItemModel)existingItem, item));
        }

        /// <summary>
        /// Called just before removal.
        /// </summary>
        public void Dispose()
        {
            // A second Dispose returns here because the service reference was cleared the first
            // time.
            if (mToolboxFavoritesUpdateService == null)
                return;
            // Only an initialized instance has handlers attached, so only then are they removed.
            // Afterwards the public methods throw "Not initialized".
            if (Initialized)
            {
                mToolboxFavoritesUpdateService.FavoriteToolboxItemAdded -= OnFavoriteToolboxItemAdded;
                mToolboxFavoritesUpdateService.FavoriteToolboxItemRemoved -= OnFavoriteToolboxItemRemoved;
                Initialized = false;
                Model = null;
            }
            mToolboxFavoritesUpdateService = null;
        }

        /// <summary>
        /// Gets the filter.
        /// </summary>
        protected internal ToolboxCategoryFilter Filter { get; set; }

        /// <summary>
        /// Gets the initialized.
        /// </summary>
        protected internal bool Initialized { get; private set; }

        /// <summary>
        /// Called when [favorite toolbox item removed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ToolboxFavoritesEventArgs"/> instance containing the event data.</param>
        protected internal void OnFavoriteToolboxItemRemoved(object sender, ToolboxFavoritesEventArgs e)
        {
            if (!Initialized)
                throw new ApplicationException("Not initialized.");
            // The update service is a singleton, so every instance receives every event and
            // ignores those raised for another filter.
            if (e.Filter != Filter)
                return;

            // Only the first matching entry is removed; no match leaves Model unchanged.
            var item = Model.Items.FirstOrDefault(currentItem => mToolboxItemHelperService.IsMatch((ToolboxItemModel)currentItem, e.Item));
            if (item != null)
                Model.Items.Remove(item);
        }

        /// <summary>
        /// Called when [favorite toolbox item added].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ToolboxFavoritesEventArgs"/> instance containing the event data.</param>
        protected internal void OnFavoriteToolboxItemAdded(object sender, ToolboxFavoritesEventArgs e)
        {
            if (!Initialized)
                throw new ApplicationException("Not initialized.");
            if (e.Filter != Filter)
                return;

            var existingItem = Model.Items.FirstOrDefault(
        (currentItem) => mToolboxItemHelperService.IsMatch((ToolboxItemModel)currentItem, e.Item));
            // An item already present is not added twice, so a repeated event still leaves one
            // copy.
            if (existingItem != null)
                return;
            // A clone is added rather than the event's item, so each instance's Model owns its own
            // object, with Parent set to that model.
            var newItem = mToolboxItemHelperService.CloneToolboxItemModel(e.Item);
            newItem.Parent = Model;
            Model.Items.Add(newItem);
        }
    }
}
