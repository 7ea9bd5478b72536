/*
 * Exposes asset cleanup status and an event raised when an asset is replaced.
 */
namespace Torrovio.RaltaRix.Design;

public interface IAssetReplacementStatusService
{
    bool CleaningUpAsset { get; }
    event AssetReplacedEventHandler AssetReplaced;
}
