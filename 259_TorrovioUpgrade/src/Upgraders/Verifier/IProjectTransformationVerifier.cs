namespace Torrovio.Upgrade.Upgraders.Verifier
{
    /// <summary>
    /// Upgrade verifier of the transformation version of the project's design files.
    /// </summary>
    public interface IProjectTransformationVerifier : IUpgradeVerifier
    {
    }
}
