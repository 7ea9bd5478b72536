/*
 * Reports version strings for workspace paths. It uses the asset manager for asset metadata and
 * the workspace index to map a path to a file id. Both methods throw on a null or empty path and
 * return null when no version applies.
 */
namespace Torrovio.Studio.Plugin.Imports
{
    using System;
    using Torrovio.RaltaRix;
    using Torrovio.RaltaRix.Design;
    using Torrovio.Studio.Exports;
    using Torrovio.Studio.Shared;

    [Service(typeof(IFilePropertiesService), ServiceType.Composite, SupportedContainers.WinForms | SupportedContainers.Web)]
    public class FilePropertiesService : IFilePropertiesService
    {
        private readonly ICapabilitiesService mCapabilitiesService;
        private readonly IAssetManager mAssetManager;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;

        public FilePropertiesService(ICapabilitiesService capabilitiesService, IAssetManager assetManager, IWorkspaceIndexService workspaceIndexService)
        {
            this.mCapabilitiesService = capabilitiesService;
            this.mAssetManager = assetManager;
            this.mWorkspaceIndexService = workspaceIndexService;
        }

        /// <summary>
        /// Checks run in order. A project asset returns its version from IsProjectAsset, even when
        /// that is null. A path that is not a container file returns null. An asset item returns
        /// its asset info version. Otherwise the indexed file id selects the asset version.
        /// </summary>
        public string GetFileVersion(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            if (this.mAssetManager.IsProjectAsset(path, out var assetVersion))
            {
                return assetVersion?.ToString();
            }

            if (!this.mCapabilitiesService.IsContainerFile(path))
            {
                return null;
            }

            if (this.mAssetManager.IsAssetItem(path))
            {
                return this.mAssetManager.GetAssetInfo(path)?.Version?.ToString();
            }

            // A path missing from the index gives a null id and so a null result.
            var fileId = this.mWorkspaceIndexService.GetFile(path)?.Id;
            if (string.IsNullOrEmpty(fileId))
            {
                return null;
            }

            return this.mAssetManager.GetAssetVersion(fileId)?.ToString();
        }

        /// <summary>
        /// Returns the runtime version only for container files that are also asset items; every
        /// other path gives null.
        /// </summary>
        public string GetRobotStudioVersion(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            if (!this.mCapabilitiesService.IsContainerFile(path))
            {
                return null;
            }

            if (!this.mAssetManager.IsAssetItem(path))
            {
                return null;
            }

            return this.mAssetManager.GetAssetInfo(path)?.RuntimeVersion?.ToString();
        }
    }
}
