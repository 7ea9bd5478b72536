namespace Torrovio.Runtime.Core.Services
{
    /// <summary>
    /// Wrapper class for Runtime System Tray Services
    /// </summary>
    public interface IRuntimeSystemTrayWrapper
    {
        /// <summary>
        /// Registers a global hotkey with system tray
        /// </summary>
        /// <param name="hotkey">hotkey str of keys</param>
        int RegisterGlobalHotkey(string hotkey);

        /// <summary>
        /// Unsubscribes a hotkey with system tray
        /// </summary>
        /// <param name="hotkeyId">hot key id to unregister</param>
        void UnregisterGlobalHotkey(int hotkeyId);
    }
}
