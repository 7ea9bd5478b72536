/*
 * Attaches a behavior to property-editor TextBoxes. Once such a TextBox has loaded inside a
 * Telerik property grid, its text is bound two-way to the Value property of the editor view model
 * in its DataContext. Changing the Enabled attached property hooks the Loaded and Unloaded
 * handlers. Loaded builds the binding, and Unloaded removes both handlers, so a later reload does
 * not rebind unless Enabled changes again. Validation errors go through the grid's own data-error
 * support when the grid has it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Torrovio.Core.UI.ViewModels;
using Torrovio.Studio.UI.Controls;
using Telerik.Windows.Controls;

namespace Torrovio.Studio.UI.Editors.Behaviors
{
    /// <summary>
    /// This attached behavior handles property editor TextBox auto binding with Value property. 
    /// </summary>
    public static class TextBoxAutoBindingBehavior
    {
        /// <summary>
        /// Defaults to false, and every change of the value is passed through the metadata callback
        /// to OnEnabledChanged.
        /// </summary>
        public static readonly DependencyProperty EnabledProperty = DependencyProperty.RegisterAttached(
            "Enabled", typeof(bool), typeof(TextBoxAutoBindingBehavior), new PropertyMetadata(false, OnEnabledChanged));

        /// <summary>
        /// Getter method of EnabledProperty
        /// </summary>
        /// <param name="obj">A FrameworkElement object whose property value has been read</param>
        /// <returns>In case of EnabledProperty, a bool value indicating enable state</returns>
        [AttachedPropertyBrowsableForType(typeof(ContentControl))]
        [AttachedPropertyBrowsableForChildren(IncludeDescendants = false)]
        public static bool GetEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(EnabledProperty);
        }

        /// <summary>
        /// Setter method of EnabledProperty
        /// </summary>
        /// <param name="obj">A FrameworkElement object whose property value is to be written</param>
        /// <param name="value">In case of EnabledProperty, a bool Value indicating whether to enable or disable</param>
        public static void SetEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(EnabledProperty, value);
        }

        /// <summary>
        /// The handler that gets called when data binding is loaded
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">An <see cref="T:RoutedEventArgs"/> that holds the event data</param>
        private static void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (sender is not TextBox element)
            {
                return;
            }

            // TextBoxes without a TelerikPropertyGrid ancestor are left without the Value binding.
            var propertyGrid = element.ParentOfType<TelerikPropertyGrid>();
            if (propertyGrid == null)
            {
                return;
            }

            var viewModel = element.DataContext as BaseEditorViewModel;
            // Edits reach the view model only when the TextBox loses focus, not on each keystroke.
            // Exceptions thrown while setting Value become validation errors on the TextBox
            // instead of propagating.
            var binding = new Binding("Value")
            {
                Source = viewModel,
                Mode = BindingMode.TwoWay,
                ValidatesOnExceptions = true,
                NotifyOnValidationError = false,
                UpdateSourceTrigger = UpdateSourceTrigger.LostFocus
            };

            // When the grid handles data errors itself, the binding raises Validation.Error events
            // for it. The error template is cleared so the TextBox draws no error adorner of its
            // own.
            if (propertyGrid.SupportsDataErrors)
            {
                binding.NotifyOnValidationError = true;
                Validation.SetErrorTemplate(element, null);
            }

            // Replaces any binding already set on Text with the Value binding built above.
            element.SetBinding(TextBox.TextProperty, binding);
        }

        /// <summary>
        /// The handler that gets called when data binding is unloaded
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">An <see cref="T:RoutedEventArgs"/> that holds the event data</param>
        private static void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox element)
            {
                element.Loaded -= OnLoaded;
                element.Unloaded -= OnUnloaded;
                BindingOperations.ClearBinding(element, TextBlock.TextProperty);
            }
        }

        /// <summary>
        /// This method gets called when EnabledProperty is changed
        /// </summary>
        /// <param name="d">A DependencyObject whose EnabledProperty has been changed</param>
        /// <param name="e">A DependencyPropertyChangedEventArgs object</param>
        private static void OnEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as TextBox;
            if (element == null)
            {
                return;
            }

            // Binding waits for Loaded because the ancestor grid and the DataContext can only be
            // reached once the element sits in the visual tree.
            element.Loaded += OnLoaded;
            element.Unloaded += OnUnloaded;
        }
    }
}
