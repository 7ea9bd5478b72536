/*
 * Produces ready-to-use asset readers. It resolves an IAssetReader from the DI container and
 * initializes it with the given package file before returning it, so callers never receive an
 * uninitialized reader.
 */
using Torrovio.RaltaRix;
using Torrovio.Shared;
using System;

namespace Torrovio.Deployment.Design.Services
{
    /// <summary>
    /// Provides methods to get instance of <see cref="IAssetReader"/> for a given asset package file.
    /// </summary>
    [Service(typeof(IAssetReaderFactory), ServiceType.Singleton, SupportedContainers.All)]
    public class AssetReaderFactory : IAssetReaderFactory
	{
		private readonly IDIProvider mDiProvider;
        public AssetReaderFactory(IDIProvider diProvider)
        {
            mDiProvider = diProvider;
        }

        public IAssetReader CreateReader(string assetPackageFile)
        {
            if (string.IsNullOrEmpty(assetPackageFile))
            {
                throw new ArgumentNullException(nameof(assetPackageFile));
            }
            // The cast requires the resolved reader to also implement IAssetReaderInitialization,
            // as AssetReader does; a reader without it would throw InvalidCastException.
            IAssetReader reader = mDiProvider.GetInstance<IAssetReader>();
            ((IAssetReaderInitialization)reader).Initialize(assetPackageFile);
            return reader;
        }
	}
}
