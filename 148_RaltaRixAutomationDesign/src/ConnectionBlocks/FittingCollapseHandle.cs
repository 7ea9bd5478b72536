using System;
using System.Drawing;
using Northwoods.Go;
using RaltaRix.Automation.Design.Services;

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    /// <summary>
    /// The handle of a fitting whose values (true/false, the members of an enum) can be shown as decision ports:
    /// a small box with a plus (collapsed) or a minus (expanded).
    /// </summary>
    public class FittingCollapseHandle : CustomCollapseHandle
    {
        private readonly IServiceProvider mServiceProvider;
        private Color mLineColor = Color.DimGray;
        private float mLineWidth = 1;

        public FittingCollapseHandle(IServiceProvider serviceProvider)
        {
            mServiceProvider = serviceProvider;
            ResetSize();
            Selectable = false;
            Resizable = false;
            Reshapable = false;
            UpdateStyle();
        }

        public override void UpdateStyle()
        {
            var theme = mServiceProvider?.GetService(typeof(IAutomationThemeService)) as IAutomationThemeService;
            if (theme != null)
            {
                mLineColor = theme.CollapseHandleColor;
                mLineWidth = theme.CollapseHandleLineWidth;
            }
        }

        public override void ResetSize()
        {
            Size = new SizeF(9, 9);
        }

        protected override void PaintHandle(Graphics g, GoView view, bool isCollapsed, bool mouseInObject)
        {
            RectangleF box = Bounds;
            using (var pen = new Pen(mLineColor, mLineWidth))
            {
                g.DrawRectangle(pen, box.X, box.Y, box.Width - 1, box.Height - 1);
                float midY = box.Y + (box.Height - 1) / 2;
                float midX = box.X + (box.Width - 1) / 2;
                g.DrawLine(pen, box.X + 2, midY, box.Right - 3, midY);
                if (isCollapsed)
                    g.DrawLine(pen, midX, box.Y + 2, midX, box.Bottom - 3);
            }
        }
    }
}
