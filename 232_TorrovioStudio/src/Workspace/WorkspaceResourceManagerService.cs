using System;
using System.Collections.Generic;
using System.Linq;
using Torrovio.Core.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;

namespace Torrovio.Studio.Workspace
{
    /// <summary>
    /// The resource managers the workspace's resource factory made, by resource file: the first one added for a file
    /// stays. They follow the workspace: a renamed file's manager moves to its new path (and is initialized there), a
    /// removed file's goes, all go when the workspace closes; saving a designer saves the manager of its file (or of
    /// a resource file under it).
    /// </summary>
    [Registration(RegistrationType.Singleton, typeof(IResourceManagerService))]
    public class WorkspaceResourceManagerService : IResourceManagerService
    {
        private readonly Dictionary<string, IResourceManager> mResourceManagers = new Dictionary<string, IResourceManager>(StringComparer.OrdinalIgnoreCase);

        public WorkspaceResourceManagerService(IWorkspaceIndexService workspaceIndexService, IDesignerIndexService designerIndexService)
        {
            workspaceIndexService.Closed += (s, e) => Change(m => m.Clear());
            workspaceIndexService.FileRemoved += (s, e) => Change(m => m.Remove(e.FileInfo?.Path ?? string.Empty));
            workspaceIndexService.FileRenamed += WorkspaceIndexService_FileRenamed;
            designerIndexService.DesignerSaved += DesignerIndexService_DesignerSaved;
        }

        public IResourceManager GetResourceManager(string resourceFileName)
        {
            CheckName(resourceFileName);
            lock (mResourceManagers)
            {
                mResourceManagers.TryGetValue(resourceFileName, out var resourceManager);
                return resourceManager;
            }
        }

        public void AddResourceManager(string resourceFileName, IResourceManager resourceManager)
        {
            CheckName(resourceFileName);
            if (resourceManager == null)
            {
                throw new ArgumentNullException(nameof(resourceManager));
            }

            Change(m =>
            {
                if (!m.ContainsKey(resourceFileName))
                {
                    m.Add(resourceFileName, resourceManager);
                }
            });
        }

        private void WorkspaceIndexService_FileRenamed(object sender, FileRenamedEventArgs e)
        {
            Change(m =>
            {
                if (m.TryGetValue(e.OldPath, out var resourceManager))
                {
                    m.Remove(e.OldPath);
                    m[e.NewPath] = resourceManager;
                    resourceManager.Initialize(e.NewPath, resourceManager.AutoSave);
                }
            });
        }

        private void DesignerIndexService_DesignerSaved(object sender, DesignerSavedFileInformationEventArgs e)
        {
            var path = e.FileInfo?.Path;
            if (path == null)
            {
                return;
            }

            Change(m => m.Values.FirstOrDefault(r => r.Path != null && r.Path.StartsWith(path, StringComparison.OrdinalIgnoreCase))?.Save());
        }

        private void Change(Action<Dictionary<string, IResourceManager>> change)
        {
            lock (mResourceManagers)
            {
                change(mResourceManagers);
            }
        }

        private static void CheckName(string resourceFileName)
        {
            if (string.IsNullOrWhiteSpace(resourceFileName))
            {
                throw new ArgumentNullException(nameof(resourceFileName));
            }
        }
    }
}
