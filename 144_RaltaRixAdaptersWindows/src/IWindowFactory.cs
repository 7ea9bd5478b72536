/*
 * Creates IWindow objects from handles for one module within a version range, after being
 * initialized with a process.
 */
using RaltaRix.Design;
using System;

namespace RaltaRix.Adapters.Windows
{
    public interface IWindowFactory
    {
        string ModuleName { get; set; }
        Version MinimumVersion { get; set; }
        Version MaximumVersion { get; set; }
        IWindow CreateWindow(IntPtr hwnd);
        void Initialize(IWindowsProcess process);
        
    }
}
