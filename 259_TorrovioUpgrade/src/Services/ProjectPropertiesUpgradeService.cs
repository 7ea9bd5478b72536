/*
 * Holds the workspace file model for one path in memory and writes it back after every change.
 * Initialize must run first. It loads the model through the workspace file information service and
 * replaces any null Upgrade, Settings or exclude collections with empty ones, so the getters and
 * setters never meet null. Getters hand back the model's live collections, so edits made through
 * them are written out only when a later setter calls SaveSettings.
 */
using Newtonsoft.Json;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Models;
using System;
using System.Collections.Generic;

namespace Torrovio.Upgrade.Services
{
    [Service(typeof(IProjectPropertiesUpgradeService), ServiceType.Transient)]
    public class ProjectPropertiesUpgradeService : IProjectPropertiesUpgradeService
    {
        private readonly IWorkspaceFileInformationService mWorkspaceFileInformationService;

        /// <summary>
        /// Both fields are set by Initialize; a null mWorkspaceFileInfo is what VerifyInitialized
        /// treats as not initialized.
        /// </summary>
        private string mPath;
        private WorkspaceFileInfo mWorkspaceFileInfo;

        public ProjectPropertiesUpgradeService(IWorkspaceFileInformationService workspaceFileInformationService)
        {
            mWorkspaceFileInformationService = workspaceFileInformationService;
        }

        public void Initialize(string path)
        {
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException("path");

            mPath = path;
            mWorkspaceFileInfo = mWorkspaceFileInformationService.GetModel(mPath);
            if (mWorkspaceFileInfo.Upgrade == null)
                mWorkspaceFileInfo.Upgrade = new Dictionary<string, string>();
            if (mWorkspaceFileInfo.Settings == null)
                mWorkspaceFileInfo.Settings = new List<KeyValuePair<string, object>>();
            if (mWorkspaceFileInfo.DeploymentExcludePatterns == null)
                mWorkspaceFileInfo.DeploymentExcludePatterns = new List<string>();
            if (mWorkspaceFileInfo.ExcludePatterns == null)
                mWorkspaceFileInfo.ExcludePatterns = new List<string>();
        }

        public IEnumerable<string> GetExclude()
        {
            VerifyInitialized();

            return mWorkspaceFileInfo.ExcludePatterns;
        }

        public IEnumerable<string> GetDeploymentExclude()
        {
            VerifyInitialized();

            return mWorkspaceFileInfo.DeploymentExcludePatterns;
        }

        public Dictionary<string, string> GetUpgrade()
        {
            VerifyInitialized();

            return mWorkspaceFileInfo.Upgrade;
        }

        public object GetSettings()
        {
            VerifyInitialized();

            return mWorkspaceFileInfo.Settings;
        }

        public void SetExclude(IEnumerable<string> excludes)
        {
            VerifyInitialized();

            // The list is emptied and refilled in place. A null argument therefore leaves it empty
            // rather than null, and the model keeps the same list object.
            mWorkspaceFileInfo.ExcludePatterns.Clear();
            if (excludes != null)
                mWorkspaceFileInfo.ExcludePatterns.AddRange(excludes);

            SaveSettings();
        }

        public void SetDeploymentExclude(IEnumerable<string> deploymentExcludes)
        {
            VerifyInitialized();

            mWorkspaceFileInfo.DeploymentExcludePatterns.Clear();
            if (deploymentExcludes != null)
                mWorkspaceFileInfo.DeploymentExcludePatterns.AddRange(deploymentExcludes);

            SaveSettings();
        }

        public void SetUpgrade(Dictionary<string, string> metadata)
        {
            VerifyInitialized();

            if (metadata == null)
                throw new ArgumentNullException("metadata");

            // Unlike the exclude setters, this stores the caller's dictionary itself, so later
            // changes the caller makes to it alter the model too. Null is refused to keep the
            // non-null rule set up by Initialize.
            mWorkspaceFileInfo.Upgrade = metadata;

            SaveSettings();
        }

        public void SetSettings(object settings)
        {
            VerifyInitialized();

            if (settings == null)
                throw new ArgumentNullException("settings");

            // Any object replaces the settings, not only the list type that Initialize creates.
            mWorkspaceFileInfo.Settings = settings;

            SaveSettings();
        }

        private void VerifyInitialized()
        {
            if (mWorkspaceFileInfo == null)
                throw new ApplicationException();
        }

        private void SaveSettings()
        {
            // The whole model is saved to the path given to Initialize, not just the part that
            // changed.
            mWorkspaceFileInformationService.Save(mPath, mWorkspaceFileInfo);
        }
    }
}
