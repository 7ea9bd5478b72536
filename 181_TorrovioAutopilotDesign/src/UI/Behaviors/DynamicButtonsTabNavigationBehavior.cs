/*
 * Drives Tab and Shift+Tab through the visible buttons of one chat message model while the element
 * is loaded. On load it hooks key, deactivation and keyboard-focus events on the containing
 * window, and it releases them on unload or detach. A Tab press advances an index over the
 * filtered buttons, clears every button's selection, and queues a callback that finds the Button
 * bound to the chosen model, focuses it and flags it selected. Later focus changes or window
 * deactivation clear the selection and reset the index.
 */
using System.Windows.Media;
using System.Windows;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;
using System.Windows.Controls;
using System.Windows.Threading;
using Torrovio.Design.Models;
using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.Autopilot.Design.UI.Behaviors;

/// <summary>
/// Applies to a single <see cref="AIChatMessageModel"/> so that Tab and Shift+Tab cycle through its
/// visible buttons, focusing the current button and marking it as selected.
/// </summary>
public class DynamicButtonsTabNavigationBehavior : Behavior<FrameworkElement>
{
    public AIChatMessageModel Message
    {
        get => (AIChatMessageModel)GetValue(MessageProperty);
        set => SetValue(MessageProperty, value);
    }

    /// <summary>
    /// Static, so every instance of this behavior shares one index. -1 means no button is selected,
    /// and a Message change on any instance resets it.
    /// </summary>
    private static int mCurrentSelectedIndex = -1;

    public static readonly DependencyProperty MessageProperty =
        DependencyProperty.Register(nameof(Message), typeof(AIChatMessageModel), typeof(DynamicButtonsTabNavigationBehavior), new PropertyMetadata(default(AIChatMessageModel), OnMessageChanged));

    private Window mParentWindow;

    protected override void OnAttached()
    {
        base.OnAttached();
        AssociatedObject.Loaded += OnLoaded;
        AssociatedObject.Unloaded += OnUnloaded;
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();
        AssociatedObject.Loaded -= OnLoaded;
        AssociatedObject.Unloaded -= OnUnloaded;
        // Reuses the unload path so the window handlers are removed even when the behavior
        // detaches while the element is still loaded.
        OnUnloaded(AssociatedObject, null);
    }
    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        if(mParentWindow != null)
        {
            mParentWindow.PreviewKeyDown -= OnPreviewKeyDown;
            mParentWindow.Deactivated -= OnDeactivated;
            mParentWindow.GotKeyboardFocus -= OnGotKeyboardFocus;
            mParentWindow = null;
        }
    }
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        mParentWindow = Window.GetWindow(AssociatedObject);
        if(mParentWindow != null)
        {
            mParentWindow.PreviewKeyDown += OnPreviewKeyDown;
            mParentWindow.Deactivated += OnDeactivated;
            mParentWindow.GotKeyboardFocus += OnGotKeyboardFocus;
        }
    }
    private void OnDeactivated(object sender, EventArgs e)
    {
        ClearSelection();
        // After clearing, window focus moves one step forward in tab order.
        mParentWindow.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
    }
    private void OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        if(e.NewFocus == null)
        {
            return;
        }
        // SelectButtonControl focuses before setting IsSelected, so the focus change it causes
        // finds nothing selected and leaves both the index and the new selection intact.
        ClearSelection();
    }
    private static void OnMessageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        mCurrentSelectedIndex = -1;
    }

    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if(e.Key != Key.Tab)
        {
            return;
        }
        if(Message?.Buttons == null || !Message.Buttons.Any())
        {
            mCurrentSelectedIndex = -1;
            return;
        }
        // Input-type messages leave Tab unhandled, so ordinary focus navigation applies.
        if(Message.UserChoiceType == UserChoiceType.Input)
        {
            return;
        }
        var visibleButtons = Message.Buttons.Where(button => button.IsVisible && button.Type == AIChatHistoryButtonType.Button)
            .ToList();
        if(!visibleButtons.Any())
        {
            mCurrentSelectedIndex = -1;
            return;
        }
        // Example with three visible buttons: from -1, Tab gives 0 and Shift+Tab gives 2; from 2,
        // Tab wraps to 0; from 0, Shift+Tab wraps to 2.
        if(!e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Shift))
        {
            mCurrentSelectedIndex = (mCurrentSelectedIndex + 1) % visibleButtons.Count;
        }
        else
        {
            mCurrentSelectedIndex = mCurrentSelectedIndex <= 0 ? visibleButtons.Count - 1 : mCurrentSelectedIndex - 1;
        }
        // If the visible list shrank since the last press, Shift+Tab can leave the index past the
        // end (5 with three buttons gives 4). Then nothing is selected and the key is not handled.
        if(mCurrentSelectedIndex >= 0 && mCurrentSelectedIndex < visibleButtons.Count)
        {
            Message?.Buttons?.ForEach(b => b.IsSelected = false);
            // Runs at Loaded priority, after pending layout, so the button control can be found.
            // The button is taken from the index when the callback is queued.
            var selectedButton = visibleButtons[mCurrentSelectedIndex];
            Application.Current.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    SelectButtonControl(selectedButton);
                }), DispatcherPriority.Loaded);

            // Marking the key handled stops the default Tab navigation from moving focus
            // elsewhere.
            e.Handled = true;
        }
    }
    private void SelectButtonControl(AIChatHistoryButtonModel buttonModel)
    {
        Button button = FindControl(AssociatedObject, buttonModel);
        if(button != null)
        {
            button.Focus();
            buttonModel.IsSelected = true;
        }
    }
    /// <summary>
    /// Depth-first search of the visual tree below parent for a Button whose DataContext is this
    /// same model instance. Returns the first match, or null.
    /// </summary>
    private Button FindControl(DependencyObject parent, AIChatHistoryButtonModel buttonModel)
    {
        if(parent == null)
        {
            return null;
        }
        if(parent is Button button && button.DataContext == buttonModel)
        {
            return button;
        }
        var childrenCount = VisualTreeHelper.GetChildrenCount(parent);
        foreach(var index in Enumerable.Range(0, childrenCount))
        {
            var child = VisualTreeHelper.GetChild(parent, index);
            var foundButton = FindControl(child, buttonModel);
            if(foundButton != null)
            {
                return foundButton;
            }
        }
        return null;
    }
    private void ClearSelection()
    {
        if(Message?.UserChoiceType == UserChoiceType.Input)
        {
            return;
        }
        // The index is reset only when some button is selected, so focus changes with nothing
        // selected keep the current position in the cycle.
        if(Message?.Buttons?.Any(b => b.IsSelected) != true)
        {
            return;
        }
        mCurrentSelectedIndex = -1;
        Message.Buttons.ForEach(b => b.IsSelected = false);
    }
}
