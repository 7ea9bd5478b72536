using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Torrovio.Updater.Services
{
    /// <summary>
    /// <see cref="IProcess"/> over a started <see cref="Process"/>.
    /// </summary>
    internal class LaunchedProcess : IProcess
    {
        private readonly Process mProcess;
        private readonly ManualResetEvent mExited = new ManualResetEvent(false);
        private bool mDisposed;

        public LaunchedProcess(Process process)
        {
            mProcess = process;
            mProcess.EnableRaisingEvents = true;
            mProcess.Exited += OnExited;
            if (mProcess.HasExited)
            {
                mExited.Set();
            }
        }

        public StreamReader StandardOutput => mProcess.StartInfo.RedirectStandardOutput ? mProcess.StandardOutput : null;

        public WaitHandle WaitHandle => mExited;

        public int ExitCode => mProcess.ExitCode;

        public void WaitForExit()
        {
            mProcess.WaitForExit();
        }

        private void OnExited(object sender, System.EventArgs args)
        {
            // the process may end after its loader let go of it
            lock (mExited)
            {
                if (!mDisposed)
                {
                    mExited.Set();
                }
            }
        }

        public void Dispose()
        {
            lock (mExited)
            {
                mDisposed = true;
            }
            mProcess.Exited -= OnExited;
            mProcess.Dispose();
            mExited.Dispose();
        }
    }
}
