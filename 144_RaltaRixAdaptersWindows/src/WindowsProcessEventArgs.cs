using System;

namespace RaltaRix.Adapters.Windows
{
    /// <summary>
    /// Carries the process a process event (created, destroyed, child created) is about.
    /// </summary>
    public class WindowsProcessEventArgs : EventArgs
    {
        private readonly WindowsProcess mProcess;

        public WindowsProcessEventArgs(WindowsProcess process)
        {
            mProcess = process;
        }

        public WindowsProcess Process
        {
            get { return mProcess; }
        }
    }
}
