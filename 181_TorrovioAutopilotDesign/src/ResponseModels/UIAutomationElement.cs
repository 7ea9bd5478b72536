/*
 * Element record: application id, name, bounding rectangle, and a window handle stored as a 32-bit
 * int.
 */
using System.Drawing;

namespace Torrovio.Autopilot.Design.ResponseModels;

public class UIAutomationElement
{
    public string ApplicationId { get; set; }
    public string Name { get; set; }
    public Rectangle BoundingRectangle { get; set; }

    public int WindowHandle { get; set; }
}
