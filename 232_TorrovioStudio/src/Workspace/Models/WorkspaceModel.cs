using System;
using System.Linq;
using Torrovio.Studio.Shared.Collections;

namespace Torrovio.Studio.Workspace.Models
{
    /// <summary>
    /// The root of the open workspace: the workspace file and the items below its directory.
    /// </summary>
    public class WorkspaceModel : IWorkspaceItem
    {
        public IWorkspaceItem Parent => null;

        /// <summary>The workspace's name (its file name without extension).</summary>
        public string Name { get; set; }

        public ItemType ImmutableItemType => ItemType.Directory;

        public ItemType ItemType => ItemType.Directory;

        public int FileType => WorkspaceConsts.WORKSPACE_FILE_TYPE;

        public bool IsContainer => true;

        public bool IsHostContainer => false;

        public bool IsFile => false;

        public string ImmutablePath => Path;

        /// <summary>The full path of the workspace file.</summary>
        public string Path { get; set; }

        public bool CanAdd { get; set; } = true;

        public SortedObservableCollection<WorkspaceItemModel> Items { get; } = new SortedObservableCollection<WorkspaceItemModel>();

        public void AddItem(WorkspaceItemModel item)
        {
            item.Parent = this;
            Items.Add(item);
        }

        public void SetContainerMetadata(WorkspaceItemModel item)
        {
        }

        public void ClearContaierMetadata()
        {
        }

        public void UpdateContainerMetadata()
        {
        }

        public WorkspaceItemModel GetHostedItem() => null;

        /// <summary>The workspace directory.</summary>
        public string GetRootPath() => System.IO.Path.GetDirectoryName(Path);

        /// <summary>Finds an item of the workspace by path (case ignored); null when none has it.</summary>
        public WorkspaceItemModel GetItem(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            return Items.Select(i => i.GetItem(path)).FirstOrDefault(i => i != null);
        }
    }
}
