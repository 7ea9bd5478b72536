using RaltaRix.Design;

namespace Torrovio.Deployment.Design.Services
{
    /// <summary>
    /// This interface define methods to resolve deployment assets using an asset file.
    /// </summary>
    public interface IAssetDeploymentFileResolver : IDeploymentFileResolver
    {
        /// <summary>
        /// Initializes the instance using an asset component identity.
        /// </summary>
        /// <param name="assetId">The asset identity</param>
        void Initialize(ComponentIdentity assetId);
    }
}
