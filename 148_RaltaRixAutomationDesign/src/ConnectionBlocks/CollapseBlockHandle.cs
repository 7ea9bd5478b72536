/*
 * Draws the collapse/expand indicator of a block as a small chevron, using a line color and width
 * taken from the automation theme service. The handle is a fixed 17×17 box that cannot be
 * selected, resized or reshaped. It points one way when expanded and the other when collapsed.
 */
using System;
using Northwoods.Go;
using System.Drawing;
using RaltaRix.Automation.Design.Services;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    public class CollapseBlockHandle : CustomCollapseHandle
    {
        private const float ARROW_WIDTH = 8;
        private const float ARROW_HEIGHT = 3;

        private Color mLineColor;
        private float mLineWidth;
        private BaseBlockComponent mConnectionBlock;

        public CollapseBlockHandle(BaseBlockComponent connectionBlock)
        {
            if (connectionBlock == null)
            {
                throw new ArgumentNullException(nameof(connectionBlock));
            }
            ResetSize();
            Selectable = false;
            Resizable = false;
            Reshapable = false;
            mConnectionBlock = connectionBlock;
        }

        public void UpdateStyle(IAutomationThemeService automationThemeService)
        {
            if (automationThemeService == null)
                automationThemeService = mConnectionBlock.Site.GetService<IAutomationThemeService>();
            if (automationThemeService != null)
            {
                mLineColor = automationThemeService.CollapseHandleColor;
                mLineWidth = automationThemeService.CollapseHandleLineWidth;
            }
        }

        public override void UpdateStyle()
        {
            UpdateStyle(null);
        }

        public override void ResetSize()
        {
            Size = new SizeF(17, 17);
        }

        protected override void PaintHandle(Graphics g, GoView view, bool isCollapsed, bool mouseInObject)
        {
            int yoffset = -1;
            // Taking the ceiling of half of 17 gives 9, and the −1 offset moves the vertical
            // center up one pixel, so bounds at (0,0) give a center of (9,8).
            PointF center = new PointF(Bounds.X + Convert.ToInt16(Math.Ceiling(Width / 2)), Bounds.Y + Convert.ToInt16(Math.Ceiling(Height / 2)) + yoffset);
            Pen pen = new Pen(mLineColor, mLineWidth);
            int direction = isCollapsed ? -1 : 1;
            // Math.Ceiling(1.5) is 2; when expanded, the tip is at (9,6) and the legs go down to
            // (5,9) and (13,9), making a "^" shape, and when collapsed both offsets flip to give a
            // "v" shape.
            PointF tipPoint = new PointF(center.X, Convert.ToSingle(center.Y - (direction * Math.Ceiling(1.5))));
            float yArrow = tipPoint.Y + (ARROW_HEIGHT * direction);
            g.DrawLine(pen, tipPoint, new PointF(center.X - ARROW_WIDTH / 2, yArrow));
            g.DrawLine(pen, tipPoint, new PointF(center.X + ARROW_WIDTH / 2, yArrow));
        }
    }
}
