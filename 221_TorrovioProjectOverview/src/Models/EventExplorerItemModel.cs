/*
 * Defines the base node of the event explorer tree: a bindable name, item kind and parent link,
 * plus a sorted child collection. CompareTo supplies the ordering between nodes. It puts folders
 * before events and, among folders, places special folders first, plain folders next and file
 * containers last, with names compared case-insensitively inside each group.
 */
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Studio.Shared.Collections;
using System;

namespace Torrovio.ProjectOverview.Models
{
    public class EventExplorerItemModel : ModelBindableBase, IComparable<EventExplorerItemModel>
    {
        private string mName;
        private EventExplorerItemType mItemType;
        private EventExplorerItemModel mParent;

        public string Name
        {
            get => this.mName;
            set
            {
                this.mName = value;
                this.RaisePropertyChanged(nameof (Name));
            }
        }

        public EventExplorerItemType ItemType
        {
            get => this.mItemType;
            set
            {
                this.mItemType = value;
                this.RaisePropertyChanged(nameof (ItemType));
            }
        }

        public EventExplorerItemModel Parent
        {
            get => this.mParent;
            set
            {
                this.mParent = value;
                this.RaisePropertyChanged(nameof (Parent));
            }
        }

        public SortedObservableCollection<EventExplorerItemModel> Items { get; } = new SortedObservableCollection<EventExplorerItemModel>();

        public int CompareTo(EventExplorerItemModel item)
        {
            // Two folders of the same group, both special, both file containers or both plain, are
            // ordered by name ignoring case.
            if (this is FolderItemModel thisFolder && item is FolderItemModel otherFolder)
            {
                if (thisFolder.IsSpecialFolder && otherFolder.IsSpecialFolder || thisFolder.IsFileContainer && otherFolder.IsFileContainer || !thisFolder.IsSpecialFolder && !otherFolder.IsSpecialFolder && !thisFolder.IsFileContainer && !otherFolder.IsFileContainer)
                    return string.Compare(thisFolder.Name, otherFolder.Name, StringComparison.OrdinalIgnoreCase);
                // A special folder sorts ahead of a non-special one: when the other folder is
                // special this one goes after it.
                if (thisFolder.IsSpecialFolder || otherFolder.IsSpecialFolder)
                    return otherFolder.IsSpecialFolder ? 1 : -1;
                // What remains is one plain folder and one file container, and the plain folder
                // comes first.
                return !thisFolder.IsFileContainer ? -1 : 1;
            }
            // A folder sorts ahead of any non-folder item.
            if (this.ItemType == EventExplorerItemType.Folder || item.ItemType == EventExplorerItemType.Folder)
                return item.ItemType != EventExplorerItemType.Folder ? -1 : 1;
            // Two non-folder items compare by name ignoring case, so "alpha" comes before "Beta".
            return string.Compare(this.Name, item.Name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
