using Microsoft.Win32;

namespace Torrovio.Core.Shared.Services
{
    /// <summary>
    /// Passes on the system's session switches (<see cref="SystemEvents.SessionSwitch"/>).
    /// </summary>
    public class SystemSessionProvider : ISystemSessionProvider
    {
        public event SessionSwitchEventHandler SessionChanged
        {
            add => SystemEvents.SessionSwitch += value;
            remove => SystemEvents.SessionSwitch -= value;
        }
    }
}
