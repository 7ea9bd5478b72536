using System;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace RaltaRix.Pdf.PdfConnector.UI
{
    /// <summary>
    /// A popup that floats its content over the element it stands in (a hosted Windows Forms viewer would
    /// otherwise cover WPF content in the same area): open while that element is loaded, kept at its top left
    /// as the window moves.
    /// </summary>
    public class AirspacePopup : Popup
    {
        private Window mWindow;

        public AirspacePopup()
        {
            Placement = PlacementMode.Relative;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            PlacementTarget = PlacementTarget ?? Parent as UIElement;
            mWindow = Window.GetWindow(this);
            if (mWindow != null)
            {
                mWindow.LocationChanged += OnWindowMoved;
                mWindow.SizeChanged += OnWindowMoved;
            }
            IsOpen = true;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (mWindow != null)
            {
                mWindow.LocationChanged -= OnWindowMoved;
                mWindow.SizeChanged -= OnWindowMoved;
                mWindow = null;
            }
            IsOpen = false;
        }

        // A popup keeps its screen place unless its offset changes: nudge it to follow the window.
        private void OnWindowMoved(object sender, EventArgs e)
        {
            var offset = HorizontalOffset;
            HorizontalOffset = offset + 1;
            HorizontalOffset = offset;
        }
    }
}
