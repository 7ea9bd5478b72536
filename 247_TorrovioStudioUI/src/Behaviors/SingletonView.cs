/*
 * Keeps a single open instance of a window type. Setting Enabled to true on a window closes every
 * other open window of exactly the same runtime type. Derived or base types are not matched, and
 * setting Enabled to false has no effect.
 */
using System.Windows;
using System.Windows.Controls;

namespace Torrovio.Studio.UI.Behaviors
{
    /// <summary>
    /// This behavior can be used to close open occurrences of a <see cref="ContentControl"/> and its derivatives
    /// on the <see cref="Application"/>. This can be useful if only a single instance of a given view is required.
    /// </summary>
    public static class SingletonView
    {
        #region Dependency Properties

        /// <summary>IsEnabled Dependency Property</summary>
        public static readonly DependencyProperty EnabledProperty =
            DependencyProperty.RegisterAttached("Enabled", typeof(bool), typeof(SingletonView),
                new PropertyMetadata(false, EnabledPropertyChanged));

        [AttachedPropertyBrowsableForChildren(IncludeDescendants = false)]
        [AttachedPropertyBrowsableForType(typeof(ContentControl))]
        public static bool GetEnabled(DependencyObject obj)
        {
            return (bool) obj.GetValue(EnabledProperty);
        }

        public static void SetEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(EnabledProperty, value);
        }

        private static void EnabledPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if ((bool) e.NewValue)
            {
                // Nothing is closed when there is no current Application.
                if (Application.Current != null)
                {
                    foreach (Window window in Application.Current.Windows)
                    {
                        // Only entries of Application.Current.Windows are compared, so an element
                        // that is not a Window never finds a match; the reference check keeps the
                        // element that set the property open.
                        if (window.GetType() == obj.GetType() && window != obj)
                        {
                            window.Close();
                        }
                    }
                }
            }
        }

        #endregion
    }
}
