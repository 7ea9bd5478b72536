using Torrovio.Autopilot.Design.ResponseModels.StepModels;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Provides advanced step highlighting services that support dynamic positioning during window movement
/// </summary>
public interface IStepHighlighter
{
    /// <summary>
    /// Highlights a specific step control with a dynamically positioned overlay window
    /// </summary>
    /// <param name="applicationStep">The application step to highlight</param>
    /// <exception cref="ArgumentNullException">Thrown when applicationStep is null</exception>
    void HighlightStepControlWithOverlay(BaseApplicationStep applicationStep);

    /// <summary>
    /// Removes all currently active overlay highlights
    /// </summary>
    void RemoveOverlayHighlights();
}
