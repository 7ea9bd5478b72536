/*
 * Exposes a WPF Window's position, size, sizing mode, state, events and Close through an
 * interface. Intialize binds the Window that every other member then works on.
 */
using System;

using System.Windows;

namespace Torrovio.Notifications.Services
{
    public interface IWindowContainer
    {
        Window NativeWindow { get; }
        double Top { get; set; }
        double Left { get; set; }
        double Width { get; set; }
        double ActualWidth { get; }
        double Height { get; set; }
        double ActualHeight { get; }
        SizeToContent SizeToContent { get; set; }
        WindowState WindowState { get; set; }

        event EventHandler Closed;
        event EventHandler LocationChanged;
        event SizeChangedEventHandler SizeChanged;
        event EventHandler StateChanged;
        void Intialize(Window window);
        void Close();
    }
}
