/*
 * Hides or shows a property-grid group element depending on whether any of its
 * CustomPropertyDefinition items is visible. The check runs when Enabled is set to true on an
 * element whose DataContext is the group. It reads the group from the DataContext at that moment
 * and is not repeated when item visibility changes later.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Torrovio.Core.UI.Extensions;
using Torrovio.Studio.UI.Controls;
using Telerik.Windows.Data;
using ItemsControl = System.Windows.Controls.ItemsControl;

namespace Torrovio.Studio.UI.Behaviors
{
    public static class PropertyGridGroupVisibilityBehavior
    {
        /// <summary>
        /// The third PropertyMetadata argument is a coerce callback, not a change callback, so the
        /// visibility check runs each time the value is coerced.
        /// </summary>
        public static readonly DependencyProperty EnabledProperty = DependencyProperty.RegisterAttached("Enabled", typeof(bool), typeof(PropertyGridGroupVisibilityBehavior),
            new PropertyMetadata(false, null, OnEnabledPropertyChanged));
        [AttachedPropertyBrowsableForChildren(IncludeDescendants = false)]
        public static bool GetEnabled(DependencyObject obj)
        {
            return (bool) obj.GetValue(EnabledProperty);
        }

        public static void SetEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(EnabledProperty, value);
        }
        

        private static object OnEnabledPropertyChanged(DependencyObject obj, object value)
        {
            if ((bool)value)
            {
                if (obj is FrameworkElement element)
                {
                    if (element.DataContext is GroupingImpl<string, CustomPropertyDefinition> group)
                    {
                        // Requires group.Items to be a ReadOnlyObservableCollection<object> whose
                        // entries are all CustomPropertyDefinition, or the casts throw. One
                        // Visible item is enough: two Collapsed items and one Visible item make
                        // the group Visible.
                        var hasVisibleItems = ((ReadOnlyObservableCollection<object>) group.Items)
                            .Cast<CustomPropertyDefinition>().Any(p => p.CustomVisibility == Visibility.Visible);
                        if (hasVisibleItems)
                        {
                            element.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            element.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }

            // The value is returned unchanged; coercion is used only for its side effect on
            // Visibility.
            return value;
        }        
    }
}
