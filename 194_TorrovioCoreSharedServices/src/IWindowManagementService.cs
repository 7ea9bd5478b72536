/*
 * Declares lookups and actions over the application's WPF windows: the main window, the topmost
 * window and its WindowSize, windows found by type T, all windows, and activating or restoring a
 * window by type.
 */
using System.Collections.Generic;
using System.Windows;
using Torrovio.Core.Shared.Models;

namespace Torrovio.Core.Shared.Services
{
    public interface IWindowManagementService
    {
        Window GetMainWindow();

        Window GetTopMostWindow();

        WindowSize GetTopMostWindowSize();

        Window GetWindow<T>() where T : Window;

        Window GetTopMostWindow<T>() where T : Window;

        IEnumerable<Window> GetAllWindows();

        void ActivateWindow<T>() where T : Window;

        /// <summary>
        /// Takes a string id besides the type T and returns a bool where the type-only activation
        /// returns nothing.
        /// </summary>
        bool ActivateWindowById<T>(string id) where T : Window;

        void RestoreWindow<T>() where T : Window;
    }
}
