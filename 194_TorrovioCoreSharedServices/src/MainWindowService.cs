using System;
using System.Windows;
using System.Windows.Interop;

namespace Torrovio.Core.Shared.Services
{
    /// <summary>
    /// Holds the application's main window, handed over by the application at start, and acts on it (on the
    /// window's own thread) for the services that have no reference to it. Before a window is handed over
    /// there is nothing to act on: the handle is zero and the window is neither shown nor enabled.
    /// </summary>
    [Registration(RegistrationType.Singleton)]
    public class MainWindowService : IMainWindowService
    {
        private Window mWindow;

        private WindowState? mSavedState;

        public IntPtr MainWindowHandle => Run(w => new WindowInteropHelper(w).Handle, IntPtr.Zero);

        public void Initialize(Window window, bool center = false)
        {
            mWindow = window ?? throw new ArgumentNullException(nameof(window));
            if (center)
            {
                Run(w => w.WindowStartupLocation = WindowStartupLocation.CenterScreen);
            }
        }

        public void Close() => Run(w => w.Close());

        public void Restore() => Run(w => w.WindowState = WindowState.Normal);

        public void RestoreMinimized() => Run(w =>
        {
            if (w.WindowState == WindowState.Minimized)
            {
                w.WindowState = WindowState.Normal;
            }
        });

        public void Maximize() => Run(w => w.WindowState = WindowState.Maximized);

        public void Minimize() => Run(w => w.WindowState = WindowState.Minimized);

        public void Refresh() => Run(w => w.UpdateLayout());

        public void Activate() => Run(w => w.Activate());

        public void Focus() => Run(w => w.Focus());

        public void SaveState() => Run(w => mSavedState = w.WindowState);

        public void RestoreState() => Run(w =>
        {
            if (mSavedState.HasValue)
            {
                w.WindowState = mSavedState.Value;
            }
        });

        /// <summary>
        /// Hides the window where it is shown, else shows and activates it.
        /// </summary>
        /// <returns>Whether the window is shown now.</returns>
        public bool ShowHide() => Run(w =>
        {
            if (w.IsVisible)
            {
                w.Hide();
                return false;
            }

            w.Show();
            w.Activate();
            return true;
        }, false);

        public bool IsEnabled() => Run(w => w.IsEnabled, false);

        private void Run(Action<Window> action)
        {
            Run(w => { action(w); return true; }, false);
        }

        private T Run<T>(Func<Window, T> action, T noWindow)
        {
            var window = mWindow;
            if (window == null)
            {
                return noWindow;
            }

            return window.Dispatcher.CheckAccess() ? action(window) : window.Dispatcher.Invoke(() => action(window));
        }
    }
}
