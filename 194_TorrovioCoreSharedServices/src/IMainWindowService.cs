/*
 * Declares control over the main application window: Initialize supplies the WPF Window,
 * optionally centered, and the other members expose its handle and act on its state, visibility
 * and saved layout.
 */
using System;
using System.Windows;

namespace Torrovio.Core.Shared.Services
{
    public interface IMainWindowService
    {
        IntPtr MainWindowHandle { get; }
        void Initialize(Window window, bool center = false);
        void Close();
        void Restore();
        void RestoreMinimized();
        void Maximize();
        void Minimize();
        void Refresh();
        void Activate();
        void Focus();
        void SaveState();
        void RestoreState();
        bool ShowHide();
        bool IsEnabled();
    }
}
