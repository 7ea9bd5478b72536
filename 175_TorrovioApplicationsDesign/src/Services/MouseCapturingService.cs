/*
 * Wraps WPF mouse capture and pointer position for callers that work through an interface. Capture
 * and ReleaseCapture act on the application-wide capture. ReleaseCapture therefore frees whichever
 * element holds it, and IsCaptured is true for any capturing element.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows;
using System.Windows.Input;
using Torrovio.RaltaRix;

namespace Torrovio.Applications.Design.Services
{
    /// <inheritdoc cref="IMouseCapturingService"/>
    [Service(typeof(IMouseCapturingService))]
    [ExcludeFromCodeCoverage]
    public class MouseCapturingService : IMouseCapturingService
    {
        /// <inheritdoc/>
        public void Capture(FrameworkElement frameworkElement)
        {
            if(frameworkElement == null)
            {
                throw new ArgumentNullException(nameof(frameworkElement));
            }
            Mouse.Capture(frameworkElement);
        }

        /// <inheritdoc/>
        public void ReleaseCapture()
        {
            Mouse.Capture(null);
        }

        /// <inheritdoc/>
        public bool IsCaptured()
        {
            
            return Mouse.Captured != null;
        }

        /// <inheritdoc/>
        public System.Drawing.Point GetMouseScreenPoint(FrameworkElement frameworkElement)
        {
            if (frameworkElement == null)
            {
                throw new ArgumentNullException(nameof(frameworkElement));
            }
            System.Windows.Point position = Mouse.GetPosition(frameworkElement);
            // PointToScreen needs the element to be connected to a shown window. The int casts
            // truncate; for example, screen point (120.7, 45.2) becomes (120, 45).
            System.Windows.Point screenPosition = frameworkElement.PointToScreen(position);
            return new System.Drawing.Point((int)screenPosition.X, (int)screenPosition.Y);
        }
    }
}
