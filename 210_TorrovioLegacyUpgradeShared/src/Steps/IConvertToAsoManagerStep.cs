namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// The upgrade step that converts the ASO Manager of design component files to the AsoManagerService.
    /// </summary>
    public interface IConvertToAsoManagerStep : ILegacyUpgradeStep
    {
    }
}
