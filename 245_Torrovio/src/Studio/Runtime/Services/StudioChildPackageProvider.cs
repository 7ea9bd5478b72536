/*
 * Supplies the child runtime packages for a Studio run by loading the project's asset package
 * files. Each file is opened through a file stream provider and given to the package loader; files
 * the loader rejects are left out, with no error. Retrieving every child package is not supported
 * and throws.
 */
using System.Collections.Generic;
using Torrovio.Core.Services;
using Torrovio.Deployment.Services;
using Torrovio.RaltaRix;
using Torrovio.Runtime.Core.Services;
using Torrovio.Shared;
using Torrovio.RaltaRix.Design;

namespace Torrovio.Studio.Runtime.Services
{
    [Service(typeof(IChildPackageProvider), ServiceType.Singleton, SupportedContainers.Studio)]
    public class StudioChildPackageProvider : IChildPackageProvider
    {
        private readonly IAssetManager mAssetManager;
        private readonly IPackageLoader mPackageLoader;
        private readonly IStreamProviderFactory mStreamProviderFactory;

        public StudioChildPackageProvider(IAssetManager assetManager, IPackageLoader packageLoader, IStreamProviderFactory streamProviderFactory)
        {
            mAssetManager = assetManager;
            mPackageLoader = packageLoader;
            mStreamProviderFactory = streamProviderFactory;
        }

        public IEnumerable<IRuntimePackage> GetChildPackages()
        {
            var childPackages = new List<IRuntimePackage>();
            // One stream per asset package file; the file path is also passed to the loader with
            // the stream.
            foreach (var packageFilePath in mAssetManager.GetProjectAssetPackageFiles())
            {
                var packageAssetStreamProvider = mStreamProviderFactory.CreateFileStreamProvider(packageFilePath);

                var packageAssetStream = packageAssetStreamProvider.OpenStream();
                // Only packages that load are added, so an empty list means no asset package files
                // or none that loaded.
                if (mPackageLoader.TryLoadPackage(packageAssetStream, packageFilePath, out var runtimePackage))
                {
                    childPackages.Add(runtimePackage);
                }
            }
            return childPackages;
        }

        public IEnumerable<IRuntimePackage> GetAllChildPackages()
        {
            // Only direct child packages are available in the Studio.
            throw new System.NotImplementedException("Retrieving all child packages is not supported in Studio.");
        }
    }
}
