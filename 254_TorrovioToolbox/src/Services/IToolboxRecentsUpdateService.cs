/*
 * Declares updating the recents with an item under a category filter, and two events for recent
 * items added or removed, each carrying ToolboxRecentsEventArgs.
 */
using System;
using Torrovio.Toolbox.Models;
using global::Torrovio.RaltaRix;

namespace Torrovio.Toolbox.Services
{
    public interface IToolboxRecentsUpdateService
    {
        public void UpdateRecentItem(ToolboxItemModel item, ToolboxCategoryFilter filter);

        public event EventHandler<ToolboxRecentsEventArgs> RecentToolboxItemAdded;
        public event EventHandler<ToolboxRecentsEventArgs> RecentToolboxItemRemoved;
    }
}
