/*
 * Contract for the runtime's tray icon and hotkey: register and unregister them together, get the
 * icon, and be notified of visibility changes.
 */
using System.Drawing;

namespace Torrovio.Runtime.Core.Services
{
    /// <summary>
    /// Handler type for VisibilityChanged, carrying TrayIconVisibilityArgs.
    /// </summary>
    public delegate void NotifyEventHandler(object sender, TrayIconVisibilityArgs args);
    public interface IRuntimeSystemTrayService
    {
        /// <summary>
        /// Subscribe and get notfied on visible of tray icon
        /// </summary>
        event NotifyEventHandler VisibilityChanged;

        /// <summary>
        /// Register the Hotkey and Icon
        /// </summary>
        void RegisterHotkey();

        /// <summary>
        /// Unregister the Hotkey and Icon
        /// </summary>
        void UnregisterHotkey();

        /// <summary>
        /// Gets the Icon
        /// </summary>
        Icon GetIcon();
    }
}
