/*
 * Raises the click and selection-changed behaviour of buttons, toggle buttons, menu items and list
 * boxes by calling the controls' non-public OnClick and OnSelectionChanged methods through
 * reflection. Each MethodInfo is looked up once, in a static readonly field. When a lookup finds
 * nothing, the matching wrapper silently does nothing.
 */
using System.Windows.Controls;
using System.Reflection;

namespace RaltaRix.Translators.DotNet.WPF.Utilities
{
    public static class ReflectionHelper
    {
        /// <summary>
        /// GetMethod returns null when no matching non-public instance method exists, and the null
        /// check in the wrapper turns that into a no-op.
        /// </summary>
        static readonly MethodInfo mButtonOnClick = typeof(Button).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic);

        public static void ButtonOnClick(Button control)
        {
            if (mButtonOnClick != null)
            {                
                // Exceptions thrown inside the invoked method reach the caller wrapped in
                // TargetInvocationException.
                mButtonOnClick.Invoke(control, null);
            }
        }

        static readonly MethodInfo mListBoxOnSelectionChanged = typeof(ListBox).GetMethod("OnSelectionChanged", BindingFlags.Instance | BindingFlags.NonPublic);

        public static void ListBoxOnSelectionChanged(ListBox control, SelectionChangedEventArgs e)
        {
            if (mListBoxOnSelectionChanged != null)
            {
                // OnSelectionChanged takes the event args as its only parameter, so they are
                // passed in a one-element argument array.
                mListBoxOnSelectionChanged.Invoke(control, new object[] { e });
            }
        }

        static readonly MethodInfo mMenuItemOnClick = typeof(MenuItem).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic);

        public static void MenuItemOnClick(MenuItem control)
        {
            if (mMenuItemOnClick != null)
            {
                mMenuItemOnClick.Invoke(control, null);
            }
        }

        static readonly MethodInfo mToggleButtonOnClick = typeof(System.Windows.Controls.Primitives.ToggleButton).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic);

        public static void ToggleButtonOnClick(System.Windows.Controls.Primitives.ToggleButton control)
        {
            if (mToggleButtonOnClick != null)
            {
                mToggleButtonOnClick.Invoke(control, null);
            }
        }
    }
}
