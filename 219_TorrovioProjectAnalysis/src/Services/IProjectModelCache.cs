/*
 * Defines a disposable cache of project and component models. It is first initialized from a
 * project path, the global container id and the file list, then kept current per file. Updates can
 * be paused and resumed, and events report when the cache is ready and when it changes.
 */
using System;
using System.Collections.Generic;
using RaltaRix.Design;
using Torrovio.Core.Shared;
using Torrovio.ProjectAnalysis.Models;

namespace Torrovio.ProjectAnalysis.Services
{
    public delegate void CacheUpdatedEventHandler(object sender, CacheUpdatedEventArgs e);

    public interface IProjectModelCache : IDisposable
    {
        void Initialize(string projectPath, ComponentIdentity globalContainerId, IEnumerable<FileInformation> projectFiles);

        void UpdateDesignComponentModel(FileInformation fileInfo);

        void UpdateDesignComponentModels(IEnumerable<FileInformation> fileInfos);

        void RemoveDesignComponent(FileInformation fileInfo);

        ProjectModel GetProjectModel();

        DesignComponentModel GetDesignComponentModel(ComponentIdentity designCompId);

        /// <summary>
        /// PauseUpdates and ResumeUpdates are a pair, as are LockCache and UnlockCache.
        /// </summary>
        void PauseUpdates();

        void ResumeUpdates();

        void Close();

        event EventHandler CacheReady;

        event CacheUpdatedEventHandler CacheUpdated;

        void LockCache();

        void UnlockCache();
    }
}
