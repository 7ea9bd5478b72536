using Torrovio.Updater.Services;

namespace Torrovio.Updater.Utils.Services
{
    public interface IProcessLauncher
    {
        /// <summary>
        /// Starts the file with the arguments; null when no process was started.
        /// </summary>
        /// <param name="fileName">The file to start.</param>
        /// <param name="arguments">The command line arguments.</param>
        /// <param name="redirectStandardOutput">Whether the caller reads the process's standard output.</param>
        /// <param name="createNoWindow">Whether the process is started without a window.</param>
        IProcess LaunchProcess(string fileName, string arguments, bool redirectStandardOutput, bool createNoWindow);
    }
}
