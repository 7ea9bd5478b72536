using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Torrovio.Core.Shared.Models;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;

namespace Torrovio.Studio.Services
{
    /// <summary>
    /// The studio's windows: those the application holds open. The main window is the studio's; the top-most one
    /// is the active window (the main window when none is active), the owner the studio's dialogs take. A window
    /// of a type is the first open one of that type; restoring brings a minimized one back to its normal size.
    /// </summary>
    [Service(typeof(IWindowManagementService), ServiceType.Singleton, SupportedContainers.Studio)]
    public class WindowManagementService : IWindowManagementService
    {
        public Window GetMainWindow()
        {
            return Application.Current?.MainWindow;
        }

        public Window GetTopMostWindow()
        {
            return GetAllWindows().FirstOrDefault(w => w.IsActive) ?? GetMainWindow();
        }

        public WindowSize GetTopMostWindowSize()
        {
            var window = GetTopMostWindow();
            if (window == null)
            {
                return null;
            }

            // The window's left and top on the screen; its size as laid out.
            var origin = window.IsLoaded ? window.PointToScreen(new Point(0, 0)) : new Point(window.Left, window.Top);
            return new WindowSize { ScreenLeft = origin.X, ScreenTop = origin.Y, Width = window.ActualWidth, Height = window.ActualHeight };
        }

        public Window GetWindow<T>() where T : Window
        {
            return GetAllWindows().OfType<T>().FirstOrDefault();
        }

        public Window GetTopMostWindow<T>() where T : Window
        {
            var windows = GetAllWindows().OfType<T>().ToList();
            return windows.FirstOrDefault(w => w.IsActive) ?? windows.LastOrDefault();
        }

        public IEnumerable<Window> GetAllWindows()
        {
            return Application.Current?.Windows.OfType<Window>().ToList() ?? new List<Window>();
        }

        public void ActivateWindow<T>() where T : Window
        {
            GetWindow<T>()?.Activate();
        }

        public bool ActivateWindowById<T>(string id) where T : Window
        {
            // A window's id is its name (x:Name or Name set by the one that opened it).
            var window = GetAllWindows().OfType<T>().FirstOrDefault(w => w.Name == id);
            return window != null && window.Activate();
        }

        public void RestoreWindow<T>() where T : Window
        {
            var window = GetWindow<T>();
            if (window != null && window.WindowState == WindowState.Minimized)
            {
                window.WindowState = WindowState.Normal;
            }
        }
    }
}
