namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// The upgrade step that fixes the PortName and ParentMemberName attributes of the Link To and From elements in automation files.
    /// </summary>
    public interface ILinkPortNameFixStep : ILegacyUpgradeStep
    {
    }
}
