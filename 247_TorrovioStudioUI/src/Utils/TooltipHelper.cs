/*
 * Tells a property grid whether to show a tooltip for a property, defaulting to yes, including for
 * a null descriptor. The attribute is found by simple class name and its Show value is read by
 * reflection, so no reference to the defining assembly is needed.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Torrovio.Studio.UI.Utils
{

    /// <summary>
    /// Class to check if a property descriptor has the TooltipAttribute
    /// </summary>
    public static class TooltipHelper
    {
        private const string TOOLTIP_ATTRIBUTE = "TooltipAttribute";
        private const string SHOW_PROPERTY = "Show";

        /// <summary>
        /// Returns true if there is no TooltipAttribute.
        /// Otherwise it returns the value of the attribute's Show property.
        /// </summary>
        public static bool ShouldShowTooltip(PropertyDescriptor propertyDescriptor)
        {
            if (propertyDescriptor == null)
            {
                return true;
            }
            // A TooltipAttribute from any namespace matches, and only the first one is read.
            Attribute tooltipAttribute = propertyDescriptor.Attributes.OfType<Attribute>().FirstOrDefault(a => a.GetType().Name == TOOLTIP_ATTRIBUTE );
            if (tooltipAttribute != null)
            {
                PropertyInfo showProperty = tooltipAttribute.GetType().GetProperty(SHOW_PROPERTY );
                if (showProperty != null)
                {
                    object value = showProperty.GetValue(tooltipAttribute);
                    // A Show property that is missing or not a bool leaves the default of true.
                    if (value is bool)
                    {
                        return (bool)value;
                    }
                }
            }
            return true;
        }
    }
}
