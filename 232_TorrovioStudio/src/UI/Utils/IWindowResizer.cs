using System;
using System.Windows;

namespace Torrovio.Studio.UI.Utils
{
    /// <summary>
    /// Window resizer
    /// </summary>
    public interface IWindowResizer
    {
        /// <summary>
        /// Initializes
        /// </summary>
        void Initialize();

        /// <summary>
        /// Occurs when window dock state changed
        /// </summary>
        event Action<WindowDockPosition> WindowDockChanged;

        /// <summary>
        /// Occurs when window state changed
        /// </summary>
        event Action<WindowState> WindowStateChanged;

        /// <summary>
        /// Gets resize border thickness
        /// </summary>
        Thickness ResizeBorderThickness { get; }
    }
}
