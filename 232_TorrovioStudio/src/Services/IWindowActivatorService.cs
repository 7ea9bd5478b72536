using System;
using System.Collections.Generic;
using System.Windows;

namespace Torrovio.Studio.Services
{
    /// <summary>Represents window activation methods.</summary>
    public interface IWindowActivatorService
    {
        /// <summary>Gets the main window handle.</summary>
        /// <value>The main window handle.</value>
        IntPtr MainWindowHandle { get; }

        /// <summary>Gets the windows.</summary>
        /// <value>The windows.</value>
        IDictionary<Window, IntPtr> Windows { get; }

        /// <summary>Registers the child window.</summary>
        /// <param name="window">The window.</param>
        void RegisterChildWindow(Window window);

        /// <summary>Unregisters the child window described by window.</summary>
        /// <param name="window">The window.</param>
        void UnregisterChildWindow(Window window);
    }
}
