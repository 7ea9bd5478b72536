/*
 * Provides an attached behavior that moves keyboard focus to a text box once a window finishes
 * loading. It focuses the first visible empty text box and selects its text. Setting Enabled to
 * true on a TorrovioWindow subscribes a one-shot Loaded handler. That handler walks the visual
 * tree for text boxes, prefers the first empty one and falls back to the first visible one.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Torrovio.Core.UI.Controls;

namespace Torrovio.Credentials.UI.UI.Behaviors
{
    public static class FirstEmptyTextBoxSetFocusAndSelection
    {
        public static readonly DependencyProperty EnabledProperty =
            DependencyProperty.RegisterAttached(
                "Enabled",
                typeof(bool),
                typeof(FirstEmptyTextBoxSetFocusAndSelection),
                new PropertyMetadata(false, EnabledPropertyChanged));

        [AttachedPropertyBrowsableForChildren(IncludeDescendants = false)]
        [AttachedPropertyBrowsableForType(typeof(TorrovioWindow))]
        public static bool GetEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(EnabledProperty);
        }

        public static void SetEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(EnabledProperty, value);
        }

        private static void EnabledPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var _window = obj as TorrovioWindow;
            // Nothing is hooked for targets that are not TorrovioWindow, in the designer, or when
            // the value becomes false. Setting the value to false does not detach a handler that
            // was already added.
            if (_window == null || DesignerProperties.GetIsInDesignMode(_window) || !(bool)e.NewValue)
                return;

            _window.Loaded += Loaded;
        }

        private static void Loaded(object sender, RoutedEventArgs e)
        {
            var _window = sender as TorrovioWindow;

            if (_window == null)
                return;

            // Unsubscribing first makes the handler run once for each subscription, even if Loaded
            // fires again later.
            _window.Loaded -= Loaded;

            // Only each text box's own Visibility value is tested. The query is lazy and is
            // evaluated again by each FirstOrDefault below.
            var _textBoxes = FindVisualChildren<TextBox>(_window).Where(t => t.Visibility == Visibility.Visible);

            // For example, with boxes holding "bob" and an empty text, the second gets focus; if
            // both hold text, the first gets focus.
            var _firstEmptyTextBox = _textBoxes.FirstOrDefault(t => string.IsNullOrEmpty(t.Text));
            if (_firstEmptyTextBox == null)
                _firstEmptyTextBox = _textBoxes.FirstOrDefault();

            if (_firstEmptyTextBox == null)
                return;

            _firstEmptyTextBox.Focus();
            _firstEmptyTextBox.SelectAll();
        }

        /// <summary>
        /// Searches depth-first in child order. The search stops descending at a match, so a T
        /// nested inside another T is not returned.
        /// </summary>
        private static IEnumerable<T> FindVisualChildren<T>(DependencyObject obj) where T : DependencyObject
        {
            var _children = new List<T>();
            for (var _index = 0; _index < VisualTreeHelper.GetChildrenCount(obj); _index++)
            {
                var _child = VisualTreeHelper.GetChild(obj, _index);
                if (_child is T)
                    _children.Add((T)_child);
                else
                {
                    var _childChildren = FindVisualChildren<T>(_child);
                    _children.AddRange(_childChildren);
                }
            }
            return _children;
        }
    }
}
