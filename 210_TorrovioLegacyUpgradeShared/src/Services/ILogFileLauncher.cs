/*
 * Contract for showing the upgrade log to the user.
 */
namespace Torrovio.LegacyUpgrade.Shared.Services
{
    public interface ILogFileLauncher
    {
        void ShowLog();
    }
}
