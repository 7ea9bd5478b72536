namespace Torrovio.Deployment.Design.Services;

/// <summary>
/// Checks the assets of a project as it opens and asks to upgrade those that cannot be loaded.
/// </summary>
public interface IAssetsUpgradeMonitor
{
}
