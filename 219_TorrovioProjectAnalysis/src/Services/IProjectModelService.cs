/*
 * Gives consumers the project model and individual automation models, with the same pause, lock
 * and change events the cache exposes.
 */
using System;
using RaltaRix.Design;
using Torrovio.ProjectAnalysis.Models;

namespace Torrovio.ProjectAnalysis.Services
{
    public interface IProjectModelService
    {
        ProjectModel GetProjectModel();

        AutomationModel GetAutomationModel(ComponentIdentity automationId);

        void PauseUpdates();

        void ResumeUpdates();

        event EventHandler CacheReady;

        event CacheUpdatedEventHandler CacheUpdated;

        void LockCache();

        void UnlockCache();
    }
}
