/*
 * Reroutes mouse-wheel input from the associated element. Its tunneling preview event is marked
 * handled, which stops the normal wheel event from the original source. A new bubbling MouseWheel
 * event is then raised from the associated element, so its ancestors receive it.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Torrovio.RobotRuntimeHelper.UI.Controls
{
    public class BubbleScrollEventBehavior : Behavior<FrameworkElement>
    {
        #region Methods

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.PreviewMouseWheel += AssociatedObject_PreviewMouseWheel;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.PreviewMouseWheel -= AssociatedObject_PreviewMouseWheel;
            base.OnDetaching();
        }

        private void AssociatedObject_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
            var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta) { RoutedEvent = UIElement.MouseWheelEvent };
            AssociatedObject.RaiseEvent(eventArg);
        }

        #endregion
    }
}
