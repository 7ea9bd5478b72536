/*
 * Holds an axis-aligned rectangle by its edges, with Top above Bottom, and tests it for overlap or
 * containment against another rectangle passed as four floats. Both tests rest on a strict
 * point-in-box check, so points exactly on an edge count as outside.
 */
using System.Diagnostics;

namespace RaltaRix.Pdf.PdfConnector
{
    [DebuggerDisplay("Left: {Left}, Right: {Right}, Top: {Top}, Bottom: {Bottom}")]
    public class Position
    {
        public Position(double left, double bottom, double right, double top)
        {
            Left = left;

            Bottom = bottom;

            Right = right;

            Top = top;
        }

        public double Left { get; set; }

        public double Bottom { get; set; }

        public double Right { get; set; }

        public double Top { get; set; }


        public override string ToString()
        {
            return $"Left: {Left}, Right: {Right}, Top: {Top}, Bottom: {Bottom}";
        }

        /// <summary>
        /// Reports overlap when any corner of either rectangle lies strictly inside the other, so
        /// rectangles that only touch are not reported.
        /// </summary>
        public bool IntersectsWithArea(float left, float top, float right, float bottom)
        {
            if (IsPointInBox(this, left, top))
            {
                return true;
            }

            if (IsPointInBox(this, right, top))
            {
                return true;
            }

            if (IsPointInBox(this, left, bottom))
            {
                return true;
            }

            if (IsPointInBox(this, right, bottom))
            {
                return true;
            }


            if (IsPointInBox(left, top, right, bottom, Left, Top))
            {
                return true;
            }

            if (IsPointInBox(left, top, right, bottom, Right, Top))
            {
                return true;
            }

            if (IsPointInBox(left, top, right, bottom, Left, Bottom))
            {
                return true;
            }

            if (IsPointInBox(left, top, right, bottom, Right, Bottom))
            {
                return true;
            }

            // Catches a cross with no corner inside: area 0..10 across, 0..5 up, and box 4..6
            // across, -1..6 up give Top 6 > 5, Bottom -1 < 0, Left 4 within 0..10, so true.
            if (Top > top && Bottom < bottom && Left > left && Left < right)
            {
                return true;
            }

            // Same cross with the roles of box and area swapped.
            if (top > Top && bottom < Bottom && left > Left && left < Right)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True only when all four corners of the area lie strictly inside; a shared edge fails.
        /// </summary>
        public bool ContainsArea(float left, float top, float right, float bottom)
        {
            return
                IsPointInBox(this, left, top) && IsPointInBox(this, right, top) && IsPointInBox(this, left, bottom) && IsPointInBox(this, right, bottom);
        }

        private bool IsPointInBox(Position box, double pointX, double pointY)
        {
            return pointX < box.Right && pointX > box.Left && pointY > box.Bottom && pointY < box.Top;
        }

        private bool IsPointInBox(double left, double top, double right, double bottom, double pointX, double pointY)
        {
            return pointX < right && pointX > left && pointY > bottom && pointY < top;
        }
    }
}
