using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RaltaRix.Adapters.Web.Design.TableDesign
{
    /// <summary>
    /// A panel that draws its own border, one <see cref="BorderLine"/> a side (width 0 draws nothing).
    /// </summary>
    [ToolboxItem(false)]
    public class BorderPanel : Panel
    {
        private Border mBorder = new Border();

        public BorderPanel()
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Border Border
        {
            get { return mBorder; }
            set { mBorder = value ?? new Border(); Invalidate(); }
        }

        public Color BorderLeftColor { get { return mBorder.Left.Color; } set { mBorder.Left.Color = value; Invalidate(); } }
        public Color BorderTopColor { get { return mBorder.Top.Color; } set { mBorder.Top.Color = value; Invalidate(); } }
        public Color BorderRightColor { get { return mBorder.Right.Color; } set { mBorder.Right.Color = value; Invalidate(); } }
        public Color BorderBottomColor { get { return mBorder.Bottom.Color; } set { mBorder.Bottom.Color = value; Invalidate(); } }
        public float BorderLeftWidth { get { return mBorder.Left.Width; } set { mBorder.Left.Width = value; Invalidate(); } }
        public float BorderTopWidth { get { return mBorder.Top.Width; } set { mBorder.Top.Width = value; Invalidate(); } }
        public float BorderRightWidth { get { return mBorder.Right.Width; } set { mBorder.Right.Width = value; Invalidate(); } }
        public float BorderBottomWidth { get { return mBorder.Bottom.Width; } set { mBorder.Bottom.Width = value; Invalidate(); } }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int w = ClientSize.Width, h = ClientSize.Height;
            // Each side is filled inside the client area, so a wider line grows inwards.
            FillSide(e.Graphics, mBorder.Left, 0, 0, mBorder.Left.Width, h);
            FillSide(e.Graphics, mBorder.Top, 0, 0, w, mBorder.Top.Width);
            FillSide(e.Graphics, mBorder.Right, w - mBorder.Right.Width, 0, mBorder.Right.Width, h);
            FillSide(e.Graphics, mBorder.Bottom, 0, h - mBorder.Bottom.Width, w, mBorder.Bottom.Width);
        }

        private static void FillSide(Graphics g, BorderLine line, float x, float y, float width, float height)
        {
            if (line == null || line.Width <= 0f)
                return;
            using (Brush brush = new SolidBrush(line.Color))
                g.FillRectangle(brush, x, y, width, height);
        }
    }
}
