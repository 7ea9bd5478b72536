/*
 * Keeps one Recent category model in sync for a single design component. Initialize reads the
 * component's toolbox filter, builds Model through the recents loader and subscribes to the update
 * service's added and removed events. UpdateRecentItem forwards each use to the update service,
 * whose events come back to the handlers here and edit Model in place. Initialize must run before
 * UpdateRecentItem or the handlers. Dispose undoes the subscriptions.
 */
using System.Reflection;
using RaltaRix;
using RaltaRix.Design;
using Torrovio.RaltaRix;
using Torrovio.Toolbox.Models;

namespace Torrovio.Toolbox.Services;

[Service(typeof(IToolboxRecentsService), ServiceType.Singleton)]
public class ToolboxRecentsService : IToolboxRecentsService, IDisposable
{
    private readonly IToolboxRecentsLoaderService mToolboxRecentsLoaderService;
    private readonly IToolboxItemHelperService mToolboxItemHelperService;
    /// <summary>
    /// Nullable because Dispose clears it.
    /// </summary>
    private IToolboxRecentsUpdateService? mToolboxRecentsUpdateService;

    public ToolboxRecentsService(
        IToolboxRecentsLoaderService recentsLoaderService
        , IToolboxRecentsUpdateService recentsUpdateService
        , IToolboxItemHelperService toolboxItemHelperService)
    {
        mToolboxItemHelperService = toolboxItemHelperService;
        mToolboxRecentsLoaderService = recentsLoaderService;
        mToolboxRecentsUpdateService = recentsUpdateService;
    }

    /// <summary>
    /// Set once by Initialize; events for any other filter are ignored.
    /// </summary>
    protected internal ToolboxCategoryFilter Filter { get; set; }

    protected internal bool Initialized { get; private set; }

    public void Dispose()
    {
        if (mToolboxRecentsUpdateService is not null)
        {
            if (Initialized)
            {
                mToolboxRecentsUpdateService.RecentToolboxItemAdded -= OnRecentToolboxItemAdded;
                mToolboxRecentsUpdateService.RecentToolboxItemRemoved -= OnRecentToolboxItemRemoved;
                Initialized = false;
                Model = null;
            }

            mToolboxRecentsUpdateService = null;
        }
    }

    public ToolboxCategoryModel? Model { get; private set; }
    public void Initialize(IDesignComponent designComponent)
    {
        // Repeated calls are ignored, so the filter and model reflect only the first component
        // passed in.
        if (Initialized) return;
        Initialized = true;
        var attribute = designComponent.GetType().GetCustomAttribute<ToolboxCategoryAttribute>();
        // A component type without ToolboxCategoryAttribute falls back to the Activity filter.
        Filter = attribute?.Filter ?? ToolboxCategoryFilter.Activity;
        Model = mToolboxRecentsLoaderService.GetModel(Filter);

        #region Subscribe to events

        mToolboxRecentsUpdateService!.RecentToolboxItemAdded += OnRecentToolboxItemAdded;
        mToolboxRecentsUpdateService.RecentToolboxItemRemoved += OnRecentToolboxItemRemoved;
        #endregion
    }

    public void UpdateRecentItem(ToolboxItemModel item)
    {
        if (item is null)
            throw new ArgumentNullException(nameof(item));

        if (!Initialized)
            throw new ApplicationException("Not initialized.");

        // Model changes only when the update service raises its events back into the handlers.
        mToolboxRecentsUpdateService!.UpdateRecentItem(item, Filter);
    }

    protected internal void OnRecentToolboxItemRemoved(object? sender, ToolboxRecentsEventArgs e)
    {
        if (!Initialized)
            throw new ApplicationException("Not initialized.");

        if (e.Filter != Filter)
            return;

        // Matching uses IsMatch rather than reference equality, because Model holds clones rather
        // than the event's item instances.
        var existingItem = Model!.Items.FirstOrDefault(currentItem => mToolboxItemHelperService.IsMatch((ToolboxItemModel)currentItem, e.Item));

        if (existingItem != null)
        {
            Model.Items.Remove(existingItem);
        }
    }

    protected internal void OnRecentToolboxItemAdded(object? sender, ToolboxRecentsEventArgs e)
    {
        if (!Initialized)
            throw new ApplicationException("Not initialized.");

        if (e.Filter != Filter)
            return;

        var existingItem = Model!.Items.FirstOrDefault(currentItem => mToolboxItemHelperService.IsMatch((ToolboxItemModel)currentItem, e.Item));

        if (existingItem is null)
        {
            var clone = mToolboxItemHelperService.CloneToolboxItemModel(e.Item);
            clone.Parent = Model;
            clone.IsSelected = false;
            // New entries go to the front, so a removed-then-added item moves to the top, matching
            // the settings order. The clone is attached to Model and unselected.
            Model.Items.Insert(0, clone);
        }

    }
}
