/*
 * Wraps Win32 message sending in overloads that differ only in how wParam, lParam and the result
 * are typed. SendMessage overloads carry a timeout, in the manner of SendMessageTimeout;
 * PostMessage overloads take none, since posting returns without waiting for the receiver.
 */
using System.Text;

namespace RaltaRix.Adapters.Windows
{
    public interface ISendMessageService
    {
        public int SendMessage(nint hwnd, int message, int wparam, int lparam, int timeout);
        /// <summary>
        /// Returns nint, so a pointer-sized result keeps its full width in a 64-bit process.
        /// </summary>
        public nint SendMessage(nint hwnd, int message, nint wparam, nint lparam, int timeout);
        public int SendMessage(nint hwnd, int message, int wparam, nint lparam, int timeout);
        public int SendMessage(nint hwnd, int message, nint wparam, int lparam, int timeout);
        /// <summary>
        /// lparam is passed by reference, so a value the receiver writes comes back to the caller.
        /// </summary>
        public int SendMessage(nint hwnd, int message, int wparam, ref int lparam, int timeout);
        /// <summary>
        /// A StringBuilder lparam serves as a text buffer that the receiver can fill.
        /// </summary>
        public int SendMessage(nint hwnd, int message, int wparam, StringBuilder lparam, int timeout);
        public int PostMessage(nint hwnd, int message, int wparam, int lparam);
        public nint PostMessage(nint hwnd, int message, nint wparam, nint lparam);
        public int PostMessage(nint hwnd, int message, int wparam, nint lparam);
        public int PostMessage(nint hwnd, int message, nint wparam, int lparam);
    }
}
