/*
 * Design component whose single callback receives the handle of each window found.
 */
using RaltaRix.Design;
using System;
using System.ComponentModel.Design;

namespace RaltaRix.Adapters.Windows.WindowMonitor
{
    public interface IWindowFinderAdapter : IDesignComponent, IExtenderProviderService
    {
        void OnWindowFound(IntPtr hwnd);
    }
}
