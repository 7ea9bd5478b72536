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

        public LaunchedProcess(Process process)
        {
            mProcess = process;
            mProcess.EnableRaisingEvents = true;
            mProcess.Exited += (sender, args) => mExited.Set();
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

        public void Dispose()
        {
            mProcess.Dispose();
            mExited.Dispose();
        }
    }
}
