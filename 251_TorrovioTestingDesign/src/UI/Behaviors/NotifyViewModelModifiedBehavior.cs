/*
 * Marks a view model as modified when the user edits a control inside its view. Setting the
 * Enabled attached property to true hooks the element's Loaded event. Each load subscribes to a
 * change event chosen by control type and hooks Unloaded, which removes those subscriptions, so
 * every load and unload pair stays balanced. A change walks up through UserControl ancestors until
 * it finds one whose DataContext is an IModifiedProviderViewModel, then tells that view model it
 * was modified and sets IsModified. All state lives in attached properties and static handlers, so
 * no behavior instance is needed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Xaml.Behaviors;
using Torrovio.Studio.UI.Controls;
using Torrovio.Testing.Design.Services;
using Telerik.Windows.Controls;

namespace Torrovio.Testing.Design.UI.Behaviors
{
    /// <summary>
    /// Behavior that detects changes in controls and notifies the parent ViewModel of modifications.
    /// Automatically subscribes to TextChanged, SelectionChanged, and other change events based on control type.
    /// </summary>
    public class NotifyViewModelModifiedBehavior : Behavior<FrameworkElement>
    {
        #region Dependency Properties

        public static readonly DependencyProperty EnabledProperty =
            DependencyProperty.RegisterAttached(
                "Enabled",
                typeof(bool),
                typeof(NotifyViewModelModifiedBehavior),
                new PropertyMetadata(false, OnEnabledChanged));

        /// <summary>
        /// Set to true on the element that UpdateModifiedState reaches when it notifies a view
        /// model. Nothing here sets it back to false.
        /// </summary>
        public static readonly DependencyProperty IsModifiedProperty =
            DependencyProperty.RegisterAttached(
                "IsModified",
                typeof(bool),
                typeof(NotifyViewModelModifiedBehavior),
                new PropertyMetadata(false));

        public static bool GetEnabled(DependencyObject obj) => (bool)obj.GetValue(EnabledProperty);
        public static void SetEnabled(DependencyObject obj, bool value) => obj.SetValue(EnabledProperty, value);
        public static bool GetIsModified(DependencyObject obj) => (bool)obj.GetValue(IsModifiedProperty);
        public static void SetIsModified(DependencyObject obj, bool value) => obj.SetValue(IsModifiedProperty, value);

        #endregion Dependency Properties

        #region Static Methods - Dependency Property Callbacks

        /// <summary>
        /// Only a change to true adds the Loaded handler. The handler stays attached, so the
        /// element subscribes again each time it is loaded.
        /// </summary>
        private static void OnEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrameworkElement element && (bool)e.NewValue)
            {
                element.Loaded += Element_Loaded;
            }
        }

        #endregion Static Methods - Dependency Property Callbacks

        #region Static Methods - Event Handlers

        private static void Element_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is not FrameworkElement element)
            {
                return;
            }

            element.Unloaded += Element_UnLoaded;

            SubscribeToChanges(element);
        }

        private static void Element_UnLoaded(object sender, RoutedEventArgs e)
        {
            if (sender is not FrameworkElement element)
            {
                return;
            }

            UnsubscribeFromChanges(sender as FrameworkElement);
            element.Unloaded -= Element_UnLoaded;
        }

        private static void SubscribeToChanges(DependencyObject dependencyObject)
        {
            if (dependencyObject is null)
            {
                return;
            }

            // Checks run in this order and stop at the first match, so a control gets exactly one
            // kind of subscription. UnsubscribeFromChanges must test the same types in the same
            // order to remove what was added.
            if (dependencyObject is TextBox textBox)
            {
                textBox.TextChanged += Control_Changed;
                return;
            }

            if (dependencyObject is Selector selector)
            {
                selector.SelectionChanged += Control_Changed;
                return;
            }

            if (dependencyObject is TelerikPropertyGrid propertyGrid)
            {
                propertyGrid.PropertyEdited += TelerikPropertyGrid_PropertyEdited;
                return;
            }

            if (dependencyObject is CheckBox checkBox)
            {
                checkBox.Checked += Control_Changed;
                checkBox.Unchecked += Control_Changed;
            }
        }

        private static void UnsubscribeFromChanges(DependencyObject dependencyObject)
        {
            if (dependencyObject is null)
            {
                return;
            }

            if (dependencyObject is TextBox textBox)
            {
                textBox.TextChanged -= Control_Changed;
                return;
            }

            if (dependencyObject is Selector selector)
            {
                selector.SelectionChanged -= Control_Changed;
                return;
            }

            if (dependencyObject is TelerikPropertyGrid propertyGrid)
            {
                propertyGrid.PropertyEdited -= TelerikPropertyGrid_PropertyEdited;
                return;
            }

            if (dependencyObject is CheckBox checkBox)
            {
                checkBox.Checked -= Control_Changed;
                checkBox.Unchecked -= Control_Changed;
            }
        }

        /// <summary>
        /// TextChanged, SelectionChanged, Checked and Unchecked all carry arguments derived from
        /// RoutedEventArgs, so this one handler fits each of them. A sender that is not a
        /// FrameworkElement reaches UpdateModifiedState as null and has no effect.
        /// </summary>
        private static void Control_Changed(object sender, RoutedEventArgs e)
        {
            var changedElement = sender as FrameworkElement;
            UpdateModifiedState(changedElement);
        }

        private static void TelerikPropertyGrid_PropertyEdited(object sender, EventArgs e)
        {
            var changedElement = sender as FrameworkElement;
            UpdateModifiedState(changedElement);
        }

        private static void UpdateModifiedState(FrameworkElement element)
        {
            // ParentOfType returns the nearest ancestor of the given type. When there is none, the
            // change is dropped.
            var usercontrol = element?.ParentOfType<UserControl>();

            if (usercontrol is null)
            {
                return;
            }

            if (usercontrol.DataContext is IModifiedProviderViewModel viewModel)
            {
                viewModel.UpdateModifiedState(true);
                SetIsModified(element, true);
            }
            else
            {
                // Recursing with the UserControl makes the search start from it and look for the
                // next UserControl up. For example, a TextBox sits in UserControl A, whose
                // DataContext is not a provider, and A sits inside B, whose DataContext is. The
                // change updates B's view model and sets IsModified on A, not on the TextBox.
                UpdateModifiedState(usercontrol);
            }
        }

        #endregion Static Methods - Event Handlers
    }
}
