namespace Torrovio.Deployment.Design.AssetFinalizers;

/// <summary>
/// Moves the version of an asset on once it is finalized.
/// </summary>
public interface IVersionAssetFinalizer : IAssetFinalizer
{
}
