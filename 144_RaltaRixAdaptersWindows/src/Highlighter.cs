using System;
using System.Drawing;
using RaltaRix.Interop.External.Windows;

namespace RaltaRix.Adapters.Windows
{
    /// <summary>
    /// Marks one rectangle of the screen with an inverted frame; Unhighlight inverts it back. Highlighting
    /// another rectangle first clears the one shown.
    /// </summary>
    public static class Highlighter
    {
        private const int BORDER_SIZE = 3;
        private static readonly object mLock = new object();
        private static Rectangle? mShown;

        /// <summary>
        /// Frames the rectangle (screen coordinates).
        /// </summary>
        public static void Highlight(Rectangle rect)
        {
            lock (mLock)
            {
                if (mShown == rect)
                    return;
                if (mShown.HasValue)
                    InvertFrame(mShown.Value);
                InvertFrame(rect);
                mShown = rect;
            }
        }

        /// <summary>
        /// Clears the frame shown, if any.
        /// </summary>
        public static void Unhighlight()
        {
            lock (mLock)
            {
                if (!mShown.HasValue)
                    return;
                InvertFrame(mShown.Value);
                mShown = null;
            }
        }

        // Inverting is its own undo: the same frame inverted twice leaves the screen as it was.
        private static void InvertFrame(Rectangle rect)
        {
            IntPtr dc = User.GetWindowDC(IntPtr.Zero);
            try
            {
                Invert(dc, rect.Left, rect.Top, rect.Right, rect.Top + BORDER_SIZE);
                Invert(dc, rect.Left, rect.Bottom - BORDER_SIZE, rect.Right, rect.Bottom);
                Invert(dc, rect.Left, rect.Top + BORDER_SIZE, rect.Left + BORDER_SIZE, rect.Bottom - BORDER_SIZE);
                Invert(dc, rect.Right - BORDER_SIZE, rect.Top + BORDER_SIZE, rect.Right, rect.Bottom - BORDER_SIZE);
            }
            finally
            {
                User.ReleaseDC(IntPtr.Zero, dc);
            }
        }

        private static void Invert(IntPtr dc, int left, int top, int right, int bottom)
        {
            RECT rc = new RECT { Left = left, Top = top, Right = right, Bottom = bottom };
            User.InvertRect(dc, ref rc);
        }
    }
}
