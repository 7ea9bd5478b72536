/*
 * Holds the favourite toolbox entries for every category filter in one ToolboxFavorites object,
 * loaded from configuration on first use and written back on Save. GetSettings hands out the live
 * list for a filter, which callers change in place before calling Save. GetModel builds a fresh
 * category model from that list for display. Both go through LoadCategory, which makes sure the
 * object exists and has a list for the filter before either one reads it.
 */
using System.Collections.Generic;
using System.ComponentModel.Design;
using Torrovio.Toolbox.Models;
using Torrovio.Shared;
using System;
using Torrovio.Design;
using Torrovio.RaltaRix;

namespace Torrovio.Toolbox.Services
{
    /// <summary>
    /// Loads the favorites.
    /// </summary>
    [Service(typeof(IToolboxFavoritesLoaderService), ServiceType.Singleton, SupportedContainers.Browser)]
    public class ToolboxFavoritesLoaderService : IToolboxFavoritesLoaderService
    {
        /// <summary>
        /// Constant FAVORITECATEGORY.
        /// </summary>
        protected internal const string FAVORITE_CATEGORY = "Favorites";
        private readonly IConfigurationService mConfigurationService;
        /// <summary>
        /// Filters whose item images GetModel has already loaded, so images are fetched at most
        /// once per filter for the lifetime of this service.
        /// </summary>
        private readonly List<ToolboxCategoryFilter> mLoadedCategories = new List<ToolboxCategoryFilter>();
        private readonly IToolboxItemHelperService mToolboxItemHelperService;
        private readonly ILogger mLogger;
        /// <summary>
        /// Null until the first GetSettings or GetModel call; Save returns false while it is still
        /// null.
        /// </summary>
        private ToolboxFavorites mToolboxFavorites;

        /// <summary>
        /// Initializes a new instance of the <see cref="ToolboxFavoritesLoaderService"/> class.
        /// </summary>
        /// <param name="configService">The config service.</param>
        /// <param name="itemHelperService">The itemHelperService.</param>
        /// <param name="logger">The logger.</param>
        public ToolboxFavoritesLoaderService(IConfigurationService configService, IToolboxItemHelperService itemHelperService, ILogger logger)
        {
            mConfigurationService = configService;
            mToolboxItemHelperService = itemHelperService;
            mLogger = logger;
        }

        /// <summary>
        /// Gets all items of specified type from settings.
        /// </summary>
        /// <param name="filter">toolbox category filter</param>
        /// <returns>The collection of all items</returns>
        public List<ToolboxSettingsItem> GetSettings(ToolboxCategoryFilter filter)
        {
            LoadCategory(filter);

            // Returns the stored list itself. Changes made to it are what Save later writes out.
            return mToolboxFavorites.Items[filter];
        }

        /// <summary>
        /// Gets the toolbox item model for favorites item of specified type.
        /// </summary>
        /// <param name="filter">toolbox category filter</param>
        /// <returns>Toolbox category model.</returns>
        public ToolboxCategoryModel GetModel(ToolboxCategoryFilter filter)
        {
            LoadCategory(filter);
            if (!mLoadedCategories.Contains(filter))
            {
                mLoadedCategories.Add(filter);
                // Images are loaded only for filters that carry the Forms flag. Other filters are
                // still marked as loaded above, so they are not checked again.
                if (mToolboxItemHelperService.ShouldLoadImage(filter))
                    mToolboxFavorites.Items[filter].ForEach(mToolboxItemHelperService.LoadItemImage);
            }

            // Each call returns a new category with newly built item models, so models returned
            // earlier do not reflect later changes.
            var favoriteCategory = new ToolboxCategoryModel
            {
                Name = FAVORITE_CATEGORY,
                Type = ToolboxCategoryType.Favorites,
                IsSearchable = false
            };

            mToolboxFavorites.Items[filter].ForEach(item =>
                                                    {
                                                        var itemModel = mToolboxItemHelperService.CreateToolboxItemModel(item);
                                                        itemModel.Parent = favoriteCategory;
                                                        itemModel.IsSearchable = false;
                                                        favoriteCategory.Items.Add(itemModel);
                                                    });

            return favoriteCategory;
        }

        /// <summary>
        /// Saves the data into favorites settings.
        /// </summary>
        /// <returns>True if the favorites saved, otherwise false.</returns>
        public bool Save()
        {
            // Returns false without writing anything if nothing was loaded yet.
            return mToolboxFavorites != null && mConfigurationService.Save(mToolboxFavorites);
        }

        private void LoadCategory(ToolboxCategoryFilter filter)
        {
            if (mToolboxFavorites == null)
            {
                try
                {
                    // A false result from Load and an exception both leave an empty
                    // ToolboxFavorites, so the object is never null after this block.
                    if (!mConfigurationService.Load(out mToolboxFavorites))
                    {
                        mToolboxFavorites = new ToolboxFavorites();
                    }
                }
                catch (Exception ex)
                {
                    mLogger.LogError<ToolboxRecentsService>(StudioLoggerConsts.TOOLBOX, ex, "Failed to load " + nameof(ToolboxFavorites) + ".");
                    mToolboxFavorites = new ToolboxFavorites();
                }
            }

            // Each filter gets an empty list the first time it is requested, so the dictionary
            // reads in the public methods always find a key.
            if (!mToolboxFavorites.Items.ContainsKey(filter))
                mToolboxFavorites.Items[filter] =
                    new List<ToolboxSettingsItem>();
        }
    }
}
