/*
 * Wraps a window container and records its ActualWidth at creation; NotificationManager compares
 * these starting widths to give notifications a common width.
 */
using Torrovio.Notifications.Services;
using System;

namespace Torrovio.Notifications.Models
{
    public class NotificationContainerModel
    {
        public NotificationContainerModel(IWindowContainer window)
        {
            if (window is null)
                throw new ArgumentNullException(nameof(window));

            Window = window;
            InitialWidth = window.ActualWidth;
        }

        public IWindowContainer Window { get; }
        public double InitialWidth { get; }
    }
}
