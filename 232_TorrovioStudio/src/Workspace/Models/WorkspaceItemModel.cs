using System;
using System.Linq;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Studio.Shared.Collections;

namespace Torrovio.Studio.Workspace.Models
{
    /// <summary>
    /// One directory or file of the open workspace, as the explorer shows it. Folders sort before
    /// files, then by file type, then by name. A directory that hosts a container file takes the
    /// type <see cref="Models.ItemType.DirectoryContainerHost"/> while it holds it.
    /// </summary>
    public class WorkspaceItemModel : BindableBase, IWorkspaceItem, IComparable<WorkspaceItemModel>
    {
        private string mName;
        private string mPath;
        private string mImmutablePath;
        private ItemType mItemType;
        private ItemType? mImmutableItemType;
        private bool mIsExpanded;
        private bool mIsSelected;
        private bool mIsVisible = true;
        private bool mUpdateAvailable;
        private WorkspaceItemModel mHostedItem;

        /// <summary>The parent item: another item or the workspace model.</summary>
        public IWorkspaceItem Parent { get; set; }

        /// <summary>The name shown.</summary>
        public string Name { get => mName; set => SetProperty(ref mName, value); }

        /// <summary>The type the item was made with; hosting a container does not change it.</summary>
        public ItemType ImmutableItemType { get => mImmutableItemType ?? mItemType; set => mImmutableItemType = value; }

        /// <summary>The type of the item now.</summary>
        public ItemType ItemType { get => mItemType; set => SetProperty(ref mItemType, value); }

        /// <summary>The file type code (see <see cref="WorkspaceConsts"/>).</summary>
        public int FileType { get; set; }

        /// <summary>The name of the item's kind.</summary>
        public string ItemTypeName { get; set; }

        /// <summary>The display name of the item's kind.</summary>
        public string ItemTypeDisplayName { get; set; }

        /// <summary>The indexed information of the file, when it has one.</summary>
        public FileInformation Info { get; set; }

        public bool IsContainer => ItemType != ItemType.File;

        public bool IsHostContainer => ItemType == ItemType.DirectoryContainerHost;

        public bool IsFile => ImmutableItemType == ItemType.File || ImmutableItemType == ItemType.FileContainer;

        /// <summary>The path without wildcards or parameters; the whole path when it has none.</summary>
        public string ImmutablePath { get => mImmutablePath ?? mPath; set => mImmutablePath = value; }

        /// <summary>The whole path, wildcards and parameters included.</summary>
        public string Path { get => mPath; set => SetProperty(ref mPath, value); }

        public string FileName => System.IO.Path.GetFileName(Path);

        public string ImmutableFileName => System.IO.Path.GetFileName(ImmutablePath);

        public bool CanAdd { get; set; } = true;

        public bool IsExpanded { get => mIsExpanded; set => SetProperty(ref mIsExpanded, value); }

        public bool IsSelected { get => mIsSelected; set => SetProperty(ref mIsSelected, value); }

        public bool IsVisible { get => mIsVisible; set => SetProperty(ref mIsVisible, value); }

        /// <summary>Whether a newer version of the item (an asset) is available on the server.</summary>
        public bool UpdateAvailable { get => mUpdateAvailable; set => SetProperty(ref mUpdateAvailable, value); }

        /// <summary>Whether the item lies in the workspace's miscellaneous files (it or a parent item is of that type).</summary>
        public bool IsUnderMiscellaneous => FileType == WorkspaceConsts.MISCELLANEOUS_FILE_TYPE || (Parent as WorkspaceItemModel)?.IsUnderMiscellaneous == true;

        public SortedObservableCollection<WorkspaceItemModel> Items { get; } = new SortedObservableCollection<WorkspaceItemModel>();

        public void AddItem(WorkspaceItemModel item)
        {
            item.Parent = this;
            Items.Add(item);
        }

        public void SetContainerMetadata(WorkspaceItemModel item)
        {
            mImmutableItemType = ImmutableItemType;
            mHostedItem = item;
            ItemType = ItemType.DirectoryContainerHost;
            UpdateContainerMetadata();
        }

        public void ClearContaierMetadata()
        {
            mHostedItem = null;
            ItemType = ImmutableItemType;
            Info = null;
        }

        public void UpdateContainerMetadata()
        {
            if (mHostedItem != null)
            {
                Info = mHostedItem.Info;
                FileType = mHostedItem.FileType;
            }
        }

        public WorkspaceItemModel GetHostedItem() => mHostedItem;

        public string GetRootPath() => Parent?.GetRootPath();

        /// <summary>Finds this item or one below it by path (case ignored).</summary>
        public WorkspaceItemModel GetItem(string path)
        {
            if (string.Equals(Path, path, StringComparison.OrdinalIgnoreCase) || string.Equals(ImmutablePath, path, StringComparison.OrdinalIgnoreCase))
            {
                return this;
            }

            return Items.Select(i => i.GetItem(path)).FirstOrDefault(i => i != null);
        }

        public int CompareTo(WorkspaceItemModel other)
        {
            if (other is null)
            {
                return 1;
            }

            int byKind = IsFile.CompareTo(other.IsFile);
            if (byKind != 0)
            {
                return byKind;
            }

            int byType = FileType.CompareTo(other.FileType);
            return byType != 0 ? byType : string.Compare(Name, other.Name, StringComparison.OrdinalIgnoreCase);
        }

        public override string ToString() => Path;
    }
}
