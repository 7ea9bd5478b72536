using System.Runtime.InteropServices;
using Torrovio.Interop;

namespace Torrovio.ScoutRemoting
{
    /// <summary>
    /// The message a custom application sends over scout remoting, read from the shared memory its IPC message
    /// names: the message id (the window the application's message concerns) and the shared memory handle of the
    /// application's own data.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class IpcApplicationMessage
    {
        public IpcHandle MessageId;
        public long Data;
    }
}
