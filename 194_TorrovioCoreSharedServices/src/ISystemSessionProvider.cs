/*
 * Exposes session switch notifications as a SessionChanged event typed with
 * SessionSwitchEventHandler.
 */
using Microsoft.Win32;

namespace Torrovio.Core.Shared.Services
{
    public interface ISystemSessionProvider
    {
        event SessionSwitchEventHandler SessionChanged;
    }
}
