namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// The upgrade step that upgrades the automation execute methods.
    /// </summary>
    public interface IAutomationExecuteStep : ILegacyUpgradeStep
    {
    }
}
