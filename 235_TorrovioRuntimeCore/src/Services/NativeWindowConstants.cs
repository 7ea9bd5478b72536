namespace Torrovio.Runtime.Core.Services
{
    /// <summary>
    /// Window message numbers the runtime handles in its window procedures.
    /// </summary>
    public static class NativeWindowConstants
    {
        /// <summary>
        /// Posted when the user presses a hot key registered with RegisterHotKey.
        /// </summary>
        public const int WM_HOTKEY = 0x0312;
    }
}
