namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// The upgrade step that cleans up the AssemblyReferences values of all design component files.
    /// </summary>
    public interface IAssemblyReferencesCleanupStep : ILegacyUpgradeStep
    {
    }
}
