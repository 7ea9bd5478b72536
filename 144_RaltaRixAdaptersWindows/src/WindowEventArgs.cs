using System;

namespace RaltaRix.Adapters.Windows
{
    /// <summary>
    /// Carries the window a window event (created, destroyed, foreground set) is about.
    /// </summary>
    public class WindowEventArgs : EventArgs
    {
        private readonly IWindow mWindow;

        public WindowEventArgs(IWindow window)
        {
            mWindow = window;
        }

        public IWindow Window
        {
            get { return mWindow; }
        }
    }
}
