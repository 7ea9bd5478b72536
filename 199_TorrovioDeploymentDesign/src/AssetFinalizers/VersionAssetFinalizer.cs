/*
 * Bumps an asset's version in its saved settings for Asset and ProjectAsset packages, and
 * registers as a primary finalizer through its base class. It loads the component's settings,
 * records the current version as the base and in the history, raises the minor number, and saves
 * the settings back.
 */
using System;
using Torrovio.RaltaRix;
using RaltaRix.Design;
using Torrovio.Deployment.Design.Models;
using Torrovio.Deployment.Design.Services;

namespace Torrovio.Deployment.Design.AssetFinalizers;

[Service(typeof(IVersionAssetFinalizer), ServiceType.SingletonInstance, SupportedContainers.Studio)]
public class VersionAssetFinalizer : BasePrimaryAssetFinalizer, IVersionAssetFinalizer
{
    private readonly IAssetSettingsService mAssetSettingsService;
    
    public VersionAssetFinalizer(IAssetFinalizerManager assetFinalizerManager,
        IAssetSettingsService assetSettingsService)
        : base(assetFinalizerManager)
    {
        mAssetSettingsService = assetSettingsService;
    }

    public override bool Supports(PackageType packageType)
    {
        return packageType switch
        {
            PackageType.Asset or PackageType.ProjectAsset => true,
            _ => false,
        };
    }

    public override void FinalizeAsset(ComponentIdentity compId)
    {
        if (ComponentIdentity.IsNullOrEmpty(compId))
        {
            throw new ArgumentNullException(nameof(compId));
        }

        AssetSettingsModel model = mAssetSettingsService.GetSettings(compId.ToString(), true);
        
        // Parsing throws when model.Version is null or lacks at least a major.minor pair, for
        // example "1", so nothing is saved in that case.
        Version version = new Version(model.Version);
        
        model.BasedOnVersion = model.Version;
        // Example: "1.4" becomes "1.5" with BasedOnVersion "1.4". "1.4.2" also becomes "1.5"
        // because build and revision are dropped, and "1.4.2" is the value that goes into the
        // history.
        model.Version = new Version(version.Major, version.Minor + 1).ToString();
        if (!model.VersionHistory.Contains(version.ToString()))
        {
            model.VersionHistory.Add(version.ToString());
        }

        mAssetSettingsService.SaveSettings(compId.ToString(), model);
    }
}
