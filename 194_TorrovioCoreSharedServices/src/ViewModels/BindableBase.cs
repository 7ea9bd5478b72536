using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Torrovio.Shared;

namespace Torrovio.Core.Shared.ViewModels
{
    /// <summary>
    /// Base of the view models and models bound in views: raises <see cref="PropertyChanged"/> and keeps
    /// the DI provider its view model was made with.
    /// </summary>
    public abstract class BindableBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Initializes a new instance with no DI provider.
        /// </summary>
        protected BindableBase()
        {
        }

        /// <summary>
        /// Initializes a new instance that resolves services from the given provider.
        /// </summary>
        /// <param name="serviceProvider">The DI provider.</param>
        protected BindableBase(IDIProvider serviceProvider)
        {
            ServiceProvider = serviceProvider;
        }

        /// <summary>
        /// The DI provider the view model was made with, or null.
        /// </summary>
        public IDIProvider ServiceProvider { get; }

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Sets the field to the value and raises <see cref="PropertyChanged"/>, when the value differs.
        /// </summary>
        /// <returns>true if the value changed.</returns>
        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }

            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Raises <see cref="PropertyChanged"/> for the property; null or empty stands for all properties.
        /// </summary>
        protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises <see cref="PropertyChanged"/> with the given arguments.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            PropertyChanged?.Invoke(this, args);
        }
    }
}
