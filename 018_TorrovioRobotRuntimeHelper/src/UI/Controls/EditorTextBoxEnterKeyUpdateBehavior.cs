/*
 * Behavior for a TextBox that moves keyboard focus to the next element when Tab, Return or Escape
 * is pressed. The key handler is live only while the box is loaded. Loaded attaches KeyDown and
 * Unloaded, and Unloaded detaches them and re-arms Loaded, so the cycle repeats each time the box
 * is reloaded.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Torrovio.RobotRuntimeHelper.UI.Controls;

public class EditorTextBoxEnterKeyUpdateBehavior : Behavior<TextBox>
{
	protected string mLastSetValue;

	protected override void OnAttached()
	{
		if (AssociatedObject != null)
		{
			base.OnAttached();
			AssociatedObject.Loaded += AssociatedObject_Loaded;
		}
	}

	private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
	{
		// Loaded unsubscribes itself, so a second Loaded cannot attach KeyDown twice.
		AssociatedObject.Loaded -= this.AssociatedObject_Loaded;
		this.AssociatedObject.KeyDown += this.AssociatedObject_KeyDown;
		AssociatedObject.Unloaded += this.AssociatedObject_Unloaded;
	}

	private void AssociatedObject_Unloaded(object sender, RoutedEventArgs e)
	{
		AssociatedObject.Unloaded -= this.AssociatedObject_Unloaded;
		this.AssociatedObject.KeyDown -= this.AssociatedObject_KeyDown;
		AssociatedObject.Loaded += this.AssociatedObject_Loaded;
	}

	private void AssociatedObject_KeyDown(object sender, KeyEventArgs e)
	{
		if (sender is TextBox editText)
		{
			switch (e.Key)
			{
				case Key.Tab:
				// Key.Return and Key.Enter are the same value, so this also covers Enter.
				case Key.Return:
				case Key.Escape:
					// Force To Scope To Outer
					editText.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
					break;
			}
		}
	}
}
