using Torrovio.Core.Shared;
using System;
using System.Windows;

namespace Torrovio.Studio.UI.Utils
{
    /// <summary>
    /// Represents a window state monitor
    /// </summary>
    public interface IWindowStateMonitor
    {
        /// <summary>
        /// Initialize the window state monitor
        /// </summary>
        void Initialize();

        /// <summary>
        /// Attach event handler when the window state changes.
        /// </summary>
        event Action<WindowState> WindowStateChanged;
    }
}
