/*
 * Moves keyboard focus to the next focusable element after the attached element each time that
 * element loads, and drops both handlers when it unloads.
 */
using System.Windows;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;
using Torrovio.Core.UI.Extensions;

namespace Torrovio.Studio.UI.Behaviors
{
    public class SetInitialFocusBehavior : Behavior<FrameworkElement>
    {
        protected override void OnAttached()
        {
            if (AssociatedObject != null)
            {
                AssociatedObject.Loaded += OnAssociatedObjectLoaded;
                AssociatedObject.Unloaded += OnAssociatedObjectUnLoaded;
            }

            base.OnAttached();
        }

        private void OnAssociatedObjectLoaded(object sender, RoutedEventArgs e)
        {
            AssociatedObject?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        private void OnAssociatedObjectUnLoaded(object sender, RoutedEventArgs e)
        {
            if (AssociatedObject == null)
            {
                return;
            }

            // When IsRdpRemoteDisconnect reports true the handlers are kept, so the next Loaded
            // still moves focus.
            if (AssociatedObject.IsRdpRemoteDisconnect())
            {
                return;
            }

            AssociatedObject.Loaded -= OnAssociatedObjectLoaded;
            AssociatedObject.Unloaded -= OnAssociatedObjectUnLoaded;
        }
    }
}
