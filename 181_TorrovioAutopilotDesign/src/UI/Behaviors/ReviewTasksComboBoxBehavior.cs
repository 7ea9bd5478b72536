using System.Windows.Media;
using System.Windows;
using Microsoft.Xaml.Behaviors;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Torrovio.Autopilot.Design.Models;

namespace Torrovio.Autopilot.Design.UI.Behaviors;

/// <summary>
/// Keyboard and mouse handling for Telerik's RadComboBox, tailored to the
/// Review Tasks / Create New combo:
/// Up/Down and the mouse wheel step only through selectable items,
/// skipping group headers, the "Create New" option and unnamed new items.
/// Backspace and Delete in the combo's inner text box are handled manually.
/// </summary>
public class ReviewTasksComboBoxBehavior : Behavior<RadComboBox>
{
    protected override void OnAttached()
    {
        base.OnAttached();
        // Input handlers are added on Loaded and removed on Unloaded, so a reloaded combo gets
        // them again.
        AssociatedObject.Loaded += OnLoaded;
        AssociatedObject.Unloaded += OnUnloaded;
    }

    protected override void OnDetaching()
    {
        AssociatedObject.Loaded -= OnLoaded;
        AssociatedObject.Unloaded -= OnUnloaded;
        Unsubscribe();
        base.OnDetaching();
    }

    #region Event handlers

    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if(e.Key == Key.Tab)
        {
            var combo = AssociatedObject;
            if(combo.IsDropDownOpen)
            {
                // Tab is not marked handled, so focus still moves on after the dropdown closes.
                combo.IsDropDownOpen = false;
            }
            return;
        }
        // Every key in the inner text box goes to the text box path, so Up and Down there never
        // navigate the list.
        if(e.OriginalSource is TextBox textBox && IsChildTextBox(textBox))
        {
            HandleTextBoxKeyDown(textBox, e);
            return;
        }
        if(e.Key == Key.Down || e.Key == Key.Up)
        {
            NavigateToNextSelectable(e.Key == Key.Down ? 1 : -1);
            e.Handled = true;
        }
    }

    private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        // Open list handles its own scrolling
        if(AssociatedObject.IsDropDownOpen)
        {
            return;
        }
        // An unfocused combo passes the wheel on to the enclosing scroll viewer
        if(!AssociatedObject.IsKeyboardFocusWithin)
        {
            // A copy of the event is raised as the bubbling MouseWheel from the combo so enclosing
            // scroll viewers receive it. The original is marked handled so the combo does not act
            // on it.
            var bubble = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
            {
                RoutedEvent = UIElement.MouseWheelEvent
            };
            AssociatedObject.RaiseEvent(bubble);
            e.Handled = true;
            return;
        }
        // Otherwise move the selection by one selectable option
        NavigateToNextSelectable(e.Delta < 0 ? 1 : -1);
        e.Handled = true;
    }

    private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // A click outside the focused inner text box ends text editing
        if(Keyboard.FocusedElement is TextBox activeTextBox && IsChildTextBox(activeTextBox))
        {
            var clicked = e.OriginalSource as DependencyObject;
            // A null source counts as a click outside the text box.
            if(clicked == null || !IsDescendantOf(clicked, activeTextBox))
            {
                Keyboard.ClearFocus();
            }
        }
    }

    #endregion

    #region Navigation

    private void NavigateToNextSelectable(int direction)
    {
        var combo = AssociatedObject;
        var count = combo.Items.Count;
        if(count == 0)
        {
            return;
        }
        var start = combo.SelectedIndex;
        if(start < 0)
        {
            // With no selection, start sits just outside the list, so the first step reaches index
            // 0 going down or count - 1 going up.
            start = direction == 1 ? -1 : count;
        }
        // At most count steps are taken, and the last step lands back on start. If nothing is
        // selectable, the selection is left unchanged.
        for(var step = 1; step <= count; step++)
        {
            // The second modulo is needed because C# % keeps the dividend's sign. For example,
            // with count 5 going up from 0, (0 - 1) % 5 = -1, which becomes 4.
            var index = (start + direction * step) % count;
            index = (index + count) % count;
            if(IsSelectable(combo.Items[index]))
            {
                combo.SelectedIndex = index;
                return;
            }
        }
    }

    #endregion

    #region Text box editing

    private void HandleTextBoxKeyDown(TextBox textBox, KeyEventArgs e)
    {
        if(e.Key != Key.Back && e.Key != Key.Delete)
        {
            return;
        }
        // Backspace and Delete are always handled here, so the text box's own deletion never runs,
        // whatever modifiers are held.
        e.Handled = true;
        if(textBox.SelectionLength > 0)
        {
            textBox.SelectedText = string.Empty;
        }
        else if(e.Key == Key.Back && textBox.CaretIndex > 0)
        {
            var caret = textBox.CaretIndex;
            textBox.Text = textBox.Text.Remove(caret - 1, 1);
            // Replacing Text moves the caret, so it is put back one character left.
            textBox.CaretIndex = caret - 1;
        }
        else if(e.Key == Key.Delete && textBox.CaretIndex < textBox.Text.Length)
        {
            var caret = textBox.CaretIndex;
            textBox.Text = textBox.Text.Remove(caret, 1);
            textBox.CaretIndex = caret;
        }
    }

    /// <summary>
    /// Whether the inner TextBox belongs to this combo rather than the
    /// popup's content. The popup lives in its own visual root.
    /// </summary>
    private bool IsChildTextBox(TextBox textBox)
    {
        DependencyObject current = textBox;
        while(current != null)
        {
            if(ReferenceEquals(current, AssociatedObject))
            {
                return true;
            }
            // Only visual parents are followed. Popup content has its own visual root, so its walk
            // ends at null.
            current = VisualTreeHelper.GetParent(current);
        }
        return false;
    }

    private static bool IsDescendantOf(DependencyObject element, DependencyObject ancestor)
    {
        DependencyObject current = element;
        while(current != null)
        {
            if(ReferenceEquals(current, ancestor))
            {
                return true;
            }
            current = VisualTreeHelper.GetParent(current);
        }
        return false;
    }

    #endregion

    #region Subscription

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        Subscribe();
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        Unsubscribe();
    }

    private void Subscribe()
    {
        var combo = AssociatedObject;
        combo.PreviewKeyDown += OnPreviewKeyDown;
        combo.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
        combo.PreviewMouseWheel += OnPreviewMouseWheel;
    }

    private void Unsubscribe()
    {
        var combo = AssociatedObject;
        combo.PreviewKeyDown -= OnPreviewKeyDown;
        combo.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
        combo.PreviewMouseWheel -= OnPreviewMouseWheel;
    }
    #endregion
    // Selectable item: any project/application row. Group headers, the
    // Create New entry and unnamed new items are skipped
    private bool IsSelectable(object item)
    {
        if(item is not ReviewProjectItemModel model)
        {
            return false;
        }
        if(model.IsGroupHeader)
        {
            return false;
        }
        if(model.IsCreateNew)
        {
            return false;
        }
        // A new item becomes selectable once it has a non-blank name.
        if(model.IsNewItem && string.IsNullOrWhiteSpace(model.Name))
        {
            return false;
        }
        return true;
    }
}
