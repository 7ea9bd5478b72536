namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// The upgrade step that decrypts and encrypts the xml nodes of design component files.
    /// </summary>
    public interface IEncryptionStep : ILegacyUpgradeStep
    {
    }
}
