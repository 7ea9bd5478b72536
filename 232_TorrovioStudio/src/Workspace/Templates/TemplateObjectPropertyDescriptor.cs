using System;
using System.ComponentModel;
using System.Linq;

namespace Torrovio.Studio.Workspace.Templates
{
    /// <summary>
    /// Represents a <see cref="TemplateObject"/> property.
    /// Used by <see cref="TemplateObject.GetProperties"/>.
    /// </summary>
    public class TemplateObjectPropertyDescriptor
        : PropertyDescriptor
    {
        /// <summary>
        /// Kept only for its name, property type and component type. Values go through the
        /// TemplateObject indexer by name, never through this wrapped descriptor.
        /// </summary>
        private readonly PropertyDescriptor mPropertyDescriptor;

        /// <summary>
        /// Initializes a new instance of the <see cref="TemplateObjectPropertyDescriptor" /> class.
        /// </summary>
        /// <param name="pd">The property descriptor.</param>
        /// <param name="attributes">The attributes.</param>
        public TemplateObjectPropertyDescriptor(PropertyDescriptor pd, AttributeCollection attributes)
            : base(pd.Name, Enumerable.ToArray(attributes.Cast<Attribute>()))
        {
            // The attributes passed in replace the wrapped descriptor's own, so visibility and
            // other metadata come only from that collection.
            mPropertyDescriptor = pd;
        }

        /// <summary>
        /// When overridden in a derived class, gets the type of the component this property is bound to.
        /// </summary>
        /// <returns>The type of the component this property is bound to.</returns>
        public override Type ComponentType
        {
            get { return mPropertyDescriptor.ComponentType; }
        }

        /// <summary>
        /// When overridden in a derived class, gets a value indicating whether this property is read-only.
        /// </summary>
        /// <returns>true if the property is read-only; otherwise, false.</returns>
        public override bool IsReadOnly
        {
            // Always editable, even if the wrapped descriptor reports itself as read-only.
            get { return false; }
        }

        /// <summary>
        /// When overridden in a derived class, gets the type of the property.
        /// </summary>
        /// <returns>A <see cref="T:System.Type" /> that represents the type of the property.</returns>
        public override Type PropertyType
        {
            get { return mPropertyDescriptor.PropertyType; }
        }

        /// <summary>
        /// When overridden in a derived class, returns whether resetting an object changes its value.
        /// </summary>
        /// <param name="component">The component to test for reset capability.</param>
        /// <returns>true if resetting the component changes its value; otherwise, false.</returns>
        public override bool CanResetValue(object component)
        {
            // Reset is always offered. ResetValue writes the type's default, not any
            // DefaultValueAttribute value.
            return true;
        }

        /// <summary>
        /// When overridden in a derived class, gets the current value of the property on a component.
        /// </summary>
        /// <param name="component">The component with the property for which to retrieve the value.</param>
        /// <returns>
        /// The value of a property for a given component.
        /// </returns>
        public override object GetValue(object component)
        {
            // Throws InvalidCastException if the component is not a TemplateObject.
            return ((TemplateObject)component)[mPropertyDescriptor.Name];
        }

        /// <summary>
        /// When overridden in a derived class, resets the value for this property of the component to the default value.
        /// </summary>
        /// <param name="component">The component with the property value that is to be reset to the default value.</param>
        public override void ResetValue(object component)
        {
            ((TemplateObject)component)[mPropertyDescriptor.Name] = GetDefaultValue(mPropertyDescriptor.PropertyType);
        }

        /// <summary>
        /// When overridden in a derived class, sets the value of the component to a different value.
        /// </summary>
        /// <param name="component">The component with the property value that is to be set.</param>
        /// <param name="value">The new value.</param>
        public override void SetValue(object component, object value)
        {
            ((TemplateObject)component)[mPropertyDescriptor.Name] = value;
        }

        /// <summary>
        /// When overridden in a derived class, determines a value indicating whether the value of this property needs to be persisted.
        /// </summary>
        /// <param name="component">The component with the property to be examined for persistence.</param>
        /// <returns>
        /// true if the property should be persisted; otherwise, false.
        /// </returns>
        public override bool ShouldSerializeValue(object component)
        {
            // Always persisted, even when the value equals the type's default.
            return true;
        }

        private object GetDefaultValue(Type t)
        {
            // Value types get their zero value, for example 0 for int and false for bool. Nullable
            // types and reference types give null.
            if (t.IsValueType)
            {
                return Activator.CreateInstance(t);
            }
            return null;
        }

        /// <summary>
        /// Set the visibility of a single property on the template.
        /// This will set the <see cref="System.ComponentModel.BrowsableAttribute"/> value.
        /// </summary>
        /// <param name="value">True (the default value) to make the property visible, or false to hide it.</param>
        public void SetVisibility(bool value)
        {
            // Removing every existing BrowsableAttribute first leaves exactly one, so the new
            // value cannot be masked by an older entry. The whole array is reassigned because
            // editing the copied list alone would not change the descriptor.
            var attributes = AttributeArray.ToList();
            attributes.RemoveAll(attr => attr is BrowsableAttribute);
            attributes.Add(new BrowsableAttribute(value));
            AttributeArray = attributes.ToArray();
        }
    }
}
