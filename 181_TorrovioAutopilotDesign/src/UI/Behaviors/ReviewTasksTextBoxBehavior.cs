/*
 * Adjusts a TextBox for the review tasks view. Tab and Shift+Tab move focus to the next or
 * previous element instead of reaching the box. Backspace and Delete are handled by editing Text
 * directly. When FocusOnVisible is set, the box takes keyboard focus each time it becomes visible.
 * Handlers are added on attach and removed on detach.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Xaml.Behaviors;

namespace Torrovio.Autopilot.Design.UI.Behaviors
{
    public class ReviewTasksTextBoxBehavior : Behavior<TextBox>
    {
        /// <summary>
        /// Defaults to false, so focusing on visibility must be switched on for each use.
        /// </summary>
        public static readonly DependencyProperty FocusOnVisibleProperty =
            DependencyProperty.Register(nameof(FocusOnVisible), typeof(bool), typeof(ReviewTasksTextBoxBehavior), new PropertyMetadata(default(bool)));

        public bool FocusOnVisible
        {
            get => (bool)GetValue(FocusOnVisibleProperty);
            set => SetValue(FocusOnVisibleProperty, value);
        }

        protected override void OnAttached()
        {
            if (AssociatedObject != null)
            {
                base.OnAttached();
                AssociatedObject.PreviewKeyDown += AssociatedObject_PreviewKeyDown;
                AssociatedObject.IsVisibleChanged += AssociatedObject_IsVisibleChanged;
            }
        }

        protected override void OnDetaching()
        {
            if (AssociatedObject != null)
            {
                AssociatedObject.PreviewKeyDown -= AssociatedObject_PreviewKeyDown;
                AssociatedObject.IsVisibleChanged -= AssociatedObject_IsVisibleChanged;
                base.OnDetaching();
            }
        }

        private void AssociatedObject_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!(sender is TextBox textBox))
            {
                return;
            }

            if (e.Key == Key.Tab)
            {
                // Holding Shift means Previous, otherwise Next. Marking the key handled keeps the
                // TextBox from also processing Tab.
                textBox.MoveFocus(new TraversalRequest((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift 
                 ? FocusNavigationDirection.Previous : FocusNavigationDirection.Next));
                e.Handled = true;

            }
            else if (e.Key == Key.Back || e.Key == Key.Delete)
            {
                e.Handled = true; // Prevents overscroll while pressing back or delete at end of the string

                // A selection takes precedence, and both keys just clear the selected text: with
                // "hello" and "ell" selected, either key leaves "ho".
                if (textBox.SelectionLength > 0)
                {
                    textBox.SelectedText = string.Empty;
                }
                else if (e.Key == Key.Back && textBox.CaretIndex > 0)
                {
                    // For "abc" with the caret at 2, Backspace removes index 1, giving "ac", and
                    // the caret is put back at 1. The caret must be restored because assigning
                    // Text replaces the whole content.
                    int selStart = textBox.CaretIndex;
                    textBox.Text = textBox.Text.Remove(selStart - 1, 1);
                    textBox.CaretIndex = selStart - 1;
                }
                else if (e.Key == Key.Delete && textBox.CaretIndex < textBox.Text.Length)
                {
                    // For "abc" with the caret at 1, Delete removes index 1, giving "ac", and the
                    // caret stays at 1. At the boundaries (Backspace at 0, Delete at the end) the
                    // text is unchanged, but the key is still handled.
                    int selStart = textBox.CaretIndex;
                    textBox.Text = textBox.Text.Remove(selStart, 1);
                    textBox.CaretIndex = selStart;
                }
            }
        }

        /// <summary>
        /// Fires both when the box becomes visible and when it is hidden; it acts only in the
        /// visible case with FocusOnVisible true.
        /// </summary>
        private void AssociatedObject_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!FocusOnVisible)
            {
                return;
            }

            if (sender is TextBox textbox && textbox.IsVisible)
            {
                // Focus is queued at ContextIdle, so it runs after higher-priority dispatcher work
                // already pending, such as layout, rather than during the visibility change. Both
                // logical focus and keyboard focus are set.
                textbox.Dispatcher.BeginInvoke(() =>
                {
                    textbox.Focus();
                    Keyboard.Focus(textbox);
                }, DispatcherPriority.ContextIdle);
            }
        }
    }
}
