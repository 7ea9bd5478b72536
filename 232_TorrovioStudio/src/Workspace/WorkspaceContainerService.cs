/*
 * Works out which file container a workspace item belongs to by walking the workspace model's
 * parent chain and using the index service to map ids and paths to file records. Lookups by id
 * first get a path from the index, then use the same path-based walk. A missing model, item or
 * container gives null, while an empty argument throws. Item-added notifications are checked and
 * then passed on to the workspace service.
 */
namespace Torrovio.Studio.Workspace
{
  using Torrovio.Core.Shared;
  using Torrovio.Studio.Shared;
  using Torrovio.Studio.Workspace.Models;

  using System;

  [Registration(RegistrationType.Singleton)]
  public class WorkspaceContainerService : IWorkspaceContainerService
  {
    private readonly IWorkspaceService mWorkspaceService;
    private readonly IWorkspaceIndexService mWorkspaceIndexService;

    public WorkspaceContainerService(IWorkspaceService workspaceService, IWorkspaceIndexService workspaceIndexService)
    {
      mWorkspaceService = workspaceService;
      mWorkspaceIndexService = workspaceIndexService;
    }

    /// <summary>
    /// An id the index does not know gives null; otherwise the result depends only on that file's
    /// path.
    /// </summary>
    public FileInformation? GetContainerFile(string id)
    {
      if (string.IsNullOrEmpty(id))
      {
        throw new ArgumentNullException(nameof(id));
      }

      var file = mWorkspaceIndexService.GetFileById(id);

      if (file is null)
      {
        return null;
      }

      return GetContainerFileByPath(file.Path);
    }

    public FileInformation? GetContainerFileByPath(string path)
    {
      if (string.IsNullOrEmpty(path))
      {
        throw new ArgumentNullException(nameof(path));
      }

      WorkspaceItemModel? item = mWorkspaceService.Model?.GetItem(path);

      if (item is null)
      {
        return null;
      }

      // Directory container hosts count as belonging to no container, even when they sit inside
      // one.
      if (item.ItemType == ItemType.DirectoryContainerHost)
      {
        return null;
      }

      // A container item resolves to itself and returns the model's own info, with no index
      // lookup.
      if (item.ItemType == ItemType.FileContainer)
      {
        return item.Info;
      }

      // Climb until the next parent is a FileContainer or there is no parent; e.g. for a/b/c
      // inside container a, the walk stops at b, and b's parent a is then looked up in the index.
      while (item.Parent is WorkspaceItemModel parent && parent.ItemType != ItemType.FileContainer)
      {
        item = parent;

        if (item.Parent is null)
        {
          break;
        }
      }

      if (item.Parent is WorkspaceItemModel parentItem && parentItem.ItemType == ItemType.FileContainer)
      {
        return mWorkspaceIndexService.GetFile(parentItem.Path);
      }

      return null;
    }

    public string? GetParentContainerPath(string path)
    {
      // The nearest FileContainer above the item (never the item itself); null at the root.
      IWorkspaceItem? item = mWorkspaceService.Model?.GetItem(path)?.Parent;

      while (item is WorkspaceItemModel parent && parent.ItemType != ItemType.FileContainer)
      {
        item = parent.Parent;
      }

      return (item as WorkspaceItemModel)?.Path;
    }

    public void NotifyContainerItemAdded(string parentPath, string path)
    {
      // Whitespace-only paths are rejected here, a stricter check than the empty check used by the
      // lookups.
      if (string.IsNullOrWhiteSpace(parentPath))
      {
        throw new ArgumentNullException(nameof(parentPath));
      }

      if (string.IsNullOrWhiteSpace(path))
      {
        throw new ArgumentNullException(nameof(path));
      }

      mWorkspaceService.NotifyContainerItemAdded(parentPath, path);
    }
  }
}
