namespace Torrovio.LegacyUpgrade.Shared.Services
{
    /// <summary>
    /// Copies the default legacy upgrade config file to the user's config location at startup, once.
    /// </summary>
    public interface ILegacyUpgradeConfigInitializationService
    {
    }
}
