using System;

namespace RaltaRix.Adapters.Windows
{
    /// <summary>
    /// Carries the module a process has loaded.
    /// </summary>
    public class WindowsModuleEventArgs : EventArgs
    {
        private readonly IWindowsModule mModule;

        public WindowsModuleEventArgs(IWindowsModule module)
        {
            mModule = module;
        }

        public IWindowsModule Module
        {
            get { return mModule; }
        }
    }
}
