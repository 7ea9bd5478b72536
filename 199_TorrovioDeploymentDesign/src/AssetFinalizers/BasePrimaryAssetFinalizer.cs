/*
 * Base for primary asset finalizers. Subclasses supply Supports and FinalizeAsset, and Initialize
 * hands the instance to the finalizer manager through RegisterPrimaryFinalizer, so a subclass is
 * registered only once Initialize has run.
 */
using RaltaRix.Design;
using Torrovio.RaltaRix;
using Torrovio.Deployment.Design.Models;
using Torrovio.Deployment.Design.Services;

namespace Torrovio.Deployment.Design.AssetFinalizers;

public abstract class BasePrimaryAssetFinalizer : IAssetFinalizer, IStartupInitialization
{
    private readonly IAssetFinalizerManager mAssetFinalizerManager;

    public abstract void FinalizeAsset(ComponentIdentity compId);

    public abstract bool Supports(PackageType packageType);
    
    protected BasePrimaryAssetFinalizer(IAssetFinalizerManager assetFinalizerManager)
    {
        mAssetFinalizerManager = assetFinalizerManager;
    }

    public void Initialize()
    {
        mAssetFinalizerManager.RegisterPrimaryFinalizer(this);
    }
}
