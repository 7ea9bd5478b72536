/*
 * Message that passes one zoom scale value to its handlers; the constructor stores any float,
 * including zero or negative values, unchecked, and the value cannot change afterwards.
 */
namespace Torrovio.Automation.Design.Messages;

/// <summary>
/// Represents the overall zoom scale of the studio automation designer view.
/// </summary>
public class AutomationZoomMessage
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AutomationZoomMessage"/> class.
    /// </summary>
    /// <param name="zoomScale">The zoom scale.</param>
    public AutomationZoomMessage(float zoomScale)
    {
        ZoomScale = zoomScale;
    }

    /// <summary>
    /// Gets the zoom scale.
    /// </summary>
    public float ZoomScale { get; }
}
