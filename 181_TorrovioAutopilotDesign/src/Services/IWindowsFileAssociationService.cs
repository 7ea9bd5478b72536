namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Service interface for Windows file association operations
/// </summary>
public interface IWindowsFileAssociationService
{
    /// <summary>
    /// Gets the executable associated with the given file extension
    /// </summary>
    /// <param name="extension">The file extension (including the dot)</param>
    /// <returns>The full path to the executable associated with the extension, or null if no association exists</returns>
    string? GetAssociatedExecutable(string extension);
}
