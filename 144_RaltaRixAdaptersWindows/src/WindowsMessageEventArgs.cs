using System;

namespace RaltaRix.Adapters.Windows
{
    /// <summary>
    /// Carries a windows message received or processed by a window of a hooked process.
    /// </summary>
    public class WindowsMessageEventArgs : EventArgs
    {
        private readonly IWindowsMessage mWindowsMessage;
        private readonly IWindow mWindow;

        public WindowsMessageEventArgs(IWindowsMessage windowsMessage) : this(null, windowsMessage)
        {
        }

        public WindowsMessageEventArgs(IWindow window, IWindowsMessage windowsMessage)
        {
            mWindow = window;
            mWindowsMessage = windowsMessage;
        }

        /// <summary>
        /// The window the message was sent to, if its target is known.
        /// </summary>
        public IWindow Window
        {
            get { return mWindow; }
        }

        /// <summary>
        /// The message; handlers may set its Cancel and LResult.
        /// </summary>
        public IWindowsMessage WindowsMessage
        {
            get { return mWindowsMessage; }
        }
    }
}
