/*
 * Holds the per-filter recent-item lists and turns them into a Recent category model. LoadCategory
 * loads the whole ToolboxRecents object lazily on first use, and all filters then share it. Every
 * public read calls LoadCategory first, so the filter's list exists before it is indexed. Save
 * writes back that same object, including in-place changes to the lists returned by GetSettings.
 */
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Toolbox.Models;

namespace Torrovio.Toolbox.Services;

[Service(typeof(IToolboxRecentsLoaderService))]
public class ToolboxRecentsLoaderService : IToolboxRecentsLoaderService
{
    protected internal const string RECENT_CATEGORY = "Recent";

    private readonly IConfigurationService mConfigurationService;
    private readonly IToolboxItemHelperService mToolboxItemHelperService;
    private readonly ILogger mLogger;
    private ToolboxRecents? mToolboxRecents;
    /// <summary>
    /// Filters whose item images are already loaded, so GetModel loads each filter's images at most
    /// once per instance.
    /// </summary>
    private readonly List<ToolboxCategoryFilter> mLoadedCategories = [];

    public ToolboxRecentsLoaderService(IConfigurationService configService, IToolboxItemHelperService itemHelperService, ILogger logger)
    {
        mConfigurationService = configService;
        mToolboxItemHelperService = itemHelperService;
        mLogger = logger;
    }

    #region IToolboxRecentsLoaderService
    public List<ToolboxSettingsItem> GetSettings(ToolboxCategoryFilter filter)
    {
        LoadCategory(filter);
        return mToolboxRecents!.Items[filter];
    }

    public ToolboxCategoryModel GetModel(ToolboxCategoryFilter filter)
    {
        #region Initialize
        LoadCategory(filter);
        #endregion

        #region Load images

        if (!mLoadedCategories.Contains(filter))
        {
            mLoadedCategories.Add(filter);
            if (mToolboxItemHelperService.ShouldLoadImage(filter))
            {
                mToolboxRecents!.Items[filter].ForEach(mToolboxItemHelperService.LoadItemImage);
            }
        }


        #endregion

        #region Copy Recents to a category model
        // The category and every copied item are marked not searchable. Items are new models from
        // CreateToolboxItemModel in stored order, which is newest first because updates insert at
        // index 0.
        ToolboxCategoryModel recentCategory = new() { Name = RECENT_CATEGORY, Type = ToolboxCategoryType.Recent, IsSearchable = false };

        mToolboxRecents!.Items[filter].ForEach(item =>
        {
            var clone = mToolboxItemHelperService.CreateToolboxItemModel(item);
            clone.IsSearchable = false;
            recentCategory.Items.Add(clone);
        });
        #endregion

        return recentCategory;
    }

    public bool Save()
    {
        // Returns false when nothing was ever loaded, because there is nothing to save.
        if (mToolboxRecents is null)
        {
            return false;
        }

        return mConfigurationService.Save(mToolboxRecents);
    }
    #endregion

    private void LoadCategory(ToolboxCategoryFilter filter)
    {
        if (mToolboxRecents == null)
        {
            try
            {
                // A load that fails or throws falls back to an empty ToolboxRecents, and because
                // the field is then non-null, later calls never retry the load.
                if (!mConfigurationService.Load(out mToolboxRecents))
                    mToolboxRecents = new();
            }
            catch (Exception ex)
            {
                mLogger.LogError<ToolboxRecentsService>(StudioLoggerConsts.TOOLBOX, ex, "Failed to load ToolboxRecents.");
                mToolboxRecents = new();
            }
        }

        // Guarantees the filter key exists, which lets GetSettings and GetModel index Items
        // directly.
        if (!mToolboxRecents.Items.ContainsKey(filter))
            mToolboxRecents.Items[filter] = [];
    }
}
