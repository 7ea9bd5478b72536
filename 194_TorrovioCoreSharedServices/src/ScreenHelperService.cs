using System;
using System.Windows;
using System.Windows.Forms;

namespace Torrovio.Core.Shared.Services
{
    /// <summary>
    /// The screen a window stands on, found from the window's handle (the studio's runtime container registers it).
    /// </summary>
    public class ScreenHelperService : IScreenHelperService
    {
        public ScreenInfo GetScreenInfo(int windowHandle)
        {
            Screen screen = Screen.FromHandle(new IntPtr(windowHandle));
            return new ScreenInfo
            {
                DeviceName = screen.DeviceName,
                Bounds = new Rect(screen.Bounds.X, screen.Bounds.Y, screen.Bounds.Width, screen.Bounds.Height),
                WorkingArea = new Rect(screen.WorkingArea.X, screen.WorkingArea.Y, screen.WorkingArea.Width, screen.WorkingArea.Height),
                Primary = screen.Primary
            };
        }
    }
}
