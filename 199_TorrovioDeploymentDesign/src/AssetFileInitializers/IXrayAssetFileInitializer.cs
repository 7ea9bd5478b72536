namespace Torrovio.Deployment.Design.AssetFileInitializers;

/// <summary>
/// Initializes an Xray item file (a file under "_xray_") of an asset and mounts it in the project.
/// </summary>
public interface IXrayAssetFileInitializer : IAssetFileInitializer
{
}
