namespace Torrovio.Runtime.Core.Services
{
    /// <summary>
    /// Parses user defined hotkey string into usable data structure
    /// </summary>
    public interface IRuntimeHotkeyParser
    {
        /// <summary>
        /// Parses the  hotkey string
        /// </summary>
        /// <param name="hotkey"> A keycombination string (i.e., ctrl+L:shift+alt+A, alt+shift+a, meta+shift+b, ...) </param> 
        /// <returns> A classification of the values of the keys pressed </returns> 
        HotkeyInfo ParseHotKey(string hotkey);
    }
}
