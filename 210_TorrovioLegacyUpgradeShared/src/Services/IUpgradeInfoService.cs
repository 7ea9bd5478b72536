/*
 * Holds the project directory once Initialize has set it.
 */
namespace Torrovio.LegacyUpgrade.Shared.Services
{
    public interface IUpgradeInfoService
    {
        void Initialize(string projectDirectory);
        string ProjectDirectory { get; }
    }
}
