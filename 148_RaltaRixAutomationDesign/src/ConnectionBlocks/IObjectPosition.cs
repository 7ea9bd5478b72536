/*
 * Places an object in float coordinates. The position can be set as a whole through the Bounds
 * rectangle, or edge by edge and by size through Left, Top, Right, Bottom, Width and Height.
 */
using System.Drawing;

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    public interface IObjectPosition
    {
        RectangleF Bounds { get; set; }
        float Left { get; set; }
        float Top { get; set; }
        float Right { get; set; }
        float Bottom { get; set; }
        float Width { get; set; }
        float Height { get; set; }
    }
}
