/*
 * Updates an asset's X-Ray checksum through the X-Ray file modifier service and registers as a
 * secondary finalizer through its base class. Supports is true only for Asset packages, so
 * ProjectAsset is not handled here.
 */
using System;
using Torrovio.RaltaRix;
using RaltaRix.Design;
using Torrovio.Deployment.Design.Models;
using Torrovio.Deployment.Design.Services;
using Torrovio.Design.Services;

namespace Torrovio.Deployment.Design.AssetFinalizers;

[Service(typeof(IXrayAssetFinalizer), ServiceType.SingletonInstance, SupportedContainers.Studio)]
public class XrayAssetFinalizer : BaseSecondaryAssetFinalizer, IXrayAssetFinalizer
{
    private readonly IXrayFileModifierService mXrayFileModifierService;
    
    public XrayAssetFinalizer(IAssetFinalizerManager assetFinalizerManager, IXrayFileModifierService xrayFileModifierService)
        : base(assetFinalizerManager)
    {
        mXrayFileModifierService = xrayFileModifierService;
    }

    public override bool Supports(PackageType packageType)
    {
        return packageType switch
        {
            PackageType.Asset => true,
            _ => false,
        };
    }

    public override void FinalizeAsset(ComponentIdentity compId)
    {
        // The single-identity form passes a null previous identity, so only the new identity is
        // required.
        FinalizeAsset(null, compId);
    }

    public void FinalizeAsset(ComponentIdentity oldCompId, ComponentIdentity newCompId)
    {
        if (ComponentIdentity.IsNullOrEmpty(newCompId))
        {
            throw new ArgumentNullException(nameof(newCompId));
        }

        // Only newCompId is validated; oldCompId reaches the service even when null or empty.
        mXrayFileModifierService.UpdateXrayChecksum(oldCompId, newCompId);
    }
}
