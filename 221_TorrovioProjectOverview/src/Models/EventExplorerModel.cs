/*
 * Holds the top-level items of the event explorer in a sorted observable collection that is filled
 * in place.
 */
using Torrovio.Studio.Shared.Collections;

namespace Torrovio.ProjectOverview.Models
{
    public class EventExplorerModel
    {
        public SortedObservableCollection<EventExplorerItemModel> Items { get; } = new SortedObservableCollection<EventExplorerItemModel>();
    }
}
