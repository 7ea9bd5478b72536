using System;

namespace RaltaRix.Adapters.Windows
{
    /// <summary>
    /// Carries a windows message received or processed by a window of a hooked process.
    /// </summary>
    public class WindowsMessageEventArgs : EventArgs
    {
        private readonly IWindowsMessage mWindowsMessage;

        public WindowsMessageEventArgs(IWindowsMessage windowsMessage)
        {
            mWindowsMessage = windowsMessage;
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
