/*
 * Wraps a WPF Window behind IWindowContainer so notification code can position, size and close
 * windows through an interface. Every property, event and Close call forwards straight to
 * NativeWindow, and the wrapper holds no other state. Intialize must therefore run before any
 * other member is used, because all of them read NativeWindow.
 */
using Torrovio.RaltaRix;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace Torrovio.Notifications.Services
{
    [ExcludeFromCodeCoverage]
    [Service(typeof(IWindowContainer), ServiceType.Design)]
    public class WindowContainer : IWindowContainer
    {
        public void Intialize(Window window)
        {
            // Sets the only state the container holds; WindowContainerFactory calls this right
            // after resolving an instance.
            NativeWindow = window;
        }

        public Window NativeWindow { get; private set; }

        /// <summary>
        /// Handlers are attached to the native window itself, so events arrive with the native
        /// Window as sender, and removing a handler through the container removes the same
        /// delegate.
        /// </summary>
        public event EventHandler Closed
        {
            add
            {
                NativeWindow.Closed += value;
            }
            remove
            {
                NativeWindow.Closed -= value;
            }
        }

        public event EventHandler LocationChanged
        {
            add
            {
                NativeWindow.LocationChanged += value;
            }
            remove
            {
                NativeWindow.LocationChanged -= value;
            }
        }

        public event SizeChangedEventHandler SizeChanged
        {
            add
            {
                NativeWindow.SizeChanged += value;
            }
            remove
            {
                NativeWindow.SizeChanged -= value;
            }
        }

        public event EventHandler StateChanged
        {
            add
            {
                NativeWindow.StateChanged += value;
            }
            remove
            {
                NativeWindow.StateChanged -= value;
            }
        }
        public double Top
        {
            get => NativeWindow.Top;
            set => NativeWindow.Top = value;
        }
        public double Left
        {
            get => NativeWindow.Left;
            set => NativeWindow.Left = value;
        }
        public double Width
        {
            get => NativeWindow.Width;
            set => NativeWindow.Width = value;
        }

        /// <summary>
        /// The Actual sizes are read-only and give the laid-out size, whereas Width and Height are
        /// the requested values.
        /// </summary>
        public double ActualWidth => NativeWindow.ActualWidth;
        public double Height
        {
            get => NativeWindow.Height;
            set => NativeWindow.Height = value;
        }
        public double ActualHeight => NativeWindow.ActualHeight;
        public SizeToContent SizeToContent
        {
            get => NativeWindow.SizeToContent; set => NativeWindow.SizeToContent = value;
        }

        public WindowState WindowState { get => NativeWindow.WindowState; set => NativeWindow.WindowState = value; }
        public void Close()
        {
            NativeWindow.Close();
        }
    }
}
