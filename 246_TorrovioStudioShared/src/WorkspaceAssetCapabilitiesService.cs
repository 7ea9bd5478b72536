using RaltaRix.Design;
using Torrovio.Core.Shared;
using Torrovio.RaltaRix.Design;
using Torrovio.Shared;

namespace Torrovio.Studio.Shared
{
    /// <summary>
    /// Answers what the workspace's assets allow from the asset manager, which knows the assets of the open project.
    /// The asset manager is taken on first use: through the workspace's services it depends on the designer
    /// service, which depends on this one.
    /// </summary>
    [Registration(RegistrationType.Singleton, typeof(IWorkspaceAssetCapabilitiesService))]
    public class WorkspaceAssetCapabilitiesService : IWorkspaceAssetCapabilitiesService
    {
        private readonly IDIProvider mDIProvider;

        public WorkspaceAssetCapabilitiesService(IDIProvider diProvider)
        {
            mDIProvider = diProvider;
        }

        private IAssetManager mAssetManager => mDIProvider.GetInstance<IAssetManager>();

        /// <summary>
        /// A project holds assets in its assets folder, which it has while it is open.
        /// </summary>
        public bool SupportsAssets()
        {
            return !string.IsNullOrEmpty(mAssetManager.GetAssetsFolder());
        }

        public bool IsProjectAsset(string path) => mAssetManager.IsProjectAsset(path);

        public bool IsAssetRoot(string path) => mAssetManager.IsAssetRoot(path);

        public bool IsAssetItem(string path) => mAssetManager.IsAssetItem(path);

        public string GetFilePathById(string id, string callingPath) => mAssetManager.GetItemPath(new ComponentIdentity(id), callingPath, false);

        public string GetFileDescription(string path) => mAssetManager.GetFileDescription(path);
    }
}
