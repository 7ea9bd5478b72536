using System;
using System.Windows;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;

namespace Torrovio.Studio.UI.Utils
{
    /// <summary>
    /// Tells when the studio's main window is minimized, maximized or restored (the menu's window buttons follow it).
    /// </summary>
    [Service(typeof(IWindowStateMonitor), ServiceType.Singleton, SupportedContainers.Studio)]
    public class WindowStateMonitor : IWindowStateMonitor
    {
        private readonly IWindowManagementService mWindowManagementService;
        private Window mWindow;

        public WindowStateMonitor(IWindowManagementService windowManagementService)
        {
            mWindowManagementService = windowManagementService;
        }

        public event Action<WindowState> WindowStateChanged;

        public void Initialize()
        {
            var window = mWindowManagementService.GetMainWindow();
            if (window == null || window == mWindow)
            {
                return;
            }

            if (mWindow != null)
            {
                mWindow.StateChanged -= Window_StateChanged;
            }
            mWindow = window;
            mWindow.StateChanged += Window_StateChanged;
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            WindowStateChanged?.Invoke(((Window)sender).WindowState);
        }
    }
}
