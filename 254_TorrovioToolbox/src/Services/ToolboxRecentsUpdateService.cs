/*
 * Maintains the most-recently-used list for each toolbox filter and announces every change.
 * UpdateRecentItem edits the list from the recents loader in place. It raises
 * RecentToolboxItemRemoved and RecentToolboxItemAdded so subscribers can mirror the change in
 * their models.
 */
using Torrovio.RaltaRix;
using Torrovio.Toolbox.Models;

namespace Torrovio.Toolbox.Services;

/// <summary>
/// Carries the affected item and the filter whose list changed; listeners compare Filter with their
/// own to ignore other lists.
/// </summary>
public class ToolboxRecentsEventArgs : EventArgs
{
    public ToolboxRecentsEventArgs(ToolboxItemModel item, ToolboxCategoryFilter filter)
    {
        Item = item;
        Filter = filter;
    }

    public ToolboxItemModel Item { get; }
    public ToolboxCategoryFilter Filter { get; }
}

[Service(typeof(IToolboxRecentsUpdateService))]
public class ToolboxRecentsUpdateService : IToolboxRecentsUpdateService
{
    /// <summary>
    /// Maximum number of entries kept per filter.
    /// </summary>
    protected internal const int RECENT_ITEMS_CAPACITY = 10;

    private readonly IToolboxRecentsLoaderService mRecentsLoaderService;
    private readonly IToolboxItemHelperService mToolboxItemHelperService;

    public ToolboxRecentsUpdateService(
        IToolboxRecentsLoaderService favoritesLoaderService
        , IToolboxItemHelperService itemHelperService)
    {
        mRecentsLoaderService = favoritesLoaderService;
        mToolboxItemHelperService = itemHelperService;
    }

    #region IToolboxRecentsUpdateService

    public void UpdateRecentItem(ToolboxItemModel item, ToolboxCategoryFilter filter)
    {
        if (item is null)
            throw new ArgumentNullException(nameof(item));

        var settings = mRecentsLoaderService.GetSettings(filter);
        // Existing entries are found with IsMatch, so using the same tool again moves it instead
        // of adding a duplicate.
        var settingsItem = settings.FirstOrDefault(settingsItem => mToolboxItemHelperService.IsMatch(settingsItem, item));

        #region Add item to recents

        if (settingsItem is null)
        {
            #region Check visibility setting

            // An item that cannot update visibility is never added as a new recent.
            if (!item.CanUpdateVisibility)
                return;

            #endregion

            #region Check capacity

            // At capacity the last and oldest entry is evicted first. For example, with 10 entries
            // the tenth is removed and announced, then the new item is inserted at index 0,
            // leaving 10.
            if (settings.Count >= RECENT_ITEMS_CAPACITY)
            {
                var lastItem = settings.Last();
                settings.Remove(lastItem);

                var toolboxItem = mToolboxItemHelperService.CreateToolboxItemModel(lastItem);
                RecentToolboxItemRemoved?.Invoke(this, new ToolboxRecentsEventArgs(toolboxItem, filter));
            }

            #endregion

            var newItem = mToolboxItemHelperService.CreateToolboxSettingsItem(item);

            #region Add item to settings and save

            settings.Insert(0, newItem);

            // The Added event carries the caller's item, while the list stores the settings item
            // converted from it.
            RecentToolboxItemAdded?.Invoke(this, new ToolboxRecentsEventArgs(item, filter));
            mRecentsLoaderService.Save();

            #endregion
        }
        #endregion

        #region Remove existing item from collection

        else
        {
            // An existing entry is moved by removing it and reinserting it at index 0. This raises
            // Removed then Added, which listeners turn into a move to the front.
            settings.Remove(settingsItem);
            RecentToolboxItemRemoved?.Invoke(this, new ToolboxRecentsEventArgs(item, filter));

            #region Check visibility setting
            // The entry is already removed at this point, so an item that cannot update visibility
            // drops out of the list.
            if (!item.CanUpdateVisibility)
                return;
            #endregion

            settings.Insert(0, settingsItem);

            RecentToolboxItemAdded?.Invoke(this, new ToolboxRecentsEventArgs(item, filter));
        }
        #endregion
    }

    public event EventHandler<ToolboxRecentsEventArgs>? RecentToolboxItemAdded;
    public event EventHandler<ToolboxRecentsEventArgs>? RecentToolboxItemRemoved;
    #endregion
}
