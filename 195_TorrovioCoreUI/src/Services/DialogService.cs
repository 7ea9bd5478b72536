using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.UI.Controls;
using Torrovio.Shared;

namespace Torrovio.Core.UI.Services
{
    /// <summary>
    /// Opens the window of type T made by the DI provider. Before it shows, the window's properties are set from
    /// the property map and its view model (DataContext) gets the arguments (<see cref="IDialogInitializer"/>);
    /// the window closes when the view model sets its CloseWindow property, and the dialog's result is the view
    /// model's <see cref="IDialogResultProvider{T}.Result"/>. A T that is not a window is shown in a <see cref="TorrovioWindow"/>.
    /// </summary>
    [Registration(RegistrationType.Singleton)]
    public class DialogService : IDialogService
    {
        private const string CLOSE_WINDOW_PROPERTY = "CloseWindow";

        private readonly IDIProvider mDIProvider;

        public DialogService(IDIProvider diProvider)
        {
            mDIProvider = diProvider;
        }

        public bool ShowDialog<T>() => ShowDialog<T>(null, null);

        public bool ShowDialog<T>(IDIProvider provider) => ShowDialog<T>(provider, null);

        public bool ShowDialog<T>(IDictionary<string, object> properties) => ShowDialog<T>(null, properties);

        public bool ShowDialog<T>(IDIProvider provider, IDictionary<string, object> properties)
        {
            var window = CreateWindow<T>(null, provider, null, properties);
            var dialogResult = window.ShowDialog();
            return window.DataContext is IDialogResultProvider<bool> resultProvider ? resultProvider.Result : dialogResult == true;
        }

        public TResult ShowDialog<T, TResult>(object arguments) => ShowDialog<T, TResult>(null, null, arguments, null);

        public TResult ShowDialog<T, TResult>(IDIProvider provider, object arguments) => ShowDialog<T, TResult>(null, provider, arguments, null);

        public TResult ShowDialog<T, TResult>(object arguments, IDictionary<string, object> properties) => ShowDialog<T, TResult>(null, null, arguments, properties);

        public TResult ShowDialog<T, TResult>(IDIProvider provider, object arguments, IDictionary<string, object> properties) => ShowDialog<T, TResult>(null, provider, arguments, properties);

        public TResult ShowDialog<T, TResult>(Window ownerWindow, IDIProvider provider, object arguments, IDictionary<string, object> properties)
        {
            var window = CreateWindow<T>(ownerWindow, provider, arguments, properties);
            window.ShowDialog();
            return window.DataContext is IDialogResultProvider<TResult> resultProvider ? resultProvider.Result : default;
        }

        public Window ShowWindow<T>() => ShowWindow<T>(null, null, null, null);

        public Window ShowWindow<T>(IDIProvider provider) => ShowWindow<T>(null, provider, null, null);

        public Window ShowWindow<T>(IDictionary<string, object> properties) => ShowWindow<T>(null, null, null, properties);

        public Window ShowWindow<T>(IDIProvider provider, IDictionary<string, object> properties) => ShowWindow<T>(null, provider, null, properties);

        public Window ShowWindow<T>(object arguments) => ShowWindow<T>(null, null, arguments, null);

        public Window ShowWindow<T>(Window ownerWindow) => ShowWindow<T>(ownerWindow, null, null, null);

        public Window ShowWindow<T>(IDIProvider provider, object arguments) => ShowWindow<T>(null, provider, arguments, null);

        public Window ShowWindow<T>(object arguments, IDictionary<string, object> properties) => ShowWindow<T>(null, null, arguments, properties);

        public Window ShowWindow<T>(IDIProvider provider, object arguments, IDictionary<string, object> properties) => ShowWindow<T>(null, provider, arguments, properties);

        public Window ShowWindow<T>(Window ownerWindow, IDIProvider provider, object arguments, IDictionary<string, object> properties)
        {
            var window = CreateWindow<T>(ownerWindow, provider, arguments, properties);
            window.Show();
            return window;
        }

        /// <summary>
        /// Makes the window, sets its owner and properties, and initializes its view model with the arguments.
        /// </summary>
        protected internal virtual Window CreateWindow<T>(Window ownerWindow, IDIProvider provider, object arguments, IDictionary<string, object> properties)
        {
            var content = (provider ?? mDIProvider).GetInstance(typeof(T));
            if (content == null)
            {
                throw new ArgumentException($"{typeof(T)} could not be created.");
            }

            if (!(content is Window window))
            {
                window = new TorrovioWindow { Content = content, SizeToContent = SizeToContent.WidthAndHeight };
                if (content is FrameworkElement element)
                {
                    window.DataContext = element.DataContext;
                }
            }

            if (ownerWindow != null && !ReferenceEquals(ownerWindow, window))
            {
                window.Owner = ownerWindow;
            }

            if (properties != null)
            {
                foreach (var property in properties)
                {
                    var propertyInfo = window.GetType().GetProperty(property.Key);
                    if (propertyInfo == null || !propertyInfo.CanWrite)
                    {
                        throw new ArgumentException($"{window.GetType()} has no settable property '{property.Key}'.");
                    }

                    propertyInfo.SetValue(window, property.Value);
                }
            }

            if (window.DataContext is IDialogInitializer initializer)
            {
                initializer.InitializeDialog(arguments);
            }

            if (window.DataContext is INotifyPropertyChanged notifier)
            {
                PropertyChangedEventHandler closeHandler = null;
                closeHandler = (sender, e) =>
                {
                    if (e.PropertyName != CLOSE_WINDOW_PROPERTY
                        || !(sender.GetType().GetProperty(CLOSE_WINDOW_PROPERTY)?.GetValue(sender) is bool close) || !close)
                    {
                        return;
                    }

                    notifier.PropertyChanged -= closeHandler;
                    window.Close();
                };
                notifier.PropertyChanged += closeHandler;
                window.Closed += (sender, e) => notifier.PropertyChanged -= closeHandler;
            }

            return window;
        }
    }
}
