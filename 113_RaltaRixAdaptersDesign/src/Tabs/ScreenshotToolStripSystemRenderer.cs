using System.Drawing;
using System.Windows.Forms;

namespace RaltaRix.Adapters.Design.Tabs
{
    /// <summary>
    /// Checked buttons that toggle on click get a solid black background. Every other item falls
    /// back to the system rendering, and no border or grip is drawn.
    /// </summary>
    public class ScreenshotToolStripSystemRenderer : ToolStripSystemRenderer
    {
        protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
        {
            // Do nothing to remove the system toolbar border.
        }

        protected override void OnRenderGrip(ToolStripGripRenderEventArgs e)
        {
            // Do nothing to remove the system toolbar grip.
        }

        protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e)
        {
            // Check if the button being rendered is a checkable ToolStripButton
            if (e.Item is ToolStripButton button && button.CheckOnClick && button.Checked)
            {
                // The graphics are in item coordinates, so the fill starts at the origin and
                // covers the item's full size.
                var bounds = new Rectangle(Point.Empty, e.Item.Size);
                e.Graphics.FillRectangle(Brushes.Black, bounds);
            }
            else
            {
                // For other items or unchecked buttons, use the default background rendering
                base.OnRenderButtonBackground(e);
            }
        }
    }
}
