/*
 * Responds to the creation of a workspace by preparing the project properties finalizer with the
 * running product version and the new workspace file. It then runs the finalizer's upgrade only
 * when the finalizer asks for one. The service is registered per instance, and its finalizer is
 * supplied through the constructor.
 */
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Studio.Exports;
using Torrovio.Upgrade.Upgraders.Finalizer;
using System;
using System.Collections.Generic;

namespace Torrovio.Upgrade.Services
{
    [Service(typeof(IWorkspaceCreatorNotifier), ServiceType.Instance)]
    public class WorkspaceCreatorNotifier : IWorkspaceCreatorNotifier
    {
        private readonly IProjectPropertiesFinalizer mProjectSettingsUpgrader;
        private readonly IApplicationInformation mApplicationInformation;

        public WorkspaceCreatorNotifier(IProjectPropertiesFinalizer projectSettingsUpgrader, IApplicationInformation applicationInformation)
        {
            mProjectSettingsUpgrader = projectSettingsUpgrader;
            mApplicationInformation = applicationInformation;
        }

        public void WorkspaceCreated(string workspaceFile)
        {
            // A null or empty file name is rejected before the finalizer is touched.
            if (string.IsNullOrEmpty(workspaceFile))
            {
                throw new ArgumentNullException(nameof(workspaceFile));
            }
            // Initialize runs on every notification, before ShouldUpgrade and Upgrade, so both
            // calls work against the workspace file that was just created.
            mProjectSettingsUpgrader.Initialize(mApplicationInformation.ProductVersion, workspaceFile);
            if (mProjectSettingsUpgrader.ShouldUpgrade())
            {
                mProjectSettingsUpgrader.Upgrade(out IEnumerable<ProjectUpgradeError> errors);
            }
        }
    }
}
