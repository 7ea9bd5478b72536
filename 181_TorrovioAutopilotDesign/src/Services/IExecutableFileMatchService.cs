using System.IO;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Verifies if an executable can open files.
/// </summary>
public interface IExecutableFileMatchService
{
    /// <summary>
    /// Determines if an executable can open a file.
    /// </summary>
    /// <param name="executablePath">Application/executable path.</param>
    /// <param name="filePath">File path.</param>
    /// <returns>True when executable can open file; false otherwise.</returns>
    bool CanExecutableOpenFile(string? executablePath, string? filePath);
}
