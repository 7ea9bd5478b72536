using System;
using Torrovio.Core.Shared.Services;
using Torrovio.Deployment.Design.Windows;
using Torrovio.RaltaRix;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Models;

namespace Torrovio.Deployment.Design.Services
{
    /// <summary>
    /// Deploys the open project, or one of its assets, through the deploy dialog: the dialog is given the kind of
    /// deployment and the id of the project or asset (<see cref="ViewModels.DeployViewModel.InitializeDialog(object)"/>)
    /// and its result is the deployment's. A dialog closed without a result counts as cancelled.
    /// </summary>
    [Service(typeof(IDeploymentService), ServiceType.Singleton, SupportedContainers.Studio)]
    public class DeploymentService : IDeploymentService
    {
        private readonly IDialogService mDialogService;
        private readonly IProjectInformationService mProjectInformationService;

        public DeploymentService(IDialogService dialogService, IProjectInformationService projectInformationService)
        {
            mDialogService = dialogService;
            mProjectInformationService = projectInformationService;
        }

        /// <inheritdoc />
        public event EventHandler AssetDeployed;

        /// <inheritdoc />
        public DeploymentResult Deploy()
        {
            return ShowDeployDialog(DeploymentType.Project, mProjectInformationService.ProjectId);
        }

        /// <summary>
        /// Deploys the asset of the given id; once it has been deployed, <see cref="AssetDeployed"/> is raised.
        /// </summary>
        public void DeployAsset(string assetId)
        {
            if (ShowDeployDialog(DeploymentType.Asset, assetId).Status == DeploymentStatus.Ok)
            {
                AssetDeployed?.Invoke(this, EventArgs.Empty);
            }
        }

        private DeploymentResult ShowDeployDialog(DeploymentType deploymentType, string packageId)
        {
            return mDialogService.ShowDialog<DeployWindow, DeploymentResult>(new object[] { deploymentType, packageId })
                ?? new DeploymentResult { Status = DeploymentStatus.Cancelled };
        }
    }
}
