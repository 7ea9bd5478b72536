/*
 * Event data reporting a new visibility state; IsVisible is set once in the constructor.
 */
using System;

namespace Torrovio.Design.Services
{
    public class VisibilityChangedEventArgs: EventArgs
    {
        public VisibilityChangedEventArgs(bool isVisible)
        {
            IsVisible = isVisible;
        }

        public bool IsVisible { get; private set; }
    }
}
