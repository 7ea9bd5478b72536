/*
 * Lets the keyboard cycle the tabs of a TorrovioTabControl from anywhere in its window. Once the
 * control has loaded, the behavior finds the enclosing TorrovioWindow and listens to its KeyDown.
 * Ctrl+Tab moves to the next tab and Ctrl+Shift+Tab to the previous one, wrapping at both ends,
 * and the kept window reference lets the handler be removed on detach.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;
using Torrovio.Core.UI.Controls;
using Torrovio.Studio.UI.Controls;
using Torrovio.Studio.UI.Extensions;
using Telerik.Windows.Controls;

namespace Torrovio.QuickAdd.UI.Behaviors
{
    public class QuickAddChangeTabsWithKeysBehavior : Behavior<TorrovioTabControl>
    {
        #region Fields

        /// <summary>
        /// Window whose KeyDown is hooked; it stays null until the Loaded handler finds a
        /// TorrovioWindow ancestor.
        /// </summary>
        private UIElement mTargetElement;
        #endregion

        #region Overrides
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Loaded += OnLoaded;
        }
        protected override void OnDetaching()
        {
            if (mTargetElement != null)
            {
                mTargetElement.KeyDown -= OnKeyDown;
            }

            base.OnDetaching();
        }
        #endregion

        #region EventHandlers
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Unhooked first so the ancestor lookup and subscription happen only once, even if the
            // control is loaded again.
            AssociatedObject.Loaded -= OnLoaded;
            mTargetElement = AssociatedObject.ParentOfType<TorrovioWindow>();
            if (mTargetElement == null)
            {
                return;
            }
            mTargetElement.KeyDown += OnKeyDown;
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Tab)
                return;

            if(AssociatedObject.Items.Count == 0)
                return;
            
            // Masking to Ctrl and Shift ignores other modifiers such as Alt; Ctrl alone moves
            // forward, Ctrl with Shift moves backward.
            if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == ModifierKeys.Control)
            {
                SetCurrentTabItemAndFocus(true);
                return;
            }
            if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == (ModifierKeys.Control | ModifierKeys.Shift))
            {
                SetCurrentTabItemAndFocus(false);
                return;
            }
        }

        private void SetCurrentTabItemAndFocus(bool forward)
        {
            // Wraps around: with 3 tabs, forward from index 2 gives 3, which is reset to 0;
            // backward from 0 gives -1, which is set to 2.
            var currentTabIndex = AssociatedObject.SelectedIndex + (forward ? 1 : -1);
            if (currentTabIndex == -1)
            {
                currentTabIndex = AssociatedObject.Items.Count - 1;
            }
            else if (currentTabIndex > (AssociatedObject.Items.Count - 1))
            {
                currentTabIndex = 0;
            }
            AssociatedObject.SelectedIndex = currentTabIndex;
        }
        #endregion
    }
}
