/*
 * Makes marked controls read-only while the shell state is Debugging or Recovery, and editable
 * otherwise. Setting Enabled on an element hooks Loaded, which applies the current state from
 * IStateChangeService. Setting MonitorStateChange on a window subscribes to StateChanged, whose
 * handler walks the visual tree of every application window and reapplies the state to each
 * element with Enabled set. Elements whose DataContext or enclosing IDesignView is read-only are
 * forced read-only once and then left alone. A binding on a control's IsReadOnly is parked in
 * StoredBinding while the state is written and put back when debugging ends.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Core.UI.Controls;
using Torrovio.Core.UI.Extensions;
using Torrovio.Core.UI.Utils;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
using ComponentModelDesignerProperties = System.ComponentModel.DesignerProperties;

namespace Torrovio.Studio.UI.Behaviors
{
    public static class StateChangeBehavior
    {
        /// <summary>
        /// This name is looked up by reflection on DataContext objects and controls, and also as a
        /// dependency property for binding handling.
        /// </summary>
        private const string READ_ONLY_PROP = "IsReadOnly";

        /// <summary>
        /// Holds the BindingBase taken off a control's IsReadOnly property so RestoreBinding can
        /// reattach it.
        /// </summary>
        private static readonly DependencyProperty StoredBindingProperty = DependencyProperty.RegisterAttached(
            "StoredBinding",
            typeof(BindingBase),
            typeof(StateChangeBehavior),
            new PropertyMetadata(null));

        public static readonly DependencyProperty EnabledProperty = DependencyProperty.RegisterAttached("Enabled",
            typeof(bool), typeof(StateChangeBehavior),
            new PropertyMetadata(false, OnEnabledPropertyChanged));

        public static readonly DependencyProperty MonitorStateChangeProperty =
            DependencyProperty.RegisterAttached("MonitorStateChange", typeof(bool), typeof(StateChangeBehavior),
                new PropertyMetadata(false, OnMonitorStateChanged));

        public static bool GetEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(EnabledProperty);
        }

        public static void SetEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(EnabledProperty, value);
        }

        public static bool GetMonitorStateChange(DependencyObject obj)
        {
            return (bool)obj.GetValue(MonitorStateChangeProperty);
        }

        public static void SetMonitorStateChange(DependencyObject obj, bool value)
        {
            obj.SetValue(MonitorStateChangeProperty, value);
        }

        /// <summary>
        /// Only Windows take part, and nothing happens if the service cannot be resolved. The
        /// StateChanged handler is static and refreshes all windows, so one monitoring window keeps
        /// the Enabled elements of every window in step.
        /// </summary>
        private static void OnMonitorStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is Window view))
            {
                return;
            }

            var stateChangeService = GetStateChangeService();

            if (stateChangeService == null)
            {
                return;
            }

            if ((bool)e.NewValue)
            {
                stateChangeService.StateChanged += StateService_StateChanged;
                view.Unloaded += OnWindowUnloaded;
            }
            else
            {
                stateChangeService.StateChanged -= StateService_StateChanged;
                view.Unloaded -= OnWindowUnloaded;
            }
        }

        /// <summary>
        /// Skipped in the designer and for elements that are not FrameworkElements; setting false
        /// leaves the Loaded and Unloaded handlers attached.
        /// </summary>
        private static void OnEnabledPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is FrameworkElement element) || ComponentModelDesignerProperties.GetIsInDesignMode(element))
            {
                return;
            }

            if ((bool)e.NewValue)
            {
                element.Loaded += OnControlLoaded;
                element.Unloaded += OnControlUnloaded;
            }
        }

        private static void OnControlUnloaded(object sender, RoutedEventArgs e)
        {
            // Only Unloaded is removed; Loaded stays attached so a reload applies the current
            // state again. An RDP remote disconnect keeps the handler.
            if (sender is FrameworkElement element && !element.IsRdpRemoteDisconnect())
            {
                element.Unloaded -= OnControlUnloaded;
            }
        }

        private static void OnControlLoaded(object sender, RoutedEventArgs e)
        {
            if (!(sender is FrameworkElement element))
            {
                return;
            }

            // Removing and then adding leaves exactly one Unloaded handler, whatever happened on
            // earlier unloads.
            element.Unloaded -= OnControlUnloaded;
            element.Unloaded += OnControlUnloaded;

            // If this is already read-only, then just apply the read-only state
            if (IsDesignerReadOnly(element))
            {
                // In design mode (read only), always be disabled, but don't subscribe to further changes
                UpdateControlState(element, true);
                return;
            }

            var stateChangeService = GetStateChangeService();
            // Read-only for Debugging or Recovery, editable for any other state.
            UpdateControlOnStateChange(element, stateChangeService.State.In(ShellState.Debugging, ShellState.Recovery));
        }

        private static void StateService_StateChanged(object sender, StateChangeEventArgs e)
        {
            // The visual trees are walked synchronously on the application's dispatcher thread;
            // with no current Application nothing is updated.
            Application.Current?.Dispatcher.Invoke(() =>
            {
                foreach (Window window in Application.Current.Windows)
                {
                    UpdateDebugSensitiveControls(window, e.CurrentState.In(ShellState.Debugging, ShellState.Recovery));
                }
            });
        }

        private static void OnWindowUnloaded(object sender, RoutedEventArgs e)
        {
            // On window unload the static StateChanged handler is removed from the service, unless
            // IsRdpRemoteDisconnect reports true.
            if (sender is Window window && !window.IsRdpRemoteDisconnect())
            {
                var stateChangeService = GetStateChangeService();
                if (stateChangeService != null)
                {
                    stateChangeService.StateChanged -= StateService_StateChanged;
                }

                window.Unloaded -= OnWindowUnloaded;
            }
        }

        private static IStateChangeService GetStateChangeService()
        {
            return ViewModelLocator.GetService(typeof(IStateChangeService)) as IStateChangeService;
        }

        private static void UpdateDebugSensitiveControls(DependencyObject parent, bool isDebug)
        {
            if (parent is null)
            {
                return;
            }

            // Depth-first walk over visual children. Children that are not FrameworkElements are
            // neither updated nor descended into, while the walk continues below elements that
            // were updated.
            var count = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < count; i++)
            {
                if (VisualTreeHelper.GetChild(parent, i) is FrameworkElement element)
                {
                    if (GetEnabled(element))
                    {
                        UpdateControlOnStateChange(element, isDebug);
                    }

                    UpdateDebugSensitiveControls(element, isDebug);
                }
            }
        }

        private static bool IsDesignerReadOnly(FrameworkElement element)
        {
            // An IsReadOnly property on the DataContext decides alone, even when false, and must
            // hold a bool or the unboxing throws. The nearest IDesignView ancestor is consulted
            // only when that property is absent.
            var prop = element?.DataContext?.GetType().GetProperty(READ_ONLY_PROP);
            if (prop != null)
            {
                return (bool)prop.GetValue(element.DataContext);
            }

            if (UIHelper.FindParent<IDesignView>(element) is IDesignView parentDesignView)
            {
                return parentDesignView.IsReadOnly;
            }

            return false;
        }

        private static void UpdateControlState(FrameworkElement control, bool isReadOnly)
        {
            // The binding is parked before the write so it survives. For a bound TextBox, the
            // binding is stored, IsReadOnly takes the given value, and RestoreBinding can reattach
            // the binding later.
            if (ContainsReadOnlyBinding(control))
            {
                // Do not alter system-controlled ReadOnly indicator.
                StoreAndClearBinding(control);
            }

            // If class is a settable IsReadOnly object, then call it
            var prop = control.GetType().GetProperty(READ_ONLY_PROP);
            // Example: a TextBox has an IsReadOnly property and is set directly, while a Button
            // has none and gets IsEnabled false when read-only.
            if (prop != null)
            {
                prop.SetValue(control, isReadOnly);
            }
            else
            {
                control.IsEnabled = !isReadOnly;
            }
        }

        private static bool ContainsReadOnlyBinding(DependencyObject control)
        {
            // Looks up a dependency property named IsReadOnly for the control's own type; null
            // when the type has none.
            var descriptor =
                System.ComponentModel.DependencyPropertyDescriptor.FromName(READ_ONLY_PROP, control.GetType(),
                    control.GetType());

            if (descriptor != null)
            {
                return BindingOperations.GetBinding(control, descriptor.DependencyProperty) != null;
            }

            return false;
        }

        private static void StoreAndClearBinding(FrameworkElement control)
        {
            var descriptor =
                System.ComponentModel.DependencyPropertyDescriptor.FromName(READ_ONLY_PROP, control.GetType(),
                    control.GetType());

            var property = descriptor?.DependencyProperty;
            if (property == null)
            {
                return;
            }

            var bindingExpression = BindingOperations.GetBinding(control, property);
            if (bindingExpression != null)
            {
                control.SetValue(StoredBindingProperty, bindingExpression);
                BindingOperations.ClearBinding(control, property);
            }
        }

        private static void RestoreBinding(FrameworkElement control)
        {
            var descriptor =
                System.ComponentModel.DependencyPropertyDescriptor.FromName(READ_ONLY_PROP, control.GetType(),
                    control.GetType());

            var property = descriptor?.DependencyProperty;
            if (property == null)
            {
                return;
            }

            // The stored value is cleared after reattaching, so a second restore does nothing.
            if (control.GetValue(StoredBindingProperty) is BindingBase bindingExpression)
            {
                BindingOperations.SetBinding(control, property, bindingExpression);
                control.ClearValue(StoredBindingProperty);
            }
        }

        private static void UpdateControlOnStateChange(FrameworkElement control, bool isDebugging)
        {
            // Design-read-only controls are left as OnControlLoaded set them.
            if (IsDesignerReadOnly(control))
            {
                return;
            }

            // Example: entering Debugging parks the binding and sets read-only. Returning to
            // another state sets editable and then restores the binding, which again drives
            // IsReadOnly.
            UpdateControlState(control, isDebugging);

            if (!isDebugging)
            {
                RestoreBinding(control);
            }
        }
    }
}
