/*
 * The four states take the implicit values 0 to 3, so NotStarted is the default value.
 */
namespace Torrovio.LegacyUpgrade.Shared.ViewModels
{
    /// <summary>
    /// Represents the status of an upgrade process.
    /// </summary>
    public enum UpgradeStatus
    {
        NotStarted,
        InProgress,
        Complete,
        Cancel
    }
}
