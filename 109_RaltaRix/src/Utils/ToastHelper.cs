using System;
using System.Windows;
using RaltaRix.Design;

namespace RaltaRix.Utils
{
    /// <summary>
    /// Shows a short-lived notification (toast) window; only one toast is shown at a time.
    /// </summary>
    public static class ToastHelper
    {
        public enum Alignment
        {
            TopLeft,
            TopCenter,
            TopRight,
            MiddleLeft,
            MiddleCenter,
            MiddleRight,
            BottomLeft,
            BottomCenter,
            BottomRight,
            MIDDLE_CENTER = MiddleCenter
        }

        /// <summary>
        /// How the toast leaves once its time is up: it vanishes at once or fades out.
        /// </summary>
        public enum ExitStyle
        {
            Vanish,
            FadeOpacity,
            FADE_OPACITY = FadeOpacity
        }

        public enum Icons
        {
            Info,
            Warning,
            Error
        }

        /// <summary>
        /// Shows a toast on the screen the toast window opens on.
        /// </summary>
        public static void Toast(string message, int milliseconds, ExitStyle exitStyle, Icons icon, Alignment alignment, ToastWindowStyle style)
        {
            ToastForm.ShowToast(message, milliseconds, exitStyle, icon, alignment, style, null);
        }

        /// <summary>
        /// Shows a fading toast in the middle of the given area (an owner window's bounds).
        /// </summary>
        public static void Toast(string message, int milliseconds, Icons icon, ToastWindowStyle style, double left, double top, double width, double height)
        {
            ToastForm.ShowToast(message, milliseconds, ExitStyle.FadeOpacity, icon, Alignment.MiddleCenter, style, new Rect(left, top, width, height));
        }
    }

    /// <summary>
    /// The colours of a toast window.
    /// </summary>
    public class ToastWindowStyle
    {
        public System.Drawing.Color Foreground { get; set; }

        public System.Drawing.Color Background { get; set; }

        public System.Windows.Media.Color WpfForeground
        {
            get { return ToWpf(Foreground); }
        }

        public System.Windows.Media.Color WpfBackground
        {
            get { return ToWpf(Background); }
        }

        private static System.Windows.Media.Color ToWpf(System.Drawing.Color color)
        {
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
