using System.Diagnostics;
using System.IO;
using Torrovio.Updater.Services;

namespace Torrovio.Updater.Utils.Services
{
    public class ProcessLauncher : IProcessLauncher
    {
        /// <summary>
        /// Starts the file itself (no shell), in its own folder.
        /// </summary>
        public IProcess LaunchProcess(string fileName, string arguments, bool redirectStandardOutput, bool createNoWindow)
        {
            var startInfo = new ProcessStartInfo(fileName, arguments ?? string.Empty)
            {
                UseShellExecute = false,
                RedirectStandardOutput = redirectStandardOutput,
                CreateNoWindow = createNoWindow,
                WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(fileName))
            };

            Process process = Process.Start(startInfo);
            return process == null ? null : new LaunchedProcess(process);
        }
    }
}
