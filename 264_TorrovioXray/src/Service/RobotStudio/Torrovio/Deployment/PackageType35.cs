/*
 * Distinguishes a project package from an asset package, stored as 0 and 1.
 */
namespace Torrovio.Xray.Service.RobotStudio.Torrovio.Deployment
{
    public enum PackageType35
    {
        Project = 0,
        Asset = 1
    }
}
