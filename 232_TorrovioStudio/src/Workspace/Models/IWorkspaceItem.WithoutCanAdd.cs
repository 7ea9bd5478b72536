using Torrovio.Studio.Shared.Collections;

namespace Torrovio.Studio.Workspace.Models
{
    /// <summary>
    /// Represents a workspace item
    /// </summary>
    public interface IWorkspaceItem
    {
        /// <summary>
        /// Parent
        /// </summary>
        IWorkspaceItem Parent { get; }

        /// <summary>
        /// Name of item
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets immutable item type
        /// </summary>
        ItemType ImmutableItemType { get; }

        /// <summary>
        /// Gets item type
        /// </summary>
        ItemType ItemType { get; }

        /// <summary>
        /// Gets file type
        /// </summary>
        int FileType { get; }

        /// <summary>
        /// Determines if item is a container (file or directory).
        /// </summary>
        bool IsContainer { get; }

        /// <summary>
        /// Determines if item is container-host (file or directory).
        /// </summary>
        bool IsHostContainer { get; }

        /// <summary>
        /// Determines if item is a file
        /// </summary>
        bool IsFile { get; }

        /// <summary>
        /// Gets path without wildcard or parameters
        /// </summary>
        string ImmutablePath { get; }

        /// <summary>
        /// Gets whole path including wildchards and parameters
        /// </summary>
        string Path { get; }

        /// <summary>
        /// Gets items
        /// </summary>
        SortedObservableCollection<WorkspaceItemModel> Items { get; }

        /// <summary>
        /// Adds a child item to workspace model item.
        /// </summary>
        /// <param name="item"></param>
        void AddItem(WorkspaceItemModel item);

        /// <summary>
        /// Sets properties of container item.
        /// </summary>
        /// <param name="item"></param>
        void SetContainerMetadata(WorkspaceItemModel item);

        /// <summary>
        /// Clears container item.
        /// </summary>
        void ClearContaierMetadata();

        /// <summary>
        /// Updates container item.
        /// </summary>
        void UpdateContainerMetadata();

        /// <summary>
        /// Gets container-host item.
        /// </summary>
        WorkspaceItemModel GetHostedItem();

        /// <summary>
        /// Gets root path of container.
        /// </summary>
        /// <returns></returns>
        string GetRootPath();
    }
}
