namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// The upgrade step that converts TimeSpanUtils of design component files to the TimeSpanService.
    /// </summary>
    public interface IConvertToTimeSpanServiceStep : ILegacyUpgradeStep
    {
    }
}
