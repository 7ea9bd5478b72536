using System;
using System.Windows;

namespace Torrovio.Studio.Services
{
    /// <summary>
    /// Closes child windows of a process, given either a WPF window or a raw handle.
    /// </summary>
    public interface IWindowInteropService
    {
        /// <summary>
        /// Closes the child windows
        /// </summary>
        /// <param name="processId"></param>
        /// <param name="mainWindow"></param>
        void CloseChildWindows(int processId, Window mainWindow);

        /// <summary>
        /// Closes the child windows
        /// </summary>
        /// <param name="processId"></param>
        /// <param name="mainWindowHandle"></param>
        void CloseChildWindows(int processId, IntPtr mainWindowHandle);
    }
}
