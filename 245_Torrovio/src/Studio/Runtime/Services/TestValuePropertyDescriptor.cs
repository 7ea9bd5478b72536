/*
 * Abstract PropertyDescriptor that keeps a test value in its own field instead of on a component,
 * so a property grid can show and edit values that belong to no real object. Derived classes
 * supply the display name, value type, read-only state and category through four abstract hooks,
 * which the overridden properties call on every read. Resetting is disabled and serialization is
 * reported as not needed. The component argument of get and set is ignored, so each descriptor
 * instance carries exactly one value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Torrovio.Studio.Runtime.Services
{
    /// <summary>
    /// Base class for property descriptors used to display test input/output values in property grids.
    /// Provides common functionality for test value properties including display names, types, and read-only state.
    /// </summary>
    public abstract class TestValuePropertyDescriptor : PropertyDescriptor
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the TestValuePropertyDescriptor class.
        /// </summary>
        /// <param name="name">The property name.</param>
        protected TestValuePropertyDescriptor(string name)
            : base(name, Array.Empty<Attribute>())
        {
        }

        /// <summary>
        /// Initializes a new instance of the TestValuePropertyDescriptor class.
        /// </summary>
        /// <param name="name">The property name.</param>
        /// <param name="attributes">An array of attributes to apply to the property.</param>
        protected TestValuePropertyDescriptor(string name, Attribute[] attributes)
            : base(name, attributes)
        {
        }

        #endregion Constructors

        #region PropertyDescriptor Overrides

        /// <summary>
        /// Gets the display name for this property.
        /// </summary>
        public override string DisplayName => GetDisplayName();

        /// <summary>
        /// Determines whether this property can be reset to its default value.
        /// </summary>
        /// <param name="component">The component to test.</param>
        /// <returns>False as test values are not resettable.</returns>
        public override bool CanResetValue(object component)
        {
            // Returning false keeps grids from offering a reset, which matches ResetValue doing
            // nothing.
            return false;
        }

        /// <summary>
        /// Gets the value of the property.
        /// </summary>
        /// <param name="component">The component from which to retrieve the property value.</param>
        /// <returns>The current value of the property.</returns>
        public override object GetValue(object component)
        {
            // The component argument is ignored because the value lives in this descriptor; one
            // descriptor instance therefore cannot hold separate values for two components.
            return mValue;
        }

        /// <summary>
        /// Sets the value of the property.
        /// </summary>
        /// <param name="component">The component on which to set the property value.</param>
        /// <param name="value">The new value for the property.</param>
        public override void SetValue(object component, object value)
        {
            // The value is stored as given, including null, with no check against PropertyType or
            // IsReadOnly at this point.
            mValue = value;
        }

        /// <summary>
        /// Resets the value of the property to its default value.
        /// </summary>
        /// <param name="component">The component whose property value to reset.</param>
        public override void ResetValue(object component)
        {
        }

        /// <summary>
        /// Determines whether the property value should be serialized.
        /// </summary>
        /// <param name="component">The component to test.</param>
        /// <returns>False as test values are not serialized.</returns>
        public override bool ShouldSerializeValue(object component)
        {
            // Reports that the value is never to be persisted by designers or serializers.
            return false;
        }

        /// <summary>
        /// Gets the type of the component this property belongs to.
        /// </summary>
        public override Type ComponentType => typeof(IComponent);

        /// <summary>
        /// Gets the type of the property value.
        /// </summary>
        public override Type PropertyType => GetPropertyType();

        /// <summary>
        /// Gets a value indicating whether the property is read-only.
        /// </summary>
        public override bool IsReadOnly => GetReadOnly();

        /// <summary>
        /// Gets the attributes for this property, including the category attribute.
        /// </summary>
        public override AttributeCollection Attributes
        {
            // The collection is rebuilt on each read; for example, base [Browsable] with category
            // "Inputs" yields [Browsable, Category("Inputs")].
            get
            {
                // These are the attributes passed to the constructor, or none when the name-only
                // constructor was used.
                var attributes = base.Attributes;
                var categoryName = GetCategoryName();
                // A null or empty category leaves the base attributes untouched.
                if (string.IsNullOrEmpty(categoryName))
                {
                    // Falls back to an empty collection so that callers never receive null.
                    return attributes ?? new AttributeCollection(Array.Empty<Attribute>());
                }

                // AttributeCollection has no Add method, so the items are copied into a list
                // before the category is appended.
                var list = new List<Attribute>();
                foreach (var attribute in attributes)
                {
                    // The collection enumerates as plain objects, so each item is cast back to
                    // Attribute.
                    list.Add(attribute as Attribute);
                }

                // The category attribute is appended last, after all the base attributes.
                list.Add(new CategoryAttribute(categoryName));
                // A new collection is returned on every call, so callers never share one instance.
                return new AttributeCollection(list.ToArray());
            }
        }

        #endregion PropertyDescriptor Overrides

        #region Protected Members

        /// <summary>
        /// Gets the display name for the property.
        /// Must be implemented by derived classes.
        /// </summary>
        /// <returns>The display name.</returns>
        protected abstract string GetDisplayName();

        /// <summary>
        /// Gets the type of the property value.
        /// Must be implemented by derived classes.
        /// </summary>
        /// <returns>The property value type.</returns>
        protected abstract Type GetPropertyType();

        /// <summary>
        /// Gets a value indicating whether the property is read-only.
        /// Must be implemented by derived classes.
        /// </summary>
        /// <returns>True if the property is read-only; otherwise, false.</returns>
        protected abstract bool GetReadOnly();

        /// <summary>
        /// Gets the category name for grouping properties in the property grid.
        /// Must be implemented by derived classes.
        /// </summary>
        /// <returns>The category name.</returns>
        protected abstract string GetCategoryName();

        #endregion Protected Members

        #region Private Fields

        /// <summary>
        /// The stored value of the property.
        /// </summary>
        private object mValue;

        #endregion Private Fields
    }
}
