namespace Torrovio.LegacyUpgrade.Shared.Services
{
    public static class Constants
    {
        /// <summary>
        /// The log category of the legacy upgrade (the one its steps log under).
        /// </summary>
        public const string UPGRADE_CATEGORY = "Upgrade";
    }
}
