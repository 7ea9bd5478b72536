namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// The upgrade step that converts the usages of RuntimeLoader.ShowRobotInspector to IRobotRuntimeHelperService.ShowForm.
    /// </summary>
    public interface IConvertToRobotRuntimeHelperStep : ILegacyUpgradeStep
    {
    }
}
