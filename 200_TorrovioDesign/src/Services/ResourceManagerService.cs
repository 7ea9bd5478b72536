/*
 * Caches one resource manager per resource file path and keeps that cache in step with the
 * workspace: entries are dropped when a file is removed or the workspace closes, re-keyed when a
 * file is renamed, and saved when a designer file is saved. Event handlers are attached in the
 * constructor and detached by Dispose.
 */
namespace Torrovio.Design.Services;

using Torrovio.RaltaRix;
using Torrovio.Studio.Shared;
using System;
using System.Collections.Generic;
using System.Linq;

[Service(typeof(IResourceManagerService), ServiceType.Internal, SupportedContainers.Studio)]
public class ResourceManagerService : IResourceManagerService, IDisposable
{
    /// <summary>
    /// Keyed by resource file path with the default case-sensitive string comparer; every access
    /// locks on this dictionary.
    /// </summary>
    private readonly Dictionary<string, IResourceManager> mResourceManagers = [];
    private IWorkspaceIndexService mWorkspaceIndexService;
    private IDesignerIndexService mDesignerIndexService;

    public ResourceManagerService(IWorkspaceIndexService workspaceIndexService, IDesignerIndexService designerIndexService)
    {
        mWorkspaceIndexService = workspaceIndexService;
        mDesignerIndexService = designerIndexService;
        mWorkspaceIndexService.Closed += WorkspaceIndexService_Closed;
        mWorkspaceIndexService.FileRenamed += WorkspaceIndexService_FileRenamed;
        mWorkspaceIndexService.FileRemoved += WorkspaceIndexService_FileRemoved;
        mDesignerIndexService.DesignerSaved += DesignerIndexService_DesignerSaved;
    }

    public void Dispose()
    {
        if (mWorkspaceIndexService != null)
        {
            mWorkspaceIndexService.Closed -= WorkspaceIndexService_Closed;
            mWorkspaceIndexService.FileRenamed -= WorkspaceIndexService_FileRenamed;
            mWorkspaceIndexService.FileRemoved -= WorkspaceIndexService_FileRemoved;
            mWorkspaceIndexService = null;
        }

        if (mDesignerIndexService != null)
        {
            mDesignerIndexService.DesignerSaved -= DesignerIndexService_DesignerSaved;
            mDesignerIndexService = null;
        }
    }

    public IResourceManager GetResourceManager(string resourceFileName)
    {
        if (string.IsNullOrWhiteSpace(resourceFileName))
        {
            throw new ArgumentNullException(nameof(resourceFileName));
        }

        lock (mResourceManagers)
        {
            mResourceManagers.TryGetValue(resourceFileName, out IResourceManager resourceManager);
            return resourceManager;
        }
    }

    /// <summary>
    /// First registration wins: a second manager for the same path is ignored, not stored.
    /// </summary>
    public void AddResourceManager(string resourceFileName, IResourceManager resourceManager)
    {
        if (string.IsNullOrWhiteSpace(resourceFileName))
        {
            throw new ArgumentNullException(nameof(resourceFileName));
        }

        if (resourceManager == null)
        {
            throw new ArgumentNullException(nameof(resourceManager));
        }

        lock (mResourceManagers)
        {
            if (mResourceManagers.ContainsKey(resourceFileName))
            {
                return;
            }

            mResourceManagers.Add(resourceFileName, resourceManager);
        }
    }

    private void WorkspaceIndexService_FileRemoved(object sender, FileInformationEventArgs e)
    {
        if (e.FileInfo == null)
        {
            return;
        }

        lock (mResourceManagers)
        {
            // Only an entry whose key equals the removed file's path exactly is dropped, and the
            // manager is not saved first.
            if (mResourceManagers.ContainsKey(e.FileInfo.Path))
            {
                mResourceManagers.Remove(e.FileInfo.Path);
            }
        }
    }

    private void WorkspaceIndexService_FileRenamed(object sender, FileRenamedEventArgs e)
    {
        lock (mResourceManagers)
        {
            if (mResourceManagers.ContainsKey(e.OldPath) &&
                mResourceManagers.TryGetValue(e.OldPath, out IResourceManager resourceManager))
            {
                // The manager moves to the new key and is re-pointed at the new path with its
                // AutoSave kept; Dictionary.Add throws if the new path is already cached.
                mResourceManagers.Remove(e.OldPath);
                mResourceManagers.Add(e.NewPath, resourceManager);
                resourceManager.Initialize(e.NewPath, resourceManager.AutoSave);
            }
        }
    }

    private void WorkspaceIndexService_Closed(object sender, EventArgs e)
    {
        lock (mResourceManagers)
        {
            // Managers are discarded without being saved.
            mResourceManagers.Clear();
        }
    }

    private void DesignerIndexService_DesignerSaved(object sender, DesignerSavedFileInformationEventArgs e)
    {
        if (e.FileInfo == null)
        {
            return;
        }

        lock (mResourceManagers)
        {
            // Matches case-insensitively on each manager's own Path, either equal to the saved
            // file's path or starting with it; only the first match is saved. With no match the
            // default pair's Value is null and nothing happens.
            var resource = mResourceManagers
                .FirstOrDefault(r => r.Value.Path.Equals(e.FileInfo.Path, StringComparison.OrdinalIgnoreCase) || r.Value.Path.StartsWith(e.FileInfo.Path, StringComparison.OrdinalIgnoreCase))
                .Value;

            resource?.Save();
        }
    }
}
