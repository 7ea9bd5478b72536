using System.Drawing;

using Torrovio.RASL.Design.Recording.Models;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Service for getting highlight colors for step highlighting
/// </summary>
public interface IStepHighlightColorService
{
    /// <summary>
    /// Gets the highlight color for highlighting specific technology types
    /// </summary>
    /// <param name="technologyType">The type of technology</param>
    /// <returns>Color for highlighting</returns>
    Color GetHighlightColor(TechnologyType? technologyType);

    /// <summary>
    /// Gets the text color for highlighting specific technology types
    /// </summary>
    /// <param name="technologyType">The type of technology</param>
    /// <returns>Text color for contrast</returns>
    Color GetTextColor(TechnologyType? technologyType);
}
