/*
 * Adds an overload taking both the previous and the new component identity.
 */
using RaltaRix.Design;

namespace Torrovio.Deployment.Design.AssetFinalizers;

public interface IXrayAssetFinalizer : IAssetFinalizer
{
    void FinalizeAsset(ComponentIdentity oldCompId, ComponentIdentity newCompId);
}
