using RaltaRix.Server;
using Torrovio.Core.Shared.Services;
using Torrovio.Deployment.Design.Models;
using Torrovio.Deployment.Design.Services;
using Torrovio.Deployment.Design.ViewModels;

namespace Torrovio.LegacyUpgrade.Shared.ViewModels;

/// <summary>
/// The asset dialog (<see cref="UI.Windows.AssetSelectorWindow"/>) of a legacy upgrade: it is given the name of a project
/// the solution uses and lists the assets offered, as the assets window does; its result is the asset picked for it,
/// null when cancelled.
/// </summary>
public class AssetSelectorViewModel : AssetBrowserViewModelBase<PackageAsset>
{
    // the studio version the assets window lists its assets for
    private const string STUDIO_VERSION = "25.1";

    public AssetSelectorViewModel(ICommandFactory commandFactory, IAssetModelHelper assetModelHelper, IProcessingIndicator processingIndicator, IAssetDownloadFactory assetDownloadFactory)
        : base(commandFactory, assetModelHelper, processingIndicator, assetDownloadFactory)
    {
    }

    public override void InitializeDialog(object arguments = null)
    {
        InitializeBrowser();
        Header = $"Select the asset for '{arguments}'";
        SelectedStudioVersion = STUDIO_VERSION;
    }

    protected internal override void AddExecute(object parameter)
    {
        var asset = (AssetItemModel)parameter;
        Result = new PackageAsset
        {
            PackageId = asset.PackageId,
            PackageName = asset.PackageName,
            PackageType = asset.PackageType,
            PackageVersion = asset.PackageVersion,
            RuntimeVersion = asset.RuntimeVersion,
            Description = asset.Description
        };
        CloseWindow = true;
    }

    protected override PackageAsset CreateEmptyResult() => null;
}
