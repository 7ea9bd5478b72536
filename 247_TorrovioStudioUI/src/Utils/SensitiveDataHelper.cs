/*
 * Decides whether a property should be shown as sensitive, from attributes on the property or on
 * its type.
 */
namespace Torrovio.Studio.UI.Utils
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using Torrovio.Core.Shared.Extensions;

    /// <summary>
    /// Identifies if a property contains sensitive data
    /// </summary>
    public static class SensitiveDataHelper
    {
        #region Methods

        /// <summary>
        /// Returns true if the property descriptor contains a property with sensitive data.
        /// </summary>
        /// <param name="propertyDescriptor">The property descriptor.</param>
        public static Boolean IsSensitive(PropertyDescriptor propertyDescriptor)
        {
            if (propertyDescriptor is null) { return false; }
            // The type-level SensitiveAttribute is matched by simple name, so any attribute class
            // of that name counts. That attribute, or PasswordPropertyText set to true, marks the
            // property only when a converter exists.
            if (propertyDescriptor.PropertyType.CustomAttributes.Any(a => a.AttributeType.Name == "SensitiveAttribute")
                || propertyDescriptor.Attributes.OfType<PasswordPropertyTextAttribute>().Any(a => a.Password))
            {
                if (propertyDescriptor.Converter != null)
                {
                    return true;
                }
            }

            // Otherwise the property-level attribute is considered only for types that the
            // SupportsSensitive extension accepts.
            if (!propertyDescriptor.PropertyType.SupportsSensitive())
            {
                return false;
            }

            return propertyDescriptor.Attributes.Cast<Attribute>().Any(a => a.GetType().Name == "SensitiveAttribute");
        }
        #endregion
    }
}
