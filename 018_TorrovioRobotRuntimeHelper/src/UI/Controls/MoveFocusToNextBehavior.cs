/*
 * Behavior for any FrameworkElement that moves keyboard focus to the next element in tab order
 * when chosen triggers occur. Four bool dependency properties select the triggers: the Enter, Tab
 * and Escape keys, and losing focus. They can be bound or set from XAML. The handlers are attached
 * in OnAttached and removed in OnDetaching, while AssociatedObject is still set.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Input;

namespace Torrovio.RobotRuntimeHelper.UI.Controls;

public class MoveFocusToNextBehavior : Behavior<FrameworkElement>
{
	/// <summary>
	/// No metadata is given, so all four flags default to false and the behavior does nothing until
	/// at least one is set.
	/// </summary>
	public static readonly DependencyProperty OnEnterKeyProperty = DependencyProperty.Register(nameof(OnEnterKey), typeof(bool), typeof(MoveFocusToNextBehavior));
	public static readonly DependencyProperty OnEscapeKeyProperty = DependencyProperty.Register(nameof(OnEscapeKey), typeof(bool), typeof(MoveFocusToNextBehavior));
	public static readonly DependencyProperty OnTabKeyProperty = DependencyProperty.Register(nameof(OnTabKey), typeof(bool), typeof(MoveFocusToNextBehavior));
	public static readonly DependencyProperty OnLostFocusProperty = DependencyProperty.Register(nameof(OnLostFocus), typeof(bool), typeof(MoveFocusToNextBehavior));
	
	public bool OnEnterKey
	{
		get { return (bool)GetValue(OnEnterKeyProperty); }
		set { SetValue(OnEnterKeyProperty, value); }
	}
	
	public bool OnEscapeKey
	{
		get { return (bool)GetValue(OnEscapeKeyProperty); }
		set { SetValue(OnEscapeKeyProperty, value); }
	}
	
	public bool OnTabKey
	{
		get { return (bool)GetValue(OnTabKeyProperty); }
		set { SetValue(OnTabKeyProperty, value); }
	}
	
	public bool OnLostFocus
	{
		get { return (bool)GetValue(OnLostFocusProperty); }
		set { SetValue(OnLostFocusProperty, value); }
	}
	
	protected override void OnAttached()
	{
		if (AssociatedObject == null)
			return;

		base.OnAttached();
		AssociatedObject.KeyDown += OnAssociatedObjectKeyDown;
		AssociatedObject.LostFocus += OnAssociatedObjectLostFocus;
	}

	protected override void OnDetaching()
	{
		if (AssociatedObject == null)
			return;

		AssociatedObject.KeyDown -= OnAssociatedObjectKeyDown;
		AssociatedObject.LostFocus -= OnAssociatedObjectLostFocus;
		base.OnDetaching();
	}
		
	private void OnAssociatedObjectKeyDown(object sender, KeyEventArgs e)
	{
		if (AssociatedObject == null)
			return;
			
		// Any other key returns at once, and a listed key whose flag is false does too; only
		// enabled keys reach MoveFocus.
		switch (e.Key)
		{
			case Key.Enter:
				if (!OnEnterKey)
					return;
				break;

			case Key.Tab:
				if (!OnTabKey)
					return;
				break;

			case Key.Escape:
				if (!OnEscapeKey)
					return;
				break;
				
			default:
				return;
		}

		// e.Handled is left unset, so the key keeps routing to other handlers after focus has
		// moved.
		AssociatedObject.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
	}

	private void OnAssociatedObjectLostFocus(object sender, RoutedEventArgs e)
	{
		if (AssociatedObject == null)
			return;

		// LostFocus bubbles, so with this flag set, focus also moves on when a child of the
		// element loses focus.
		if (!OnLostFocus)
			return;

		AssociatedObject.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
	}
}
