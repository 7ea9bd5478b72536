using System.Collections.Generic;

using Torrovio.Core.Shared;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Finds application files based on user-provided file references.
/// </summary>
public interface IApplicationFileFinderService
{
    /// <summary>
    /// Resolves an executable application path to a candidate file.
    /// </summary>
    /// <param name="arguments">Raw application arguments.</param>
    /// <returns>A candidate file path when available, otherwise <see langword="null"/>.</returns>
    string? GetFileFromArguments(string arguments);

    /// <summary>
    /// Gets the best matching files for a specific application.
    /// </summary>
    /// <param name="fileInput">User-provided filename.</param>
    /// <param name="executablePath">Application executable path.</param>
    /// <param name="workingDirectory">Application working directory.</param>
    /// <param name="bestConfidence">Returned confidence for the best match.</param>
    /// <returns>Best file candidates.</returns>
    IReadOnlyList<string> GetBestFileCandidates(
        string fileInput,
        string? executablePath,
        string? workingDirectory,
        out FuzzyMatchConfidence bestConfidence);
}
