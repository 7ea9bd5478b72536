using System;
using System.IO;
using System.Threading;

namespace Torrovio.Updater.Services
{
    /// <summary>
    /// A process the updater started.
    /// </summary>
    public interface IProcess : IDisposable
    {
        /// <summary>
        /// The process's standard output; set only when the launcher redirected it.
        /// </summary>
        StreamReader StandardOutput { get; }

        /// <summary>
        /// Signaled when the process has exited.
        /// </summary>
        WaitHandle WaitHandle { get; }

        int ExitCode { get; }

        void WaitForExit();
    }
}
