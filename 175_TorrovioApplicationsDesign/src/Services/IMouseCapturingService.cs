using System.Drawing;
using System.Windows;

namespace Torrovio.Applications.Design.Services;

/// <summary>
/// Capture and ReleaseCapture bracket a pick operation. GetMouseScreenPoint gives screen
/// coordinates, which suit screen-based lookups such as IWindowHelperService.WindowFromPoint.
/// </summary>
public interface IMouseCapturingService
{
    /// <summary>
    /// Captures mouse on the container and sets the cursors to the crosshair cursor
    /// </summary>
    void Capture(FrameworkElement frameworkElement);

    /// <summary>
    /// Releases the mouse for a given source
    /// </summary>
    void ReleaseCapture();

    /// <summary>
    /// Checks if the mouse is already captured for the requested frameworkelement. Returns always false for parent-level capturing event in multi-control framework.
    /// </summary>
    bool IsCaptured();

    /// <summary>
    /// Gets coordinates of the mouse in context of the screen.
    /// </summary>
    /// <param name="frameworkElement"></param>
    /// <returns></returns>
    System.Drawing.Point GetMouseScreenPoint(FrameworkElement frameworkElement);
}
