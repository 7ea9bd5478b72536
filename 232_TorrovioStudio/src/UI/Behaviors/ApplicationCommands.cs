/*
 * Attaches a view model's command bindings to a window. When Enabled becomes true on a Window, the
 * first Loaded event looks up an ICommandBindingService through the DataContext's service provider
 * and registers its commands. It then adds every binding both as a class binding for the view
 * model type and to the window's own CommandBindings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Studio.Services;
using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.Studio.UI.Behaviors
{
    public static class ApplicationCommands
    {
        public static readonly DependencyProperty EnabledProperty = DependencyProperty.RegisterAttached("Enabled", typeof(bool), typeof(ApplicationCommands), new PropertyMetadata(false, OnEnabledPropertyChanged));

        [AttachedPropertyBrowsableForChildren(IncludeDescendants = false)]
        [AttachedPropertyBrowsableForType(typeof(UIElement))]
        public static bool GetEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(EnabledProperty);
        }

        public static void SetEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(EnabledProperty, value);
        }

        private static void OnEnabledPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a Window with the value set to true is hooked; any other element, or a false
            // value, is ignored.
            if (!(sender is Window window) || !Convert.ToBoolean(e.NewValue))
            {
                return;
            }

            window.Loaded += OnLoaded;
        }

        private static void OnLoaded(object sender, RoutedEventArgs e)
        {
            var window = sender as Window;
            if(window == null)
            {
                return;
            }

            // Unhooked at once so the bindings are added a single time even if the window loads
            // again.
            window.Loaded -= OnLoaded;

            var bindableBase = window.DataContext as BindableBase;
            if(bindableBase == null)
            {
                return;
            }

            var commandBindingService = bindableBase.ServiceProvider.GetService<ICommandBindingService>();
            if(commandBindingService == null)
            {
                return;
            }

            commandBindingService.RegisterCommands();
            // Class-level registration ties each binding to the DataContext's runtime type, in
            // addition to the instance-level copies added to the window on the next line.
            commandBindingService.CommandBindings.ForEach(b => CommandManager.RegisterClassCommandBinding(window.DataContext.GetType(), b));
            window.CommandBindings.AddRange(commandBindingService.CommandBindings.ToList());
        }
    }
}
