/*
 * Declares a single Save call for what's new settings.
 */
namespace Torrovio.Design.Services;

public interface IWhatsNewSettingsService
{
    void Save();
}
