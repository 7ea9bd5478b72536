/*
 * Gives keyboard focus to a TextBox and selects all its text whenever its visibility changes while
 * its Visibility is Visible.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace Torrovio.Studio.UI.Behaviors
{
    public class TextBoxFocusAndSelectTextBehavior : Behavior<TextBox>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.IsVisibleChanged += OnVisibleChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.IsVisibleChanged -= OnVisibleChanged;
        }

        private void OnVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The box's own Visibility is tested rather than the event's new value, so this also
            // runs when an ancestor hides it.
            if (AssociatedObject.Visibility == Visibility.Visible)
            {
                Keyboard.Focus(AssociatedObject);
                AssociatedObject.SelectAll();
            }
        }
    }
}
