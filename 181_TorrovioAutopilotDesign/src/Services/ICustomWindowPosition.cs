/*
 * Exposes a nullable window position as an integer System.Drawing.Point, not the WPF Point type.
 */
using System.Drawing;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Manages ability to launch a WPF Window relative to caller.
/// </summary>
public interface ICustomWindowPosition
{
    Point? WindowPosition { get; }
}
