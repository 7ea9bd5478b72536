using System;

namespace RaltaRix.Adapters.Windows
{
    /// <summary>
    /// Carries the context menu a window opened or closed.
    /// </summary>
    public class WindowsContextMenuEventArgs : EventArgs
    {
        private readonly IntPtr mMenuHandle;
        private readonly IWindow mWindow;

        public WindowsContextMenuEventArgs(IWindow window, IntPtr menuHandle)
        {
            mWindow = window;
            mMenuHandle = menuHandle;
        }

        /// <summary>The window that owns the menu.</summary>
        public IWindow Window
        {
            get { return mWindow; }
        }

        /// <summary>The HMENU of the context menu.</summary>
        public IntPtr MenuHandle
        {
            get { return mMenuHandle; }
        }
    }
}
