/*
 * Pairs a method that reports a selected explorer item with an event that signals selection
 * changes.
 */
using System;
using Torrovio.ProjectOverview.Models;

namespace Torrovio.ProjectOverview.Services
{
    public interface IEventExplorerIndexService
    {
        /// <summary>
        /// On change of the selected explorer item, change the selected overview item.
        /// </summary>
        event EventHandler SelectionChanged;

        void NotifySelectionChanged(EventExplorerItemModel item);
    }
}
