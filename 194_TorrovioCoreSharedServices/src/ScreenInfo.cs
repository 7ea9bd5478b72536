using System.Windows;

namespace Torrovio.Core.Shared.Services
{
    /// <summary>
    /// The screen a window stands on.
    /// </summary>
    public class ScreenInfo
    {
        public string DeviceName { get; set; }

        public Rect Bounds { get; set; }

        public Rect WorkingArea { get; set; }

        public bool Primary { get; set; }
    }
}
