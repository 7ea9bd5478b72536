namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// The upgrade step that converts the file utilities of design component files to the file service.
    /// </summary>
    public interface IConvertToFileServiceStep : ILegacyUpgradeStep
    {
    }
}
