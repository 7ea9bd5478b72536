namespace Torrovio.Deployment.Design.AssetFileInitializers;

/// <summary>
/// Initializes an item file of an asset that needs no special handling.
/// </summary>
public interface IDefaultAssetFileInitializer : IAssetFileInitializer
{
}
