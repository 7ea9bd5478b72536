using System;
using Torrovio.Studio.Shared.Models;

namespace Torrovio.Studio.Exports
{
    /// <summary>
    /// Deploys the open project, whole or one of its assets, and tells when an asset has been deployed.
    /// </summary>
    public interface IDeploymentService
    {
        /// <summary>
        /// Raised after an asset has been deployed, so the views showing its version refresh it.
        /// </summary>
        event EventHandler AssetDeployed;

        /// <summary>
        /// Deploys the project; the result says whether it succeeded, failed (at which stage) or was cancelled.
        /// </summary>
        DeploymentResult Deploy();

        /// <summary>
        /// Deploys the asset of the given id.
        /// </summary>
        void DeployAsset(string assetId);
    }
}
