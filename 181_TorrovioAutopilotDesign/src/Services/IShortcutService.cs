using Torrovio.Autopilot.Design.Models;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Service interface for reading and parsing Windows .lnk shortcut files
/// Provides structured access to shortcut properties including target paths, TORROVIO_AUTOMATION attributes, and other metadata
/// </summary>
public interface IShortcutService
{
    /// <summary>
    /// Reads and parses the specified shortcut file on demand
    /// </summary>
    /// <param name="lnkFilePath">Path to the .lnk file to read</param>
    /// <returns>ShortcutInfo object containing the parsed information</returns>
    ShortcutInfo? GetShortcut(string lnkFilePath);

    /// <summary>
    /// Creates an in-memory ShortcutInfo for an executable (no .lnk file involved)
    /// </summary>
    /// <param name="exePath">Full path to the executable</param>
    /// <param name="workingDirectory">Working directory</param>
    /// <returns>ShortcutInfo wrapping the executable information</returns>
    ShortcutInfo? GetInMemoryShortcut(string exePath, string workingDirectory);
}
