namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// The upgrade step that converts the StartMyDay component of design component files to the StartMyDayService.
    /// </summary>
    public interface IConvertToStartMyDayStep : ILegacyUpgradeStep
    {
    }
}
