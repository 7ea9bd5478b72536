/*
 * Mirrors an IList attached to a RadComboBox into the control's SelectedItems. Each time the
 * property gets a new value, the control's selection is cleared and refilled from that list.
 */
using System.Collections;
using System.Windows;
using Telerik.Windows.Controls;

namespace Torrovio.Testing.Design.UI.Behaviors
{
    public class ComboBoxMultiSelectionBehavior
    {
        public static readonly DependencyProperty SelectedItemsProperty =
            DependencyProperty.RegisterAttached("SelectedItems", typeof(IList), typeof(ComboBoxMultiSelectionBehavior),
                new FrameworkPropertyMetadata(null, OnSelectedItemsChanged));

        public static IList GetSelectedItems(DependencyObject d)
        {
            return (IList)d.GetValue(SelectedItemsProperty);
        }

        public static void SetSelectedItems(DependencyObject d, IList value)
        {
            d.SetValue(SelectedItemsProperty, value);
        }

        /// <summary>
        /// Only a new list reference runs this callback, so adding to or removing from the same
        /// list instance leaves the combo box unchanged. A null or non-list value just clears the
        /// selection, and elements other than RadComboBox are ignored.
        /// </summary>
        private static void OnSelectedItemsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is not RadComboBox comboBox) return;

            comboBox.SelectedItems.Clear();
            if (e.NewValue is IList selected)
            {
                foreach (var selectedItem in selected)
                {
                    comboBox.SelectedItems.Add(selectedItem);
                }
            }
        }
    }
}
