/*
 * Attached flag that makes a control read-only whenever its designer is read-only. Setting it true
 * hooks Loaded and Unloaded. On each load the state comes from an IsReadOnly property on the
 * DataContext, or else from the nearest IDesignView ancestor. If that state is read-only, the
 * element sets its own IsReadOnly property when it has one, or else IsEnabled is set false.
 */
using System;
using System.Windows;
using Torrovio.Core.UI.Controls;
using Torrovio.Core.UI.Utils;

namespace Torrovio.Studio.UI.Behaviors
{
    public static class DesignerControlBehavior
    {
        #region DisableWhenReadOnly

        /// <summary>
        /// Matched by name through reflection on both the DataContext and the element, so a public
        /// property with this name on any type takes part.
        /// </summary>
        private const string READ_ONLY_PROP = nameof(IDesignView.IsReadOnly);

        public static readonly DependencyProperty DisableWhenReadOnlyProperty =
            DependencyProperty.RegisterAttached("DisableWhenReadOnly",
                typeof(bool), typeof(DesignerControlBehavior),
                new UIPropertyMetadata(OnDisableWhenReadOnly));

        public static bool GetDisableWhenReadOnly(DependencyObject obj)
        {
            return (bool) obj.GetValue(DisableWhenReadOnlyProperty);
        }

        public static void SetDisableWhenReadOnly(DependencyObject obj, bool value)
        {
            obj.SetValue(DisableWhenReadOnlyProperty, value);
        }

        private static void Element_Loaded(object sender, RoutedEventArgs e)
        {
            var element = sender as FrameworkElement;
            if (element == null) return;

            if (!IsDesignerReadOnly(element)) return;

            // Resolves to the string-based extension below rather than DependencyObject.SetValue,
            // since a string fits no DependencyProperty overload. Only a read-only designer
            // changes the element; otherwise it is left as it is.
            if (element.HasProperty(READ_ONLY_PROP))
                element.SetValue(READ_ONLY_PROP, true);
            else
                element.IsEnabled = false;
        }


        private static void Element_Unloaded(object sender, RoutedEventArgs e)
        {
            var element = sender as FrameworkElement;
            if (element == null) return;

            // Both handlers stay attached while DisableWhenReadOnly is set, so a control that is
            // later reloaded is checked again.
            if (GetDisableWhenReadOnly(element)) return;
            element.Loaded -= Element_Loaded;
            element.Unloaded -= Element_Unloaded;
        }

        private static void OnDisableWhenReadOnly(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as FrameworkElement;
            if (element == null) return;

            // WPF calls this only when the effective value changes, so repeated sets of true do
            // not add the handlers twice.
            if ((bool) e.NewValue)
            {
                element.Loaded += Element_Loaded;
                element.Unloaded += Element_Unloaded;
            }
            else
            {
                element.Loaded -= Element_Loaded;
                element.Unloaded -= Element_Unloaded;
            }
        }

        private static bool IsDesignerReadOnly(FrameworkElement element)
        {
            if (element == null) return false;
            bool result;

            // A null DataContext yields false here because HasProperty uses a null-conditional, so
            // the ancestor search runs instead. For example, a DataContext with IsReadOnly true
            // returns true without any search.
            if (element.DataContext.HasProperty(READ_ONLY_PROP))
                result = (bool) element.DataContext.GetValue(READ_ONLY_PROP);
            else
            {
                var designView = UIHelper.FindParent<IDesignView>(element) as IDesignView;
                // An element with no designer above it counts as editable.
                if (designView == null) return false;

                result = designView.IsReadOnly;
            }

            return result;
        }

        #endregion

        #region Reflection helpers

        private static bool HasProperty(this object obj, string propertyName)
        {
            if (string.IsNullOrWhiteSpace(propertyName))
                throw new ArgumentNullException(nameof(propertyName));

            // GetProperty with only a name finds public properties; a null object gives false.
            return obj?.GetType().GetProperty(propertyName) != null;
        }

        private static object GetValue(this object obj, string propertyName)
        {
            if (string.IsNullOrWhiteSpace(propertyName))
                throw new ArgumentNullException(nameof(propertyName));

            var property = obj?.GetType().GetProperty(propertyName);
            // Gives null when the object is null or has no such property.
            return property?.GetValue(obj);
        }

        private static void SetValue(this object obj, string propertyName, object value)
        {
            if (string.IsNullOrWhiteSpace(propertyName))
                throw new ArgumentNullException(nameof(propertyName));

            var property = obj?.GetType().GetProperty(propertyName);
            property?.SetValue(obj, value);
        }

        #endregion
    }
}
