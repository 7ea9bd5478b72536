/*
 * Stops inner elements from seeing the mouse wheel: the tunneling PreviewMouseWheel is marked
 * handled, and a copy is raised as a bubbling MouseWheel from the associated element, so that
 * element and its ancestors receive it.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Input;

namespace Torrovio.Design.UI.Behaviors
{
	/// <summary>
	/// Behavior that ignores mouse wheel.
	/// </summary>
	public class IgnoreMouseWheelBehavior : Behavior<UIElement>
	{
		/// <inheritdoc />
		protected override void OnAttached()
		{
			if (AssociatedObject != null)
			{
				AssociatedObject.PreviewMouseWheel += AssociatedObject_PreviewMouseWheel;
			}
			base.OnAttached();
		}

		/// <inheritdoc />
		protected override void OnDetaching()
		{
			AssociatedObject.PreviewMouseWheel -= AssociatedObject_PreviewMouseWheel;
			base.OnDetaching();
		}

		private void AssociatedObject_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			// Handling the preview event prevents the original MouseWheel from being raised at the
			// inner source.
			e.Handled = true;
			// The copy keeps device, timestamp and delta but routes as MouseWheel starting at the
			// associated element.
			MouseWheelEventArgs eCopy = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
			{
				RoutedEvent = UIElement.MouseWheelEvent
			};
			AssociatedObject.RaiseEvent(eCopy);
		}
	}
}
