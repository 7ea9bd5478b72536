/*
 * Registry of asset finalizers, registered through two separate methods as primary or secondary,
 * from which callers request the finalizers for a PackageType.
 */
using System.Collections.Generic;

using Torrovio.Deployment.Design.AssetFinalizers;
using Torrovio.Deployment.Design.Contributors;

namespace Torrovio.Deployment.Design.Services;

public interface IAssetFinalizerManager
{
    void RegisterPrimaryFinalizer(IAssetFinalizer assetFinalizer);
    void RegisterSecondaryFinalizer(IAssetFinalizer assetFinalizer);

    IEnumerable<IAssetFinalizer> GetFinalizers(PackageType packageType);
}
