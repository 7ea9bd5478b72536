using Torrovio.Upgrade.Upgraders;

namespace Torrovio.RaltaRix
{
    /// <summary>
    /// Upgrade verifier of the project file format.
    /// </summary>
    public interface IProjectFormatVerifier : IUpgradeVerifier
    {
    }
}
