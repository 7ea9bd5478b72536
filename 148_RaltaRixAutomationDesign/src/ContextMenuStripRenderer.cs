/*
 * Draws context menus in the automation theme by overriding parts of the system ToolStrip
 * renderer. The constructor gets the theme service from the provider once, and every render
 * callback reads its colors and font from it. Backgrounds, separators and the menu's font and
 * colors come from the theme. Submenu arrows and check marks are drawn by hand as black
 * antialiased polylines. The text callback also resizes items as they are drawn.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using RaltaRix.Automation.Design.Services;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Automation.Design
{
    public class ContextMenuStripRenderer : ToolStripSystemRenderer
    {
        private readonly IAutomationThemeService mAutomationThemeService;

        /// <summary>
        /// A null provider throws at once, so the theme service is always set before any render
        /// callback runs.
        /// </summary>
        public ContextMenuStripRenderer(IServiceProvider serviceProvider)
        {
            if (serviceProvider == null)
            {
                throw new ArgumentNullException("serviceProvider");
            }

            mAutomationThemeService = serviceProvider.GetService<IAutomationThemeService>(true);
        }

        protected override void OnRenderArrow(ToolStripArrowRenderEventArgs e)
        {
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            Point arrowLocation = e.ArrowRectangle.Location;
            Rectangle arrowRectangle = new Rectangle(arrowLocation, e.ArrowRectangle.Size);
            // This shrinks the rectangle by 3 on each side horizontally and 6 vertically. For a
            // 10x20 arrow area at (0,0) that gives (3,6) with size 4x8, so the chevron points are
            // (3,6), (7,10) and (2,14).
            arrowRectangle.Inflate(-3, -6);
            e.Graphics.DrawLines(Pens.Black, new Point[] { new Point(arrowRectangle.Left, arrowRectangle.Top), new Point(arrowRectangle.Right, arrowRectangle.Bottom - arrowRectangle.Height / 2), new Point(arrowRectangle.Left - 1, arrowRectangle.Bottom) });
        }

        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            // Padding and height are set on the item while it is being drawn, so they change its
            // layout on later passes and every item becomes 30 pixels tall.
            e.Item.Padding = new Padding(0, 5, 0, 5);
            e.Item.Height = 30;
            // The text is moved 4 pixels right, and its height becomes the item height minus 4,
            // which is 26.
            e.TextRectangle = new Rectangle(e.TextRectangle.X + 4, e.TextRectangle.Y, e.TextRectangle.Width, e.Item.Height - 4);
            base.OnRenderItemText(e);
        }

        protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
        {
            // The rectangle starts at Point.Empty because item backgrounds are painted in the
            // item's own coordinates.
            Rectangle backgroundRectangle = new Rectangle(Point.Empty, e.Item.Size);
            Color itemColor = e.Item.Selected ? mAutomationThemeService.ContextMenuItemHoverColor : mAutomationThemeService.ContextMenuItemColor;
            using (SolidBrush backgroundBrush = new SolidBrush(itemColor))
            {
                e.Graphics.FillRectangle(backgroundBrush, backgroundRectangle);
            }
        }

        protected override void OnRenderSeparator(ToolStripSeparatorRenderEventArgs e)
        {
            // Both colors are set before the base call so the system renderer draws the separator
            // line in the theme color.
            e.Item.BackColor = mAutomationThemeService.ContextMenuSeparatorColor;
            e.Item.ForeColor = mAutomationThemeService.ContextMenuSeparatorColor;
            base.OnRenderSeparator(e);
        }

        protected override void OnRenderItemCheck(ToolStripItemImageRenderEventArgs e)
        {
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            Point checkLocation = e.ImageRectangle.Location;
            checkLocation.X = checkLocation.X + 2;
            checkLocation.Y = checkLocation.Y + 4;
            Rectangle checkRectangle = new Rectangle(checkLocation, e.ImageRectangle.Size);
            // For a 16x16 image area at (0,0), the offset moves it to (2,4), and shrinking it
            // gives (4,8) with size 12x8. The check mark's points are then (4,12), (8,16) and
            // (16,8).
            checkRectangle.Inflate(-2, -4);
            e.Graphics.DrawLines(Pens.Black, new[] { new Point(checkRectangle.Left, checkRectangle.Bottom - checkRectangle.Height / 2), new Point(checkRectangle.Left + checkRectangle.Width / 3, checkRectangle.Bottom), new Point(checkRectangle.Right, checkRectangle.Top) });
        }

        protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
        {
            // The base renderer paints with the colors and font assigned here, so they must be set
            // before the base call.
            e.ToolStrip.BackColor = mAutomationThemeService.ContextMenuColor;
            e.ToolStrip.ForeColor = Color.Black;
            e.ToolStrip.Font = mAutomationThemeService.ContextMenuItemFont;
            base.OnRenderToolStripBackground(e);
        }
    }
}
