/*
 * Geometry of a control target: its bounds, location, size and edges, plus screen and client
 * rectangles and screenshot capture. Bottom and Right are read-only, while Top, Left, Width and
 * Height can be set.
 */
using System.Drawing;

namespace RaltaRix.Adapters.Targets
{
    public interface IBasicControlTarget : ITarget
    {
        bool Visible { get; }
        int Bottom { get; }
        Rectangle Bounds { get; set; }
        Rectangle ClientRectangle { get; }
        Rectangle ScreenRectangle { get; }
        int Height { get; set; }
        int Left { get; set; }
        Point Location { get; set; }
        int Right { get; }
        Size Size { get; set; }
        int Top { get; set; }
        int Width { get; set; }

        Image GetScreenShot();
        /// <summary>
        /// The flag chooses whether a rectangle is drawn on the captured image.
        /// </summary>
        Image GetScreenShot(bool drawRectangle);
        Rectangle GetScreenRectangle();
    }
}
