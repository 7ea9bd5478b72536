/*
 * Builds GraphicsPath outlines for rectangles whose corners can each be rounded, then strokes or
 * fills them on a Graphics surface. DrawRectangle, DrawRoundRectangle and FillRoundRectangle all
 * go through GetRoundedRect, which picks one of three shapes. A radius of zero or less gives a
 * plain rectangle. A radius of at least half the shorter side gives a capsule from GetCapsule. Any
 * other radius gives an outline traced clockwise from the top-left, using a quarter arc for each
 * rounded corner and two straight segments for each square one. No state is kept between calls.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    public static class DrawingHelper
    {
        /// <summary>
        /// Each rounded corner is a quarter circle, so every corner arc sweeps 90 degrees.
        /// </summary>
        private const int RECT_SWEEP_ANGLE = 90;

        public static void DrawRectangle(Graphics graphics, Pen pen, RectangleF rect)
        {
            // A radius of 0 sends GetRoundedRect down its plain-rectangle branch, so the four
            // corner flags have no effect here.
            DrawRoundRectangle(graphics, pen, rect, 0, false, false, false, false);
        }

        public static void DrawRoundRectangle(Graphics graphics, Pen pen, RectangleF rect,
                    float radius, bool topLeft, bool topRight, bool bottomLeft, bool bottomRight)
        {
            // A new path is built on every call, and DrawPath only strokes its outline with the
            // pen.
            GraphicsPath gPath = GetRoundedRect(rect, radius, topLeft, topRight, bottomLeft, bottomRight);
            graphics.DrawPath(pen, gPath);
        }

        public static void FillRoundRectangle(Graphics graphics, Brush brush, RectangleF rect,
                    float radius, bool topLeft, bool topRight, bool bottomLeft, bool bottomRight)
        {
            // This builds the same path as DrawRoundRectangle, but paints the interior with the
            // brush instead of outlining it.
            GraphicsPath gPath = GetRoundedRect(rect, radius, topLeft, topRight, bottomLeft, bottomRight);
            graphics.FillPath(brush, gPath);
        }

        /// <summary>
        /// Corners are visited top-left, top-right, bottom-right, bottom-left, so each added
        /// segment continues from the previous one and CloseFigure completes the outline.
        /// </summary>
        static GraphicsPath GetRoundedRect(RectangleF baseRect, float radius, bool topLeft, bool topRight, bool bottomLeft, bool bottomRight)
        {
            if (radius <= 0F) // If no Corner Round, Then Get the Original Rect Path
            {
                GraphicsPath mPath = new GraphicsPath();
                mPath.AddRectangle(baseRect);
                mPath.CloseFigure();
                return mPath;
            }

            // Past this point, arcs on opposite corners would overlap, so the whole shape becomes
            // a capsule and the corner flags are ignored. For a 100x40 rectangle, any radius of 20
            // or more gives a capsule.
            if (radius >= (Math.Min(baseRect.Width, baseRect.Height)) / 2.0)
                return GetCapsule(baseRect);

            // The arc's bounding box is a square of side 2*radius, starting at the top-left
            // corner. It reaches each later corner by changing only its X or Y.
            float diameter = radius * 2F;
            SizeF sizeF = new SizeF(diameter, diameter);
            RectangleF arc = new RectangleF(baseRect.Location, sizeF);
            GraphicsPath path = new GraphicsPath();

            // top left arc  
            if (topLeft)
            {
                // GDI+ angles run clockwise from the positive X axis, so a sweep from 180 to 270
                // draws the top-left quarter.
                path.AddArc(arc, 180, RECT_SWEEP_ANGLE);
            }
            else
            {
                // A square corner is two segments of length radius meeting at the corner point,
                // covering the same stretch of edge an arc would.
                path.AddLine(baseRect.X, baseRect.Y + radius, baseRect.X, baseRect.Y);
                path.AddLine(baseRect.X, baseRect.Y, baseRect.X + radius, baseRect.Y);
            }

            // top right arc
            arc.X = baseRect.Right - diameter;
            // The arc box has just moved to the right edge, so a sweep from 270 to 360 draws the
            // top-right quarter.
            if (topRight)
            {
                path.AddArc(arc, 270, RECT_SWEEP_ANGLE);
            }
            else
            {
                path.AddLine(baseRect.Right - radius, baseRect.Y, baseRect.Right, baseRect.Y);
                path.AddLine(baseRect.Right, baseRect.Y, baseRect.Right, baseRect.Y + radius);
            }

            // bottom right arc
            arc.Y = baseRect.Bottom - diameter;
            // With Y moved down as well, the box sits in the bottom-right corner, and a sweep from
            // 0 to 90 covers that quarter.
            if (bottomRight)
            {
                path.AddArc(arc, 0, RECT_SWEEP_ANGLE);
            }
            else
            {
                path.AddLine(baseRect.Right, baseRect.Bottom - radius, baseRect.Right, baseRect.Bottom);
                path.AddLine(baseRect.Right, baseRect.Bottom, baseRect.Right - radius, baseRect.Bottom);
            }

            // bottom left arc
            arc.X = baseRect.Left;
            // X moves back to the left edge while Y stays at the bottom, so a sweep from 90 to 180
            // draws the bottom-left quarter.
            if (bottomLeft)
            {
                path.AddArc(arc, 90, RECT_SWEEP_ANGLE);
            }
            else
            {
                path.AddLine(baseRect.X, baseRect.Bottom, baseRect.X + radius, baseRect.Bottom);
                path.AddLine(baseRect.X, baseRect.Bottom, baseRect.X, baseRect.Bottom - radius);
            }

            // Closing the figure adds the left edge, from the last point back up to where the
            // top-left corner began.
            path.CloseFigure();

            return path;
        }

        /// <summary>
        /// The arc diameter equals the shorter side, so both short ends become full half circles
        /// and the long sides join them.
        /// </summary>
        static GraphicsPath GetCapsule(RectangleF baseRect)
        {
            GraphicsPath gPath = new GraphicsPath();

            try
            {
                float diameter;
                RectangleF arc;
                // A wide rectangle gets a left half circle (90 to 270) and a right one (270 to
                // 450). For 100x40, the left box is 40x40 at the origin and the right box starts
                // at X = 60.
                if (baseRect.Width > baseRect.Height)
                {
                    diameter = baseRect.Height;
                    SizeF sizeF = new SizeF(diameter, diameter);
                    arc = new RectangleF(baseRect.Location, sizeF);
                    gPath.AddArc(arc, 90, 180);
                    arc.X = baseRect.Right - diameter;
                    gPath.AddArc(arc, 270, 180);
                }
                else if (baseRect.Width < baseRect.Height)
                {
                    // A tall rectangle gets a half circle across the top (180 to 360) and one
                    // across the bottom (0 to 180), each with a diameter equal to the width.
                    diameter = baseRect.Width;
                    SizeF sizeF = new SizeF(diameter, diameter);
                    arc = new RectangleF(baseRect.Location, sizeF);
                    gPath.AddArc(arc, 180, 180);
                    arc.Y = baseRect.Bottom - diameter;
                    gPath.AddArc(arc, 0, 180);
                }
                else //making circle
                    gPath.AddEllipse(baseRect);
            }
            catch (Exception)
            {
                // If adding the arcs throws, the path falls back to an ellipse inscribed in the
                // rectangle.
                gPath.AddEllipse(baseRect);
            }
            finally
            {
                // Every branch is closed here, including the fallback. In the capsule branches
                // this draws the straight side from the last arc's end back to the first arc's
                // start.
                gPath.CloseFigure();
            }

            return gPath;
        }
    }
}
