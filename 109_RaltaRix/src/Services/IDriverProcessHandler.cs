/*
 * A handler the driver service consults for one injected process name. On a detected process
 * creation, it says through out flags whether to remove or inject the process. It also handles
 * window messages, supplies injection data, and builds an error message given an existing handler.
 */
using System.Windows.Forms;

using Torrovio.Interop.Services;

namespace RaltaRix.Services
{
    public interface IDriverProcessHandler
    {
        string InjectedProcessName { get; }
        int ProcessCreatedMessageId { get; }
        bool IsPrimaryHandler { get; }
        /// <summary>
        /// Process and parent ids arrive as uint, and both decisions come back as out bools.
        /// </summary>
        void OnDriverDetectedProcessCreation(string processName, uint processId, uint parentProcessId, out bool removeProcess, out bool injectProcess);
        /// <summary>
        /// Takes the Windows Forms message by ref and returns a bool.
        /// </summary>
        bool DriverWndProc(ref Message m);
        DriverInjectionData GetDriverInjectionData();
        string CustomErrorMessage(IDriverProcessHandler existingHandler);
        /// <summary>
        /// ProcessEventHandler here resolves to RaltaRix.Services.ProcessEventHandler, which takes
        /// ProcessEventArgs.
        /// </summary>
        event ProcessEventHandler MonitoredProcessDestroyed;
    }
}
