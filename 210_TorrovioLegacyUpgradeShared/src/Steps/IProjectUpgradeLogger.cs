/*
 * Declares two calls that each take a single string: one for progress messages and one for
 * completion.
 */
namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// Defines methods for logging messages related to project upgrade processes.
    /// </summary>
    public interface IProjectUpgradeLogger
    {
        void LogMessage(string message);
        void UpgradeProcessCompleted(string message);
    }
}
