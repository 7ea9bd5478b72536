/*
 * Loads Citrix settings using a remoting dependency provider.
 */
using Torrovio.Shared;

namespace Torrovio.Citrix.Services
{
    public interface ICitrixSettingsLoader
    {
        void LoadSettings(IDIProvider remotingDIProvider);
    }
}
