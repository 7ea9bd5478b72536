/*
 * Declares a reader opened from a path that returns a named property as the caller's type
 * argument.
 */
namespace Torrovio.Upgrade.Services
{
    public interface IProjectSettingsUpgradeService
    {
        void Initialize(string path);

        T GetProperty<T>(string propertyName);
    }
}
