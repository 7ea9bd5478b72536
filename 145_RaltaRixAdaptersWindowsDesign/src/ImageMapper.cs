/*
 * Draws an image with a container's rectangles over it and turns mouse and keyboard input into
 * rectangle selection, creation and deletion. Selection and deletion update the container and then
 * raise an event. A drag over free space only raises RectangleCreated, so a subscriber must add
 * the new rectangle to the container. Mouse down, move and up share the drag fields: down starts a
 * drag only on a miss, move updates the preview, and up ends it.
 */
namespace RaltaRix.Adapters.Windows.Design
{
    /// <summary>
    /// All three delegates share one signature and carry the affected rectangle in
    /// RectangleEventArgs.
    /// </summary>
    public delegate void RectangleSelectedEventHandler(object sender, RectangleEventArgs e);
    public delegate void RectangleDeletedEventHandler(object sender, RectangleEventArgs e);
    public delegate void RectangleCreatedEventHandler(object sender, RectangleEventArgs e);

    /// <summary>
    /// Shows an image with the rectangles of a rectangle container over it. A click selects the rectangle under the
    /// mouse; a drag on free space draws a new one; Delete removes the selected one. The container keeps the
    /// rectangles; the mapper tells of each change with its events.
    /// </summary>
    public class ImageMapper : System.Windows.Forms.Control
    {
        private System.Drawing.Image mImage;
        private IRectangleContainer mContainer;
        private System.Drawing.Point mDragStart;
        /// <summary>
        /// The rectangle being dragged, in control coordinates; empty until the mouse moves after a
        /// press.
        /// </summary>
        private System.Drawing.Rectangle mDragRectangle = System.Drawing.Rectangle.Empty;
        private bool mDragging;

        public ImageMapper()
        {
            // Double buffering with user paint avoids flicker while the drag preview is redrawn,
            // and Selectable lets the control take focus so it can receive the Delete key.
            SetStyle(System.Windows.Forms.ControlStyles.AllPaintingInWmPaint | System.Windows.Forms.ControlStyles.OptimizedDoubleBuffer
                | System.Windows.Forms.ControlStyles.UserPaint | System.Windows.Forms.ControlStyles.Selectable, true);
        }

        public event RectangleSelectedEventHandler RectangleSelected;
        public event RectangleDeletedEventHandler RectangleDeleted;
        public event RectangleCreatedEventHandler RectangleCreated;

        /// <summary>The image the rectangles are drawn on; the control takes its size.</summary>
        public System.Drawing.Image Image
        {
            get { return mImage; }
            set
            {
                mImage = value;
                // The control is sized to the image so painting at full size and mouse coordinates
                // use the same pixels; a null image keeps the old size.
                if (value != null)
                    Size = value.Size;
                Invalidate();
            }
        }

        /// <summary>The rectangles shown.</summary>
        public IRectangleContainer RectangleContainer
        {
            get { return mContainer; }
            set { mContainer = value; Invalidate(); }
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            base.OnPaint(e);
            if (mImage != null)
                e.Graphics.DrawImage(mImage, 0, 0, mImage.Width, mImage.Height);

            if (mContainer != null)
            {
                foreach (System.Drawing.Rectangle rect in mContainer.Rectangles)
                {
                    // Selected rectangles are drawn in red and the others in blue, both with a
                    // 2-pixel pen.
                    using (System.Drawing.Pen pen = new System.Drawing.Pen(mContainer.IsSelected(rect) ? System.Drawing.Color.Red : System.Drawing.Color.Blue, 2))
                        e.Graphics.DrawRectangle(pen, rect);
                }
            }

            // The dashed preview is drawn last so it stays above the stored rectangles.
            if (mDragging && !mDragRectangle.IsEmpty)
            {
                using (System.Drawing.Pen pen = new System.Drawing.Pen(System.Drawing.Color.Red) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dash })
                    e.Graphics.DrawRectangle(pen, mDragRectangle);
            }
        }

        protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Taking focus on a click is what lets a later Delete key reach OnKeyDown.
            Focus();
            if (mContainer == null || e.Button != System.Windows.Forms.MouseButtons.Left)
                return;

            // An empty result means no stored rectangle is under the point, so the press falls
            // through to starting a drag.
            System.Drawing.Rectangle hit = mContainer.InRectangle(e.Location);
            if (!hit.IsEmpty)
            {
                mContainer.SelectedRectangle = hit;
                RectangleSelected?.Invoke(this, new RectangleEventArgs(hit));
                Invalidate();
                return;
            }

            mDragging = true;
            mDragStart = e.Location;
            mDragRectangle = System.Drawing.Rectangle.Empty;
        }

        protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!mDragging)
                return;

            // Normalizes the corners so dragging up or left works too: a start at (50,40) and a
            // mouse at (20,60) give X 20, Y 40, width 30, height 20.
            mDragRectangle = System.Drawing.Rectangle.FromLTRB(
                System.Math.Min(mDragStart.X, e.X), System.Math.Min(mDragStart.Y, e.Y),
                System.Math.Max(mDragStart.X, e.X), System.Math.Max(mDragStart.Y, e.Y));
            Invalidate();
        }

        protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (!mDragging)
                return;

            mDragging = false;
            System.Drawing.Rectangle created = mDragRectangle;
            mDragRectangle = System.Drawing.Rectangle.Empty;
            // Tiny drags are dropped: a click with no move leaves the rectangle empty, and a
            // 1-pixel-wide drag also fails this test.
            if (created.Width > 1 && created.Height > 1)
                RectangleCreated?.Invoke(this, new RectangleEventArgs(created));

            Invalidate();
        }

        protected override bool IsInputKey(System.Windows.Forms.Keys keyData)
        {
            // Delete is claimed as an input key so it reaches OnKeyDown instead of being handled
            // as a dialog key.
            return keyData == System.Windows.Forms.Keys.Delete || base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode != System.Windows.Forms.Keys.Delete || mContainer == null)
                return;

            System.Drawing.Rectangle selected = mContainer.SelectedRectangle;
            if (selected.IsEmpty)
                return;

            // The rectangle is removed from the container before the event, so handlers already
            // see the updated container.
            mContainer.DeleteRectangle(selected);
            RectangleDeleted?.Invoke(this, new RectangleEventArgs(selected));
            Invalidate();
        }
    }
}
