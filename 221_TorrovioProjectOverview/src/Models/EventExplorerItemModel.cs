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
            if (this is FolderItemModel folderItemModel1 && item is FolderItemModel folderItemModel2)
            {
                if (folderItemModel1.IsSpecialFolder && folderItemModel2.IsSpecialFolder || folderItemModel1.IsFileContainer && folderItemModel2.IsFileContainer || !folderItemModel1.IsSpecialFolder && !folderItemModel2.IsSpecialFolder && !folderItemModel1.IsFileContainer && !folderItemModel2.IsFileContainer)
                    return string.Compare(folderItemModel1.Name, folderItemModel2.Name, StringComparison.OrdinalIgnoreCase);
                if (folderItemModel1.IsSpecialFolder || folderItemModel2.IsSpecialFolder)
                    return folderItemModel2.IsSpecialFolder ? 1 : -1;
                return !folderItemModel1.IsFileContainer ? -1 : 1;
            }
            if (this.ItemType == EventExplorerItemType.Folder || item.ItemType == EventExplorerItemType.Folder)
                return item.ItemType != EventExplorerItemType.Folder ? -1 : 1;
            return string.Compare(this.Name, item.Name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
