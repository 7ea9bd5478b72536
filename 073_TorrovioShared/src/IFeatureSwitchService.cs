/*
 * Contract that asks whether a named feature is on, optionally with a fallback status.
 */
namespace Torrovio.Shared
{
    public interface IFeatureSwitchService
    {
        bool IsEnabled(string featureName);
        bool IsEnabled(string featureName, bool defaultStatus);
    }
}
