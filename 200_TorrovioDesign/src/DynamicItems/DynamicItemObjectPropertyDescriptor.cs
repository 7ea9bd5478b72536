/*
 * Wraps an existing property descriptor so descriptor consumers read and write values through a
 * DynamicItemObject's indexer, keyed by the wrapped property's name, while exposing a
 * DynamicItemParameter's default state. Writes and resets raise PropertyChanged for IsDefault so
 * bound views can refresh.
 */
using System.ComponentModel;
using System;

namespace Torrovio.Design.DynamicItems
{
    public class DynamicItemObjectPropertyDescriptor : PropertyDescriptor, INotifyPropertyChanged
    {
        private readonly DynamicItemParameter mParameter;

        private readonly PropertyDescriptor mPropertyDescriptor;

        public DynamicItemObjectPropertyDescriptor(DynamicItemParameter parameter, PropertyDescriptor propertyDescriptor)
            : base(propertyDescriptor)
        {
            mParameter = parameter;
            mPropertyDescriptor = propertyDescriptor;
            // Captured once at construction, so later attribute changes on the wrapped descriptor
            // are not seen here.
            Attributes = propertyDescriptor.Attributes;
        }

        public bool IsDefault => mParameter.IsDefault;

        public override AttributeCollection Attributes { get; }

        public override Type ComponentType => mPropertyDescriptor.ComponentType;

        /// <summary>
        /// Always writable, whatever the wrapped descriptor reports.
        /// </summary>
        public override bool IsReadOnly => false;

        public override Type PropertyType => mPropertyDescriptor.PropertyType;

        public override bool CanResetValue(object component)
        {
            return true;
        }

        /// <summary>
        /// The component must be a DynamicItemObject; any other type makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public override object GetValue(object component) =>
            ((DynamicItemObject)component)[mPropertyDescriptor.Name];

        public override void ResetValue(object component)
        {
            // Reset acts on the parameter, not through the component's indexer.
            mParameter.Reset();
            RaisePropertyChanged(nameof(IsDefault));
        }

        public override void SetValue(object component, object value)
        {
            ((DynamicItemObject)component)[mPropertyDescriptor.Name] = value;
            // Raised after every write, even when the value is unchanged.
            RaisePropertyChanged(nameof(IsDefault));
        }

        public override bool ShouldSerializeValue(object component)
        {
            return true;
        }

        protected internal void RaisePropertyChanged(string propertyName)
        {
            // Null, empty or whitespace names all throw ArgumentNullException.
            if (string.IsNullOrWhiteSpace(propertyName)) throw new ArgumentNullException(nameof(propertyName));

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
