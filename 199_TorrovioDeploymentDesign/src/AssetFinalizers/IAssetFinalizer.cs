/*
 * Contract for finalizers that process a component and report which package types they handle.
 */
using RaltaRix.Design;
using Torrovio.Deployment.Design.Models;

namespace Torrovio.Deployment.Design.AssetFinalizers;

public interface IAssetFinalizer
{
    void FinalizeAsset(ComponentIdentity compId);

    bool Supports(PackageType packageType);
}
