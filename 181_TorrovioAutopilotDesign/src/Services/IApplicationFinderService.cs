using System.Windows;

using Torrovio.Autopilot.Design.Models;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Finds application candidates based on user-provided names.
/// </summary>
public interface IApplicationFinderService
{
    /// <summary>
    /// Finds the best application candidate for a fuzzy app name.
    /// </summary>
    /// <param name="fuzzyName">Requested application name.</param>
    /// <returns>Resolved application candidate.</returns>
    ApplicationCandidate FindApplication(string fuzzyName);

    /// <summary>
    /// Finds a Chrome bookmark URL for a fuzzy bookmark name.
    /// </summary>
    /// <param name="fuzzyName">Requested bookmark name.</param>
    /// <param name="bookmarkName">Matched bookmark name.</param>
    /// <param name="confidence">Match confidence.</param>
    /// <returns>Chrome URL, if found.</returns>
    string? FindChromeBookmark(string fuzzyName, out string bookmarkName, out FuzzyMatchConfidence confidence);

    /// <summary>
    /// Finds a Microsoft Edge bookmark URL for a fuzzy bookmark name.
    /// </summary>
    /// <param name="fuzzyName">Requested bookmark name.</param>
    /// <param name="bookmarkName">Matched bookmark name.</param>
    /// <param name="confidence">Match confidence.</param>
    /// <returns>Edge URL, if found.</returns>
    string? FindEdgeBookmark(string fuzzyName, out string bookmarkName, out FuzzyMatchConfidence confidence);
}
