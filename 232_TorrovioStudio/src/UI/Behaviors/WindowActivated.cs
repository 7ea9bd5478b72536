/*
 * Reorders windows whenever a window with Enabled set becomes active. The Activated handler is
 * attached on Loaded and removed on Unloaded. On each activation it asks the
 * IWindowActivatorService from the view model's service provider for its windows and handles. It
 * then queues one batch of Win32 z-order changes, applied together by EndDeferWindowPos.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Studio.Services;
using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.Studio.UI.Behaviors
{
    public static class WindowActivated
    {
        [DllImport("user32.dll")]
        private static extern IntPtr BeginDeferWindowPos(int nNumWindows);

        [DllImport("user32.dll")]
        private static extern bool EndDeferWindowPos(IntPtr hWinPosInfo);

        [DllImport("user32.dll")]
        private static extern IntPtr DeferWindowPos(IntPtr hWinPosInfo, IntPtr hWnd, int hWndInsertAfter, int x, int y,
            int cx, int cy, uint uFlags);

        /// <summary>
        /// Standard SetWindowPos flag and insert-after values, as accepted by DeferWindowPos.
        /// </summary>
        private const int SWP_NOSIZE = 0x0001;
        private const int SWP_NOMOVE = 0x0002;
        private const int SWP_SHOWWINDOW = 0x0040;
        private const int HWND_BOTTOM = 1;
        private const int HWND_TOPMOST = -1;
        private const int HWND_NOTOPMOST = -2;

        public static readonly DependencyProperty EnabledProperty = DependencyProperty.RegisterAttached("Enabled", typeof(bool), typeof(WindowActivated), new PropertyMetadata(false, OnEnabledPropertyChanged));

        [AttachedPropertyBrowsableForChildren(IncludeDescendants = false)]
        [AttachedPropertyBrowsableForType(typeof(UIElement))]
        public static bool GetEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(EnabledProperty);
        }

        public static void SetEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(EnabledProperty, value);
        }

        private static void OnEnabledPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a Window with the value true gets the Loaded and Unloaded hooks.
            if (!(sender is Window window) || !Convert.ToBoolean(e.NewValue))
            {
                return;
            }

            window.Loaded += OnLoaded;
            window.Unloaded += OnUnloaded;
        }

        private static void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (!(sender is Window window))
            {
                return;
            }

            window.Loaded -= OnLoaded;

            // Activated is hooked once the window has loaded and stays hooked until it unloads.
            window.Activated += OnActivated;
        }

        private static void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (!(sender is Window window))
            {
                return;
            }

            window.Unloaded -= OnUnloaded;

            window.Activated -= OnActivated;
        }

        private static void OnActivated(object sender, EventArgs e)
        {
            if (!(sender is Window window))
            {
                return;
            }

            // Without a BindableBase view model or an activator service, activation leaves the
            // z-order alone.
            var bindableBase = window.DataContext as BindableBase;
            if (bindableBase == null)
            {
                return;
            }

            var windowActivatorService = bindableBase.ServiceProvider.GetService<IWindowActivatorService>();
            if (windowActivatorService == null)
            {
                return;
            }

            // Registered windows are keyed by Window with their handle as value; hidden or
            // minimized ones are left out of the reordering.
            var visibleWindows = windowActivatorService.Windows.Where(w => w.Key.IsVisible && w.Key.WindowState != WindowState.Minimized);
            if(visibleWindows.Count() == 0)
            {
                return;
            }
            
            // Sizes the batch for the visible windows plus the main window.
            var hDwp = BeginDeferWindowPos(visibleWindows.Count() + 1);

            // The main window is made topmost for the span of the batch; no step moves or resizes
            // any window.
            hDwp = DeferWindowPos(hDwp, windowActivatorService.MainWindowHandle, HWND_TOPMOST,
                    0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE);

            // Each visible window is placed at the bottom of the z-order and shown. hDwp is
            // reassigned because DeferWindowPos can return a new handle to the updated batch, and
            // later calls must use the latest one.
            visibleWindows.ForEach(window =>
                hDwp = DeferWindowPos(hDwp, window.Value, HWND_BOTTOM, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE | SWP_SHOWWINDOW)
            );

            // Clearing topmost on the main window leaves it an ordinary window again once the
            // batch is applied.
            hDwp = DeferWindowPos(hDwp, windowActivatorService.MainWindowHandle, HWND_NOTOPMOST,
                    0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE);
            EndDeferWindowPos(hDwp);
        }
    }
}
