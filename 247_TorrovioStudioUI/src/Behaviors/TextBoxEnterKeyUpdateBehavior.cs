/*
 * Turns a TextBox into click-to-edit text. A double-click unlocks it and records the current text,
 * and Enter keeps the edited text and locks it. Escape or losing focus puts the recorded text back
 * and locks it. mLastSetValue is the single snapshot shared by all handlers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;
using Keyboard = System.Windows.Input.Keyboard;

namespace Torrovio.Studio.UI.Behaviors
{
    public class TextBoxEnterKeyUpdateBehavior : Behavior<TextBox>
    {
        /// <summary>
        /// Null until the first double-click or Enter, so a LostFocus before either writes null
        /// into Text.
        /// </summary>
        private string mLastSetValue;

        protected override void OnAttached()
        {
            if (AssociatedObject != null)
            {
                base.OnAttached();
                AssociatedObject.KeyDown += AssociatedObject_KeyDown;
                AssociatedObject.MouseDoubleClick += AssociatedObject_DoubleClick;
                AssociatedObject.LostFocus += AssociatedObject_LostFocus;
            }
        }

        protected override void OnDetaching()
        {
            if (AssociatedObject != null)
            {
                AssociatedObject.KeyDown -= AssociatedObject_KeyDown;
                AssociatedObject.MouseDoubleClick -= AssociatedObject_DoubleClick;
                AssociatedObject.LostFocus -= AssociatedObject_LostFocus;
                base.OnDetaching();
            }
        }

        private void AssociatedObject_KeyDown(object sender, KeyEventArgs e)
        {
            if (sender is TextBox view)
            {
                // If escape key is pressed when text is highlighted, revert to saved state
                switch (e.Key)
                {
                    case Key.Enter:
                        // Recording the text before locking means a LostFocus that follows writes
                        // the same text back instead of reverting it.
                        mLastSetValue = view.Text;
                        RemoveFocus(view);
                        break;
                    case Key.Escape:
                        view.Text = mLastSetValue;
                        RemoveFocus(view);
                        break;
                }
            }
        }

        private void AssociatedObject_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only a double-click with the left button still pressed starts editing.
            if (sender is TextBox view && e.LeftButton == MouseButtonState.Pressed)
            {
                mLastSetValue = view.Text;
                view.IsReadOnly = false;
                view.Focusable = true;
            }
        }

        private void AssociatedObject_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox view)
            {
                view.Text = mLastSetValue;
                RemoveFocus(view);
            }
        }

        private void RemoveFocus(TextBox textBox)
        {
            // Locking also makes the box unfocusable, so it cannot be tabbed into until the next
            // double-click.
            textBox.Focusable = false;
            textBox.IsReadOnly = true;

            // To shift focus
            Keyboard.ClearFocus();
        }
    }
}
